// Stand-in for the Spread grid control (FarPoint Spread for ASP.NET): a block of cells given by
// its top-left cell and its size.
namespace FarPoint.Web.Spread.Model
{
    /// <summary>A rectangular block of cells.</summary>
    public class CellRange
    {
        public CellRange(int row, int column, int rowCount, int columnCount)
        {
            Row = row;
            Column = column;
            RowCount = rowCount;
            ColumnCount = columnCount;
        }

        public int Row { get; private set; }

        public int Column { get; private set; }

        public int RowCount { get; private set; }

        public int ColumnCount { get; private set; }
    }
}
