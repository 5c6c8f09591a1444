/*
 * Checks the rules beneath the jobs: template configuration, device binding, thresholds and
 * colours, cell addresses, stream parsing, script escaping, path-like names, provider outages and
 * template formatting. Some tests drive the shared Site through a Browser. Others build SheetView,
 * ThresholdInfo and TableInfo objects in memory, or call DefaultPage's private static methods by
 * name through Private and Threshold, so renaming those methods breaks the tests only when they
 * run. Changes to templates, views and the device file are undone in finally blocks, as in
 * JobTests.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.Script.Serialization;
using FarPoint.Web.Spread;
using LiveViewViewer.DataClasses;
using NPOI.XSSF.UserModel;
using Xunit;

namespace LiveViewViewer.Tests
{
    /// <summary>The rules, branches and error paths that the jobs rest on.</summary>
    [Collection("Site")]
    public class RuleTests
    {
        /// <summary>
        /// Main-content control name prefix shared with JobTests.
        /// </summary>
        private const string Main = Browser.Main;
        /// <summary>
        /// Shared collection fixture, whose files and provider outlive each test.
        /// </summary>
        private readonly Site _site;

        public RuleTests(Site site)
        {
            _site = site;
        }

        [Fact]
        public void Configuration_BuiltInTakesResourcesCustomKeepsFileNameAndText_TypeIsExact_NoSheetMeansCustomMulti()
        {
            var lower = Path.Combine(_site.TemplatesDir, "Cfg Lower.xlsx");
            var none = Path.Combine(_site.TemplatesDir, "Cfg None.xlsx");
            // The table type is given as lowercase "singledevice". The table still comes back as
            // MultiDevice, so the type must match exactly and otherwise falls back to multi. Its
            // name stays the file name, and the notes stay as literal text.
            Template.Write(lower, new[] { "Tables_Amps", "True", "singledevice", "B2:C3", "Tables_Amps", "literal notes" }, new[] { "A1", "<< ~T:FREQUENCY >>" });
            // A null configuration writes no settings, giving a custom multi-device table with an
            // empty view area and empty notes.
            Template.Write(none, null, new[] { "A1", "<< ~T:FREQUENCY >>" });
            try
            {
                var b = new Browser(_site);
                b.Get("/");
                // The TableList hidden field holds the table list as JSON, keyed here by file name
                // without extension.
                var tables = new JavaScriptSerializer().Deserialize<List<TableInfo>>(b.Field("TableList")).ToDictionary(table => table.FileName);

                var single = tables["Single"];
                // The built-in Single template takes its display name and notes from resources, so
                // its name differs from its file name.
                Assert.Equal(new object[] { false, "Power Flow Summary", Enums.TableType.SingleDevice, "B2:C3" }, new object[] { single.IsCustom, single.TemplateName, single.TableType, single.ViewArea });
                Assert.StartsWith("All device configurations support", single.Notes);
                var multi = tables["Multi"];
                Assert.Equal(new object[] { true, "Multi", Enums.TableType.MultiDevice, "A1:E6", "Multi notes" }, new object[] { multi.IsCustom, multi.TemplateName, multi.TableType, multi.ViewArea, multi.Notes });
                var custom = tables["Cfg Lower"];
                Assert.Equal(new object[] { true, "Cfg Lower", Enums.TableType.MultiDevice, "literal notes" }, new object[] { custom.IsCustom, custom.TemplateName, custom.TableType, custom.Notes });
                var plain = tables["Cfg None"];
                Assert.Equal(new object[] { true, "Cfg None", Enums.TableType.MultiDevice, "", "" }, new object[] { plain.IsCustom, plain.TemplateName, plain.TableType, plain.ViewArea, plain.Notes });
            }
            finally
            {
                File.Delete(lower);
                File.Delete(none);
            }
        }

        [Fact]
        public void SingleDeviceTable_BindsEveryTagToTheOneDevice_UnknownResourceShowsItsKey()
        {
            var b = new Browser(_site).Open();
            b.ClickTable("Power Flow Summary");
            b.Display("Delta");
            // Every tag in a single-device table reads from the one device, Delta. A resource key
            // with no matching resource shows the key itself, "Missing_Key".
            Assert.Equal(new[] { "Amps,7", "Missing_Key,59.9" }, b.Grid().Select(row => string.Join(",", row.Select(JobTests.Plain))));
        }

        [Fact]
        public void DeviceNameRun_StopsAtACellHoldingText()
        {
            var b = new Browser(_site).Open();
            b.ClickTable("Multi");
            // Three devices are ticked, but the name run down column A stops at the cell holding
            // "Totals". So only Alpha and Beta get rows, and the Totals row carries no value.
            b.Display("Alpha", "Beta", "Delta");
            Assert.Equal(new[] { "Alpha", "Beta", "Totals" }, b.Grid().Skip(1).Take(3).Select(row => JobTests.Plain(row[0])));
            Assert.Equal("", JobTests.Plain(b.Grid()[3][1]));
        }

        [Fact]
        public void ThresholdText_GivesRangeLimitsHexOrNamedColoursAndTheTemplateColours()
        {
            // A 6 by 5 sheet whose cell at row 1, column 1 (B2) is green, so the template colours
            // can be checked.
            var sheet = new SheetView { RowCount = 6, ColumnCount = 5 };
            sheet.Cells[1, 1].ForeColor = Color.Green;
            // B2:D5 becomes zero-based start row 1 and column 1 with 4 rows and 3 columns, which
            // is "1_1_4_3". Hex colours may be lowercase.
            var threshold = Threshold("<< Threshold;B2:D5;Min=16;Max=19;MinColor=#0000ff;MaxColor=#ffff00 >>", sheet);
            Assert.Equal(new object[] { "1_1_4_3", 16.0, 19.0 }, new object[] { threshold.RangeInfo, threshold.MinimumValue, threshold.MaximumValue });
            Assert.Equal(Color.Blue.ToArgb(), threshold.MinimumValueColor.ToArgb());
            Assert.Equal(Color.Yellow.ToArgb(), threshold.MaximumValueColor.ToArgb());
            var range = threshold.GetRange();
            Assert.Equal(new[] { 1, 1, 4, 3 }, new[] { range.Row, range.Column, range.RowCount, range.ColumnCount });
            var colours = threshold.GetRegularColors();
            // 4 rows by 3 columns make 12 cells, keyed "row_col", holding the template colours
            // that on-limit values get back.
            Assert.Equal(12, colours.Count);
            Assert.Equal(Color.Green.ToArgb(), colours["1_1"].ToArgb());

            var named = Threshold("<< Threshold;B2:B3;Min=1;Max=2;MinColor=orange;MaxColor=red >>", sheet);
            Assert.Equal(new[] { Color.Orange.ToArgb(), Color.Red.ToArgb() }, new[] { named.MinimumValueColor.ToArgb(), named.MaximumValueColor.ToArgb() });

            // Text with Min but no Max or colours gives no threshold.
            Assert.Null(Threshold("<< Threshold;B2:D5;Min=16 >>", sheet));
            // A non-numeric part, or fewer than four parts, makes GetRange return null.
            Assert.Null(new ThresholdInfo { RangeInfo = "1_1_x_3" }.GetRange());
            Assert.Null(new ThresholdInfo { RangeInfo = "1_1" }.GetRange());
        }

        [Fact]
        public void Addresses_RowIndexAndColumnLettersAndHeaderLookup()
        {
            // AB12 is row 12, which is zero-based 11; an empty address gives 0.
            Assert.Equal(11, DefaultPage.GetRowIndex("AB12"));
            Assert.Equal(0, DefaultPage.GetRowIndex(""));
            Assert.Equal("AB", Private("GetColumnLetters", "AB12"));
            var sheet = new SheetView { ColumnCount = 30 };
            // "ab" gives A=1 and B=2, so 1×26+2 = 28, zero-based 27, whatever the case. "AE" gives
            // 31, zero-based 30, which lies past the 30 columns (0–29), so the lookup returns -1.
            Assert.Equal(27, Private("GetColumnIndex", sheet, "ab"));
            Assert.Equal(-1, Private("GetColumnIndex", sheet, "AE"));
        }

        [Fact]
        public void ThresholdColour_ValueExactlyOnALimit_GetsTheTemplateColourBack()
        {
            var b = new Browser(_site).Open();
            b.ClickTable("Multi");
            try
            {
                // Beta's 120 and 121 become 100 and 130, outside the 119–121 limits, so they show
                // the min and max colours. Then 119 and 121 sit exactly on the limits and take
                // back the template green.
                File.WriteAllText(_site.DeviceFile, Site.Devices.Replace("VOLTAGE_A=120|VOLTAGE_C=121", "VOLTAGE_A=100|VOLTAGE_C=130"));
                b.Display("Beta");
                Assert.Equal(new[] { "100|#0000FF", "130|#FF0000" }, b.Grid()[1].Skip(1).Take(2));
                File.WriteAllText(_site.DeviceFile, Site.Devices.Replace("VOLTAGE_A=120|VOLTAGE_C=121", "VOLTAGE_A=119|VOLTAGE_C=121"));
                b.Post(Main + "UpdateNowButton", "");
                Assert.Equal(new[] { "119|#008000", "121|#008000" }, b.Grid()[1].Skip(1).Take(2));
            }
            finally
            {
                File.WriteAllText(_site.DeviceFile, Site.Devices);
            }
        }

        [Fact]
        public void TableStreams_AreDeviceAndTopicPairs_MalformedEntriesSkipped()
        {
            // Each entry is "device|topic". "bad" has no separator and is skipped, and a third
            // part after the topic is ignored.
            var table = new TableInfo { StreamInfo = new List<string> { "2001|VOLTAGE_A", "bad", "2002|CURRENT_A|extra" } };
            Assert.Equal(new[] { "2001/VOLTAGE_A", "2002/CURRENT_A" }, table.GetStreams().Select(stream => stream.DeviceSignature + "/" + stream.TopicSignature));
        }

        [Fact]
        public void ScriptTexts_AreEscapedForJavaScript()
        {
            var b = new Browser(_site);
            b.Get("/");
            // Quotes inside script message texts must reach the page escaped as \" so the
            // JavaScript string literals stay intact.
            Assert.Contains("confirm('Delete \\\"{0}\\\"?'", b.Html);
            Assert.Contains("ShowSiteMessage('The name \\\"{0}\\\" is already used by another View.", b.Html);
        }

        [Fact]
        public void ProviderDown_DisplayShowsTheTableWithoutValues()
        {
            var b = new Browser(_site).Open();
            b.ClickTable("Multi");
            _site.StopProvider();
            try
            {
                // Displaying with the provider stopped still renders the grid and device names,
                // with empty value cells.
                b.Display("Alpha");
                Assert.Equal(new[] { "Alpha", "", "", "", "" }, b.Grid()[1].Select(JobTests.Plain));
            }
            finally
            {
                _site.StartProvider();
            }
        }

        [Fact]
        public void Upload_DropsTwoFilesAtOnce_AndKeepsAPathOutOfTheSavedName()
        {
            var b = new Browser(_site);
            var content = File.ReadAllBytes(Path.Combine(_site.TemplatesDir, "Multi.xlsx"));
            var saved = Path.Combine(_site.TemplatesDir, "Trav.xlsx");
            try
            {
                // An upload carrying two files saves neither. The "../../" name is cut to its file
                // name, so the only new .xlsx anywhere under Work is Trav.xlsx in the templates
                // folder.
                b.Upload("/FileHandler.ashx", "Two1.xlsx", content, "Two2.xlsx", content);
                b.Upload("/FileHandler.ashx", "../../Trav.xlsx", content);
                Assert.Equal(new[] { saved }, Directory.GetFiles(_site.Work, "*.xlsx", SearchOption.AllDirectories).Where(file => !file.EndsWith("Multi.xlsx") && !file.EndsWith("Single.xlsx")));
            }
            finally
            {
                File.Delete(saved);
            }
        }

        [Fact]
        public void SavedViewOfABuiltInTable_StoresTheTemplateFileName_AndOpensAgain()
        {
            var b = new Browser(_site).Open();
            b.ClickTable("Power Flow Summary");
            b.Display("Delta");
            var file = Path.Combine(_site.ViewsDir, "Builtin View.xml");
            try
            {
                b.Post("", "SaveView:Builtin View");
                // A view of a built-in table stores its file name "Single" rather than the display
                // name, and reopening it in a fresh Browser restores both.
                Assert.Equal("Single", Site.ReadView(file).TemplateFileName);
                var again = new Browser(_site).Open();
                again.Post(Main + "ViewsButton", "");
                again.Post(Main + "ViewListView", "RowClicked$" + again.Row("ViewItemName", "Builtin View"));
                again.Post("", "", Main + "ViewTableButton", "Display Table");
                Assert.Equal("Power Flow Summary", again.Text("TableNameDisplay"));
                Assert.Equal("Delta", again.Text("DeviceNameDisplay"));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ViewNames_PathLikeNamesAreRefused()
        {
            var b = new Browser(_site).Open();
            // A dot makes a view name invalid. The availability check answers lowercase "false"
            // for a path-like name, unlike the capitalised answers in Job14.
            Assert.Equal("{\"d\":\"False\"}", b.Json("/Default.aspx/IsViewNameValidFileName", "{\"viewName\":\"a.b\"}"));
            Assert.Equal("{\"d\":\"false\"}", b.Json("/Default.aspx/IsTableFileAvailable", "{\"fileName\":\"../Templates/Multi\"}"));
            b.ClickTable("Multi");
            b.Display("Alpha");
            // Saving under a path-like name must not create Evil.xml anywhere under the work
            // folder.
            b.Post("", "SaveView:../Evil");
            Assert.Empty(Directory.GetFiles(_site.Work, "Evil.xml", SearchOption.AllDirectories));
        }

        [Fact]
        public void TemplateService_RefusesNamesWithPaths()
        {
            var b = new Browser(_site);
            var view = _site.WriteView("Svc", "Multi", "Alpha");
            try
            {
                // A delete aimed outside the templates folder leaves Web.config in place, and a
                // rename to a path-like name leaves the view's template name unchanged.
                b.Json("/LiveViewData.asmx/DeleteTemplateFileFromServer", "{\"fileName\":\"../Web.config\"}");
                Assert.True(File.Exists(Path.Combine(_site.SiteDir, "Web.config")));
                b.Json("/LiveViewData.asmx/UpdateTemplateNameInViews", "{\"oldTemplateName\":\"Multi\",\"newTemplateName\":\"../x\"}");
                Assert.Equal("Multi", Site.ReadView(view).TemplateFileName);
            }
            finally
            {
                File.Delete(view);
            }
        }

        [Fact]
        public void MoveButtons_AfterAnotherTableIsClicked_DoNotUseTheOldRowIndex()
        {
            var b = new Browser(_site).Open();
            b.ClickTable("Power Flow Summary");
            // Index 3 is posted while Multi is clicked, but Multi has only rows 0–2. The following
            // Move Down must leave the order as it was.
            b.Post(Main + "TableListView", "RowClicked$" + b.Row("TableItemName", "Multi"), Main + "SelectedDeviceIndex", "3");
            b.Click(Main + "MoveDownButton");
            Assert.Equal("Alpha,Beta,Delta", b.DeviceOrder());
        }

        [Fact]
        public void UpdateNow_AfterASubmitFailedWithTheProviderDown_FillsTheValuesOnceItIsBack()
        {
            var b = new Browser(_site).Open();
            b.ClickTable("Multi");
            _site.StopProvider();
            try
            {
                // A display submitted while the provider is down is followed, after the restart,
                // by Update Now, which must fill in the values.
                b.Display("Alpha");
            }
            finally
            {
                _site.StartProvider();
            }
            b.Post(Main + "UpdateNowButton", "");
            Assert.Equal("118.5|#0000FF", b.Grid()[1][1]);
        }

        [Fact]
        public void UpdateNow_AfterTheProviderRestarts_SubmitsANewRequestAndShowsTheNewValue()
        {
            var b = new Browser(_site).Open();
            b.ClickTable("Multi");
            b.Display("Alpha");
            _site.StopProvider();
            _site.StartProvider();
            try
            {
                File.WriteAllText(_site.DeviceFile, Site.Devices.Replace("VOLTAGE_A=118.5", "VOLTAGE_A=130"));
                // The value is checked after the second post following the restart, and it must
                // show the new 130 in the max colour red.
                b.Post(Main + "UpdateNowButton", "");
                b.Post(Main + "UpdateNowButton", "");
                Assert.Equal("130|#FF0000", b.Grid()[1][1]);
            }
            finally
            {
                File.WriteAllText(_site.DeviceFile, Site.Devices);
            }
        }

        [Fact]
        public void UpdateNow_NoValueForAnyStream_ShowsDataNotReadyAndKeepsTheValues_UntilValuesComeBack()
        {
            var b = new Browser(_site).Open();
            b.ClickTable("Multi");
            b.Display("Alpha");
            try
            {
                // Dropping the first line of the device file leaves no value for any stream.
                // Update Now then shows the not-ready message but keeps the last values, and the
                // next successful update clears the message.
                File.WriteAllText(_site.DeviceFile, Site.Devices.Substring(Site.Devices.IndexOf('\n') + 1));
                b.Post(Main + "UpdateNowButton", "");
                Assert.NotNull(b.Tag("DataNotReadyMessage"));
                Assert.Equal("118.5|#0000FF", b.Grid()[1][1]);
                File.WriteAllText(_site.DeviceFile, Site.Devices.Replace("VOLTAGE_A=118.5", "VOLTAGE_A=130"));
                b.Post(Main + "UpdateNowButton", "");
                Assert.Null(b.Tag("DataNotReadyMessage"));
                Assert.Equal("130|#FF0000", b.Grid()[1][1]);
            }
            finally
            {
                File.WriteAllText(_site.DeviceFile, Site.Devices);
            }
        }

        [Fact]
        public void TemplateFormats_NumberFormatIsNoDate_HiddenColumnAndRowStayHidden_TintedColourKeepsItsTint()
        {
            var path = Path.Combine(_site.TemplatesDir, "Formats.xlsx");
            // The view area is A1:D3, with a name tag, two VOLTAGE_A tags and a VOLTAGE_C tag on
            // row 1 and text on rows 2 and 3. The callback styles the sheet before it is saved.
            Template.Write(path, new[] { "", "True", "MultiDevice", "A1:D3", "", "" }, new[]
            {
                "A1", "<< ~Dn >>", "B1", "<< ~T:VOLTAGE_A >>", "C1", "<< ~T:VOLTAGE_C >>", "D1", "<< ~T:VOLTAGE_A >>", "A2", "Hidden row", "A3", "Shown row"
            }, (book, sheet) =>
            {
                var number = book.CreateCellStyle();
                // A plain number format on B1 must render 118.5 as 118.50 and not as a date.
                number.DataFormat = book.CreateDataFormat().GetFormat("0.00");
                sheet.GetRow(0).GetCell(1).CellStyle = number;
                var tinted = book.CreateCellStyle();
                var font = (XSSFFont)book.CreateFont();
                font.SetColor(new XSSFColor(new byte[] { 79, 129, 189 }));
                // A 0.6 tint moves each channel toward white: 79+176×0.6 = 184.6, 129+126×0.6 =
                // 204.6 and 189+66×0.6 = 228.6, cut to B8, CC and E4, which is the expected
                // #B8CCE4.
                font.GetXSSFColor().Tint = 0.6;
                tinted.SetFont(font);
                sheet.GetRow(0).GetCell(3).CellStyle = tinted;
                // With column C and row 2 hidden, the grid should be 3 columns wide and show only
                // "Shown row" below the first row.
                sheet.SetColumnHidden(2, true);
                sheet.GetRow(1).ZeroHeight = true;
            });
            try
            {
                var b = new Browser(_site).Open();
                b.ClickTable("Formats");
                b.Display("Alpha");
                var grid = b.Grid();
                Assert.Equal(new[] { "Alpha", "118.50", "118.5|#B8CCE4" }, new[] { JobTests.Plain(grid[0][0]), JobTests.Plain(grid[0][1]), grid[0][2] });
                Assert.Equal(new[] { 3, 2 }, new[] { grid[0].Length, grid.Count });
                Assert.Equal("Shown row", JobTests.Plain(grid[1][0]));
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Calls DefaultPage's private GetThresholdInfo on the tag text and sheet, and casts the
        /// result; it yields null when the text does not parse.
        /// </summary>
        private static ThresholdInfo Threshold(string text, SheetView sheet)
        {
            return (ThresholdInfo)Private("GetThresholdInfo", text, sheet);
        }

        /// <summary>
        /// Finds a non-public static method on DefaultPage by name and calls it with the given
        /// arguments. The argument types must fit the method exactly, because nothing converts
        /// them.
        /// </summary>
        private static object Private(string name, params object[] arguments)
        {
            var method = typeof(DefaultPage).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static);
            return method.Invoke(null, arguments);
        }
    }
}
