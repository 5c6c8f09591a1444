// Stand-in for the Spread grid control (FarPoint Spread for ASP.NET): reads the sheets of an
// .xlsx workbook through NPOI into SheetViews: shown text, value, font colour (tint applied) and
// number format of every cell, the used row and column counts, and the hidden rows and columns.
// Any failure becomes an ExcelException.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using FarPoint.Excel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace FarPoint.Web.Spread
{
    /// <summary>Loads workbook sheets into SheetViews.</summary>
    internal static class ExcelReader
    {
        /// <summary>Reads every sheet, or only the sheet at sheetIndex when it is not negative.</summary>
        public static List<SheetView> Read(string path, int sheetIndex)
        {
            try
            {
                IWorkbook workbook;
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    workbook = WorkbookFactory.Create(stream);
                }
                var sheets = new List<SheetView>();
                if (sheetIndex >= 0)
                {
                    sheets.Add(ReadSheet(workbook, workbook.GetSheetAt(sheetIndex)));
                }
                else
                {
                    for (var i = 0; i < workbook.NumberOfSheets; i++)
                    {
                        sheets.Add(ReadSheet(workbook, workbook.GetSheetAt(i)));
                    }
                }
                return sheets;
            }
            catch (Exception exception)
            {
                throw new ExcelException(exception.Message, exception);
            }
        }

        private static SheetView ReadSheet(IWorkbook workbook, ISheet sheet)
        {
            var view = new SheetView();
            var data = view.Data;
            var formatter = new DataFormatter();
            data.SheetName = sheet.SheetName;
            for (var r = sheet.FirstRowNum; r <= sheet.LastRowNum; r++)
            {
                var row = sheet.GetRow(r);
                if (row == null)
                {
                    continue;
                }
                view.Rows[r].Visible = !row.ZeroHeight;
                data.RowCount = r + 1;
                data.ColumnCount = Math.Max(data.ColumnCount, row.LastCellNum);
                foreach (var cell in row.Cells)
                {
                    data.Cells[Cell.Key(r, cell.ColumnIndex)] = ReadCell(workbook, cell, formatter);
                }
            }
            for (var c = 0; c < data.ColumnCount; c++)
            {
                view.Columns[c].Visible = !sheet.IsColumnHidden(c);
            }
            return view;
        }

        private static CellData ReadCell(IWorkbook workbook, ICell cell, DataFormatter formatter)
        {
            var style = cell.CellStyle;
            // Only the text, value, number format and font colour are taken from each cell. The
            // Spread control's Excel import also brings in fills, fonts, alignment, borders and
            // merged spans, and this stub drops all of those.
            var data = new CellData { Format = style.GetDataFormatString() ?? "General" };
            var type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
            switch (type)
            {
                case CellType.Numeric:
                    var number = cell.NumericCellValue;
                    data.Text = formatter.FormatRawCellContents(number, style.DataFormat, data.Format);
                    data.Value = DateUtil.IsCellDateFormatted(cell) ? (object)cell.DateCellValue : number;
                    break;
                case CellType.String:
                    data.Text = cell.StringCellValue;
                    data.Value = data.Text;
                    break;
                case CellType.Boolean:
                    data.Text = cell.BooleanCellValue ? "TRUE" : "FALSE";
                    data.Value = cell.BooleanCellValue;
                    break;
                case CellType.Error:
                    data.Text = FormulaError.ForInt(cell.ErrorCellValue).String;
                    data.Value = data.Text;
                    break;
            }

            // Automatic or missing font colours show as black.
            var font = style.GetFont(workbook) as XSSFFont;
            // A font read from an .xls workbook is not an XSSFFont, so every cell of such a
            // workbook shows black here. The Spread control keeps the font colours of .xls
            // workbooks.
            var color = font == null ? null : font.GetXSSFColor();
            var rgb = color == null ? null : color.GetRgbWithTint();
            data.ForeColor = rgb == null || rgb.Length < 3
                ? Color.Black
                : Color.FromArgb(rgb[rgb.Length - 3], rgb[rgb.Length - 2], rgb[rgb.Length - 1]);
            return data;
        }
    }
}
