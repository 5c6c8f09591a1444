// Stand-in for the Spread grid control (FarPoint Spread for ASP.NET): the FpSpread web control.
// It opens .xlsx workbooks into its sheets (through ExcelReader/NPOI), keeps the sheets in view
// state across postbacks, and renders the first sheet as a plain HTML table.
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;
using FarPoint.Excel;

namespace FarPoint.Web.Spread
{
    /// <summary>The Spread grid web control.</summary>
    public class FpSpread : WebControl
    {
        private readonly SheetViewCollection _sheets = new SheetViewCollection();
        private readonly CommandBarInfo _commandBar = new CommandBarInfo();

        public FpSpread()
        {
            _sheets.Add(new SheetView());
        }

        public SheetViewCollection Sheets
        {
            get { return _sheets; }
        }

        public CommandBarInfo CommandBar
        {
            get { return _commandBar; }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        /// <summary>Replaces the sheets with all sheets of the workbook.</summary>
        public void OpenExcel(string path)
        {
            OpenExcel(path, ExcelOpenFlags.NoFlagsSet);
        }

        /// <summary>Replaces the sheets with all sheets of the workbook.</summary>
        public void OpenExcel(string path, ExcelOpenFlags flags)
        {
            // The flags argument is ignored, so every sheet is always imported in full. In the
            // Spread control these flags change what the import brings in.
            var sheets = ExcelReader.Read(path, -1);
            _sheets.Clear();
            foreach (var sheet in sheets)
            {
                _sheets.Add(sheet);
            }
        }

        /// <summary>Loads the workbook's sheet excelSheetIndex into sheet spreadSheetIndex.</summary>
        public void OpenExcel(string path, int spreadSheetIndex, int excelSheetIndex)
        {
            _sheets[spreadSheetIndex] = ExcelReader.Read(path, excelSheetIndex)[0];
        }

        protected override object SaveViewState()
        {
            var sheets = new SheetData[_sheets.Count];
            for (var i = 0; i < sheets.Length; i++)
            {
                sheets[i] = _sheets[i].Data;
            }
            return new Pair(base.SaveViewState(), sheets);
        }

        protected override void LoadViewState(object savedState)
        {
            var state = (Pair)savedState;
            base.LoadViewState(state.First);
            _sheets.Clear();
            foreach (var data in (SheetData[])state.Second)
            {
                _sheets.Add(new SheetView(data));
            }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            writer.AddStyleAttribute(HtmlTextWriterStyle.Overflow, "auto");
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (_sheets.Count == 0)
            {
                return;
            }
            // Only the first sheet is drawn, as a static HTML table with no client script,
            // editing, paging or command bar. The Spread control renders its active sheet as an
            // interactive grid.
            var sheet = _sheets[0].Data;
            var border = sheet.GridLines == GridLines.None ? null : "1px solid #d0d7e5";
            writer.AddStyleAttribute(HtmlTextWriterStyle.BorderCollapse, "collapse");
            writer.RenderBeginTag(HtmlTextWriterTag.Table);
            if (sheet.ColumnHeaderVisible)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                if (sheet.RowHeaderVisible)
                {
                    WriteCell(writer, HtmlTextWriterTag.Th, "", Color.Empty, border);
                }
                for (var c = 0; c < sheet.ColumnCount; c++)
                {
                    if (!sheet.HiddenColumns.Contains(c))
                    {
                        WriteCell(writer, HtmlTextWriterTag.Th, Column.Letters(c), Color.Empty, border);
                    }
                }
                writer.RenderEndTag();
            }
            for (var r = 0; r < sheet.RowCount; r++)
            {
                if (sheet.HiddenRows.Contains(r))
                {
                    continue;
                }
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                if (sheet.RowHeaderVisible)
                {
                    WriteCell(writer, HtmlTextWriterTag.Th, (r + 1).ToString(CultureInfo.InvariantCulture), Color.Empty, border);
                }
                for (var c = 0; c < sheet.ColumnCount; c++)
                {
                    if (sheet.HiddenColumns.Contains(c))
                    {
                        continue;
                    }
                    CellData cell;
                    sheet.Cells.TryGetValue(Cell.Key(r, c), out cell);
                    WriteCell(writer, HtmlTextWriterTag.Td, cell == null ? "" : cell.Text, cell == null ? Color.Empty : cell.ForeColor, border);
                }
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
        }

        private static void WriteCell(HtmlTextWriter writer, HtmlTextWriterTag tag, string text, Color color, string border)
        {
            if (!color.IsEmpty && color.A != 0)
            {
                writer.AddStyleAttribute(HtmlTextWriterStyle.Color, string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B));
            }
            if (border != null)
            {
                writer.AddStyleAttribute("border", border);
            }
            writer.RenderBeginTag(tag);
            writer.WriteEncodedText(text);
            writer.RenderEndTag();
        }
    }

    /// <summary>The sheets of the control.</summary>
    public class SheetViewCollection
    {
        private readonly List<SheetView> _sheets = new List<SheetView>();

        public SheetView this[int index]
        {
            get { return _sheets[index]; }
            set { _sheets[index] = value; }
        }

        public int Count
        {
            get { return _sheets.Count; }
        }

        public void Add(SheetView sheet)
        {
            _sheets.Add(sheet);
        }

        public void Remove(SheetView sheet)
        {
            _sheets.Remove(sheet);
        }

        internal void Clear()
        {
            _sheets.Clear();
        }
    }

    /// <summary>The command bar under the grid; this stand-in renders none.</summary>
    public class CommandBarInfo
    {
        public bool Visible { get; set; }
    }
}
