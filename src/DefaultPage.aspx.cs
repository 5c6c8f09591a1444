/*
 * Shows live values on a spreadsheet template: the user picks a template or a saved view, checks
 * devices, and the page fills the template's placeholders with device names and polled values. On
 * the first request Page_PreRenderComplete reads configuration, lists templates and views, and
 * selects a table. A row click fills SelectedTableInfo, and LoadDeviceList asks the device
 * provider for devices matching the template's tag ids. ViewTableButtonClick opens the template
 * and stores the filled TableInfo in ViewedTableInfo; each UpdateTimer tick then runs
 * UpdateTopicValues, which fetches results through a claim check. State between postbacks lives in
 * hidden fields, mostly as JSON; statics cache configuration.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Configuration;
using System.Web.Routing;
using System.Web.Script.Serialization;
using System.Web.Security;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using Framework.Common.ClientServices;
using Framework.Common.ProviderEngine;
using Framework.Common.ServiceModel;
using Framework.Interfaces.CommonDataStructures;
using Framework.Interfaces.ProviderEngine;
using C1.Web.Wijmo.Controls.C1Splitter;
using CustomGridView;
using FarPoint.Excel;
using FarPoint.Web.Spread;
using FarPoint.Web.Spread.Model;
using LiveViewViewer.DataClasses;
using LiveViewViewer.Helpers;
using Microsoft.Practices.ObjectBuilder2;

#endregion

namespace LiveViewViewer
{
    /// <summary>
    /// A new instance handles each request, so only the static fields below outlive a postback;
    /// everything a later postback needs (selected table, device list, claim check, viewed table)
    /// is written to hidden fields and read back from them, usually with SerializeObject and
    /// DeserializeObject.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "When the methods in this page are moved into another class, the app no longer works properly!  Had to revert back the changes")]
    public class DefaultPage : Page
    {
        #region Static Fields and Properties

        /// <summary>
        /// Static, so one resolved directory is shared by every request and user; it stays null
        /// until ApplicationPath names an existing folder.
        /// </summary>
        private static DirectoryInfo _templatesDirectory;
        private static DirectoryInfo _viewsDirectory;
        /// <summary>
        /// Zero means "not read yet"; WaitInterval fills it from configuration in milliseconds.
        /// </summary>
        private static int _waitInterval;
        /// <summary>
        /// Created on the first Page_Load and then reused by every later request.
        /// </summary>
        private static LoggerClient _loggerClient;

        /// <summary>
        /// Resolves ApplicationPath\Tables\Templates, for example "D:\App" gives
        /// "D:\App\Tables\Templates". Only ApplicationPath has to exist; the Templates folder
        /// itself is checked later by LoadTemplateList through Exists.
        /// </summary>
        public static DirectoryInfo TemplatesDirectory
        {
            get
            {
                if (_templatesDirectory == null)
                {
                    var appSettings = WebConfigurationManager.AppSettings;

                    // Returning here leaves the field null, so the lookup is tried again on the
                    // next access instead of caching a failure.
                    if (appSettings.Count <= 0)
                    {
                        return null;
                    }

                    var applicationPath = appSettings["ApplicationPath"];

                    if (string.IsNullOrEmpty(applicationPath) || !Directory.Exists(applicationPath))
                    {
                        return null;
                    }

                    _templatesDirectory = new DirectoryInfo(Path.Combine(Path.Combine(applicationPath, "Tables"), "Templates"));
                }

                return _templatesDirectory;
            }
        }

        /// <summary>
        /// Same resolution as TemplatesDirectory but for ApplicationPath\Tables\Views, where saved
        /// views are kept as XML files.
        /// </summary>
        public static DirectoryInfo ViewsDirectory
        {
            get
            {
                if (_viewsDirectory == null)
                {
                    var appSettings = WebConfigurationManager.AppSettings;

                    if (appSettings.Count <= 0)
                    {
                        return null;
                    }

                    var applicationPath = appSettings["ApplicationPath"];

                    if (string.IsNullOrEmpty(applicationPath) || !Directory.Exists(applicationPath))
                    {
                        return null;
                    }

                    _viewsDirectory = new DirectoryInfo(Path.Combine(Path.Combine(applicationPath, "Tables"), "Views"));
                }
                return _viewsDirectory;
            }
        }

        /// <summary>
        /// Default value is 10 Seconds
        /// </summary>
        public static int WaitInterval
        {
            // Milliseconds that GetResults keeps polling for an immediate result. With no app
            // settings at all it returns 10000 without caching it; a missing or unparsable
            // DataProviderWaitInterval is cached as 10000. A configured 0 is stored as 0, which
            // reads as "not read yet", so it is parsed again on each call and still returns 0.
            get
            {
                if (_waitInterval == 0)
                {
                    var appSettings = WebConfigurationManager.AppSettings;

                    if (appSettings.Count <= 0)
                    {
                        return 10000;
                    }

                    var dataProviderWaitInterval = appSettings["DataProviderWaitInterval"];
                    int waitInterval;
                    if (dataProviderWaitInterval != null && int.TryParse(dataProviderWaitInterval, out waitInterval))
                    {
                        _waitInterval = waitInterval;
                    }
                    else
                    {
                        _waitInterval = 10000;
                    }
                }
                return _waitInterval;
            }
        }
        #endregion

        #region Constants

        /// <summary>
        /// Marks a device-name placeholder in template cells; the same prefix, a colon and a device
        /// id form the Tag written into filled device cells, which FindCorrespondingDeviceIdInCell
        /// reads back.
        /// </summary>
        private const string DeviceNamePlaceholderPrefix = "<< ~Dn";
        /// <summary>
        /// Sent as the Provider message header in LoadDeviceList to route the request to the device
        /// provider.
        /// </summary>
        public const string DeviceProviderId = "3AC28141-E3EE-40AE-923F-C10E0DAABF71";
        /// <summary>
        /// Sent as the Provider message header in RequestRealTimeData to route the request to the
        /// real-time data provider.
        /// </summary>
        public const string RealTimeProviderId = "17F6D97C-F8E3-4474-A20E-E212C9AAE624";
        public const string SpaceFormattingCode = "&nbsp;";
        /// <summary>
        /// Cells starting with this text define a threshold range; GetThresholdInfo parses them
        /// from the template file and ReplacePlaceholdersAndLoadCells blanks them in the displayed
        /// sheet.
        /// </summary>
        private const string ThresholdPrefix = "<< Threshold";

        #endregion

        #region Controls

        protected Timer CleanUpTimer;
        protected Timer KeepAliveTimer;
        protected UpdatePanel HiddenFieldsUpdatePanel;
        protected HiddenField ClientWindowHeight;
        protected HiddenField ClientWindowWidth;
        /// <summary>
        /// JSON of the ClaimCheck for the running real-time request; empty or "null" means none,
        /// which makes GetResults submit a new request.
        /// </summary>
        protected HiddenField ClaimCheck;
        protected HiddenField DataProviderHandler;
        protected HiddenField DataProviderPort;
        protected HiddenField DataProviderServer;
        /// <summary>
        /// JSON List&lt;DeviceInfo&gt; from the last device lookup, used to map selected device
        /// names to device ids when placeholders are filled.
        /// </summary>
        protected HiddenField DevicesList;
        protected HiddenField DeviceListYPosition;
        protected HiddenField FileName;
        protected HiddenField HostedService;
        /// <summary>
        /// Flags in this group are kept as the strings "true" and "false" and compared as text.
        /// </summary>
        protected HiddenField IsNotesVisible;
        protected HiddenField IsSingleDeviceTable;
        protected HiddenField IsTablesButtonSelected;
        protected HiddenField PreviousRowIndex;
        protected HiddenField SelectedDeviceIndex;
        protected HiddenField SelectedTableIndex;
        /// <summary>
        /// JSON TableInfo of the table highlighted in the list; LoadDeviceList also caches the
        /// template's tag ids here.
        /// </summary>
        protected HiddenField SelectedTableInfo;
        protected HiddenField SelectedTableFileName;
        protected HiddenField SelectedTableName;
        protected HiddenField SelectedViewIndex;
        protected HiddenField SelectedViewName;
        /// <summary>
        /// JSON List&lt;TableInfo&gt; in the same order as the rows of TableListView, so a row
        /// index can be used directly as a list index.
        /// </summary>
        protected HiddenField TableList;
        protected HiddenField ViewedDevices;
        /// <summary>
        /// Name of the table on display; empty means nothing is shown, which drives DisplayNotes,
        /// HideOrShowIntervalSettings, Initialize and SetSpreadCtrlSize.
        /// </summary>
        protected HiddenField ViewedTable;
        /// <summary>
        /// JSON TableInfo of the displayed table after LoadTable filled its tag placeholders;
        /// UpdateTopicValues and RequestRealTimeData read it on every refresh.
        /// </summary>
        protected HiddenField ViewedTableInfo;
        /// <summary>
        /// JSON List&lt;ViewInfo&gt; in the same order as the rows of ViewListView.
        /// </summary>
        protected HiddenField ViewList;
        protected C1Splitter C1Splitter1;
        protected UpdatePanel TableOptionsUpdatePanel;
        protected Panel Panel1TitleBar;
        protected UpdatePanel UpdateTableListUpdatePanel;
        protected Panel TablesButtonPanel;
        protected LinkButton TablesButton;
        protected Panel ViewsButtonPanel;
        protected LinkButton ViewsButton;
        protected LinkButton UpdateTableListButton;
        protected LinkButton DeleteViewButton;
        protected UpdatePanel TableListUpdatePanel;
        protected HtmlGenericControl TableListPanel;
        protected CustomClickableGridView TableListView;
        protected UpdatePanel ViewListUpdatePanel;
        protected HtmlGenericControl ViewListPanel;
        protected CustomClickableGridView ViewListView;
        protected UpdatePanel DeviceListUpdatePanel;
        protected HtmlGenericControl DeviceLabelPanel;
        protected Label SelectDeviceLabel;
        protected HtmlGenericControl UpArrowsBar;
        protected ImageButton MoveToTopButton;
        protected ImageButton MoveUpButton;
        protected LinkButton UpdateDeviceListLinkButton;
        protected HtmlGenericControl DeviceListPanel;
        protected GridView DeviceList;
        protected HtmlGenericControl DownArrowsBar;
        protected ImageButton MoveToBottomButton;
        protected ImageButton MoveDownButton;
        protected LinkButton UnselectAllDevicesLinkButton;
        protected LinkButton SelectAllDevicesLinkButton;
        protected UpdatePanel ViewTableUpdatePanel;
        protected HtmlGenericControl ViewTableButtonPanel;
        protected LinkButton WhereIsMyDeviceLinkButton;
        protected Button ViewTableButton;
        protected UpdatePanel TableNameDisplayUpdatePanel;
        protected HtmlGenericControl TableNameDisplayPanel;
        protected Label TableNameDisplay;
        protected UpdatePanel UpdateIntervalSettingsUpdatePanel;
        protected HtmlTable UpdateIntervalSettings;
        protected Label LastUpdateTime;
        protected DropDownList UpdateIntervalList;
        protected LinkButton UpdateNowButton;
        protected HtmlTableCell DataNotReady;
        protected Label DataNotReadyMessage;
        protected UpdatePanel UpdateTimerUpdatePanel;
        protected Timer UpdateTimer;
        protected UpdatePanel DeviceNameUpdatePanel;
        protected HtmlGenericControl DeviceNameDisplayPanel;
        protected Label DeviceNameDisplay;
        protected UpdatePanel TableUpdatePanel;
        protected FpSpread LiveView;
        protected HtmlTableCell NotesContainer;
        protected HtmlGenericControl NotesDisplay;
        protected Label NotesLabel;
        protected LinkButton DoneLinkButton;
        protected TextBox NotesPrompt;

        #endregion

        #region Page Events

        /// <summary>
        /// Event subscriptions are not kept between requests, so the handler is attached again on
        /// every request before any postback event can be raised.
        /// </summary>
        protected void Page_Init(object sender, EventArgs e)
        {
            Master.NotesButtonClicked += DisplayNotes;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            _loggerClient = _loggerClient ?? new LoggerClient("LiveViewViewer");

            if (!IsPostBack && !ClientScript.IsStartupScriptRegistered("setCtrlSize"))
            {
                Page.ClientScript.RegisterStartupScript(GetType(), "setCtrlSize", "SetCtrlSize();", true);
            }

            var eventArgument = Request[postEventArgumentID];

            if (string.IsNullOrEmpty(eventArgument))
            {
                return;
            }

            if (eventArgument.StartsWith("DeleteView", StringComparison.CurrentCultureIgnoreCase))
            {
                DeleteView();
                return;
            }

            if (eventArgument.StartsWith("SaveView", StringComparison.CurrentCultureIgnoreCase))
            {
                SaveView(eventArgument.Substring(9));
            }
        }

        /// <summary>
        /// Runs the first-load setup once, on the initial GET only. ReadConfigurationSettings comes
        /// first so DataProviderPort holds a number before Initialize calls CreateHostedService.
        /// LoadTemplateList fills TableList and selects a table before Initialize runs.
        /// LoadUpdateIntervalList runs after it, so on this first pass LoadTemplatesComplete finds
        /// no interval item and does not start the timer.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "LiveViewViewer.DefaultPage.WriteToEventLog(System.String)", Justification = "This is a log message which should not be translated.")]
        protected void Page_PreRenderComplete(object sender, EventArgs e)
        {
            if (IsPostBack)
            {
                return;
            }

            ViewTableButton.DataBind();
            TableListView.RowStyle.Height = 20;
            MoveDownButton.ToolTip = LocalizationHelper.Res("MoveDownButtonToolTip");
            MoveToBottomButton.ToolTip = LocalizationHelper.Res("MoveToBottomButtonToolTip");
            MoveToTopButton.ToolTip = LocalizationHelper.Res("MoveToTopButtonToolTip");
            MoveUpButton.ToolTip = LocalizationHelper.Res("MoveUpButtonToolTip");

            // The onClick handler is added only once; it opens the help page in a new browser
            // window.
            if (WhereIsMyDeviceLinkButton != null && WhereIsMyDeviceLinkButton.Attributes["onClick"] == null)
            {
                var openHelpScript = "window.open('" + Page.ResolveUrl("~/Help/WheresMyDevice.htm") + "')";
                WhereIsMyDeviceLinkButton.Attributes.Add("onClick", openHelpScript);
            }

            ReadConfigurationSettings();
            LoadTemplateList();
            LoadViewList();
            LoadUpdateIntervalList();
            Initialize();
            TablesButtonClicked(this, null);
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Called from client script. The early exit returns lowercase "false" while bool.ToString
        /// gives "True" or "False", so callers have to compare without case. A name that fails
        /// IsFileNameValid has no slash, backslash or dot, so the combined path is a direct child
        /// of TemplatesDirectory.
        /// </summary>
        [WebMethod]
        public static string IsTableFileAvailable(string fileName)
        {
            if (TemplatesDirectory == null || !IsFileNameValid(fileName))
            {
                return "false";
            }
            var templateFileName = Path.Combine(TemplatesDirectory.ToString(), fileName + ".xlsx");
            return File.Exists(templateFileName).ToString();
        }

        /// <summary>
        /// Compares the name with each .xml file name in the views folder, ignoring case, and
        /// returns "True" or "False"; a missing views folder gives lowercase "false".
        /// </summary>
        [WebMethod]
        public static string IsViewNameDuplicate(string viewName)
        {
            if (ViewsDirectory == null)
            {
                return "false";
            }

            // The name is compared with each .xml file name without its extension, ignoring case.
            return ViewsDirectory.GetFiles("*.xml").Any(fileInfo => string.Equals(Path.GetFileNameWithoutExtension(fileInfo.Name), viewName, StringComparison.InvariantCultureIgnoreCase)).ToString();
        }

        /// <summary>
        /// Client-side check with the same rule SaveView applies before writing a file.
        /// </summary>
        [WebMethod]
        public static string IsViewNameValidFileName(string viewName)
        {
            return IsFileNameValid(viewName).ToString();
        }

        private static bool IsFileNameValid(string fileName)
        {
            var isValid = true;

            var regex = new Regex(@"^[\w\- ()_]*$");

            if (!regex.IsMatch(fileName))
            {
                isValid = false;
            }
            return isValid;
        }
        #endregion

        #region Static Helpers

        /// <summary>
        /// JSON text via JavaScriptSerializer; a null argument gives the text "null", which
        /// DeserializeObject treats as absent.
        /// </summary>
        private static string SerializeObject(object objectToSerialize)
        {
            var serializer = new JavaScriptSerializer();
            return serializer.Serialize(objectToSerialize);
        }

        /// <summary>
        /// Empty text or "null" gives a plain object, so callers using "as" get null.
        /// </summary>
        private static object DeserializeObject(string serializedObject, Type typeOfObject)
        {
            if (string.IsNullOrEmpty(serializedObject) || serializedObject == "null")
            {
                return new object();
            }

            // Malformed JSON makes Deserialize throw, and nothing here catches it.
            var serializer = new JavaScriptSerializer();
            return serializer.Deserialize(serializedObject, typeOfObject);
        }

        /// <summary>
        /// Rebuilds StreamInfo as one "device|topic" entry per tag placeholder, in placeholder
        /// order; a placeholder with DeviceSignature "D1" and TopicSignature "7" gives "D1|7". Must
        /// run after ReplacePlaceholdersAndLoadCells, which fills TagPlaceholders.
        /// </summary>
        private static void BuildStreams(TableInfo tableInfo)
        {
            tableInfo.StreamInfo = new List<string>();
            foreach (var tagPlaceholder in tableInfo.TagPlaceholders)
            {
                tableInfo.StreamInfo.Add(string.Format("{0}|{1}", tagPlaceholder.DeviceSignature, tagPlaceholder.TopicSignature));
            }
        }
        #endregion

        #region Instance Helpers

        /// <summary>
        /// Cancels the real-time request held in ClaimCheck and then empties the field, so the next
        /// GetResults submits a fresh request. An unreachable endpoint is ignored and the field is
        /// still cleared; any other exception from the channel leaves the field as it was.
        /// </summary>
        private void CancelRequest()
        {
            if (string.IsNullOrEmpty(ClaimCheck.Value))
            {
                return;
            }

            var claimCheck = DeserializeObject(ClaimCheck.Value, typeof(ClaimCheck)) as ClaimCheck;
            var hostedService = GetConfiguredHostedService();

            if (claimCheck == null || hostedService == null)
            {
                return;
            }

            using (var serviceClientHost = new CommunicationClientHost<IRequest>(hostedService))
            {
                try
                {
                    serviceClientHost.Channel.CancelRequest(claimCheck);
                }
                catch (EndpointNotFoundException)
                {
                    // do nothing, provider service is stopping the request automatically
                }
            }
            ClaimCheck.Value = "";
        }


        /// <summary>
        /// Replaces sheet 0 with an empty sheet and reapplies the default style and lock.
        /// </summary>
        private void ClearTable()
        {
            if (LiveView == null)
            {
                return;
            }
            LiveView.Sheets[0] = new SheetView();
            InitializeTable();
        }

        /// <summary>
        /// Serializes the provider endpoint from the DataProvider hidden fields into HostedService.
        /// Convert.ToUInt16 throws when DataProviderPort is empty, not numeric or above 65535.
        /// </summary>
        private void CreateHostedService()
        {
            var hostedService = new HostedService()
            {
                Binding = BindingType.BasicHttp.ToString(),
                ServerName = DataProviderServer.Value,
                Port = Convert.ToUInt16(DataProviderPort.Value),
                EndpointName = DataProviderHandler.Value
            };
            HostedService.Value = SerializeObject(hostedService);
        }

        /// <summary>
        /// Builds the endpoint from configuration on every call, with defaults for each missing
        /// value: port 23102 when DataProviderPort is absent or not a ushort (for example "70000"),
        /// "localhost" and the standard handler path. These defaults match
        /// ReadConfigurationSettings.
        /// </summary>
        private static HostedService GetConfiguredHostedService()
        {
            var appSettings = WebConfigurationManager.AppSettings;
            ushort port;
            if (!ushort.TryParse(appSettings["DataProviderPort"], out port))
            {
                port = 23102;
            }
            return new HostedService()
            {
                Binding = BindingType.BasicHttp.ToString(),
                ServerName = appSettings["DataProviderServer"] ?? "localhost",
                Port = port,
                EndpointName = appSettings["DataProviderHandler"] ?? "CoreServiceHost/Data/RequestHandler"
            };
        }

        /// <summary>
        /// Deletes SelectedViewName.xml from the views folder when the name passes IsFileNameValid;
        /// a missing file is not an error. The selection is then cleared and the list reloaded.
        /// </summary>
        private void DeleteView()
        {
            if (ViewsDirectory == null || !IsFileNameValid(SelectedViewName.Value))
            {
                return;
            }
            string viewFilePath = Path.Combine(ViewsDirectory.ToString(), SelectedViewName.Value + ".xml");
            if (File.Exists(viewFilePath))
            {
                File.Delete(viewFilePath);
            }
            SelectedViewName.Value = "";
            LoadViewList();
        }

        /// <summary>
        /// Wires the checkbox container of each data row to the client function SelectDeviceRow
        /// with that row's index; header and footer rows are skipped.
        /// </summary>
        protected void DeviceListRowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e == null || e.Row == null)
            {
                return;
            }

            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                var deviceNameCheckBoxContainer = e.Row.FindControl("DeviceNameCheckBoxContainer") as HtmlGenericControl;
                if (deviceNameCheckBoxContainer != null)
                {
                    deviceNameCheckBoxContainer.Attributes.Add("onclick", "javascript:SelectDeviceRow(" + e.Row.RowIndex + ")");
                }
            }
        }

        /// <summary>
        /// The notes panel can only be shown while a table is displayed; SetSpreadCtrlSize reads
        /// this flag to size the layout.
        /// </summary>
        private void DisplayNotes(object sender, EventArgs e)
        {
            IsNotesVisible.Value = string.IsNullOrEmpty(ViewedTable.Value) ? "false" : "true";
        }


        /// <summary>
        /// Select-all is offered only for multi-device tables; the link turns green when enabled
        /// and grey when not. A null table leaves the link unchanged.
        /// </summary>
        private void EnableOrDisableEditPrompts(TableInfo selectedTableInfo)
        {
            if (selectedTableInfo == null)
            {
                return;
            }

            SelectAllDevicesLinkButton.Enabled = (selectedTableInfo.TableType == Enums.TableType.MultiDevice);
            SelectAllDevicesLinkButton.ForeColor = ColorTranslator.FromHtml(selectedTableInfo.TableType == Enums.TableType.MultiDevice ? "#009631" : "#CCCCCC");
            DeviceListUpdatePanel.Update();
        }

        /// <summary>
        /// Locks or unlocks every editing control while a list or table loads; each group ends with
        /// Update on its panel so the partial postback re-renders it. Even when enabling,
        /// select-all stays off for single-device tables.
        /// </summary>
        private void EnableOrDisablePromptsDuringUpdate(bool enable)
        {
            DeleteViewButton.Enabled = enable;
            TablesButton.Enabled = enable;
            ViewsButton.Enabled = enable;
            UpdateTableListButton.Enabled = enable;
            UpdateTableListUpdatePanel.Update();

            MoveDownButton.Enabled = enable;
            MoveToBottomButton.Enabled = enable;
            MoveToTopButton.Enabled = enable;
            MoveUpButton.Enabled = enable;
            SelectAllDevicesLinkButton.Enabled = enable && IsSingleDeviceTable.Value != "true";
            UnselectAllDevicesLinkButton.Enabled = enable;
            UpdateDeviceListLinkButton.Enabled = enable;
            DeviceListUpdatePanel.Update();

            ViewTableButton.Enabled = enable;
            ViewTableUpdatePanel.Update();

            UpdateIntervalList.Enabled = enable;
            UpdateNowButton.Enabled = enable;
            UpdateIntervalSettingsUpdatePanel.Update();

            Master.EnableOrDisableSaveButton(enable);
        }

        /// <summary>
        /// Enabling first runs one immediate update through UpdateNowButtonClick and only then
        /// turns the timer on, so data appears without waiting one interval.
        /// </summary>
        private void EnableUpdateTimer(bool enable)
        {
            if (enable)
            {
                UpdateNowButtonClick(this, null);
            }
            UpdateTimer.Enabled = enable;
            UpdateIntervalSettingsUpdatePanel.Update();
            UpdateTimerUpdatePanel.Update();
        }

        /// <summary>
        /// Scans a row left to right for a filled device-name cell and returns its id: Tag
        /// "&lt;&lt; ~Dn:42" loses the prefix and colon and gives "42". Returns "-1" when no such
        /// cell is found or a hidden column is reached first.
        /// </summary>
        private string FindCorrespondingDeviceIdInCell(int placeholderRowCounter)
        {
            for (var i = 0; i < LiveView.Sheets[0].ColumnCount; i++)
            {
                if (!LiveView.Sheets[0].Columns[i].Visible)
                {
                    return "-1"; // the columns in the row have all been hidden and we didn't find any placeholders in those columns so return no found device
                }

                var cellTag = LiveView.Sheets[0].Cells[placeholderRowCounter, i].Tag == null ? "" : LiveView.Sheets[0].Cells[placeholderRowCounter, i].Tag.ToString();

                if (cellTag.StartsWith(DeviceNamePlaceholderPrefix, StringComparison.CurrentCultureIgnoreCase))
                {
                    return cellTag.Remove(0, DeviceNamePlaceholderPrefix.Length + 1);
                }
            }

            return "-1";
        }

        /// <summary>
        /// Matches the letters against the column header labels, ignoring case, so it depends on
        /// the sheet's headers being labelled "A", "B" and so on; returns -1 for null input or no
        /// match.
        /// </summary>
        private static int GetColumnIndex(SheetView sheet, string addressColumnLetters)
        {
            if (sheet == null || string.IsNullOrEmpty(addressColumnLetters))
            {
                return -1;
            }

            for (var col = 0; col < sheet.ColumnCount; col++)
            {
                if (string.Equals(sheet.ColumnHeader.Columns[col].Label, addressColumnLetters, StringComparison.InvariantCultureIgnoreCase))
                {
                    return col;
                }
            }

            return -1;
        }

        /// <summary>
        /// Takes characters up to the first digit, so "AB12" gives "AB"; non-digits such as spaces
        /// or "$" before the digits are kept too.
        /// </summary>
        private static string GetColumnLetters(string location)
        {
            if (string.IsNullOrEmpty(location))
            {
                return "";
            }

            var columnLetters = "";

            for (var i = 0; i < location.Length; i++)
            {
                int outValue;

                if (int.TryParse(location[i].ToString(CultureInfo.InvariantCulture), out outValue))
                {
                    break;
                }

                columnLetters += location[i];
            }

            return columnLetters;
        }

        /// <summary>
        /// Reuses the claim check in ClaimCheck or submits a new request when there is none. It
        /// then polls GetRequestStatus, sleeping 200 ms between empty answers, until
        /// ImmediateResult has text or WaitInterval runs out. With 10000 ms that is up to 50 polls,
        /// blocking the request thread for about ten seconds. The last report is returned even if
        /// empty. A FaultException submits a new request, stored in ClaimCheck for the next tick,
        /// and returns null.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "This is an event log message. It should not be translated.", MessageId = "System.Diagnostics.EventLog.WriteEntry(System.String,System.String,System.Diagnostics.EventLogEntryType)")]
        private TicketStatusReport GetResults()
        {
            var claimCheck = DeserializeObject(ClaimCheck.Value, typeof(ClaimCheck)) as ClaimCheck;
            var hostedService = GetConfiguredHostedService();

            if (hostedService == null)
            {
                _loggerClient.LogDebug(null, "Get Results - Hosted Service is null");
                return null;
            }

            if (claimCheck == null)
            {
                claimCheck = RequestRealTimeData();
                if (claimCheck == null)
                {
                    _loggerClient.LogDebug(null, "Get Results - Claim Check is null");
                    return null;
                }
            }

            using (var serviceClientHost = new CommunicationClientHost<IRequest>(hostedService))
            {
                try
                {
                    TicketStatusReport resultReport;
                    var waitedMsTimer = 0;
                    do
                    {
                        try
                        {
                            resultReport = serviceClientHost.Channel.GetRequestStatus(claimCheck);
                        }
                        catch (EndpointNotFoundException)
                        {
                            resultReport = null;
                            _loggerClient.LogDebug(null, "Get Results - Endpoint Not Found Exception");
                        }

                        if (resultReport == null || string.IsNullOrEmpty(resultReport.ImmediateResult))
                        {
                            if (waitedMsTimer < WaitInterval)
                            {
                                System.Threading.Thread.Sleep(200);
                                waitedMsTimer += 200;
                            }
                        }
                        if (resultReport != null && !string.IsNullOrEmpty(resultReport.ImmediateResult))
                        {
                            break;
                        }
                    } while (waitedMsTimer < WaitInterval);
                    return resultReport;
                }
                catch (FaultException)
                {
                    RequestRealTimeData();
                }
            }
            return null;
        }

        /// <summary>
        /// Parses the digits after the column letters as a one-based row and returns it zero-based:
        /// "AB12" gives 11, "A1" gives 0. Empty input gives 0. With no digit at all, the whole text
        /// is parsed and Convert.ToInt16 throws; rows above 32767 overflow.
        /// </summary>
        public static int GetRowIndex(string location)
        {
            if (string.IsNullOrEmpty(location))
            {
                return 0;
            }

            var rowStartIndex = 0;

            for (var i = 0; i < location.Length; i++)
            {
                int outValue;

                if (!int.TryParse(location[i].ToString(CultureInfo.InvariantCulture), out outValue))
                {
                    continue;
                }
                rowStartIndex = i;
                break;
            }
            return Convert.ToInt16(location.Substring(rowStartIndex, location.Length - rowStartIndex)) - 1;
        }

        /// <summary>
        /// Returns the names of checked rows in grid order. That order decides which device fills
        /// which row in ProcessDevicePlaceholder, and it is what SaveView stores.
        /// </summary>
        private List<string> GetSelectedDevices()
        {
            var selectedDevices = new List<string>();
            foreach (var deviceNameItem in from GridViewRow deviceRow in DeviceList.Rows select deviceRow.FindControl("IsDeviceItemSelected") as CheckBox into deviceNameItem where deviceNameItem != null && deviceNameItem.Checked select deviceNameItem)
            {
                selectedDevices.Add(deviceNameItem.Text);
            }
            return selectedDevices;
        }

        /// <summary>
        /// Returns the id after the colon in a tag placeholder, skipping device-name placeholders.
        /// TrimStart removes any of the characters '&lt;', ' ' and '~' rather than the exact
        /// prefix. So "&lt;&lt; ~Level:17 &gt;&gt;" becomes "Level:17" and yields "17", while text
        /// without a colon yields "".
        /// </summary>
        private static string GetTagIdFromPlaceholder(string cellText)
        {
            if (string.IsNullOrEmpty(cellText) || !cellText.StartsWith("<< ~", StringComparison.CurrentCultureIgnoreCase) || cellText.StartsWith(DeviceNamePlaceholderPrefix, StringComparison.InvariantCultureIgnoreCase))
            {
                return "";
            }

            var tagDetails = cellText.TrimStart("<< ~".ToCharArray()).Trim().TrimEnd(new[] { '>' }).Trim().Split(new[] { ':' });

            return tagDetails.Length <= 1 ? "" : tagDetails[1];
        }

        /// <summary>
        /// Opens the template's first sheet and scans it row by row. Tag ids are collected into a
        /// comma list, with duplicates and in scan order, for example "5,9". Parsed thresholds are
        /// appended to any already in tableInfo. The result is also written into the matching
        /// TableList entry, so later selections of the same table reuse it. A file the spreadsheet
        /// reader rejects leaves the ids empty.
        /// </summary>
        private void GetTagsAndThresholds(TableInfo tableInfo)
        {
            if (tableInfo == null || !IsFileNameValid(tableInfo.FileName))
            {
                return;
            }

            var filePath = Path.Combine(TemplatesDirectory.ToString(), tableInfo.FileName + ".xlsx");

            if (!File.Exists(filePath))
            {
                return;
            }

            using (var fpSpreadControl = new FpSpread())
            {
                try
                {
                    fpSpreadControl.OpenExcel(filePath);

                    if (fpSpreadControl.Sheets.Count == 0)
                    {
                        return;
                    }
                    var tagIdsUsedByTable = "";
                    var sheet = fpSpreadControl.Sheets[0];

                    for (var rowCounter = 0; rowCounter < sheet.RowCount; rowCounter++)
                    {
                        for (var columnCounter = 0; columnCounter < sheet.ColumnCount; columnCounter++)
                        {
                            var cellText = sheet.Cells[rowCounter, columnCounter].Text;
                            var tagId = GetTagIdFromPlaceholder(cellText);

                            if (!string.IsNullOrEmpty(tagId))
                            {
                                tagIdsUsedByTable += tagId + ",";
                                continue;
                            }

                            if (!cellText.StartsWith(ThresholdPrefix, StringComparison.CurrentCultureIgnoreCase))
                            {
                                continue;
                            }

                            var newThreshold = GetThresholdInfo(cellText, sheet);

                            if (newThreshold != null)
                            {
                                tableInfo.Thresholds.Add(newThreshold);
                            }
                        }
                    }
                    tableInfo.TagIdsUsedByTable = tagIdsUsedByTable.TrimEnd(new[] { ',' });

                    var tableList = DeserializeObject(TableList.Value, typeof(List<TableInfo>)) as List<TableInfo>;
                    if (tableList != null)
                    {
                        var updatedTableInfo = tableList.FirstOrDefault(table => table.FileName == tableInfo.FileName);
                        if (updatedTableInfo != null)
                        {
                            updatedTableInfo.TagIdsUsedByTable = tableInfo.TagIdsUsedByTable;
                            updatedTableInfo.Thresholds = tableInfo.Thresholds;
                            TableList.Value = SerializeObject(tableList);
                        }
                    }
                }
                catch (ExcelException)
                {
                    //do nothing the template is not an excel file or its crypted
                }
            }
        }

        /// <summary>
        /// Reads the parts split on ';' by position: 1 is the range, 2 Min=, 3 Max=, 4 the minimum
        /// colour after '=', 5 the maximum colour. For "&lt;&lt;
        /// Threshold;A1:B2;Min=16;Max=19;MinColor=#0000ff;MaxColor=#ffff00 &gt;&gt;", RangeInfo is
        /// "0_0_2_2" with default headers. Each of the four cells records its current colour, and
        /// "#0000ff" becomes "255_0_0_255".
        /// </summary>
        private static ThresholdInfo GetThresholdInfo(string cellText, SheetView sheet)
        {
            //example: << Threshold: A1:A1; Min=16; Max=19; MinColor=#0000ff; MaxColor=#ffff00; >>
            var splitCellText = cellText.Split(new[] { ';' });

            if (splitCellText.Length < 6)
            {
                return null; // something is badly wrong with the format of the string, so just return null
            }

            var newThreshold = new ThresholdInfo();

            var rangeElements = splitCellText[1].Split(new[] { ':' });

            if (rangeElements.Length > 1)
            {
                var topCellRowIndex = GetRowIndex(rangeElements[0]);
                var topCellColumnIndex = GetColumnIndex(sheet, GetColumnLetters(rangeElements[0]));
                var bottomCellRowIndex = GetRowIndex(rangeElements[1]);
                var bottomCellColumnIndex = GetColumnIndex(sheet, GetColumnLetters(rangeElements[1]));
                var rowCount = (bottomCellRowIndex - topCellRowIndex) + 1;
                var columnCount = (bottomCellColumnIndex - topCellColumnIndex) + 1;
                newThreshold.RangeInfo = string.Format("{0}_{1}_{2}_{3}", topCellRowIndex, topCellColumnIndex, rowCount, columnCount);

                for (var rowIndex = topCellRowIndex; rowIndex < (topCellRowIndex + rowCount); rowIndex++)
                {
                    for (var columnIndex = topCellColumnIndex; columnIndex < (topCellColumnIndex + columnCount); columnIndex++)
                    {
                        var currentColor = sheet.Cells[rowIndex, columnIndex].ForeColor;
                        newThreshold.AddRegularColor(string.Format("{0}_{1}", rowIndex, columnIndex), string.Format("{0}_{1}_{2}_{3}", currentColor.A, currentColor.R, currentColor.G, currentColor.B));
                    }
                }
            }

            double minimumValue;
            // TrimStart removes any of the characters M, i, n and =, so "Min=16" leaves "16"; text
            // that still fails to parse leaves MinimumValue as ThresholdInfo sets it.
            if (double.TryParse(splitCellText[2].TrimStart("Min=".ToCharArray()), out minimumValue))
            {
                newThreshold.MinimumValue = minimumValue;
            }

            double maximumValue;
            if (double.TryParse(splitCellText[3].TrimStart("Max=".ToCharArray()), out maximumValue))
            {
                newThreshold.MaximumValue = maximumValue;
            }

            var minimumValueColor = ColorTranslator.FromHtml(splitCellText[4].Substring(splitCellText[4].IndexOf('=') + 1));
            newThreshold.MinimumValueColorInfo = string.Format("{0}_{1}_{2}_{3}", minimumValueColor.A, minimumValueColor.R, minimumValueColor.G, minimumValueColor.B);

            // TrimEnd drops the trailing spaces and '>' of the closing marker, so
            // "MaxColor=#ffff00 >>" yields "#ffff00".
            var maximumValueColor = ColorTranslator.FromHtml(splitCellText[5].Substring(splitCellText[5].IndexOf('=') + 1).TrimEnd(" >>".ToCharArray()));
            newThreshold.MaximumValueColorInfo = string.Format("{0}_{1}_{2}_{3}", maximumValueColor.A, maximumValueColor.R, maximumValueColor.G, maximumValueColor.B);

            return newThreshold;
        }

        /// <summary>
        /// Interval controls are shown only while a table is displayed.
        /// </summary>
        private void HideOrShowIntervalSettings()
        {
            UpdateIntervalSettings.Visible = !string.IsNullOrEmpty(ViewedTable.Value);
            UpdateIntervalSettingsUpdatePanel.Update();
        }

        /// <summary>
        /// Redisplays the table named in ViewedTable, or shows an empty sheet when there is none,
        /// then lays out the spread control and publishes the endpoint.
        /// </summary>
        private void Initialize()
        {
            if (!string.IsNullOrEmpty(ViewedTable.Value))
            {
                ViewTableButtonClick(this, null);
            }
            else
            {
                ClearTable();
            }

            HideOrShowIntervalSettings();
            InitializeSpreadControlSettings();
            CreateHostedService();
        }

        /// <summary>
        /// Makes the sheet a read-only display: no grid lines, headers or command bar, locked cells
        /// under sheet protection, and no active cell or visible selection colour. This lock starts
        /// at row 1, column 1; SetTableCellLock covers the whole sheet from 0, 0.
        /// </summary>
        private void InitializeSpreadControlSettings()
        {
            LiveView.BorderColor = Color.Transparent;
            LiveView.Style["margin-top"] = "15px";
            LiveView.Style["margin-left"] = "30px";
            LiveView.CommandBar.Visible = false;

            LiveView.Sheets[0].GridLines = GridLines.None;
            LiveView.Sheets[0].RowHeaderVisible = false;
            LiveView.Sheets[0].ColumnHeaderVisible = false;
            LiveView.Sheets[0].SelectionModel.ClearSelection();
            LiveView.Sheets[0].Cells[1, 1, LiveView.Sheets[0].RowCount - 1, LiveView.Sheets[0].ColumnCount - 1].Locked = true;
            LiveView.Sheets[0].Protect = true;
            LiveView.Sheets[0].ActiveColumn = -1;
            LiveView.Sheets[0].ActiveRow = -1;
            LiveView.Sheets[0].SelectionBackColor = Color.Transparent;
        }

        /// <summary>
        /// Applies a named style to every cell (Arial 10, black text on white, left aligned, no
        /// bold, italic or underline), then locks all cells.
        /// </summary>
        private void InitializeTable()
        {
            var sheetView = LiveView.Sheets[0];
            sheetView.RowHeader.Visible = false;
            sheetView.ColumnHeader.Visible = false;
            sheetView.GridLines = GridLines.None;

            var style = new NamedStyle("DEFAULT_SETTINGS_STYLE_NAME")
            {
                BackColor = ColorTranslator.FromHtml("#FFFFFF"),
                Font =
                {
                    Bold = false,
                    Italic = false,
                    Name = "Arial",
                    Size = new FontUnit(10),
                    Underline = false
                },
                ForeColor = ColorTranslator.FromHtml("#000000"),
                HorizontalAlign = HorizontalAlign.Left,
            };

            sheetView.NamedStyles.Add(style);
            sheetView.Cells[0, 0, sheetView.RowCount - 1, sheetView.ColumnCount - 1].StyleName = style.Name;

            SetTableCellLock();
        }

        /// <summary>
        /// Resets everything that belongs to a displayed table: hidden fields, table and device
        /// captions, notes and the sheet. It then stops the update timer and turns the save button
        /// off.
        /// </summary>
        private void InvalidTableSelection()
        {
            Master.EnableOrDisableSaveButton(false);
            ViewedTable.Value = "";
            ViewedTableInfo.Value = "";
            ViewedDevices.Value = "";
            UpdateIntervalSettings.Visible = false;
            UpdateIntervalSettingsUpdatePanel.Update();
            ClearTable();
            DeviceNameDisplay.Text = "";
            DeviceNameUpdatePanel.Update();
            IsNotesVisible.Value = "false";
            NotesPrompt.Text = "";
            TableNameDisplay.Text = "";
            TableNameDisplayUpdatePanel.Update();

            EnableUpdateTimer(false);
            Master.EnableOrDisableSaveButton(false);
        }

        /// <summary>
        /// Chooses the prompt text by table type; a missing or unreadable SelectedTableInfo leaves
        /// the label unchanged.
        /// </summary>
        private void LoadDeviceLabel()
        {
            var selectedTable = DeserializeObject(SelectedTableInfo.Value, typeof(TableInfo)) as TableInfo;
            if (selectedTable == null)
            {
                return;
            }
            SelectDeviceLabel.Text = selectedTable.TableType == Enums.TableType.SingleDevice ? LocalizationHelper.Res("SelectOneDevice") : LocalizationHelper.Res("SelectDevices");
        }

        /// <summary>
        /// Queries the device provider for devices having the template's tag ids and rebinds the
        /// grid. useCache goes out as the UseCache header; UpdateDeviceListClick passes false for a
        /// fresh lookup. Devices previously checked by name are checked again and moved to the top
        /// afterwards.
        /// </summary>
        private void LoadDeviceList(bool useCache = true)
        {
            if (DeviceList == null)
            {
                return;
            }
            var selectedTable = DeserializeObject(SelectedTableInfo.Value, typeof(TableInfo)) as TableInfo;
            if (selectedTable == null)
            {
                return;
            }

            var hostedService = GetConfiguredHostedService();

            if (hostedService == null)
            {
                return;
            }

            EnableOrDisablePromptsDuringUpdate(false);
            // A reloaded list has no row marked, so an index kept from the old list is dropped.
            SelectedDeviceIndex.Value = "";

            var currentlySelectedDevices = GetSelectedDevices();

            // Tag ids are read from the template only once and then cached in SelectedTableInfo.
            // If the template has no tag placeholders the prompts are enabled again and the
            // method returns here.
            if (string.IsNullOrEmpty(selectedTable.TagIdsUsedByTable))
            {
                GetTagsAndThresholds(selectedTable);

                if (string.IsNullOrEmpty(selectedTable.TagIdsUsedByTable))
                {
                    EnableOrDisablePromptsDuringUpdate(true);
                    return;
                }

                SelectedTableInfo.Value = SerializeObject(selectedTable);
            }

            using (var serviceClientHost = new CommunicationClientHost<IRequest>(hostedService))
            {
                // The request body carries the tag id array and false; parameterTypes is the type
                // list handed to the payload serializer together with them.
                var parameters = new object[] { selectedTable.TagIdsUsedByTable.Split(new[] { ',' }), false };
                var parameterTypes = new[] { typeof(Dictionary<string, string>), typeof(string[]) };

                var resultBodyWriter = new ResultBodyWriter(new PayloadXml().Serialize(parameters, parameterTypes));

                try
                {
                    using (var requestMessage = Message.CreateMessage(MessageVersion.Soap11, "SubmitRequest", resultBodyWriter))
                    {
                        var deviceProviderHeader = MessageHeader.CreateHeader("Provider", string.Empty, new Guid(DeviceProviderId));
                        var useCacheHeader = MessageHeader.CreateHeader("UseCache", string.Empty, useCache);

                        requestMessage.Headers.Add(deviceProviderHeader);
                        requestMessage.Headers.Add(useCacheHeader);

                        var claimCheck = serviceClientHost.Channel.SubmitRequest(requestMessage);

                        var isFinished = false;

                        // Polls without delay until the request reports Complete or Failed.
                        while (!isFinished)
                        {
                            var report = serviceClientHost.Channel.GetRequestStatus(claimCheck);

                            if (report.CurrentState == RequestState.Complete || report.CurrentState == RequestState.Failed)
                            {
                                isFinished = true;
                            }
                        }

                        using (var responseMessage = serviceClientHost.Channel.GetResults(claimCheck))
                        {
                            if (responseMessage.IsEmpty)
                            {
                                EnableOrDisablePromptsDuringUpdate(true);
                                return;
                            }
                            // The body maps device id to device name and is sorted by name, so
                            // {"7":"Pump B","3":"Pump A"} lists Pump A (3) before Pump B (7).
                            var serializedResults = responseMessage.GetBody<Dictionary<string, string>>();

                            var deviceIdNameList =
                                (from device in serializedResults orderby device.Value select device)
                                    .Select(device => new DeviceInfo { DeviceId = device.Key, DeviceName = device.Value }).ToList();

                            DevicesList.Value = SerializeObject(deviceIdNameList);

                            DeviceList.DataSource = deviceIdNameList;
                            DeviceList.DataBind();
                            DeviceListUpdatePanel.Update();

                            // Checks again the devices that were checked before the reload, in
                            // their previous order.
                            SelectDevicesAndMoveToTop(currentlySelectedDevices.JoinStrings(";"));
                        }
                    }
                }
                catch (EndpointNotFoundException)
                {
                    // When the provider cannot be reached the grid is emptied rather than left
                    // showing stale devices.
                    DeviceList.DataSource = null;
                    DeviceList.DataBind();
                    DeviceListUpdatePanel.Update();
                }
            }

            EnableOrDisablePromptsDuringUpdate(true);
        }

        /// <summary>
        /// Stops the timer, loads the template into LiveView and keeps only sheet 0; a workbook
        /// with exactly two sheets loses its second. PageSize is raised to RowCount so every row is
        /// on one page (120 rows with PageSize 10 gives 120). SetViewArea runs last, because
        /// FindCorrespondingDeviceIdInCell stops at the first hidden column.
        /// </summary>
        private void LoadTable(string filePath, TableInfo tableInfo)
        {
            EnableUpdateTimer(false);

            LiveView.OpenExcel(filePath, ExcelOpenFlags.NoFlagsSet);

            if (LiveView.Sheets.Count == 2)
            {
                LiveView.Sheets.Remove(LiveView.Sheets[1]);
            }

            LiveView.Sheets[0].PageSize = Math.Max(LiveView.Sheets[0].PageSize, LiveView.Sheets[0].RowCount);

            SetTableCellLock();

            LiveView.Visible = true;

            InitializeSpreadControlSettings();

            var selectedDevices = GetSelectedDevices();
            ReplacePlaceholdersAndLoadCells(tableInfo, selectedDevices);
            BuildStreams(tableInfo);
            SetViewArea(tableInfo.ViewArea);
        }

        /// <summary>
        /// While the list reloads, the refresh button is hidden and prompts and the timer are off;
        /// LoadTemplatesComplete restores them. If the folder is missing nothing changes.
        /// </summary>
        private void LoadTemplateList()
        {
            if (TableListView == null || TemplatesDirectory == null)
            {
                return;
            }

            if (TemplatesDirectory.Exists)
            {
                UpdateTableListButton.Visible = false; // disable this button when loading the template/views for performance reasons
                TableListUpdatePanel.Update();
                EnableOrDisablePromptsDuringUpdate(false);
                EnableUpdateTimer(false);
                LoadTemplateListFromFilesInFolder();
            }
        }

        /// <summary>
        /// Builds one TableInfo per .xlsx. If the first sheet is named CONFIGURATION in any case,
        /// column B rows 1–6 give the name resource id, the custom flag, the table type, the view
        /// area, the notes resource id and literal notes. Otherwise the table stays custom and
        /// multi-device, named after the file.
        /// </summary>
        private void LoadTemplateListFromFilesInFolder()
        {
            var templateList = new List<TableInfo>();
            using (var fpSpreadControl = new FpSpread())
            {
                var files = TemplatesDirectory.GetFiles("*.xlsx");
                fpSpreadControl.Sheets.Add(new SheetView());

                foreach (var file in files)
                {
                    var isCustomTemplate = true;
                    var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(file.Name);
                    var notes = "";
                    var notesResourceId = "";
                    var templateName = fileNameWithoutExtension;
                    var templateNameResourceId = "";

                    var tableType = Enums.TableType.MultiDevice;
                    var viewArea = "";

                    try
                    {
                        fpSpreadControl.OpenExcel(Path.Combine(TemplatesDirectory.ToString(), file.Name), 0, 1);
                        if (fpSpreadControl.Sheets[0].SheetName.ToUpperInvariant() == "CONFIGURATION")
                        {
                            var configurationSheet = fpSpreadControl.Sheets[0];

                            if (configurationSheet.Rows.Count >= 2)
                            {
                                // An unparsable custom flag counts as custom, so the file name,
                                // not a resource string, becomes the display name.
                                if (!bool.TryParse(configurationSheet.Cells[1, 1].Text, out isCustomTemplate))
                                {
                                    isCustomTemplate = true;
                                }
                            }

                            if (configurationSheet.Rows.Count >= 1)
                            {
                                templateNameResourceId = configurationSheet.Cells[0, 1].Text;
                            }

                            if (!isCustomTemplate && !string.IsNullOrEmpty(templateNameResourceId))
                            {
                                templateName = LocalizationHelper.Res(templateNameResourceId);
                            }

                            if (configurationSheet.Rows.Count >= 3)
                            {
                                // Only the exact text "SingleDevice" makes a single-device table;
                                // anything else, including other casing, gives multi-device.
                                tableType = configurationSheet.Cells[2, 1].Text == Enums.TableType.SingleDevice.ToString() ? Enums.TableType.SingleDevice : Enums.TableType.MultiDevice;
                            }

                            if (configurationSheet.Rows.Count >= 4)
                            {
                                viewArea = configurationSheet.Cells[3, 1].Text;
                            }

                            if (configurationSheet.Rows.Count >= 5)
                            {
                                notesResourceId = configurationSheet.Cells[4, 1].Text;

                                // Built-in templates with a notes id get localized notes;
                                // otherwise row 6 supplies the notes text when present.
                                if (!isCustomTemplate && !string.IsNullOrEmpty(notesResourceId))
                                {
                                    notes = LocalizationHelper.Res(notesResourceId);
                                }
                                else if (configurationSheet.Rows.Count >= 6)
                                {
                                    notes = configurationSheet.Cells[5, 1].Text;
                                }
                            }
                        }
                    }
                    catch (ExcelException)
                    {
                        // the template is not an excel file or its crypted.  We just won't fill in the configuration info in that case
                    }

                    var tableInfo = new TableInfo { FileName = fileNameWithoutExtension, ImagePath = isCustomTemplate ? "~/Images/NoLock.png" : "~/Images/Lock.png", IsCustom = isCustomTemplate, Notes = notes, NotesResourceId = notesResourceId, TemplateName = templateName, TemplateNameResourceId = templateNameResourceId, TableType = tableType, ViewArea = viewArea };
                    templateList.Add(tableInfo);
                }
            }

            TableList.Value = SerializeObject(templateList);
            TableListView.DataSource = templateList;
            TableListView.DataBind();

            LoadTemplatesComplete();
        }

        /// <summary>
        /// Restores the controls and, when rows exist, picks a selection. A ViewName route value
        /// other than "NoneSpecified" opens that view at once and returns; ViewTableButtonClick
        /// then handles the timer. Otherwise the previously selected table is found by name when
        /// the tables tab is active, or the first row is clicked. The timer starts only when an
        /// interval other than Manual is selected.
        /// </summary>
        protected void LoadTemplatesComplete()
        {
            UpdateTableListButton.Visible = true;  // reloading the template is complete, so show this button again
            EnableOrDisablePromptsDuringUpdate(true);
            if (TableListView.Rows.Count <= 0)
            {
                return;
            }
            if (RouteData.Values["ViewName"] != null)
            {
                var viewName = RouteData.Values["ViewName"].ToString();
                if (viewName != "NoneSpecified" && !string.IsNullOrEmpty(viewName))
                {
                    SelectedViewName.Value = viewName;
                    ViewsButtonClicked(this, null);
                    ViewTableButtonClick(this, null);
                    return;
                }
            }

            if (IsTablesButtonSelected.Value == "true" && !string.IsNullOrEmpty(SelectedTableName.Value))
            {
                SelectItem(TableListView, "TableItemName", SelectedTableName.Value, true);
            }
            else
            {
                // select the first one
                TableListView.SelectedIndex = 0;
                TableListRowClicked(this, new GridViewRowClickedEventArgs(TableListView.Rows[0]));
            }
            if (UpdateIntervalList.SelectedItem != null)
            {
                if (UpdateIntervalList.SelectedItem.Value != Enums.UpdateInterval.Manual.ToString())
                {
                    EnableUpdateTimer(true);
                }
            }
        }

        /// <summary>
        /// Item values are the enum names; UpdateIntervalListSelectedIndexChanged turns them into
        /// milliseconds. Clearing first keeps the list from doubling if it is loaded again.
        /// </summary>
        private void LoadUpdateIntervalList()
        {
            UpdateIntervalList.Items.Clear();
            UpdateIntervalList.Items.Add(new ListItem(LocalizationHelper.Res("Manual"), Enums.UpdateInterval.Manual.ToString()));
            UpdateIntervalList.Items.Add(new ListItem(LocalizationHelper.Res("FiveSeconds"), Enums.UpdateInterval.FiveSeconds.ToString()));
            UpdateIntervalList.Items.Add(new ListItem(LocalizationHelper.Res("TenSeconds"), Enums.UpdateInterval.TenSeconds.ToString()));
            UpdateIntervalList.Items.Add(new ListItem(LocalizationHelper.Res("ThirtySeconds"), Enums.UpdateInterval.ThirtySeconds.ToString()));
            UpdateIntervalList.Items.Add(new ListItem(LocalizationHelper.Res("OneMinute"), Enums.UpdateInterval.OneMinute.ToString()));
            UpdateIntervalList.Items.Add(new ListItem(LocalizationHelper.Res("TenMinutes"), Enums.UpdateInterval.TenMinutes.ToString()));
        }

        /// <summary>
        /// Deserializes every .xml in the views folder as a ViewInfo, binds the list and copies it
        /// to ViewList in the same order. Files that deserialize to null are skipped. When the
        /// views tab is active and a view name is kept, that view is selected again.
        /// </summary>
        private void LoadViewList()
        {
            if (ViewListView == null || ViewsDirectory == null)
            {
                return;
            }
            EnableOrDisablePromptsDuringUpdate(false);
            var viewsList = new List<ViewInfo>();
            if (ViewsDirectory.Exists)
            {
                foreach (var file in ViewsDirectory.GetFiles("*.xml"))
                {
                    var xmlSerializer = new XmlSerializer(typeof(ViewInfo));
                    using (var fileStream = new FileStream(file.FullName, FileMode.Open))
                    {
                        var viewInfo = xmlSerializer.Deserialize(fileStream) as ViewInfo;
                        if (viewInfo != null)
                        {
                            viewsList.Add(viewInfo);
                        }
                    }
                }
            }
            ViewListView.DataSource = viewsList;
            ViewListView.DataBind();
            ViewList.Value = SerializeObject(viewsList);
            EnableOrDisablePromptsDuringUpdate(true);

            if (IsTablesButtonSelected.Value != "true" && !string.IsNullOrEmpty(SelectedViewName.Value))
            {
                SelectItem(ViewListView, "ViewItemName", SelectedViewName.Value, false);
            }
            ViewListUpdatePanel.Update();
        }

        /// <summary>
        /// Moves the row at oldIndex to newIndex by rebuilding the data source from the rendered
        /// rows, carrying id, name and checked state so they survive the rebind. Rows [A,B,C] with
        /// oldIndex 2 and newIndex 0 become [C,A,B].
        /// </summary>
        private void MoveDevice(int oldIndex, int newIndex)
        {
            var deviceList = DeviceList.Rows.Cast<GridViewRow>().Where(row => row != DeviceList.Rows[oldIndex]).ToList();
            deviceList.Insert(newIndex, DeviceList.Rows[oldIndex]);
            DeviceList.DataSource = deviceList.Select(device => new DeviceInfo()
            {
                DeviceId = (device.FindControl("DeviceId") as Label).Text,
                DeviceName = (device.FindControl("IsDeviceItemSelected") as CheckBox).Text,
                IsSelected = (device.FindControl("IsDeviceItemSelected") as CheckBox).Checked
            }).ToList();
            DeviceList.DataBind();
            DeviceListUpdatePanel.Update();
        }

        /// <summary>
        /// Moves the row named by SelectedDeviceIndex, highlights it at its new place and stores
        /// the new index in PreviousRowIndex and SelectedDeviceIndex so the next arrow click
        /// continues from there. With [A,B,C,D], index 1 and newIndex 2 give [A,C,B,D]. An
        /// unparsable index does nothing.
        /// </summary>
        private void MoveDevice(int newIndex)
        {
            int selectedDeviceIndex;
            if (!int.TryParse(SelectedDeviceIndex.Value, out selectedDeviceIndex))
            {
                return;
            }
            var deviceList = DeviceList.Rows.Cast<GridViewRow>().Where(row => row != DeviceList.Rows[selectedDeviceIndex]).ToList();
            deviceList.Insert(newIndex, DeviceList.Rows[selectedDeviceIndex]);
            DeviceList.DataSource = deviceList.Select(device => new DeviceInfo()
            {
                DeviceId = (device.FindControl("DeviceId") as Label).Text,
                DeviceName = (device.FindControl("IsDeviceItemSelected") as CheckBox).Text,
                IsSelected = (device.FindControl("IsDeviceItemSelected") as CheckBox).Checked
            }).ToList();
            DeviceList.DataBind();
            DeviceList.Rows[newIndex].BackColor = ColorTranslator.FromHtml("#009631");
            DeviceList.Rows[newIndex].ForeColor = Color.White;
            PreviousRowIndex.Value = newIndex.ToString(CultureInfo.InvariantCulture);
            SelectedDeviceIndex.Value = newIndex.ToString(CultureInfo.InvariantCulture);
            DeviceListUpdatePanel.Update();
        }

        /// <summary>
        /// Moves checked rows to the top, keeping their relative order and that of the rest:
        /// [A,B*,C,D*] becomes [B,D,A,C].
        /// </summary>
        private void MoveSelectedDevicesToTopOfList()
        {
            var currentIndex = 0;
            var deviceList = DeviceList.Rows.Cast<GridViewRow>().ToList();

            foreach (var selectedDevice in DeviceList.Rows.Cast<GridViewRow>().Where(device => (device.FindControl("IsDeviceItemSelected") as CheckBox).Checked).ToList())
            {
                deviceList.Remove(selectedDevice);
                deviceList.Insert(currentIndex, selectedDevice);
                currentIndex++;
            }

            DeviceList.DataSource = deviceList.Select(device => new DeviceInfo()
            {
                DeviceId = (device.FindControl("DeviceId") as Label).Text,
                DeviceName = (device.FindControl("IsDeviceItemSelected") as CheckBox).Text,
                IsSelected = (device.FindControl("IsDeviceItemSelected") as CheckBox).Checked
            }).ToList();
            DeviceList.DataBind();
            DeviceListUpdatePanel.Update();
        }

        /// <summary>
        /// Writes the selected device names down the column from the placeholder row, one per row,
        /// and tags each cell with the prefix, a colon and the device id. RowCount grows when
        /// needed: a placeholder at row 5 with three devices and six rows gives eight rows. Filling
        /// stops when all devices are placed or a cell holds other text than a placeholder or
        /// threshold.
        /// </summary>
        private void ProcessDevicePlaceholder(List<string> selectedDevices, int devicePlaceholderRow, int devicePlaceholderColumn)
        {
            var allAvailableDevices = DeserializeObject(DevicesList.Value, typeof(List<DeviceInfo>)) as List<DeviceInfo>;

            if (allAvailableDevices == null)
            {
                return;
            }

            LiveView.Sheets[0].RowCount = Math.Max(devicePlaceholderRow + selectedDevices.Count, LiveView.Sheets[0].RowCount);

            var currentDeviceCounter = 0;
            for (var rowCounter = devicePlaceholderRow; rowCounter < LiveView.Sheets[0].RowCount; rowCounter++)
            {
                var currentCell = LiveView.Sheets[0].Cells[rowCounter, devicePlaceholderColumn];

                if (currentDeviceCounter >= selectedDevices.Count || (!string.IsNullOrEmpty(currentCell.Text) && !currentCell.Text.StartsWith(ThresholdPrefix, StringComparison.CurrentCultureIgnoreCase) && !currentCell.Text.StartsWith(DeviceNamePlaceholderPrefix, StringComparison.CurrentCultureIgnoreCase)))
                {
                    break;
                }
                var matchedDevice = allAvailableDevices.FirstOrDefault(device => device.DeviceName == selectedDevices[currentDeviceCounter]);
                if (matchedDevice == null) continue;
                currentCell.Text = matchedDevice.DeviceName;
                currentCell.Tag = string.Format("{0}:{1}", DeviceNamePlaceholderPrefix, matchedDevice.DeviceId);
                currentDeviceCounter++;
            }
        }

        /// <summary>
        /// Registers a value location for each row below the placeholder, up to one per selected
        /// device, while cells are empty, thresholds or the same placeholder text. The topic comes
        /// from the placeholder: "&lt;&lt; ~Level:17 &gt;&gt;" gives "17". Single-device tables use
        /// the first selected device for every row; multi-device rows take the device id from the
        /// row's device cell and are skipped without one.
        /// </summary>
        private void ProcessTagPlaceholder(List<string> selectedDevices, int tagPlaceholderRow, int tagPlaceholderColumn, Cell currentCell, string cellText, TableInfo tableInfo)
        {
            //template tag placeholder example: <~ tagId:1 >
            var allAvailableDevices = DeserializeObject(DevicesList.Value, typeof(List<DeviceInfo>)) as List<DeviceInfo>;

            if (allAvailableDevices == null)
            {
                return;
            }

            var firstMatchedDevice = allAvailableDevices.FirstOrDefault(device => device.DeviceName == selectedDevices[0]);

            if (firstMatchedDevice == null)
            {
                return;
            }

            // Read before the cell is blanked, since currentCell is this same cell and the
            // comparison below needs the original text.
            var templateValue = LiveView.Sheets[0].Cells[tagPlaceholderRow, tagPlaceholderColumn].Text;
            currentCell.Text = "";

            var tagInfo = cellText.TrimStart("<~ ".ToCharArray()).TrimEnd(" >".ToCharArray()).Split(new[] { ':' });

            if (tagInfo.Length > 1)
            {
                var signature = tagInfo[1];

                //the tag id is in for some devices --so start at the current row and create an addressable location for each device
                for (var tagPlaceholderCounter = tagPlaceholderRow; tagPlaceholderCounter - tagPlaceholderRow < selectedDevices.Count && tagPlaceholderCounter < LiveView.Sheets[0].RowCount; tagPlaceholderCounter++)
                {
                    var otherCell = LiveView.Sheets[0].Cells[tagPlaceholderCounter, tagPlaceholderColumn];

                    if (!string.IsNullOrEmpty(otherCell.Text) && !otherCell.Text.StartsWith(ThresholdPrefix, StringComparison.CurrentCultureIgnoreCase) && otherCell.Text != templateValue)
                    {
                        break;
                    }

                    if (tableInfo.TableType == Enums.TableType.SingleDevice)
                    {
                        tableInfo.TagPlaceholders.Add(new TagPlaceholderInfo { Column = tagPlaceholderColumn, Row = tagPlaceholderCounter, DeviceSignature = firstMatchedDevice.DeviceId, TopicSignature = signature });
                    }
                    else
                    {
                        var deviceId = FindCorrespondingDeviceIdInCell(tagPlaceholderCounter);

                        if (deviceId == "-1")
                        {
                            continue; //the tags for this row will not be added to the spread control since all columns were hidden in this row
                        }

                        tableInfo.TagPlaceholders.Add(new TagPlaceholderInfo { Column = tagPlaceholderColumn, Row = tagPlaceholderCounter, DeviceSignature = deviceId, TopicSignature = signature });
                    }
                }
            }
        }

        /// <summary>
        /// Copies endpoint settings into the DataProvider hidden fields, defaulting to the handler
        /// path, port 23102 and "localhost". The clean-up timer interval changes only when
        /// CleanUpInterval parses. With no app settings at all, nothing is written.
        /// </summary>
        private void ReadConfigurationSettings()
        {
            var dataProviderEndpointName = "CoreServiceHost/Data/RequestHandler";

            var appSettings = WebConfigurationManager.AppSettings;

            if (appSettings.Count <= 0)
            {
                return;
            }

            int cleanUpInterval;
            var cleanUpIntervalString = appSettings["CleanUpInterval"];
            if (cleanUpIntervalString != null && int.TryParse(cleanUpIntervalString, out cleanUpInterval))
            {
                CleanUpTimer.Interval = cleanUpInterval;
            }

            var dataProviderHandler = appSettings["DataProviderHandler"];
            if (dataProviderHandler != null)
            {
                dataProviderEndpointName = dataProviderHandler;
            }

            DataProviderHandler.Value = dataProviderEndpointName;

            ushort dataProviderPort;
            var dataProviderPortString = appSettings["DataProviderPort"];
            if (dataProviderPortString != null && ushort.TryParse(dataProviderPortString, out dataProviderPort))
            {
                DataProviderPort.Value = dataProviderPortString;
            }
            else
            {
                DataProviderPort.Value = "23102";
            }

            var dataProviderServer = appSettings["DataProviderServer"];

            DataProviderServer.Value = dataProviderServer ?? "localhost";
        }

        /// <summary>
        /// Scans the sheet row by row and rewrites each cell by its text; RowCount is read on every
        /// pass, so rows added by ProcessDevicePlaceholder are scanned too. Device-name
        /// placeholders must be tested before the general "&lt;&lt; ~" case because they start with
        /// the same characters.
        /// </summary>
        private void ReplacePlaceholdersAndLoadCells(TableInfo tableInfo, List<string> selectedDevices)
        {
            if (tableInfo == null || selectedDevices == null)
            {
                return;
            }

            for (var rowCounter = 0; rowCounter < LiveView.Sheets[0].RowCount; rowCounter++)
            {
                for (var columnCounter = 0; columnCounter < LiveView.Sheets[0].ColumnCount; columnCounter++)
                {
                    var currentCell = LiveView.Sheets[0].Cells[rowCounter, columnCounter];

                    var cellText = currentCell.Text.Trim();

                    if (cellText.StartsWith(DeviceNamePlaceholderPrefix, StringComparison.InvariantCultureIgnoreCase))
                    {
                        ProcessDevicePlaceholder(selectedDevices, rowCounter, columnCounter);
                        continue;
                    }

                    if (cellText.StartsWith("<< ~", StringComparison.CurrentCultureIgnoreCase))
                    {
                        ProcessTagPlaceholder(selectedDevices, rowCounter, columnCounter, currentCell, cellText, tableInfo);
                        continue;
                    }

                    if (cellText.StartsWith(ThresholdPrefix, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Thresholds were already read from the template file by
                        // GetTagsAndThresholds, so the marker text is only removed here.
                        currentCell.Text = "";
                        continue;
                    }

                    // Any other "<< … >>" text without '~' is a resource id: "<< Title >>" is
                    // looked up as "Title". The trims remove character sets, so '<', '>' and
                    // spaces at either end of the id go too.
                    if (cellText.StartsWith("<< ", StringComparison.CurrentCultureIgnoreCase) && !cellText.Contains("~"))
                    {
                        var resourceId = cellText.TrimEnd(" >>".ToCharArray());
                        resourceId = resourceId.TrimStart("<< ".ToCharArray());
                        currentCell.Text = LocalizationHelper.Res(resourceId);
                        continue;
                    }

                    if (!string.IsNullOrEmpty(currentCell.Text))
                    {
                        currentCell.Text = cellText;
                        currentCell.Value = currentCell.Value; //set the current cell value to bypass type conversion, since the cell may not have the type that it should by design
                    }
                }
            }
        }

        /// <summary>
        /// Submits a real-time request for the streams of the displayed table, with UseCache true
        /// and RefreshImmediately set. The refresh seconds use integer division of
        /// UpdateTimer.Interval: 5000 gives 5, 600000 gives 600, and Manual's 1000 gives 1. The
        /// claim check is stored in ClaimCheck even when null, which serializes as "null" and reads
        /// back as no claim check.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "This is an event log message. It should not be translated.", MessageId = "System.Diagnostics.EventLog.WriteEntry(System.String,System.String,System.Diagnostics.EventLogEntryType)")]
        private ClaimCheck RequestRealTimeData()
        {
            var hostedService = GetConfiguredHostedService();
            var viewedTable = DeserializeObject(ViewedTableInfo.Value, typeof(TableInfo)) as TableInfo;
            if (hostedService == null || viewedTable == null)
            {
                _loggerClient.LogDebug(null, hostedService == null ? "Request Real Time Data - Hosted Service is null" : "Request Real Time Data - Table Info is null");
                return null;
            }

            using (var serviceClientHost = new CommunicationClientHost<IRequest>(hostedService))
            {
                var refreshIntervalSeconds = UpdateTimer.Interval / 1000;
                var dataRequest = new RealTimeDataRequest { RefreshImmediately = true, RefreshIntervalSeconds = refreshIntervalSeconds, Streams = viewedTable.GetStreams() };

                var parameters = new object[] { dataRequest };
                var parameterTypes = new[] { typeof(RealTimeDataRequest), typeof(StreamIdentifier), typeof(List<StreamIdentifier>) };

                var bodyWriter = new ResultBodyWriter(new PayloadXml().Serialize(parameters, parameterTypes));

                using (var requestMessage = Message.CreateMessage(MessageVersion.Soap11, "SubmitRequest", bodyWriter))
                {
                    var header = MessageHeader.CreateHeader("Provider", string.Empty, new Guid(RealTimeProviderId));
                    var useCacheHeader = MessageHeader.CreateHeader("UseCache", string.Empty, true);
                    requestMessage.Headers.Add(header);
                    requestMessage.Headers.Add(useCacheHeader);

                    ClaimCheck claimCheck;
                    try
                    {
                        claimCheck = serviceClientHost.Channel.SubmitRequest(requestMessage);
                    }
                    catch (EndpointNotFoundException)
                    {
                        claimCheck = null;
                    }

                    ClaimCheck.Value = SerializeObject(claimCheck);
                    return claimCheck;
                }
            }
        }

        /// <summary>
        /// Saves the checked devices, joined with ';' in grid order, and the displayed table's file
        /// name under the given view name, then reloads the view list. Nothing is written when no
        /// table is displayed, the views folder is unknown or the name fails IsFileNameValid.
        /// </summary>
        private void SaveView(string viewName)
        {
            var info = DeserializeObject(ViewedTableInfo.Value, typeof(TableInfo)) as TableInfo;
            if (info == null || ViewsDirectory == null || !IsFileNameValid(viewName))
            {
                return;
            }

            var selectedDevices = GetSelectedDevices();
            var currentView = new ViewInfo
            {
                SelectedDevices = selectedDevices.JoinStrings(";"),
                TemplateFileName = info.FileName,
                ViewName = viewName
            };

            // FileMode.Create overwrites a view with the same name. The stored template field is
            // the table's FileName.
            using (var fileStream = new FileStream(Path.Combine(ViewsDirectory.ToString(), currentView.ViewName + ".xml"), FileMode.Create))
            {
                var serializer = new XmlSerializer(currentView.GetType());

                serializer.Serialize(fileStream, currentView);
            }
            LoadViewList();
        }

        /// <summary>
        /// Checks each named device and moves it to the next top position in the order given. Names
        /// not in the grid are skipped without using a position: "B;X;D" over [A,B,C,D] gives
        /// [B,D,A,C]. The box is checked before MoveDevice so the rebind keeps it checked; with
        /// duplicate names the first matching row is used.
        /// </summary>
        private void SelectDevicesAndMoveToTop(string selectedDevices)
        {
            if (string.IsNullOrEmpty(selectedDevices))
            {
                return;
            }

            var currentIndex = 0;
            var selectedDevicesList = selectedDevices.Split(';');
            foreach (var selectedDevice in selectedDevicesList)
            {
                var deviceRow = DeviceList.Rows.Cast<GridViewRow>().FirstOrDefault(row => (row.FindControl("IsDeviceItemSelected") as CheckBox).Text == selectedDevice);
                if (deviceRow == null) continue;
                var deviceItemSelected = deviceRow.FindControl("IsDeviceItemSelected") as CheckBox;
                if (deviceItemSelected != null)
                {
                    deviceItemSelected.Checked = true;
                }
                MoveDevice(deviceRow.RowIndex, currentIndex);
                currentIndex++;
            }
        }

        /// <summary>
        /// Finds the first row whose Label named columnName shows exactly itemToFind and runs the
        /// matching row-click handler for it, as if the user had clicked. No match leaves the
        /// selection unchanged.
        /// </summary>
        private void SelectItem(CustomClickableGridView gridView, string columnName, string itemToFind, bool isTableList)
        {
            var itemRow = gridView.Rows.Cast<GridViewRow>().Select(row => new { itemRow = row, itemName = row.FindControl(columnName) as Label })
                .Where(e => e.itemName != null && e.itemName.Text == itemToFind).Select(e => e.itemRow)
                .FirstOrDefault();

            if (itemRow == null) return;
            if (isTableList)
            {
                TableListRowClicked(this, new GridViewRowClickedEventArgs(itemRow));
            }
            else
            {
                ViewListRowClicked(this, new GridViewRowClickedEventArgs(itemRow));
            }
        }

        /// <summary>
        /// Restores every table row to the unselected colours and the dark lock icon, since the
        /// selected row shows a white lock icon.
        /// </summary>
        private void SetAllTableRowsBackgroundToWhite()
        {
            foreach (var tableRow in TableListView.Rows.Cast<GridViewRow>())
            {
                tableRow.BackColor = ColorTranslator.FromHtml("#FFFFFF");
                tableRow.ForeColor = ColorTranslator.FromHtml("#696969");
                var tableListImage = tableRow.FindControl("ItemImage") as System.Web.UI.WebControls.Image;
                var customTableCheckBox = tableRow.FindControl("IsItemCustom") as CheckBox;

                if (tableListImage != null && customTableCheckBox != null)
                {
                    tableListImage.ImageUrl = customTableCheckBox.Checked ? "~/Images/NoLock.png" : "~/Images/Lock.png";
                }
            }
        }

        private void SetAllViewRowsBackgroundToWhite()
        {
            foreach (var viewRow in ViewListView.Rows.Cast<GridViewRow>())
            {
                viewRow.BackColor = ColorTranslator.FromHtml("#FFFFFF");
                viewRow.ForeColor = ColorTranslator.FromHtml("#696969");
            }
        }

        /// <summary>
        /// Locks every cell of sheet 0 from row 0, column 0 to the last cell.
        /// </summary>
        private void SetTableCellLock()
        {
            if (LiveView == null)
            {
                return;
            }
            if (LiveView.Sheets.Count > 0)
            {
                LiveView.Sheets[0].Cells[0, 0, LiveView.Sheets[0].RowCount - 1, LiveView.Sheets[0].ColumnCount - 1].Locked = true;
            }
        }

        /// <summary>
        /// Hides rows and columns outside a range such as "B3:F20": rows 0–1 and from 20 on, column
        /// A and from G on, with default headers. Text without a colon changes nothing.
        /// </summary>
        private void SetViewArea(string viewArea)
        {
            if (viewArea == null || string.IsNullOrEmpty(viewArea))
            {
                return;
            }

            var rangeElements = viewArea.Split(new[] { ':' });

            if (rangeElements.Length > 1)
            {
                var topCellRowIndex = GetRowIndex(rangeElements[0]);
                var topCellColumnIndex = GetColumnIndex(LiveView.Sheets[0], GetColumnLetters(rangeElements[0]));
                var bottomCellRowIndex = GetRowIndex(rangeElements[1]);
                var bottomCellColumnIndex = GetColumnIndex(LiveView.Sheets[0], GetColumnLetters(rangeElements[1]));

                if (topCellRowIndex > 0)
                {
                    LiveView.Sheets[0].Rows[0, topCellRowIndex - 1].Visible = false;
                }

                if (bottomCellRowIndex + 1 < LiveView.Sheets[0].RowCount)
                {
                    LiveView.Sheets[0].Rows[bottomCellRowIndex + 1, LiveView.Sheets[0].RowCount - 1].Visible = false;
                }

                if (topCellColumnIndex > 0)
                {
                    LiveView.Sheets[0].Columns[0, topCellColumnIndex - 1].Visible = false;
                }

                if (bottomCellColumnIndex + 1 < LiveView.Sheets[0].ColumnCount)
                {
                    LiveView.Sheets[0].Columns[bottomCellColumnIndex + 1, LiveView.Sheets[0].ColumnCount - 1].Visible = false;
                }
            }
        }

        /// <summary>
        /// Fetches the latest results and writes each tag placeholder's value into its cell, using
        /// the first value whose device and topic signatures both match. A null report or a Failed
        /// state is only logged; an empty result also shows the "data not ready" message. A
        /// placeholder outside the current sheet reloads the whole table and ends this update. Only
        /// AccessViolationException is caught and logged.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Diagnostics.EventLog.WriteEntry(System.String,System.String,System.Diagnostics.EventLogEntryType)")]
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "The string of asterisks for NaN values is not localizeable.", MessageId = "FarPoint.Web.Spread.Cell.set_Text(System.String)")]
        private void UpdateTopicValues()
        {
            try
            {
                var tableInfo = DeserializeObject(ViewedTableInfo.Value, typeof(TableInfo)) as TableInfo;

                if (tableInfo == null)
                {
                    _loggerClient.LogDebug(null, "Update Topic Values - Table Info is null after deserializing the viewed table info");
                    return;
                }

                var resultReport = GetResults();

                if (resultReport == null || resultReport.CurrentState == RequestState.Failed || string.IsNullOrEmpty(resultReport.ImmediateResult))
                {
                    if (resultReport == null)
                        _loggerClient.LogDebug(null, "Update Topic Values - Get Results returned null");
                    else if (resultReport.CurrentState == RequestState.Failed)
                        _loggerClient.LogDebug(null, "Update Topic Values - Get Results current state was 'Failed'");
                    else
                    {
                        _loggerClient.LogDebug(null, "Update Topic Values - Get Results returned an empty results set");
                        DataNotReadyMessage.Visible = true;
                    }
                    return;
                }

                DataNotReadyMessage.Visible = false;

                var realTimeData = new PayloadXml().Deserialize
                    (resultReport.ImmediateResult, typeof(RealTimeData), new[]
                    {
                        typeof(RealTimeValue),
                        typeof(IEnumerable<RealTimeValue>),
                        typeof(List<RealTimeValue>),
                        typeof(Timestamp),
                        typeof(IComparable<Timestamp>),
                        typeof(DataQuality),
                        typeof(DataErrorCode)
                    }) as RealTimeData;

                foreach (var tagPlaceholder in tableInfo.TagPlaceholders)
                {
                    var tagData = realTimeData.FirstOrDefault(value => value.DeviceSignature == tagPlaceholder.DeviceSignature && value.TopicSignature == tagPlaceholder.TopicSignature);
                    if (tagData != null)
                    {
                        if (LiveView.Sheets[0].RowCount <= tagPlaceholder.Row || LiveView.Sheets[0].ColumnCount <= tagPlaceholder.Column)
                        {
                            ViewTableButtonClick(this, null);
                            return;
                        }

                        if (double.IsNaN(tagData.Value))
                        {
                            LiveView.Sheets[0].Cells[tagPlaceholder.Row, tagPlaceholder.Column].Text = "*****";
                            LiveView.Sheets[0].Cells[tagPlaceholder.Row, tagPlaceholder.Column].Value = "*****";
                        }
                        else
                        {
                            var generalCellType = LiveView.Sheets[0].Cells[tagPlaceholder.Row, tagPlaceholder.Column].Formatter as GeneralCellType;

                            // A formatter with a format other than General, "N", empty or one
                            // containing '#' is treated as a date: the value is seconds after the
                            // Unix epoch in UTC, so 3600 shows one hour past it. Values below 1.0
                            // show asterisks instead.
                            if (generalCellType != null && generalCellType.FormatString != "General" && !string.IsNullOrEmpty(generalCellType.FormatString) && generalCellType.FormatString != "N" && !generalCellType.FormatString.Contains("#"))
                            {
                                var startOfEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

                                if (tagData.Value < 1.0)
                                {
                                    LiveView.Sheets[0].Cells[tagPlaceholder.Row, tagPlaceholder.Column].Text = "*****";
                                    LiveView.Sheets[0].Cells[tagPlaceholder.Row, tagPlaceholder.Column].Value = "*****";
                                }
                                else
                                {
                                    LiveView.Sheets[0].Cells[tagPlaceholder.Row, tagPlaceholder.Column].Value = startOfEpoch + TimeSpan.FromSeconds(tagData.Value);
                                }
                            }
                            else
                            {
                                LiveView.Sheets[0].Cells[tagPlaceholder.Row, tagPlaceholder.Column].Value = tagData.Value;
                            }
                        }
                    }
                }

                if (tableInfo.Thresholds.Count == 0)
                {
                    return;
                }

                // Recolours each numeric cell in each threshold range, skipping cells outside the
                // sheet or without a double value. With Min 16 and Max 19, 15 gets the minimum
                // colour, 20 the maximum colour, and 16 to 19 get the template colour saved under
                // "row_column".
                foreach (var currentThreshold in tableInfo.Thresholds)
                {
                    var cellRange = currentThreshold.GetRange();

                    for (var columnIndex = cellRange.Column; columnIndex < (cellRange.Column + cellRange.ColumnCount); columnIndex++)
                    {
                        if (columnIndex >= LiveView.Sheets[0].ColumnCount)
                        {
                            break;
                        }

                        for (var rowIndex = cellRange.Row; rowIndex < (cellRange.Row + cellRange.RowCount); rowIndex++)
                        {
                            if (rowIndex >= LiveView.Sheets[0].RowCount)
                            {
                                break;
                            }

                            var currentCell = LiveView.Sheets[0].Cells[rowIndex, columnIndex];

                            if (currentCell.Value == null || (currentCell.Value as double?) == null)
                            {
                                continue;
                            }

                            if ((double)currentCell.Value < currentThreshold.MinimumValue)
                            {
                                currentCell.ForeColor = currentThreshold.MinimumValueColor;
                                continue;
                            }

                            if ((double)currentCell.Value > currentThreshold.MaximumValue)
                            {
                                currentCell.ForeColor = currentThreshold.MaximumValueColor;
                                continue;
                            }
                            var regularColors = currentThreshold.GetRegularColors();

                            var cellKey = string.Format("{0}_{1}", rowIndex, columnIndex);

                            if (regularColors.ContainsKey(cellKey))
                            {
                                currentCell.ForeColor = regularColors[cellKey];
                            }
                        }
                    }
                }
            }
            catch (AccessViolationException accessViolationException)
            {
                _loggerClient.LogError(null, "{0} {1}", accessViolationException.Message, accessViolationException.StackTrace);
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Each tick is a partial postback that re-renders TableOptionsUpdatePanel.
        /// </summary>
        protected void KeepAliveTimerTick(object sender, EventArgs e)
        {
            TableOptionsUpdatePanel.Update();
        }
        
        /// <summary>
        /// Moves the marked device one row down, clamped to the last row: with five rows, index 4
        /// stays at 4.
        /// </summary>
        protected void MoveDeviceDown(object sender, EventArgs e)
        {
            int selectedDeviceIndex;
            if (!int.TryParse(SelectedDeviceIndex.Value, out selectedDeviceIndex))
            {
                return;
            }
            MoveDevice(Math.Min(DeviceList.Rows.Count - 1, selectedDeviceIndex + 1));
        }

        /// <summary>
        /// Moves the marked device to the last row.
        /// </summary>
        protected void MoveDeviceToBottom(object sender, EventArgs e)
        {
            MoveDevice(DeviceList.Rows.Count - 1);
        }

        /// <summary>
        /// Moves the marked device to the first row.
        /// </summary>
        protected void MoveDeviceToTop(object sender, EventArgs e)
        {
            MoveDevice(0);
        }

        /// <summary>
        /// Moves the marked device one row up, clamped at row 0.
        /// </summary>
        protected void MoveDeviceUp(object sender, EventArgs e)
        {
            int selectedDeviceIndex;
            if (!int.TryParse(SelectedDeviceIndex.Value, out selectedDeviceIndex))
            {
                return;
            }
            MoveDevice(Math.Max(0, selectedDeviceIndex - 1));
        }

        /// <summary>
        /// Checks every device row that has a checkbox.
        /// </summary>
        protected void SelectAllDevicesClick(object sender, EventArgs e)
        {
            if (DeviceList == null)
            {
                return;
            }
            foreach (var deviceNameItem in from GridViewRow deviceRow in DeviceList.Rows select deviceRow.FindControl("IsDeviceItemSelected") as CheckBox into deviceNameItem where deviceNameItem != null select deviceNameItem)
            {
                deviceNameItem.Checked = true;
            }
        }

        /// <summary>
        /// The client window height comes back as text and is parsed in the current culture; 800
        /// gives a 280px device panel.
        /// </summary>
        protected void SetDevicesCtrlSize(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(ClientWindowHeight.Value))
            {
                return;
            }
            DeviceListPanel.Style.Add("height", string.Format("{0}px", Convert.ToDouble(ClientWindowHeight.Value) * 0.35)); // Device Panel needs to be 35% of the window height
        }

        /// <summary>
        /// Sizes the spreadsheet from the client window. Height is window height minus 140. Width
        /// is window width minus splitter distance and 47, and 345 less when notes show: 1400 wide
        /// with splitter 300 gives 1053px, or 708px with notes. With no displayed table both are
        /// 0px. The notes box matches the spreadsheet height, and its text box is 27px shorter.
        /// </summary>
        protected void SetSpreadCtrlSize(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(ClientWindowHeight.Value))
            {
                return;
            }

            if (string.IsNullOrEmpty(ViewedTable.Value))
            {
                LiveView.Style.Add("height", "0px");
                LiveView.Style.Add("width", "0px");
            }
            else
            {
                LiveView.Style.Add("height", string.Format("{0}px", Convert.ToDouble(ClientWindowHeight.Value) - 140));
                var widthAdjustment = IsNotesVisible.Value == "true" ? Convert.ToDouble(ClientWindowWidth.Value) - (C1Splitter1.SplitterDistance + 47) - 345 : Convert.ToDouble(ClientWindowWidth.Value) - (C1Splitter1.SplitterDistance + 47);
                LiveView.Style.Add("width", string.Format("{0}px", widthAdjustment));
            }
            if (IsNotesVisible.Value == "true")
            {
                NotesContainer.Visible = true;
                var notesHeight = Convert.ToDouble(LiveView.Style["height"].Replace("px", ""));
                NotesContainer.Style.Add("height", string.Format("{0}px", notesHeight));
                NotesPrompt.Style.Add("height", string.Format("{0}px", notesHeight - 27));

            }
            else
            {
                NotesContainer.Visible = false;
                NotesContainer.Style.Add("height", string.Format("{0}px", 0));
            }
            LiveView.CommandBar.Visible = false;
        }

        /// <summary>
        /// Sets the table list height from the client window; 800 gives 280px.
        /// </summary>
        protected void SetTableListCtrlSize(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(ClientWindowHeight.Value))
            {
                return;
            }
            TableListPanel.Style.Add("height", string.Format("{0}px", Convert.ToDouble(ClientWindowHeight.Value) * 0.35)); // Table Panel needs to be 35% of the window height
        }

        /// <summary>
        /// Sets the view list height from the client window; 800 gives 280px.
        /// </summary>
        protected void SetViewListCtrlSize(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(ClientWindowHeight.Value))
            {
                return;
            }
            ViewListPanel.Style.Add("height", string.Format("{0}px", Convert.ToDouble(ClientWindowHeight.Value) * 0.35)); // List Panel needs to be 35% of the window height
        }

        /// <summary>
        /// Uses the row index as an index into TableList, which matches the grid's binding order.
        /// The chosen TableInfo goes to SelectedTableInfo, and file name, display name and
        /// single-device flag go to their hidden fields. Only the chosen row is highlighted, with a
        /// white lock icon for built-in tables. The label, edit prompts and device list are then
        /// refreshed for the new table.
        /// </summary>
        protected void TableListRowClicked(object sender, GridViewRowClickedEventArgs args)
        {
            if (args == null || args.Row == null)
            {
                return;
            }
            var selectedRowIndex = args.Row.RowIndex;

            var tableList = DeserializeObject(TableList.Value, typeof(List<TableInfo>)) as List<TableInfo>;
            if (tableList == null || tableList.Count == 0 || (selectedRowIndex > tableList.Count))
            {
                return;
            }

            SelectedTableIndex.Value = selectedRowIndex.ToString(CultureInfo.InvariantCulture);
            var selectedTableInfo = tableList[selectedRowIndex];
            SelectedTableInfo.Value = SerializeObject(selectedTableInfo);

            SetAllTableRowsBackgroundToWhite();
            args.Row.BackColor = ColorTranslator.FromHtml("#009631");
            args.Row.ForeColor = ColorTranslator.FromHtml("White");
            var tableListImage = args.Row.FindControl("ItemImage") as System.Web.UI.WebControls.Image;
            var customTableCheckBox = args.Row.FindControl("IsItemCustom") as CheckBox;

            if (tableListImage != null && customTableCheckBox != null)
            {
                tableListImage.ImageUrl = customTableCheckBox.Checked ? "~/Images/NoLock.png" : "~/Images/Lock_White.png";
            }

            SelectedTableFileName.Value = selectedTableInfo.FileName;
            SelectedTableName.Value = selectedTableInfo.TemplateName;
            IsSingleDeviceTable.Value = selectedTableInfo.TableType == Enums.TableType.SingleDevice ? "true" : "false";
            FileName.Value = selectedTableInfo.FileName;
            LoadDeviceLabel();
            EnableOrDisableEditPrompts(selectedTableInfo);
            LoadDeviceList();
            TableListUpdatePanel.Update();
        }

        /// <summary>
        /// Expects the name label as the second control of the second cell and wires it to the
        /// client SaveRowIndex with the row's index.
        /// </summary>
        protected void TableListRowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e == null || e.Row == null)
            {
                return;
            }

            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                var tableItemName = e.Row.Cells[1].Controls[1] as Label;
                if (tableItemName != null)
                {
                    tableItemName.Attributes.Add("onclick", "javascript:SaveRowIndex(" + e.Row.RowIndex + ")");
                }

                e.Row.Attributes.Add("style", "cursor: default");
            }
        }

        /// <summary>
        /// Switches the tab styling to tables and hides the delete-view button; reselecting the
        /// remembered table by name reloads its device list.
        /// </summary>
        protected void TablesButtonClicked(object sender, EventArgs e)
        {
            IsTablesButtonSelected.Value = "true";
            TablesButtonPanel.CssClass = "tablesPanelSelected";
            TablesButton.CssClass = "tabsButtonSelected";

            ViewsButtonPanel.CssClass = "tablesPanel";
            ViewsButton.CssClass = "tabsButton";
            TablesButton.ForeColor = Color.White;
            ViewsButton.ForeColor = ColorTranslator.FromHtml("#63656B");
            DeleteViewButton.Visible = false;
            UpdateTableListUpdatePanel.Update();

            if (!string.IsNullOrEmpty(SelectedTableName.Value))
            {
                SelectItem(TableListView, "TableItemName", SelectedTableName.Value, true);
            }

            TableListPanel.Visible = true;
            ViewListPanel.Visible = false;
            TableListUpdatePanel.Update();
            ViewListUpdatePanel.Update();
        }

        /// <summary>
        /// Clears every device checkbox; ViewListRowClicked calls this before reloading devices so
        /// old checks are not carried into the saved view's selection.
        /// </summary>
        protected void UnselectAllDevicesClick(object sender, EventArgs e)
        {
            if (DeviceList == null)
            {
                return;
            }
            foreach (var deviceNameItem in from GridViewRow deviceRow in DeviceList.Rows select deviceRow.FindControl("IsDeviceItemSelected") as CheckBox into deviceNameItem where deviceNameItem != null select deviceNameItem)
            {
                deviceNameItem.Checked = false;
            }
        }

        /// <summary>
        /// Passes useCache false so the provider is asked for a fresh device list.
        /// </summary>
        protected void UpdateDeviceListClick(object sender, EventArgs e)
        {
            LoadDeviceList(false);
        }

        /// <summary>
        /// Cancels the running request first, so the next GetResults submits one whose refresh
        /// seconds match the new interval. Interval is set before EnableUpdateTimer(true) because
        /// that runs an update at once, and RequestRealTimeData reads it. Manual sets 1000 ms,
        /// stops the timer and shows Update Now; an unknown value only hides the button.
        /// </summary>
        protected void UpdateIntervalListSelectedIndexChanged(object sender, EventArgs e)
        {
            CancelRequest();
            UpdateNowButton.Visible = false;
            if (UpdateIntervalList.SelectedItem.Value == Enums.UpdateInterval.Manual.ToString())
            {
                UpdateNowButton.Visible = true;
                UpdateTimer.Interval = 1000;
                EnableUpdateTimer(false);
            }
            else if (UpdateIntervalList.SelectedItem.Value == Enums.UpdateInterval.FiveSeconds.ToString())
            {
                UpdateTimer.Interval = 5000;
                EnableUpdateTimer(true);
            }
            else if (UpdateIntervalList.SelectedItem.Value == Enums.UpdateInterval.TenSeconds.ToString())
            {
                UpdateTimer.Interval = 10000;
                EnableUpdateTimer(true);
            }
            else if (UpdateIntervalList.SelectedItem.Value == Enums.UpdateInterval.ThirtySeconds.ToString())
            {
                UpdateTimer.Interval = 30000;
                EnableUpdateTimer(true);
            }
            else if (UpdateIntervalList.SelectedItem.Value == Enums.UpdateInterval.OneMinute.ToString())
            {
                UpdateTimer.Interval = 60000;
                EnableUpdateTimer(true);
            }
            else if (UpdateIntervalList.SelectedItem.Value == Enums.UpdateInterval.TenMinutes.ToString())
            {
                UpdateTimer.Interval = 600000;
                EnableUpdateTimer(true);
            }
        }

        /// <summary>
        /// Runs one update right away through the same path as a timer tick.
        /// </summary>
        protected void UpdateNowButtonClick(object sender, EventArgs e)
        {
            UpdateTimerTick(this, null);
        }

        /// <summary>
        /// Reloads whichever list belongs to the active tab.
        /// </summary>
        protected void UpdateTableOrViewListClick(object sender, EventArgs e)
        {
            if (IsTablesButtonSelected.Value == "true")
            {
                LoadTemplateList();
            }
            else
            {
                LoadViewList();
            }
        }

        /// <summary>
        /// Turns the timer off during the update and restores its earlier state afterwards, so a
        /// manual update does not start the timer. LastUpdateTime is written in the current
        /// thread's culture.
        /// </summary>
        public void UpdateTimerTick(object sender, EventArgs e)
        {
            var isEnabled = UpdateTimer.Enabled;
            UpdateTimer.Enabled = false;
            UpdateTimerUpdatePanel.Update();
            UpdateTopicValues();
            LastUpdateTime.Text = DateTime.Now.ToString(System.Threading.Thread.CurrentThread.CurrentCulture);
            UpdateIntervalSettingsUpdatePanel.Update();
            if (isEnabled)
            {
                UpdateTimer.Enabled = true;
                UpdateTimerUpdatePanel.Update();
            }
        }

        /// <summary>
        /// Uses the row index as an index into ViewList and finds the view's template by file name
        /// in TableList. When that template is gone, SelectedTableInfo is emptied so
        /// ViewTableButtonClick treats the selection as invalid. Devices are unchecked before the
        /// reload so no earlier checks carry over. The saved devices are then checked and moved to
        /// the top in their stored order.
        /// </summary>
        protected void ViewListRowClicked(object sender, GridViewRowClickedEventArgs args)
        {
            if (args == null || args.Row == null)
            {
                return;
            }
            var selectedRowIndex = args.Row.RowIndex;
            SelectedViewIndex.Value = selectedRowIndex.ToString(CultureInfo.InvariantCulture);

            var viewList = DeserializeObject(ViewList.Value, typeof(List<ViewInfo>)) as List<ViewInfo>;
            var templateList = DeserializeObject(TableList.Value, typeof(List<TableInfo>)) as List<TableInfo>;

            if (viewList == null || templateList == null || viewList.Count == 0 || (selectedRowIndex > viewList.Count))
            {
                return;
            }

            SetAllViewRowsBackgroundToWhite();
            args.Row.BackColor = ColorTranslator.FromHtml("#009631");
            args.Row.ForeColor = ColorTranslator.FromHtml("White");

            var selectedViewInfo = viewList[selectedRowIndex];

            if (selectedViewInfo == null)
            {
                return;
            }
            SelectedTableFileName.Value = selectedViewInfo.TemplateFileName;

            var selectedTableInfo = templateList.FirstOrDefault(table => table.FileName == selectedViewInfo.TemplateFileName);

            if (selectedTableInfo == null)
            {
                SelectedTableInfo.Value = "";
                return;
            }

            FileName.Value = selectedTableInfo.FileName;
            IsSingleDeviceTable.Value = selectedTableInfo.TableType == Enums.TableType.SingleDevice ? "true" : "false";
            SelectedTableInfo.Value = SerializeObject(selectedTableInfo);
            SelectedViewName.Value = selectedViewInfo.ViewName;
            UnselectAllDevicesClick(this, null);
            LoadDeviceLabel();
            EnableOrDisableEditPrompts(selectedTableInfo);
            LoadDeviceList();
            SelectDevicesAndMoveToTop(selectedViewInfo.SelectedDevices);
            ViewListUpdatePanel.Update();
        }

        /// <summary>
        /// Expects the view name label as the second control of the first cell and wires it to the
        /// client SaveRowIndex with the row's index.
        /// </summary>
        protected void ViewListRowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e == null || e.Row == null)
            {
                return;
            }

            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                var viewItemName = e.Row.Cells[0].Controls[1] as Label;
                if (viewItemName != null)
                {
                    viewItemName.Attributes.Add("onclick", "javascript:SaveRowIndex(" + e.Row.RowIndex + ")");
                }

                e.Row.Attributes.Add("style", "cursor: default");
            }
        }

        /// <summary>
        /// Switches the tab styling to views, shows the delete-view button and reloads the view
        /// list each time, reselecting the remembered view by name.
        /// </summary>
        protected void ViewsButtonClicked(object sender, EventArgs e)
        {
            IsTablesButtonSelected.Value = "false";
            TablesButtonPanel.CssClass = "tablesPanel";
            TablesButton.CssClass = "tabsButton";
            ViewsButtonPanel.CssClass = "tablesPanelSelected";
            ViewsButton.CssClass = "tabsButtonSelected";
            TablesButton.ForeColor = ColorTranslator.FromHtml("#63656B");
            ViewsButton.ForeColor = Color.White;
            DeleteViewButton.Visible = true;
            UpdateTableListUpdatePanel.Update();
            LoadViewList();

            if (!string.IsNullOrEmpty(SelectedViewName.Value))
            {
                SelectItem(ViewListView, "ViewItemName", SelectedViewName.Value, false);
            }
            TableListPanel.Visible = false;
            ViewListPanel.Visible = true;
            TableListUpdatePanel.Update();
            ViewListUpdatePanel.Update();
        }

        /// <summary>
        /// Displays the selected table for the checked devices. A missing table or file, no checked
        /// device, or more than one on a single-device table resets the display through
        /// InvalidTableSelection. A null folder or an invalid name returns without resetting.
        /// ViewedTableInfo is written after LoadTable so it includes the filled placeholders and
        /// streams. Rerunning the interval handler then cancels the old request and restarts
        /// updates, with one immediate update for Manual.
        /// </summary>
        protected void ViewTableButtonClick(object sender, EventArgs e)
        {
            var tableToView = DeserializeObject(SelectedTableInfo.Value, typeof(TableInfo)) as TableInfo;

            if (tableToView == null)
            {
                InvalidTableSelection();
                return;
            }

            if (TemplatesDirectory == null || !IsFileNameValid(tableToView.FileName))
            {
                return;
            }
            var filePath = Path.Combine(TemplatesDirectory.ToString(), tableToView.FileName + ".xlsx");

            if (!File.Exists(filePath))
            {
                InvalidTableSelection();
                return;
            }

            var selectedDevices = GetSelectedDevices();
            if (selectedDevices == null || selectedDevices.Count == 0 || (selectedDevices.Count > 1 && IsSingleDeviceTable.Value == "true"))
            {
                InvalidTableSelection();
                return;
            }

            MoveSelectedDevicesToTopOfList();
            ViewedDevices.Value = GetSelectedDevices().JoinStrings(";");
            ViewedTable.Value = tableToView.TemplateName;
            UpdateIntervalSettings.Visible = true;
            UpdateIntervalSettingsUpdatePanel.Update();
            TableNameDisplay.Text = tableToView.TemplateName;

            if (IsSingleDeviceTable.Value == "true")
            {
                DeviceNameDisplayPanel.Visible = true;
                DeviceNameDisplay.Text = selectedDevices[0];
            }
            else
            {
                DeviceNameDisplayPanel.Visible = false;
            }

            DeviceNameUpdatePanel.Update();
            NotesPrompt.Text = tableToView.Notes;
            LoadTable(filePath, tableToView);
            TableNameDisplayUpdatePanel.Update();
            Master.EnableOrDisableSaveButton(true);
            ViewedTableInfo.Value = SerializeObject(tableToView);

            UpdateIntervalListSelectedIndexChanged(this, null);
            if (UpdateIntervalList.SelectedItem.Value == Enums.UpdateInterval.Manual.ToString())
            {
                UpdateNowButtonClick(this, null);
            }
        }
        #endregion

        #region Master Page

        /// <summary>
        /// Casts the base master page to SiteMaster; a page placed under a different master makes
        /// the cast throw InvalidCastException.
        /// </summary>
        public SiteMaster Master
        {
            get { return (SiteMaster)base.Master; }
        }
        #endregion
    }
}
