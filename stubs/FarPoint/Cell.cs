// Stand-in for the Spread grid control (FarPoint Spread for ASP.NET): a cell, or a block of cells,
// of a sheet. Its text, value, tag, colour, format, lock and style name are kept in the sheet's
// sparse cell store; a value set on it is shown formatted by the cell's Excel number format
// through NPOI.
using System;
using System.Drawing;
using NPOI.SS.UserModel;

namespace FarPoint.Web.Spread
{
    /// <summary>A cell (or, for setters, every cell of a block) of a sheet.</summary>
    public class Cell
    {
        private readonly SheetData _sheet;
        private readonly int _row;
        private readonly int _column;
        private readonly int _lastRow;
        private readonly int _lastColumn;

        internal Cell(SheetData sheet, int row, int column, int lastRow, int lastColumn)
        {
            _sheet = sheet;
            _row = row;
            _column = column;
            _lastRow = lastRow;
            _lastColumn = lastColumn;
        }

        public string Text
        {
            get
            {
                var data = Find();
                return data == null ? "" : data.Text;
            }
            set
            {
                Apply(data =>
                {
                    data.Text = value;
                    data.Value = value;
                });
            }
        }

        /// <summary>The raw value; setting it shows it formatted by the cell's format.</summary>
        public object Value
        {
            get
            {
                var data = Find();
                return data == null ? null : data.Value;
            }
            set
            {
                Apply(data =>
                {
                    if (!Equals(data.Value, value))
                    {
                        data.Text = FormatValue(value, data.Format);
                    }
                    data.Value = value;
                });
            }
        }

        public object Tag
        {
            get
            {
                var data = Find();
                return data == null ? null : data.Tag;
            }
            set
            {
                Apply(data => data.Tag = value);
            }
        }

        public Color ForeColor
        {
            get
            {
                var data = Find();
                return data == null ? Color.Empty : data.ForeColor;
            }
            set
            {
                Apply(data => data.ForeColor = value);
            }
        }

        public bool Locked
        {
            get
            {
                var data = Find();
                return data != null && data.Locked;
            }
            set
            {
                Apply(data => data.Locked = value);
            }
        }

        public string StyleName
        {
            get
            {
                var data = Find();
                return data == null ? null : data.StyleName;
            }
            set
            {
                Apply(data => data.StyleName = value);
            }
        }

        /// <summary>
        /// The cell's number format as a GeneralCellType when it is General or a date format;
        /// null for other formats and for none.
        /// </summary>
        public object Formatter
        {
            get
            {
                var data = Find();
                return data == null || data.Format == null || (data.Format != "General" && !DateUtil.IsADateFormat(-1, data.Format)) ? null : new GeneralCellType { FormatString = data.Format };
            }
        }

        internal static long Key(int row, int column)
        {
            return ((long)row << 32) | (uint)column;
        }

        internal static string FormatValue(object value, string format)
        {
            if (value == null)
            {
                return "";
            }
            if (value is DateTime)
            {
                value = DateUtil.GetExcelDate((DateTime)value);
            }
            if (value is double)
            {
                return new DataFormatter().FormatRawCellContents((double)value, -1, format ?? "General");
            }
            return value.ToString();
        }

        private CellData Find()
        {
            CellData data;
            _sheet.Cells.TryGetValue(Key(_row, _column), out data);
            return data;
        }

        private void Apply(Action<CellData> change)
        {
            for (var row = _row; row <= _lastRow; row++)
            {
                for (var column = _column; column <= _lastColumn; column++)
                {
                    CellData data;
                    if (!_sheet.Cells.TryGetValue(Key(row, column), out data))
                    {
                        data = new CellData();
                        _sheet.Cells[Key(row, column)] = data;
                    }
                    change(data);
                }
            }
        }
    }

    /// <summary>The stored content of one cell (kept in view state).</summary>
    [Serializable]
    internal class CellData
    {
        public string Text = "";
        public object Value;
        public object Tag;
        public Color ForeColor;
        public bool Locked;
        public string StyleName;
        public string Format;
    }

    /// <summary>The cells of a sheet, by position or by block.</summary>
    public class CellCollection
    {
        private readonly SheetData _sheet;

        internal CellCollection(SheetData sheet)
        {
            _sheet = sheet;
        }

        public Cell this[int row, int column]
        {
            get { return new Cell(_sheet, row, column, row, column); }
        }

        public Cell this[int row, int column, int lastRow, int lastColumn]
        {
            get { return new Cell(_sheet, row, column, lastRow, lastColumn); }
        }
    }

    /// <summary>A cell type that shows values with an Excel number format.</summary>
    public class GeneralCellType
    {
        public string FormatString { get; set; }
    }
}
