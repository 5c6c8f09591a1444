// Stand-in for the Spread grid control (FarPoint Spread for ASP.NET): the exception that opening
// an Excel workbook throws when the file cannot be read or lacks the requested sheet.
using System;

namespace FarPoint.Excel
{
    /// <summary>Thrown when a workbook cannot be opened.</summary>
    [Serializable]
    public class ExcelException : Exception
    {
        internal ExcelException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
