/*
 * Drives the viewer site end to end over HTTP, one test per user job: listing tables, loading and
 * ordering devices, displaying a table, live values and timers, saving, opening and deleting
 * views, notes, help, sizing, the template web service, uploads and page methods. Every test
 * builds its own Browser over the shared Site fixture and then posts control names built from
 * Main, reading back text, tags, hidden fields or the rendered grid. The fixture is shared across
 * the "Site" collection, so each test that adds templates or views, changes the device file or
 * stops the provider undoes it in a finally block. Grid cells come back as value and colour joined
 * by '|', and Plain keeps only the value.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using Xunit;

namespace LiveViewViewer.Tests
{
    /// <summary>One test for each job of DESIGN.md, driven over HTTP.</summary>
    [Collection("Site")]
    public class JobTests
    {
        /// <summary>
        /// Prefix for main-content control names; posted names are this prefix plus the control
        /// name, as in the move and update buttons below.
        /// </summary>
        private const string Main = Browser.Main;
        /// <summary>
        /// One Site instance is shared by every test in the "Site" collection, so files and
        /// provider state left behind here leak into later tests.
        /// </summary>
        private readonly Site _site;

        public JobTests(Site site)
        {
            _site = site;
        }

        [Fact]
        public void Job01_TablesListShowsLockNameAndNotes_AndRefreshReloadsIt()
        {
            // Row returns the list index of the named item, or -1 when it is absent, and that
            // index suffixes the element ids read below.
            var b = new Browser(_site).Open();
            var multi = b.Row("TableItemName", "Multi");
            var single = b.Row("TableItemName", "Power Flow Summary");
            Assert.Contains("src=\"Images/NoLock.png\"", b.Tag("_ItemImage_" + multi));
            // The single-device table's lock image may be either the plain or the _White variant,
            // so the regex accepts both.
            Assert.Matches("src=\"Images/Lock(_White)?\\.png\"", b.Tag("_ItemImage_" + single));
            Assert.Equal("Multi notes", b.Text("_TableItemNotes_" + multi));
            Assert.StartsWith("All device configurations support", b.Text("_TableItemNotes_" + single));

            var extra = Path.Combine(_site.TemplatesDir, "Extra.xlsx");
            // The second array alternates cell address and cell text, putting one tag in A1.
            Template.Write(extra, new[] { "", "True", "MultiDevice", "", "", "" }, new[] { "A1", "<< ~T:FREQUENCY >>" });
            try
            {
                // The template was written after the page loaded, so it stays absent until the
                // refresh button posts; this proves the list is not reread on every request.
                Assert.Equal(-1, b.Row("TableItemName", "Extra"));
                b.Post(Main + "UpdateTableListButton", "");
                Assert.NotEqual(-1, b.Row("TableItemName", "Extra"));
            }
            finally
            {
                // Removing the extra template keeps the templates folder at exactly the set that
                // Job13 checks by name.
                File.Delete(extra);
            }
        }

        [Fact]
        public void Job02_DevicesOfTheClickedTable_LabelBySingleOrMulti_EmptyWhenProviderDown()
        {
            var b = new Browser(_site).Open();
            b.ClickTable("Multi");
            // DeviceOrder joins device names in list order, and a trailing '*' marks a ticked row
            // (see Job03). The multi-device table lists three devices, while the single-device
            // table below also lists Omega.
            Assert.Equal("Alpha,Beta,Delta", b.DeviceOrder());
            Assert.Equal("Select Devices", b.Text("SelectDeviceLabel"));
            Assert.Contains("color:#009631", b.Tag("ctl00_MainContent_SelectAllDevicesLinkButton"));

            b.ClickTable("Power Flow Summary");
            Assert.Equal("Alpha,Beta,Delta,Omega", b.DeviceOrder());
            Assert.Equal("Select only one device", b.Text("SelectDeviceLabel"));
            Assert.Contains("class=\"aspNetDisabled selectLink\" style=\"color:#CCCCCC;\">", b.Tag("ctl00_MainContent_SelectAllDevicesLinkButton"));

            // With the provider stopped, refreshing the device list gives an empty list. The
            // finally block restarts it even when an assert fails, because later tests in the
            // collection need it.
            _site.StopProvider();
            try
            {
                b.Post(Main + "UpdateDeviceListLinkButton", "");
                Assert.Empty(b.Devices());
            }
            finally
            {
                _site.StartProvider();
            }
            b.Post(Main + "UpdateDeviceListLinkButton", "");
            Assert.Equal("Alpha,Beta,Delta,Omega", b.DeviceOrder());

            // A template whose cells hold plain text and no tags must still leave the Views and
            // View Table buttons enabled.
            var noTags = Path.Combine(_site.TemplatesDir, "No Tags.xlsx");
            Template.Write(noTags, new[] { "", "True", "MultiDevice", "", "", "" }, new[] { "A1", "Plain text" });
            try
            {
                b.Post(Main + "UpdateTableListButton", "");
                b.ClickTable("No Tags");
                Assert.DoesNotMatch("(?i)disabled", b.Tag("ctl00_MainContent_ViewsButton"));
                Assert.DoesNotMatch("(?i)disabled", b.Tag("ctl00_MainContent_ViewTableButton"));
            }
            finally
            {
                File.Delete(noTags);
            }
        }

        [Fact]
        public void Job03_TickSelectAllUnselectAllAndMoveRows()
        {
            var b = new Browser(_site).Open();
            b.ClickTable("Multi");
            b.Post(Main + "SelectAllDevicesLinkButton", "");
            Assert.Equal("Alpha*,Beta*,Delta*", b.DeviceOrder());
            b.Post(Main + "UnselectAllDevicesLinkButton", "");
            Assert.Equal("Alpha,Beta,Delta", b.DeviceOrder());

            // Tick gives the form pairs that tick Beta, and index 2 picks Delta. Moving it to the
            // top turns Alpha,Beta*,Delta into Delta,Alpha,Beta*. Each later step acts on the
            // posted index, and the tick travels with its row.
            b.Click(Main + "MoveToTopButton", b.Tick("Beta").Concat(new[] { Main + "SelectedDeviceIndex", "2" }).ToArray());
            Assert.Equal("Delta,Alpha,Beta*", b.DeviceOrder());
            // Index 0 is Delta; moving it down swaps it with Alpha, giving Alpha,Delta,Beta*.
            b.Click(Main + "MoveDownButton", Main + "SelectedDeviceIndex", "0");
            Assert.Equal("Alpha,Delta,Beta*", b.DeviceOrder());
            // Index 0 is now Alpha; moving it to the bottom gives Delta,Beta*,Alpha.
            b.Click(Main + "MoveToBottomButton", Main + "SelectedDeviceIndex", "0");
            Assert.Equal("Delta,Beta*,Alpha", b.DeviceOrder());
            // Index 1 is Beta*; moving it up puts it first, giving Beta*,Delta,Alpha.
            b.Click(Main + "MoveUpButton", Main + "SelectedDeviceIndex", "1");
            Assert.Equal("Beta*,Delta,Alpha", b.DeviceOrder());
        }

        [Fact]
        public void Job04_DisplayTableFillsDevicesResourcesAndViewArea_InvalidSelectionClears()
        {
            var b = new Browser(_site).Open();
            b.ClickTable("Multi");
            // Beta is passed first, yet the grid lists Alpha then Beta.
            b.Display("Beta", "Alpha");
            var grid = b.Grid();
            // Six rows match Multi's view area A1:E6 (see RuleTests): a header, Alpha, Beta, the
            // Totals row and two blank rows.
            Assert.Equal(6, grid.Count);
            Assert.Equal(new[] { "Device", "Phase A", "Phase C", "Amps", "Last Reset" }, grid[0].Select(Plain));
            Assert.Equal(new[] { "Alpha", "Beta", "Totals", "", "" }, grid.Skip(1).Select(row => Plain(row[0])));
            Assert.Equal("", Plain(grid[5][3]));
            // No threshold tag text may reach the rendered cells.
            Assert.DoesNotContain(grid.SelectMany(row => row), cell => cell.Contains("Outside") || cell.Contains("Threshold"));
            Assert.Equal("Multi", b.Text("TableNameDisplay"));
            // The device-name panel is not rendered at all for a multi-device table.
            Assert.Null(b.Tag("ctl00_MainContent_DeviceNameDisplayPanel"));

            b.ClickTable("Power Flow Summary");
            b.Display("Omega");
            Assert.Equal("Power Flow Summary", b.Text("TableNameDisplay"));
            Assert.Equal("Omega", b.Text("DeviceNameDisplay"));
            // The single-device view area B2:C3 gives two rows.
            Assert.Equal(2, b.Grid().Count);

            // Two devices on a single-device table are an invalid selection, so the grid, the
            // table name and the ViewedTable field are all cleared.
            b.Display("Omega", "Delta");
            Assert.Empty(b.Grid());
            Assert.Equal("", b.Text("TableNameDisplay"));
            Assert.Equal("", b.Field("ViewedTable"));
        }

        [Fact]
        public void Job05_LiveValuesNaNDatesColoursUpdateNowIntervalAndLastUpdate()
        {
            var b = new Browser(_site).Open();
            b.ClickTable("Multi");
            b.Display("Alpha", "Beta");
            var grid = b.Grid();
            Assert.Equal(new[] { "Alpha", "118.5", "122", "*****", "1970-01-02 00:00" }, grid[1].Select(Plain));
            // Multi's VOLTAGE thresholds sit at 119 and 121 (see ThresholdColour in RuleTests). So
            // 118.5 is below and shows blue, 122 is above and shows red, and Beta's 120 keeps the
            // template green.
            Assert.Equal("118.5|#0000FF", grid[1][1]);
            Assert.Equal("122|#FF0000", grid[1][2]);
            Assert.Equal("120|#008000", grid[2][1]);
            Assert.NotEqual("", b.Text("LastUpdateTime"));
            Assert.NotNull(b.Tag("UpdateNowButton"));

            try
            {
                // Raising Alpha's VOLTAGE_A from 118.5 to 120.5 puts it inside the limits, so
                // Update Now should bring back the template green. The finally block restores the
                // device file.
                File.WriteAllText(_site.DeviceFile, Site.Devices.Replace("VOLTAGE_A=118.5", "VOLTAGE_A=120.5"));
                b.Post(Main + "UpdateNowButton", "");
                Assert.Equal("120.5|#008000", b.Grid()[1][1]);
            }
            finally
            {
                File.WriteAllText(_site.DeviceFile, Site.Devices);
            }

            // The list value is posted as both the event target and the field value. FiveSeconds
            // enables the timer at 5000 ms, and Manual disables it while the page keeps the 1000
            // ms interval.
            b.Post(Main + "UpdateIntervalList", "", Main + "UpdateIntervalList", "FiveSeconds");
            Assert.Contains("{\"enabled\":true,\"interval\":5000,\"uniqueID\":\"ctl00$MainContent$UpdateTimer\"}", b.Html);
            b.Post(Main + "UpdateIntervalList", "", Main + "UpdateIntervalList", "Manual");
            Assert.Contains("{\"enabled\":false,\"interval\":1000,\"uniqueID\":\"ctl00$MainContent$UpdateTimer\"}", b.Html);
        }

        [Fact]
        public void Job06_SaveViewWritesTheViewFileAndListsIt()
        {
            var b = new Browser(_site).Open();
            b.ClickTable("Multi");
            b.Display("Alpha");
            var file = Path.Combine(_site.ViewsDir, "Job6 View.xml");
            try
            {
                // An empty event target with a "SaveView:<name>" argument saves the current
                // display as "<name>.xml" in the views folder.
                b.Post("", "SaveView:Job6 View");
                var view = Site.ReadView(file);
                Assert.Equal("Multi", view.TemplateFileName);
                // A single ticked device is stored as just its name; Job07 shows several are
                // joined with ';'.
                Assert.Equal("Alpha", view.SelectedDevices);
                b.Post(Main + "ViewsButton", "");
                Assert.NotEqual(-1, b.Row("ViewItemName", "Job6 View"));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void Job07_OpenViewFromViewsListAndByAddress()
        {
            // The stored selection "Beta;Alpha" is replayed in that order: the selected devices
            // move to the top, ticked, ahead of the unselected Delta.
            _site.WriteView("Job7", "Multi", "Beta;Alpha");
            try
            {
                var b = new Browser(_site).Open();
                b.Post(Main + "ViewsButton", "");
                b.Post(Main + "ViewListView", "RowClicked$" + b.Row("ViewItemName", "Job7"));
                Assert.Equal("Beta*,Alpha*,Delta", b.DeviceOrder());
                b.Post("", "", Main + "ViewTableButton", "Display Table");
                Assert.Equal(new[] { "Beta", "Alpha" }, b.Grid().Skip(1).Take(2).Select(row => Plain(row[0])));

                var direct = new Browser(_site);
                // Requesting the view name as a path opens the view and displays its table
                // straight away, without a click.
                direct.Get("/Job7");
                Assert.Equal("Multi", direct.Text("TableNameDisplay"));
                Assert.Equal(new[] { "Beta", "Alpha" }, direct.Grid().Skip(1).Take(2).Select(row => Plain(row[0])));
            }
            finally
            {
                File.Delete(Path.Combine(_site.ViewsDir, "Job7.xml"));
            }
        }

        [Fact]
        public void Job08_DeleteViewRemovesTheFileAndReloadsTheList()
        {
            var file = _site.WriteView("Job8", "Multi", "Alpha");
            try
            {
                var b = new Browser(_site).Open();
                b.Post(Main + "ViewsButton", "");
                // The delete button runs a client-side confirm before it posts back.
                Assert.Contains("return ConfirmDeleteView();", b.Tag("ctl00_MainContent_DeleteViewButton"));
                b.Post(Main + "ViewListView", "RowClicked$" + b.Row("ViewItemName", "Job8"));
                Assert.Equal("Job8", b.Field("SelectedViewName"));
                // DeleteView removes the view named in the SelectedViewName field that the row
                // click filled.
                b.Post("", "DeleteView");
                Assert.False(File.Exists(file));
                Assert.Equal(-1, b.Row("ViewItemName", "Job8"));
            }
            finally
            {
                // Deleting again covers a failure before the post; File.Delete does not throw for
                // a missing file.
                File.Delete(file);
            }
        }

        [Fact]
        public void Job09_NotesButtonShowsNotesAndDoneHidesThem()
        {
            var b = new Browser(_site).Open();
            b.ClickTable("Multi");
            b.Display("Alpha");
            Assert.Null(b.Tag("ctl00_MainContent_NotesContainer"));
            // The Notes button belongs to the master page, so its name has no MainContent part.
            b.Click("ctl00$NotesButton");
            Assert.NotNull(b.Tag("ctl00_MainContent_NotesContainer"));
            Assert.Equal("Multi notes", b.Fields().Single(field => field.Key == Main + "NotesPrompt").Value.Trim());
            // Done posts IsNotesVisible=false, and that hides the notes container again.
            b.Post(Main + "DoneLinkButton", "", Main + "IsNotesVisible", "false");
            Assert.Null(b.Tag("ctl00_MainContent_NotesContainer"));
        }

        [Fact]
        public void Job10_HelpButtonAndWhereIsMyDeviceOpenTheServedHelpPages()
        {
            var b = new Browser(_site).Open();
            // The attribute text is HTML-encoded, so it is decoded before searching for the
            // window.open call.
            Assert.Contains("window.open('/Help/LiveViewViewer.htm')", HttpUtility.HtmlDecode(b.Tag("ctl00_HelpButton")));
            Assert.Contains("window.open('/Help/WheresMyDevice.htm')", HttpUtility.HtmlDecode(b.Tag("ctl00_MainContent_WhereIsMyDeviceLinkButton")));
            Assert.Contains("<title>Live View Help</title>", b.Get("/Help/LiveViewViewer.htm"));
            Assert.Contains("<title>Where is my device?</title>", b.Get("/Help/WheresMyDevice.htm"));
        }

        [Fact]
        public void Job11_PostedWindowSizeSizesListsAndGrid()
        {
            var b = new Browser(_site).Open();
            // The expected pixel sizes follow whatever window size Browser.Open sends, so they
            // must change together.
            Assert.Contains("height:280px", b.Tag("ctl00_MainContent_TableListPanel"));
            Assert.Contains("height:280px", b.Tag("ctl00_MainContent_DeviceListPanel"));
            b.Post(Main + "ViewsButton", "");
            Assert.Contains("height:280px", b.Tag("ctl00_MainContent_ViewListPanel"));
            b.Post(Main + "TablesButton", "");
            b.ClickTable("Multi");
            b.Display("Alpha");
            Assert.Contains("height:660px;width:1253px", b.Tag("ctl00_MainContent_LiveView"));
        }

        [Fact]
        public void Job12_TemplateServiceMethodsOverJsonAndSoap()
        {
            var b = new Browser(_site);
            // Through the JSON endpoint the file names keep their .xlsx extension.
            var names = b.Json("/LiveViewData.asmx/GetTemplateFileNames", "{}");
            Assert.Contains("\"Multi.xlsx\"", names);
            var soap = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">"
                + "<soap:Body><GetTemplateFileNames xmlns=\"http://tempuri.org/\" /></soap:Body></soap:Envelope>";
            // The same method is called as a SOAP 1.1 envelope, with the action passed as the
            // SOAPAction value.
            Assert.Contains("<string>Single.xlsx</string>", b.Send("POST", "/LiveViewData.asmx", "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(soap), "\"http://tempuri.org/GetTemplateFileNames\""));

            b.Json("/LiveViewData.asmx/LockTemplateEditor", "{\"userName\":\"tester\"}");
            // Page and service methods wrap their result in a "d" property; after the lock is
            // removed, the owner reads back as an empty string.
            Assert.Equal("{\"d\":\"tester\"}", b.Json("/LiveViewData.asmx/TemplateEditorLockedBy", "{}"));
            b.Json("/LiveViewData.asmx/RemoveTemplateEditorLock", "{}");
            Assert.Equal("{\"d\":\"\"}", b.Json("/LiveViewData.asmx/TemplateEditorLockedBy", "{}"));

            // Only the first view uses the template being renamed; the second view checks that
            // deleting by template spares other templates.
            var renamed = _site.WriteView("Job12a", "Old12", "Alpha");
            var kept = _site.WriteView("Job12b", "Multi", "Alpha");
            var doomed = Path.Combine(_site.TemplatesDir, "Doomed12.xlsx");
            // A few plain bytes are enough, because the delete works by file name.
            File.WriteAllText(doomed, "x");
            try
            {
                b.Json("/LiveViewData.asmx/UpdateTemplateNameInViews", "{\"oldTemplateName\":\"Old12\",\"newTemplateName\":\"New12\"}");
                Assert.Equal("New12", Site.ReadView(renamed).TemplateFileName);
                // Deleting by the new name succeeds only if the rename above was written to the
                // view file.
                b.Json("/LiveViewData.asmx/DeleteViewsForTemplate", "{\"templateName\":\"New12\"}");
                Assert.False(File.Exists(renamed));
                Assert.True(File.Exists(kept));
                b.Json("/LiveViewData.asmx/DeleteTemplateFileFromServer", "{\"fileName\":\"Doomed12.xlsx\"}");
                Assert.False(File.Exists(doomed));
            }
            finally
            {
                File.Delete(renamed);
                File.Delete(kept);
                File.Delete(doomed);
            }
        }

        [Fact]
        public void Job13_UploadSavesSmallXlsxOnly()
        {
            var b = new Browser(_site);
            var content = File.ReadAllBytes(Path.Combine(_site.TemplatesDir, "Multi.xlsx"));
            var saved = Path.Combine(_site.TemplatesDir, "Up13.xlsx");
            try
            {
                b.Upload("/FileHandler.ashx", "Up13.xlsx", content);
                Assert.Equal(content, File.ReadAllBytes(saved));
                b.Upload("/FileHandler.ashx", "Up13.txt", content);
                // A file one byte over 2 MiB (2,097,153 bytes) is refused, as is the .txt name.
                b.Upload("/FileHandler.ashx", "Big13.xlsx", new byte[2 * 1024 * 1024 + 1]);
                // The exact list proves both refused uploads left nothing behind and that earlier
                // tests removed their templates.
                Assert.Equal(new[] { "Multi.xlsx", "Single.xlsx", "Up13.xlsx" }, Directory.GetFiles(_site.TemplatesDir).Select(Path.GetFileName).OrderBy(name => name));
            }
            finally
            {
                File.Delete(saved);
            }
        }

        [Fact]
        public void Job14_PageMethodsAnswerAvailabilityValidityAndDuplicates()
        {
            var b = new Browser(_site);
            // Availability is checked by template name without its extension.
            Assert.Equal("{\"d\":\"True\"}", b.Json("/Default.aspx/IsTableFileAvailable", "{\"fileName\":\"Multi\"}"));
            Assert.Equal("{\"d\":\"False\"}", b.Json("/Default.aspx/IsTableFileAvailable", "{\"fileName\":\"Nothing\"}"));
            Assert.Equal("{\"d\":\"True\"}", b.Json("/Default.aspx/IsViewNameValidFileName", "{\"viewName\":\"My view (2)\"}"));
            Assert.Equal("{\"d\":\"False\"}", b.Json("/Default.aspx/IsViewNameValidFileName", "{\"viewName\":\"a/b\"}"));
            // A name ending in one of the letters of ".xml" must still be found.
            var file = _site.WriteView("Panel", "Multi", "Alpha");
            try
            {
                // The duplicate check ignores case ("PANEL" matches Panel.xml) and does not match
                // a prefix ("Pane").
                Assert.Equal("{\"d\":\"True\"}", b.Json("/Default.aspx/IsViewNameDuplicate", "{\"viewName\":\"PANEL\"}"));
                Assert.Equal("{\"d\":\"False\"}", b.Json("/Default.aspx/IsViewNameDuplicate", "{\"viewName\":\"Pane\"}"));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void Job15_EndpointNotFoundOnUpdateNowReachesTheEventLog()
        {
            var b = new Browser(_site).Open();
            b.ClickTable("Multi");
            b.Display("Alpha");
            // Displaying a table leaves a ticket-style claim check in the hidden field, and Update
            // Now later uses it.
            Assert.Contains("Ticket", b.Field("ClaimCheck"));
            _site.StopProvider();
            try
            {
                b.Post(Main + "UpdateNowButton", "");
            }
            finally
            {
                _site.StartProvider();
            }
            // The failed fetch of results while the provider was down is written to
            // App_Data/EventLog.txt under the site folder.
            Assert.Contains("Get Results - Endpoint Not Found Exception", File.ReadAllText(Path.Combine(_site.SiteDir, "App_Data", "EventLog.txt")));
        }

        /// <summary>
        /// Returns the text before the first '|', which is the cell value without its colour. A
        /// cell with no '|' comes back whole.
        /// </summary>
        internal static string Plain(string cell)
        {
            return cell.Split('|')[0];
        }
    }
}
