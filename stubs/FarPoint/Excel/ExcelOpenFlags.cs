// Stand-in for the Spread grid control (FarPoint Spread for ASP.NET): the options of
// FpSpread.OpenExcel; only the "no options" value is used.
namespace FarPoint.Excel
{
    /// <summary>Options for opening a workbook.</summary>
    public enum ExcelOpenFlags
    {
        NoFlagsSet = 0
    }
}
