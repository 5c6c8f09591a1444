// Stand-in for the Spread grid control (FarPoint Spread for ASP.NET): a sheet of the grid with
// its size, cells, hidden rows and columns, headers, grid lines and named styles. Everything
// but the named styles lives in a serializable SheetData that the control keeps in view state.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Web.UI.WebControls;

namespace FarPoint.Web.Spread
{
    /// <summary>One sheet of the grid.</summary>
    public class SheetView
    {
        private readonly NamedStyleCollection _namedStyles = new NamedStyleCollection();
        private readonly SheetSelectionModel _selectionModel = new SheetSelectionModel();

        public SheetView()
            : this(new SheetData())
        {
        }

        internal SheetView(SheetData data)
        {
            Data = data;
            Cells = new CellCollection(data);
            Rows = new RowCollection(data);
            Columns = new ColumnCollection(data);
            RowHeader = new RowHeader(data);
            ColumnHeader = new ColumnHeader(data, Columns);
        }

        internal SheetData Data { get; private set; }

        public CellCollection Cells { get; private set; }

        public RowCollection Rows { get; private set; }

        public ColumnCollection Columns { get; private set; }

        public RowHeader RowHeader { get; private set; }

        public ColumnHeader ColumnHeader { get; private set; }

        public NamedStyleCollection NamedStyles
        {
            get { return _namedStyles; }
        }

        public SheetSelectionModel SelectionModel
        {
            get { return _selectionModel; }
        }

        public string SheetName
        {
            get { return Data.SheetName; }
            set { Data.SheetName = value; }
        }

        public int RowCount
        {
            get { return Data.RowCount; }
            set { Data.RowCount = value; }
        }

        public int ColumnCount
        {
            get { return Data.ColumnCount; }
            set { Data.ColumnCount = value; }
        }

        public bool RowHeaderVisible
        {
            get { return Data.RowHeaderVisible; }
            set { Data.RowHeaderVisible = value; }
        }

        public bool ColumnHeaderVisible
        {
            get { return Data.ColumnHeaderVisible; }
            set { Data.ColumnHeaderVisible = value; }
        }

        public GridLines GridLines
        {
            get { return Data.GridLines; }
            set { Data.GridLines = value; }
        }

        public int PageSize
        {
            get { return Data.PageSize; }
            set { Data.PageSize = value; }
        }

        public bool Protect
        {
            get { return Data.Protect; }
            set { Data.Protect = value; }
        }

        public int ActiveRow
        {
            get { return Data.ActiveRow; }
            set { Data.ActiveRow = value; }
        }

        public int ActiveColumn
        {
            get { return Data.ActiveColumn; }
            set { Data.ActiveColumn = value; }
        }

        public Color SelectionBackColor
        {
            get { return Data.SelectionBackColor; }
            set { Data.SelectionBackColor = value; }
        }
    }

    /// <summary>The state of a sheet that survives postbacks.</summary>
    [Serializable]
    internal class SheetData
    {
        public string SheetName = "Sheet1";
        public int RowCount;
        public int ColumnCount;
        public bool RowHeaderVisible = true;
        public bool ColumnHeaderVisible = true;
        public GridLines GridLines = GridLines.Both;
        public int PageSize = 10;
        public bool Protect;
        public int ActiveRow;
        public int ActiveColumn;
        public Color SelectionBackColor;
        public Dictionary<long, CellData> Cells = new Dictionary<long, CellData>();
        public HashSet<int> HiddenRows = new HashSet<int>();
        public HashSet<int> HiddenColumns = new HashSet<int>();
    }

    /// <summary>A row or column, or a run of them, that can be hidden; a row is no more than this.</summary>
    public class Band
    {
        private readonly HashSet<int> _hidden;
        private readonly int _last;

        internal Band(HashSet<int> hidden, int first, int last)
        {
            _hidden = hidden;
            First = first;
            _last = last;
        }

        internal int First { get; private set; }

        public bool Visible
        {
            get { return !_hidden.Contains(First); }
            set
            {
                for (var i = First; i <= _last; i++)
                {
                    if (value)
                    {
                        _hidden.Remove(i);
                    }
                    else
                    {
                        _hidden.Add(i);
                    }
                }
            }
        }
    }

    /// <summary>A column, or a run of columns, of a sheet.</summary>
    public class Column : Band
    {
        internal Column(HashSet<int> hidden, int first, int last)
            : base(hidden, first, last)
        {
        }

        /// <summary>The header text: the column letters A, B, ..., Z, AA, AB, ...</summary>
        public string Label
        {
            get { return Letters(First); }
        }

        internal static string Letters(int column)
        {
            var letters = "";
            for (var n = column + 1; n > 0; n = (n - 1) / 26)
            {
                letters = (char)('A' + (n - 1) % 26) + letters;
            }
            return letters;
        }
    }

    /// <summary>The rows of a sheet.</summary>
    public class RowCollection
    {
        private readonly SheetData _sheet;

        internal RowCollection(SheetData sheet)
        {
            _sheet = sheet;
        }

        public Band this[int row]
        {
            get { return new Band(_sheet.HiddenRows, row, row); }
        }

        public Band this[int first, int last]
        {
            get { return new Band(_sheet.HiddenRows, first, last); }
        }

        public int Count
        {
            get { return _sheet.RowCount; }
        }
    }

    /// <summary>The columns of a sheet.</summary>
    public class ColumnCollection
    {
        private readonly SheetData _sheet;

        internal ColumnCollection(SheetData sheet)
        {
            _sheet = sheet;
        }

        public Column this[int column]
        {
            get { return new Column(_sheet.HiddenColumns, column, column); }
        }

        public Column this[int first, int last]
        {
            get { return new Column(_sheet.HiddenColumns, first, last); }
        }
    }

    /// <summary>The row-number header at the left of a sheet.</summary>
    public class RowHeader
    {
        private readonly SheetData _sheet;

        internal RowHeader(SheetData sheet)
        {
            _sheet = sheet;
        }

        public bool Visible
        {
            get { return _sheet.RowHeaderVisible; }
            set { _sheet.RowHeaderVisible = value; }
        }
    }

    /// <summary>The column-letter header at the top of a sheet.</summary>
    public class ColumnHeader
    {
        private readonly SheetData _sheet;

        internal ColumnHeader(SheetData sheet, ColumnCollection columns)
        {
            _sheet = sheet;
            Columns = columns;
        }

        public ColumnCollection Columns { get; private set; }

        public bool Visible
        {
            get { return _sheet.ColumnHeaderVisible; }
            set { _sheet.ColumnHeaderVisible = value; }
        }
    }

    /// <summary>The selection of a sheet; this stand-in keeps none.</summary>
    public class SheetSelectionModel
    {
        /// <summary>
        /// Does nothing in this stub, unlike Spread, where clearing removes the sheet's selected
        /// ranges.
        /// </summary>
        public void ClearSelection()
        {
        }
    }
}
