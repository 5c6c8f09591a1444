// Stand-in for the CustomGridView library's row-click event data.
using System;
using System.Web.UI.WebControls;

namespace CustomGridView
{
    /// <summary>
    /// The row of a CustomClickableGridView that was clicked.
    /// </summary>
    public class GridViewRowClickedEventArgs : EventArgs
    {
        public GridViewRowClickedEventArgs(GridViewRow row)
        {
            Row = row;
        }

        public GridViewRow Row { get; private set; }
    }
}
