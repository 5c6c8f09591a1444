/*
 * Sets up the master page's menu bar: localized tooltips on first load, a client-side click on the
 * help button that opens the help page in a new window, and the save button's enabled state and
 * tooltip. Clicks on the notes and print image buttons are passed on as public events for content
 * pages to subscribe to.
 */
using System;
using System.Web.UI;

namespace LiveViewViewer {
  using LiveViewViewer.Helpers;

  public partial class SiteMaster : System.Web.UI.MasterPage {

    #region Public events

    /// <summary>
    /// Raised with null EventArgs, so subscribers must not read the args.
    /// </summary>
    public event EventHandler<EventArgs> NotesButtonClicked;
    public event EventHandler<EventArgs> PrintButtonClicked;

    #endregion

    #region Public methods

    /// <summary>
    /// Enable or disable the save menu bar button
    /// </summary>
    /// <param name="enable">True to enable, false to disable</param>
    public void EnableOrDisableSaveButton(bool enable) {
      SaveButton.Enabled = enable;
      SaveButton.ToolTip = enable ? LocalizationHelper.Res("SaveTooltip") : LocalizationHelper.Res("SaveTooltipDisabled");
      // Refreshes the update panel so the new save state reaches the browser during a partial
      // postback.
      MenuBarButtonsUpdatePanel.Update();
    }

    #endregion

    #region MasterPage callback methods

    protected void Page_Init(object sender, EventArgs e) {
      if (!IsPostBack) {
        // Initial tooltips
        HelpButton.ToolTip = LocalizationHelper.Res("HelpTooltip");
        NotesButton.ToolTip = LocalizationHelper.Res("NotesTooltip");
        SaveButton.ToolTip = LocalizationHelper.Res("SaveTooltipDisabled");
      }
    }

    protected void Page_Load(object sender, EventArgs e) {
      if (!IsPostBack) {
        // Adding the script only when it is absent avoids a second onClick attribute.
        if (HelpButton.Attributes["onClick"] == null) {
          string jscript;
          jscript = "window.open('" + Page.ResolveUrl("~/Help/LiveViewViewer.htm") + "')";
          HelpButton.Attributes.Add("onClick", jscript);
        }
      }
    }

    #endregion

    #region MasterPage event methods

    protected void OnDisplayNotesClicked(object sender, ImageClickEventArgs e) {
      // Null when no content page has subscribed, so nothing is raised.
      if (NotesButtonClicked != null) {
        NotesButtonClicked(this, null);
      }
    }

    protected void OnPrintButtonClicked(object sender, ImageClickEventArgs e) {
      if (PrintButtonClicked != null) {
        PrintButtonClicked(this, null);
      }
    }

    #endregion
  }
}
