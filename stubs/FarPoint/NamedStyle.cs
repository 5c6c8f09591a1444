// Stand-in for the Spread grid control (FarPoint Spread for ASP.NET): named cell styles and a
// sheet's list of them. They are only recorded; cells refer to them by name.
using System.Collections.Generic;
using System.Drawing;
using System.Web.UI.WebControls;

namespace FarPoint.Web.Spread
{
    /// <summary>A cell style that cells refer to by name.</summary>
    public class NamedStyle
    {
        // FontInfo has no public constructor, so the font comes from a Style.
        private readonly Style _style = new Style();

        public NamedStyle(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public Color BackColor { get; set; }

        public Color ForeColor { get; set; }

        public HorizontalAlign HorizontalAlign { get; set; }

        public FontInfo Font
        {
            get { return _style.Font; }
        }
    }

    /// <summary>The named styles of a sheet.</summary>
    public class NamedStyleCollection
    {
        private readonly List<NamedStyle> _styles = new List<NamedStyle>();

        public void Add(NamedStyle style)
        {
            _styles.Add(style);
        }
    }
}
