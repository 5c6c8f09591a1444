<%@ Page Title="Live View" Language="C#" MasterPageFile="~/SiteMaster.Master" AutoEventWireup="true" Inherits="LiveViewViewer.DefaultPage" %>
<%@ Import Namespace="LiveViewViewer.Helpers" %>
<asp:Content ID="HeadArea" ContentPlaceHolderID="HeadContent" runat="server">
</asp:Content>
<asp:Content ID="MainArea" ContentPlaceHolderID="MainContent" runat="server">
    <asp:Timer ID="KeepAliveTimer" runat="server" Interval="600000" OnTick="KeepAliveTimerTick" />
    <asp:UpdatePanel ID="HiddenFieldsUpdatePanel" runat="server" UpdateMode="Always">
        <ContentTemplate>
            <asp:Timer ID="CleanUpTimer" runat="server" Interval="600000" />
            <asp:HiddenField ID="ClientWindowHeight" runat="server" />
            <asp:HiddenField ID="ClientWindowWidth" runat="server" />
            <asp:HiddenField ID="ClaimCheck" runat="server" />
            <asp:HiddenField ID="DataProviderHandler" runat="server" />
            <asp:HiddenField ID="DataProviderPort" runat="server" />
            <asp:HiddenField ID="DataProviderServer" runat="server" />
            <asp:HiddenField ID="DevicesList" runat="server" />
            <asp:HiddenField ID="DeviceListYPosition" runat="server" />
            <asp:HiddenField ID="FileName" runat="server" />
            <asp:HiddenField ID="HostedService" runat="server" />
            <asp:HiddenField ID="IsNotesVisible" runat="server" />
            <asp:HiddenField ID="IsSingleDeviceTable" runat="server" />
            <asp:HiddenField ID="IsTablesButtonSelected" runat="server" />
            <asp:HiddenField ID="PreviousRowIndex" runat="server" />
            <asp:HiddenField ID="SelectedDeviceIndex" runat="server" />
            <asp:HiddenField ID="SelectedTableIndex" runat="server" />
            <asp:HiddenField ID="SelectedTableInfo" runat="server" />
            <asp:HiddenField ID="SelectedTableFileName" runat="server" />
            <asp:HiddenField ID="SelectedTableName" runat="server" />
            <asp:HiddenField ID="SelectedViewIndex" runat="server" />
            <asp:HiddenField ID="SelectedViewName" runat="server" />
            <asp:HiddenField ID="TableList" runat="server" />
            <asp:HiddenField ID="ViewedDevices" runat="server" />
            <asp:HiddenField ID="ViewedTable" runat="server" />
            <asp:HiddenField ID="ViewedTableInfo" runat="server" />
            <asp:HiddenField ID="ViewList" runat="server" />
        </ContentTemplate>
    </asp:UpdatePanel>
    <wijmo:C1Splitter ID="C1Splitter1" runat="server" SplitterDistance="300" CssClass="splitter">
        <Panel1>
            <%-- Mono leaves out a nested panel's update unless its parent panel has ChildrenAsTriggers false. --%>
            <asp:UpdatePanel ID="TableOptionsUpdatePanel" runat="server" UpdateMode="Conditional" ChildrenAsTriggers="false">
                <Triggers>
                    <asp:AsyncPostBackTrigger ControlID="KeepAliveTimer" EventName="Tick" />
                </Triggers>
                <ContentTemplate>
                    <asp:Panel ID="Panel1TitleBar" runat="server" CssClass="titleBar">
                        <asp:UpdatePanel ID="UpdateTableListUpdatePanel" runat="server" UpdateMode="Conditional">
                            <ContentTemplate>
                                <asp:Panel ID="TablesButtonPanel" runat="server" CssClass="tablesPanelSelected">
                                    <asp:LinkButton ID="TablesButton" runat="server" CssClass="tabsButtonSelected" Text="<%$ Resources:LiveViewViewer, Tables %>" OnClick="TablesButtonClicked" />
                                </asp:Panel>
                                <asp:Panel ID="ViewsButtonPanel" runat="server" CssClass="tablesPanel">
                                    <asp:LinkButton ID="ViewsButton" runat="server" CssClass="tabsButton" Text="<%$ Resources:LiveViewViewer, Views %>" OnClick="ViewsButtonClicked" />
                                </asp:Panel>
                                <asp:LinkButton ID="UpdateTableListButton" runat="server" CssClass="refreshLink" OnClick="UpdateTableOrViewListClick"><asp:Image ID="UpdateTableListImage" runat="server" CssClass="imageButton" ImageUrl="~/Images/Refresh.png" /></asp:LinkButton>
                                <asp:LinkButton ID="DeleteViewButton" runat="server" CssClass="deleteLink" Text="<%$ Resources:LiveViewViewer, Delete %>" Visible="false" OnClientClick="return ConfirmDeleteView();" />
                            </ContentTemplate>
                        </asp:UpdatePanel>
                    </asp:Panel>
                    <asp:UpdatePanel ID="TableListUpdatePanel" runat="server" UpdateMode="Conditional">
                        <ContentTemplate>
                            <div id="TableListPanel" runat="server" class="listPanel" onprerender="SetTableListCtrlSize">
                                <cc:CustomClickableGridView ID="TableListView" runat="server" AutoGenerateColumns="false" ShowHeader="false" GridLines="None" CssClass="list" OnRowClicked="TableListRowClicked" OnRowDataBound="TableListRowDataBound">
                                    <Columns>
                                        <asp:TemplateField>
                                            <ItemTemplate>
                                                <asp:Image ID="ItemImage" runat="server" ImageUrl='<%# Eval("ImagePath") %>' />
                                                <asp:CheckBox ID="IsItemCustom" runat="server" Checked='<%# Eval("IsCustom") %>' Visible="false" />
                                            </ItemTemplate>
                                        </asp:TemplateField>
                                        <asp:TemplateField>
                                            <ItemTemplate>
                                                <asp:Label ID="TableItemName" runat="server" Text='<%# Eval("TemplateName") %>' />
                                                <div class="notes"><asp:Label ID="TableItemNotes" runat="server" Text='<%# Eval("Notes") %>' /></div>
                                            </ItemTemplate>
                                        </asp:TemplateField>
                                    </Columns>
                                </cc:CustomClickableGridView>
                            </div>
                        </ContentTemplate>
                    </asp:UpdatePanel>
                    <asp:UpdatePanel ID="ViewListUpdatePanel" runat="server" UpdateMode="Conditional">
                        <ContentTemplate>
                            <div id="ViewListPanel" runat="server" class="listPanel" visible="false" onprerender="SetViewListCtrlSize">
                                <cc:CustomClickableGridView ID="ViewListView" runat="server" AutoGenerateColumns="false" ShowHeader="false" GridLines="None" CssClass="list" OnRowClicked="ViewListRowClicked" OnRowDataBound="ViewListRowDataBound">
                                    <Columns>
                                        <asp:TemplateField>
                                            <ItemTemplate>
                                                <asp:Label ID="ViewItemName" runat="server" Text='<%# Eval("ViewName") %>' />
                                            </ItemTemplate>
                                        </asp:TemplateField>
                                    </Columns>
                                </cc:CustomClickableGridView>
                            </div>
                        </ContentTemplate>
                    </asp:UpdatePanel>
                    <asp:UpdatePanel ID="DeviceListUpdatePanel" runat="server" UpdateMode="Conditional">
                        <ContentTemplate>
                            <div id="DeviceLabelPanel" runat="server" class="deviceLabel">
                                <asp:Label ID="SelectDeviceLabel" runat="server" Text="<%$ Resources:LiveViewViewer, SelectDevices %>" />
                            </div>
                            <div id="UpArrowsBar" runat="server" class="arrowsBar">
                                <asp:ImageButton ID="MoveToTopButton" runat="server" CssClass="imageButton" ImageUrl="~/Images/MoveToTop.png" OnClick="MoveDeviceToTop" />
                                <asp:ImageButton ID="MoveUpButton" runat="server" CssClass="imageButton" ImageUrl="~/Images/MoveUp.png" OnClick="MoveDeviceUp" />
                                <asp:LinkButton ID="UpdateDeviceListLinkButton" runat="server" CssClass="refreshLink" Text="<%$ Resources:LiveViewViewer, UpdateDeviceList %>" OnClick="UpdateDeviceListClick" />
                            </div>
                            <div id="DeviceListPanel" runat="server" class="listPanel" onprerender="SetDevicesCtrlSize">
                                <asp:GridView ID="DeviceList" runat="server" AutoGenerateColumns="false" ShowHeader="false" GridLines="None" CssClass="list" OnRowDataBound="DeviceListRowDataBound">
                                    <Columns>
                                        <asp:TemplateField>
                                            <ItemTemplate>
                                                <div id="DeviceNameCheckBoxContainer" runat="server">
                                                    <asp:CheckBox ID="IsDeviceItemSelected" runat="server" Text='<%# Eval("DeviceName") %>' Checked='<%# Eval("IsSelected") %>' />
                                                    <asp:Label ID="DeviceId" runat="server" Text='<%# Eval("DeviceId") %>' Visible="false" />
                                                </div>
                                            </ItemTemplate>
                                        </asp:TemplateField>
                                    </Columns>
                                </asp:GridView>
                            </div>
                            <div id="DownArrowsBar" runat="server" class="arrowsBar">
                                <asp:ImageButton ID="MoveToBottomButton" runat="server" CssClass="imageButton" ImageUrl="~/Images/MoveToBottom.png" OnClick="MoveDeviceToBottom" />
                                <asp:ImageButton ID="MoveDownButton" runat="server" CssClass="imageButton" ImageUrl="~/Images/MoveDown.png" OnClick="MoveDeviceDown" />
                                <asp:LinkButton ID="UnselectAllDevicesLinkButton" runat="server" CssClass="selectLink" Text="<%$ Resources:LiveViewViewer, UnselectAll %>" OnClick="UnselectAllDevicesClick" />
                                <asp:LinkButton ID="SelectAllDevicesLinkButton" runat="server" CssClass="selectLink" Text="<%$ Resources:LiveViewViewer, SelectAll %>" OnClick="SelectAllDevicesClick" />
                            </div>
                        </ContentTemplate>
                    </asp:UpdatePanel>
                    <asp:UpdatePanel ID="ViewTableUpdatePanel" runat="server" UpdateMode="Conditional">
                        <ContentTemplate>
                            <div id="ViewTableButtonPanel" runat="server" class="viewTablePanel">
                                <asp:LinkButton ID="WhereIsMyDeviceLinkButton" runat="server" Text="<%$ Resources:LiveViewViewer, WhereIsMyDevice %>" />
                                <asp:Button ID="ViewTableButton" runat="server" Text='<%# LocalizationHelper.Res("DisplayTable") %>' OnClick="ViewTableButtonClick" />
                            </div>
                        </ContentTemplate>
                    </asp:UpdatePanel>
                </ContentTemplate>
            </asp:UpdatePanel>
        </Panel1>
        <Panel2>
            <asp:UpdatePanel ID="TableNameDisplayUpdatePanel" runat="server" UpdateMode="Conditional">
                <ContentTemplate>
                    <div id="TableNameDisplayPanel" runat="server" class="tableName">
                        <asp:Label ID="TableNameDisplay" runat="server" />
                    </div>
                </ContentTemplate>
            </asp:UpdatePanel>
            <asp:UpdatePanel ID="UpdateIntervalSettingsUpdatePanel" runat="server" UpdateMode="Conditional">
                <ContentTemplate>
                    <table id="UpdateIntervalSettings" runat="server" class="intervalSettings">
                        <tr>
                            <td><asp:Literal ID="LastUpdateText" runat="server" Text="<%$ Resources:LiveViewViewer, LastUpdate %>" />: <asp:Label ID="LastUpdateTime" runat="server" /></td>
                            <td>
                                <asp:Literal ID="UpdateIntervalText" runat="server" Text="<%$ Resources:LiveViewViewer, UpdateInterval %>" />:
                                <asp:DropDownList ID="UpdateIntervalList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="UpdateIntervalListSelectedIndexChanged">
                                    <asp:ListItem Text="<%$ Resources:LiveViewViewer, Manual %>" Value="Manual" />
                                    <asp:ListItem Text="<%$ Resources:LiveViewViewer, FiveSeconds %>" Value="FiveSeconds" />
                                    <asp:ListItem Text="<%$ Resources:LiveViewViewer, TenSeconds %>" Value="TenSeconds" />
                                    <asp:ListItem Text="<%$ Resources:LiveViewViewer, ThirtySeconds %>" Value="ThirtySeconds" />
                                    <asp:ListItem Text="<%$ Resources:LiveViewViewer, OneMinute %>" Value="OneMinute" />
                                    <asp:ListItem Text="<%$ Resources:LiveViewViewer, TenMinutes %>" Value="TenMinutes" />
                                </asp:DropDownList>
                            </td>
                            <td><asp:LinkButton ID="UpdateNowButton" runat="server" Text="<%$ Resources:LiveViewViewer, UpdateNow %>" OnClick="UpdateNowButtonClick" /></td>
                            <td id="DataNotReady" runat="server"><asp:Label ID="DataNotReadyMessage" runat="server" CssClass="dataNotReady" Text="<%$ Resources:LiveViewViewer, DataNotReady %>" Visible="false" /></td>
                        </tr>
                    </table>
                </ContentTemplate>
            </asp:UpdatePanel>
            <asp:UpdatePanel ID="UpdateTimerUpdatePanel" runat="server" UpdateMode="Conditional">
                <ContentTemplate>
                    <asp:Timer ID="UpdateTimer" runat="server" Interval="1000" Enabled="false" OnTick="UpdateTimerTick" />
                </ContentTemplate>
            </asp:UpdatePanel>
            <asp:UpdatePanel ID="DeviceNameUpdatePanel" runat="server" UpdateMode="Conditional">
                <ContentTemplate>
                    <div id="DeviceNameDisplayPanel" runat="server" class="deviceName">
                        <asp:Label ID="DeviceNameDisplay" runat="server" />
                    </div>
                </ContentTemplate>
            </asp:UpdatePanel>
            <asp:UpdatePanel ID="TableUpdatePanel" runat="server" UpdateMode="Always">
                <ContentTemplate>
                    <table class="tableArea">
                        <tr>
                            <td class="spreadCell"><FarPoint:FpSpread ID="LiveView" runat="server" OnPreRender="SetSpreadCtrlSize" /></td>
                            <td id="NotesContainer" runat="server" class="notesContainer" visible="false">
                                <div id="NotesDisplay" runat="server">
                                    <asp:Label ID="NotesLabel" runat="server" />
                                    <asp:LinkButton ID="DoneLinkButton" runat="server" CssClass="doneLink" Text="<%$ Resources:LiveViewViewer, Done %>" ToolTip="<%$ Resources:LiveViewViewer, DoneTooltip %>" OnClientClick="HideNotes();" />
                                    <asp:TextBox ID="NotesPrompt" runat="server" TextMode="MultiLine" ReadOnly="true" CssClass="notesPrompt" />
                                </div>
                            </td>
                        </tr>
                    </table>
                </ContentTemplate>
            </asp:UpdatePanel>
        </Panel2>
    </wijmo:C1Splitter>
    <script type="text/javascript">
        // Posts the window size back so that the lists and the grid are sized from it.
        function SetCtrlSize() {
            document.getElementById('<%= ClientWindowHeight.ClientID %>').value = window.innerHeight;
            document.getElementById('<%= ClientWindowWidth.ClientID %>').value = window.innerWidth;
            __doPostBack('', '');
        }

        var resizeTimeout = null;
        window.onresize = function () {
            clearTimeout(resizeTimeout);
            resizeTimeout = setTimeout(SetCtrlSize, 500);
        };

        // Marks the clicked device row and keeps its index for the move buttons.
        function SelectDeviceRow(index) {
            var grid = document.getElementById('<%= DeviceList.ClientID %>');
            var previousRowIndex = document.getElementById('<%= PreviousRowIndex.ClientID %>');
            if (grid === null) {
                return;
            }
            var previousRow = grid.rows[parseInt(previousRowIndex.value, 10)];
            if (previousRow) {
                previousRow.style.backgroundColor = '';
                previousRow.style.color = '';
            }
            grid.rows[index].style.backgroundColor = '#009631';
            grid.rows[index].style.color = 'white';
            previousRowIndex.value = index;
            document.getElementById('<%= SelectedDeviceIndex.ClientID %>').value = index;
        }

        // Keeps the index of the clicked table or view row.
        function SaveRowIndex(index) {
            var isTables = document.getElementById('<%= IsTablesButtonSelected.ClientID %>').value === 'true';
            document.getElementById(isTables ? '<%= SelectedTableIndex.ClientID %>' : '<%= SelectedViewIndex.ClientID %>').value = index;
        }

        function ConfirmDeleteView() {
            var viewName = document.getElementById('<%= SelectedViewName.ClientID %>').value;
            if (viewName !== '' && confirm('<%= LocalizationHelper.ResC("DeleteViewMessage") %>'.replace('{0}', function () { return viewName; }))) {
                __doPostBack('', 'DeleteView');
            }
            return false;
        }

        function HideNotes() {
            document.getElementById('<%= IsNotesVisible.ClientID %>').value = 'false';
        }
    </script>
</asp:Content>
