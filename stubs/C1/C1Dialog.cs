// Stand-in for the ComponentOne Wijmo for WebForms dialog control
// (C1.Web.Wijmo.Controls.C1Dialog.C1Dialog): holds its controls in a box that stays hidden until
// the page's script shows it (style.display = "block") and that the script hides again.
using System.Web.UI;
using System.Web.UI.WebControls;

namespace C1.Web.Wijmo.Controls.C1Dialog
{
    /// <summary>
    /// A hidden box in the middle of the window, opened and closed by the page's script.
    /// </summary>
    public class C1Dialog : Panel
    {
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            Style["display"] = "none";
            Style["position"] = "fixed";
            Style["top"] = "30%";
            Style["left"] = "35%";
            Style["z-index"] = "1000";
            Style["background-color"] = "#FFFFFF";
            Style["border"] = "1px solid #63656B";
            Style["padding"] = "12px";
            base.AddAttributesToRender(writer);
        }
    }
}
