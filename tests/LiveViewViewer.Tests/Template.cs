/*
 * Builds small .xlsx workbooks with NPOI for the site's table templates. Multi and Single each
 * pass a column of configuration values and a flat list of address/text pairs to Write. Write
 * fills the first sheet, applies an optional styling callback, adds the CONFIGURATION sheet and
 * saves to the path, replacing any existing file. Cell finds or creates the row and cell for an
 * A1-style address, so a repeated address reuses the same cell.
 */
using System;
using System.IO;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace LiveViewViewer.Tests
{
    /// <summary>
    /// Writes table templates: sheet 1 the table, sheet 2 "CONFIGURATION" with the settings in
    /// column B rows 1-6 (no second sheet when config is null).
    /// </summary>
    public static class Template
    {
        public static void Multi(string path)
        {
            // Placeholders fill A1:E6, while A7 and F1 hold text just below and right of that
            // range.
            Write(path, new[] { "", "True", "MultiDevice", "A1:E6", "", "Multi notes" }, new[]
            {
                "A1", "Device", "B1", "<< Tables_PhaseA >>", "C1", "<< Tables_PhaseC >>", "D1", "<< Tables_Amps >>", "E1", "<< Tables_LastReset >>",
                "A2", "<< ~Dn >>", "B2", "<< ~T:VOLTAGE_A >>", "C2", "<< ~T:VOLTAGE_C >>", "D2", "<< ~T:CURRENT_A >>", "E2", "<< ~T:LAST_RESET >>",
                "A4", "Totals", "D6", "<< Threshold;B2:C6;Min=119;Max=121;MinColor=#0000ff;MaxColor=#ff0000 >>",
                "A7", "Outside row", "F1", "Outside column"
            }, (book, sheet) =>
            {
                var green = book.CreateCellStyle();
                var font = (XSSFFont)book.CreateFont();
                font.SetColor(new XSSFColor(new byte[] { 0, 128, 0 }));
                green.SetFont(font);
                var date = book.CreateCellStyle();
                date.DataFormat = book.CreateDataFormat().GetFormat("yyyy-mm-dd hh:mm");
                // Styling runs after the values are set, so Cell returns the existing cells and
                // creates empty styled ones where no text was given, such as B3 to B6.
                for (var row = 2; row <= 6; row++)
                {
                    Cell(sheet, "B" + row).CellStyle = green;
                    Cell(sheet, "C" + row).CellStyle = green;
                    Cell(sheet, "E" + row).CellStyle = date;
                }
            });
        }

        public static void Single(string path)
        {
            // Here the address text "unused" also sits in the sixth configuration row, and B3
            // holds a placeholder key in the same form as the others.
            Write(path, new[] { "Tables_PowerFlowSummaryTableName", "False", "SingleDevice", "B2:C3", "Tables_RatingsValuesNote", "unused" }, new[]
            {
                "A1", "Outside", "B2", "<< Tables_Amps >>", "C2", "<< ~T:CURRENT_A >>", "B3", "<< Missing_Key >>", "C3", "<< ~T:FREQUENCY >>"
            });
        }

        /// <summary>Cells are given as address and text pairs, e.g. "B2", "&lt;&lt; ~Dn &gt;&gt;".</summary>
        public static void Write(string path, string[] config, string[] cells, Action<IWorkbook, ISheet> style = null)
        {
            var book = new XSSFWorkbook();
            var sheet = book.CreateSheet("Table");
            // Reads addresses at even indexes and texts at odd ones; an array of odd length throws
            // on its last address.
            for (var i = 0; i < cells.Length; i += 2)
            {
                Cell(sheet, cells[i]).SetCellValue(cells[i + 1]);
            }
            if (style != null)
            {
                style(book, sheet);
            }
            if (config != null)
            {
                var settings = book.CreateSheet("CONFIGURATION");
                for (var row = 0; row < config.Length; row++)
                {
                    // Cell index 1 is column B, and zero-based row i is spreadsheet row i+1.
                    settings.CreateRow(row).CreateCell(1).SetCellValue(config[row]);
                }
            }
            using (var file = File.Create(path))
            {
                book.Write(file);
            }
        }

        private static ICell Cell(ISheet sheet, string address)
        {
            // CellReference parses "D6" into zero-based row 5, column 3.
            var reference = new CellReference(address);
            var row = sheet.GetRow(reference.Row) ?? sheet.CreateRow(reference.Row);
            return row.GetCell(reference.Col) ?? row.CreateCell(reference.Col);
        }
    }
}
