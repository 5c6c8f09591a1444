/*
 * Looks up localized strings in global resources for the current UI culture, and falls back to the
 * key itself when nothing usable is found. The one-argument overloads use the default resource
 * set. ResC then escapes the looked-up text so it can be placed inside a quoted JavaScript string
 * literal.
 */
using System.Text;
using System.Web;
using System.Threading;

namespace LiveViewViewer.Helpers {
    public static class LocalizationHelper {
        private const string DEFAULT_RESX_NAME = "LiveViewViewer";

        public static string Res(string resourceSet, string resourceKey) {

            // Lookup uses CurrentUICulture, so the user's UI language picks the text.
            string result = HttpContext.GetGlobalResourceObject(resourceSet, resourceKey,
                   Thread.CurrentThread.CurrentUICulture) as string;

            // A missing or non-string resource yields the key instead of null, so an unknown key
            // "Save" is shown as "Save".
            if (result == null)
                return resourceKey;
            else
                return result;
        }
        public static string Res(string resourceKey) {
            return Res(DEFAULT_RESX_NAME, resourceKey);
        }
        /// <summary>
        /// Escaping runs after lookup, so a fallback key is escaped too.
        /// </summary>
        public static string ResC(string resourceKey) {
            return EncodeJsString(Res(DEFAULT_RESX_NAME, resourceKey));
        }

        /// <summary>
        /// Both quote kinds are escaped, so the result fits single- or double-quoted literals.
        /// </summary>
        private static string EncodeJsString(string text) {
            var sb = new StringBuilder();
            foreach (var c in text) {
                switch (c) {
                    case '\"':
                        sb.Append("\\\"");
                        break;
                    case '\\':
                        sb.Append("\\\\");
                        break;
                    case '\b':
                        sb.Append("\\b");
                        break;
                    case '\f':
                        sb.Append("\\f");
                        break;
                    case '\n':
                        sb.Append("\\n");
                        break;
                    case '\r':
                        sb.Append("\\r");
                        break;
                    case '\t':
                        sb.Append("\\t");
                        break;
                    case '\'':
                        sb.Append("\\'");
                        break;
                    default:
                        var i = (int)c;
                        if (i < 32 || i > 127) {
                            sb.AppendFormat("\\u{0:X04}", i);
                        }
                        else {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.ToString();
        }
    }
}
