// Stand-in for the CustomGridView library's clickable grid: a GridView whose data rows post back
// when clicked and raise RowClicked with the clicked row.
using System;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace CustomGridView
{
    /// <summary>
    /// Handles a click on a data row.
    /// </summary>
    public delegate void GridViewRowClickedEventHandler(object sender, GridViewRowClickedEventArgs args);

    /// <summary>
    /// A GridView whose data rows post back when clicked.
    /// </summary>
    public class CustomClickableGridView : GridView
    {
        private const string RowClickedArgumentPrefix = "RowClicked$";

        public event GridViewRowClickedEventHandler RowClicked;

        protected override void Render(HtmlTextWriter writer)
        {
            foreach (GridViewRow row in Rows)
            {
                if (row.RowType == DataControlRowType.DataRow)
                {
                    var argument = RowClickedArgumentPrefix + row.RowIndex.ToString(CultureInfo.InvariantCulture);
                    row.Attributes["onclick"] = Page.ClientScript.GetPostBackEventReference(this, argument, true);
                }
            }
            base.Render(writer);
        }

        protected override void RaisePostBackEvent(string eventArgument)
        {
            int rowIndex;
            if (eventArgument == null || !eventArgument.StartsWith(RowClickedArgumentPrefix, StringComparison.Ordinal)
                || !int.TryParse(eventArgument.Substring(RowClickedArgumentPrefix.Length), NumberStyles.Integer, CultureInfo.InvariantCulture, out rowIndex))
            {
                base.RaisePostBackEvent(eventArgument);
                return;
            }

            Page.ClientScript.ValidateEvent(UniqueID, eventArgument);
            if (rowIndex >= 0 && rowIndex < Rows.Count && RowClicked != null)
            {
                RowClicked(this, new GridViewRowClickedEventArgs(Rows[rowIndex]));
            }
        }
    }
}
