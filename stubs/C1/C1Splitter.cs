// Stand-in for the ComponentOne Wijmo for WebForms splitter control
// (C1.Web.Wijmo.Controls.C1Splitter.C1Splitter): lays its two panes side by side, the first
// SplitterDistance pixels wide. Only what LiveViewViewer's page uses.
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace C1.Web.Wijmo.Controls.C1Splitter
{
    /// <summary>
    /// Two panes side by side; the controls in the pane templates are fields of the page.
    /// </summary>
    [ParseChildren(true)]
    [PersistChildren(false)]
    public class C1Splitter : WebControl
    {
        private readonly Panel _panel1 = new Panel();
        private readonly Panel _panel2 = new Panel();

        public C1Splitter() : base(HtmlTextWriterTag.Table)
        {
            SplitterDistance = 300;
        }

        /// <summary>
        /// Width of the first pane in pixels.
        /// </summary>
        public int SplitterDistance { get; set; }

        [TemplateInstance(TemplateInstance.Single)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [Browsable(false)]
        public ITemplate Panel1 { get; set; }

        [TemplateInstance(TemplateInstance.Single)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [Browsable(false)]
        public ITemplate Panel2 { get; set; }

        protected override void OnInit(System.EventArgs e)
        {
            Controls.Add(_panel1);
            Controls.Add(_panel2);
            if (Panel1 != null)
            {
                Panel1.InstantiateIn(_panel1);
            }
            if (Panel2 != null)
            {
                Panel2.InstantiateIn(_panel2);
            }
            base.OnInit(e);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.RenderBeginTag(HtmlTextWriterTag.Tr);
            writer.AddStyleAttribute(HtmlTextWriterStyle.Width, SplitterDistance + "px");
            writer.AddStyleAttribute(HtmlTextWriterStyle.VerticalAlign, "top");
            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            _panel1.RenderControl(writer);
            writer.RenderEndTag();
            writer.AddStyleAttribute(HtmlTextWriterStyle.VerticalAlign, "top");
            writer.RenderBeginTag(HtmlTextWriterTag.Td);
            _panel2.RenderControl(writer);
            writer.RenderEndTag();
            writer.RenderEndTag();
        }
    }
}
