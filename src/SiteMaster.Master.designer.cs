namespace LiveViewViewer {

  public partial class SiteMaster {

    protected global::System.Web.UI.WebControls.ContentPlaceHolder HeadContent;

    protected global::System.Web.UI.ScriptManager ScriptManager1;

    protected global::C1.Web.Wijmo.Controls.C1Dialog.C1Dialog SiteMessageDialog;

    protected global::System.Web.UI.WebControls.Label SiteMessageDialogText;

    protected global::C1.Web.Wijmo.Controls.C1Dialog.C1Dialog ViewNameDialog;

    protected global::System.Web.UI.WebControls.Label Label1;

    protected global::System.Web.UI.WebControls.TextBox ViewNamePrompt;

    protected global::System.Web.UI.UpdatePanel MenuBarButtonsUpdatePanel;

    protected global::System.Web.UI.WebControls.ImageButton HelpButton;

    protected global::System.Web.UI.WebControls.ImageButton NotesButton;

    protected global::System.Web.UI.WebControls.ImageButton SaveButton;

    protected global::System.Web.UI.UpdateProgress UpdateProgressCtrl;

    protected global::System.Web.UI.WebControls.ContentPlaceHolder MainContent;
  }
}
