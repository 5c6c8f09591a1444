/*
 * Talks to the site under test over HTTP, sharing one cookie container so the session carries from
 * each request to the next. Get and Post keep the returned page in Html, and Fields, Field, Text,
 * Tag, Row, Devices and Grid all read that last page with regular expressions, so each must follow
 * the request whose page it inspects. Post rebuilds a postback from the inputs Fields finds in
 * that page, applies the caller's changes and sets the event target and argument; Open, Click,
 * ClickTable and Display are built on it. Get, Post, Json and Upload all go through Send, which
 * turns HTTP errors into exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace LiveViewViewer.Tests
{
    /// <summary>
    /// Drives the site as a browser does: GETs, full WebForms postbacks of all the form's inputs,
    /// and JSON, SOAP and multipart requests, with one session cookie.
    /// </summary>
    public class Browser
    {
        /// <summary>
        /// Name prefix of the main content's controls, joined to an ID by callers, e.g. Main +
        /// "ViewTableButton".
        /// </summary>
        public const string Main = "ctl00$MainContent$";
        private readonly Site _site;
        /// <summary>
        /// The same container goes on every request, so cookies set by one response are sent with
        /// all later requests.
        /// </summary>
        private readonly CookieContainer _cookies = new CookieContainer();

        public Browser(Site site)
        {
            _site = site;
        }

        /// <summary>
        /// Page text of the last Get or Post; Json, Upload and direct Send calls leave it
        /// unchanged.
        /// </summary>
        public string Html { get; private set; }

        /// <summary>Loads the page and, like its SetCtrlSize startup script, posts the window size (800 x 1600) back.</summary>
        public Browser Open(string path = "/")
        {
            Get(path);
            // Must follow the Get, because Post builds its fields from the page that Get stored in
            // Html.
            Post("", "", Main + "ClientWindowHeight", "800", Main + "ClientWindowWidth", "1600");
            return this;
        }

        public string Get(string path)
        {
            Html = Send("GET", path, null, null);
            return Html;
        }

        /// <summary>Posts the form back; changes are name and value pairs, a null value leaves the field out.</summary>
        public string Post(string target, string argument, params string[] changes)
        {
            // Drops the page's own event fields so that the pair added below is the only one
            // posted.
            var fields = Fields().Where(field => field.Key != "__EVENTTARGET" && field.Key != "__EVENTARGUMENT").ToList();
            // Changes come in name and value pairs, and an odd count throws at changes[i + 1].
            // Each change removes every field of that name first, so ("x", null) removes x and
            // ("x", "1") replaces it.
            for (var i = 0; i < changes.Length; i += 2)
            {
                fields.RemoveAll(field => field.Key == changes[i]);
                if (changes[i + 1] != null)
                {
                    fields.Add(new KeyValuePair<string, string>(changes[i], changes[i + 1]));
                }
            }
            fields.Add(new KeyValuePair<string, string>("__EVENTTARGET", target));
            fields.Add(new KeyValuePair<string, string>("__EVENTARGUMENT", argument));
            var body = string.Join("&", fields.Select(field => HttpUtility.UrlEncode(field.Key) + "=" + HttpUtility.UrlEncode(field.Value)));
            // Every postback goes to /Default.aspx, whatever path was opened.
            Html = Send("POST", "/Default.aspx", "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(body));
            return Html;
        }

        /// <summary>Posts an image button: its NAME.x and NAME.y fields.</summary>
        public string Click(string imageButton, params string[] changes)
        {
            // WebForms recognises an image button click by its NAME.x and NAME.y fields, so the
            // coordinate values themselves are arbitrary; the event target stays empty.
            return Post("", "", changes.Concat(new[] { imageButton + ".x", "4", imageButton + ".y", "4" }).ToArray());
        }

        public string Json(string path, string json)
        {
            return Send("POST", path, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(json));
        }

        public string Send(string method, string path, string contentType, byte[] body, string soapAction = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(_site.BaseUrl + path);
            request.Method = method;
            request.CookieContainer = _cookies;
            // Two minutes, in milliseconds, both for the response and for reading the streams.
            request.Timeout = 120000;
            request.ReadWriteTimeout = 120000;
            if (soapAction != null)
            {
                request.Headers["SOAPAction"] = soapAction;
            }
            if (body != null)
            {
                request.ContentType = contentType;
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }
            try
            {
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (WebException exception)
            {
                // An error response's body is read so that the text between the first
                // 'exceptionMessage">' and the next </h2> can be added to the exception; the
                // message part is empty when no such text exists.
                var text = exception.Response == null ? "" : new StreamReader(exception.Response.GetResponseStream()).ReadToEnd();
                var message = Regex.Match(text, "exceptionMessage\">(.*?)</h2>", RegexOptions.Singleline).Groups[1].Value;
                throw new InvalidOperationException(method + " " + path + ": " + exception.Message + " " + message, exception);
            }
        }

        /// <summary>Uploads files as one multipart form: name and content pairs.</summary>
        public string Upload(string path, params object[] files)
        {
            // A fresh random boundary makes it unlikely to occur inside the file bytes.
            var boundary = "----lvv" + Guid.NewGuid().ToString("N");
            var body = new MemoryStream();
            for (var i = 0; i < files.Length; i += 2)
            {
                // Parts are named file0, file2, file4 and so on, because i steps by two. Each
                // content must be a byte[], or the cast below throws.
                var head = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"file" + i + "\"; filename=\"" + files[i] + "\"\r\nContent-Type: application/octet-stream\r\n\r\n";
                var bytes = Encoding.UTF8.GetBytes(head);
                body.Write(bytes, 0, bytes.Length);
                var content = (byte[])files[i + 1];
                body.Write(content, 0, content.Length);
                body.Write(Encoding.UTF8.GetBytes("\r\n"), 0, 2);
            }
            // The closing delimiter has two trailing dashes, which end the multipart body.
            var tail = Encoding.UTF8.GetBytes("--" + boundary + "--\r\n");
            body.Write(tail, 0, tail.Length);
            return Send("POST", path, "multipart/form-data; boundary=" + boundary, body.ToArray());
        }

        /// <summary>The form's inputs as a browser submits them: hidden, text, ticked checkboxes, selects, textareas.</summary>
        public List<KeyValuePair<string, string>> Fields()
        {
            var fields = new List<KeyValuePair<string, string>>();
            foreach (Match input in Regex.Matches(Html, "<input\\b([^>]*)>"))
            {
                var name = Attribute(input.Value, "name");
                var type = (Attribute(input.Value, "type") ?? "text").ToLowerInvariant();
                // Buttons and disabled inputs are left out, as a browser leaves them out; a button
                // reaches the server only when a caller adds it through changes.
                var skip = name == null || type == "submit" || type == "image" || type == "button" || input.Value.Contains("disabled=");
                // Checkboxes and radios are sent only when ticked.
                if (skip || ((type == "checkbox" || type == "radio") && !input.Value.Contains("checked=")))
                {
                    continue;
                }
                // A ticked checkbox with no value attribute sends "on"; any other input without
                // one sends an empty string.
                fields.Add(new KeyValuePair<string, string>(name, Attribute(input.Value, "value") ?? (type == "checkbox" ? "on" : "")));
            }
            foreach (Match select in Regex.Matches(Html, "<select\\b[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
            {
                var options = Regex.Matches(select.Groups[2].Value, "<option\\b[^>]*>").Cast<Match>().ToList();
                // With nothing marked selected, the first option is posted; a select with no
                // options posts nothing.
                var chosen = options.FirstOrDefault(option => option.Value.Contains("selected=")) ?? options.FirstOrDefault();
                if (chosen != null)
                {
                    fields.Add(new KeyValuePair<string, string>(HttpUtility.HtmlDecode(select.Groups[1].Value), Attribute(chosen.Value, "value")));
                }
            }
            foreach (Match area in Regex.Matches(Html, "<textarea\\b([^>]*)>(.*?)</textarea>", RegexOptions.Singleline))
            {
                // All leading CR and LF characters are trimmed from the text before it is decoded.
                fields.Add(new KeyValuePair<string, string>(Attribute(area.Value, "name"), HttpUtility.HtmlDecode(area.Groups[2].Value.TrimStart('\r', '\n'))));
            }
            return fields;
        }

        /// <summary>The value of the input whose ID ends with id.</summary>
        public string Field(string id)
        {
            // The id becomes part of the pattern unescaped, and the closing quote after it makes
            // the match an ID suffix. Returns "" for a matching input with no value and null when
            // none matches.
            var input = Regex.Match(Html, "<input\\b[^>]*id=\"[^\"]*" + id + "\"[^>]*>");
            return input.Success ? Attribute(input.Value, "value") ?? "" : null;
        }

        /// <summary>The text of the element whose ID ends with id.</summary>
        public string Text(string id)
        {
            // Takes only the text before the element's first '<', so text after a child element is
            // not returned.
            var span = Regex.Match(Html, "id=\"[^\"]*" + id + "\"[^>]*>([^<]*)<");
            return span.Success ? HttpUtility.HtmlDecode(span.Groups[1].Value) : null;
        }

        /// <summary>The start tag of the element whose ID ends with id, or null when it is not rendered.</summary>
        public string Tag(string id)
        {
            var tag = Regex.Match(Html, "<[a-z]+\\b[^>]*id=\"[^\"]*" + id + "\"[^>]*>");
            return tag.Success ? tag.Value : null;
        }

        /// <summary>Row index of the Tables or Views list row showing that name ("TableItemName" or "ViewItemName").</summary>
        public int Row(string itemId, string name)
        {
            // Matches IDs such as "..._TableItemName_3" followed by their text and returns the
            // number of the first one whose decoded text equals name, e.g. 3; -1 when none
            // matches.
            foreach (Match row in Regex.Matches(Html, "_" + itemId + "_(\\d+)\"[^>]*>([^<]*)<"))
            {
                if (HttpUtility.HtmlDecode(row.Groups[2].Value) == name)
                {
                    return int.Parse(row.Groups[1].Value);
                }
            }
            return -1;
        }

        /// <summary>Clicks the Tables list row showing that name.</summary>
        public void ClickTable(string name)
        {
            // A name that is not listed yields the argument "RowClicked$-1".
            Post(Main + "TableListView", "RowClicked$" + Row("TableItemName", name));
        }

        /// <summary>The device list in order: name, checkbox field name, ticked.</summary>
        public List<Tuple<string, string, bool>> Devices()
        {
            // Each device checkbox must be followed directly by its label; the tuple holds the
            // label text, the checkbox's field name and whether it is ticked.
            return Regex.Matches(Html, "<input\\b([^>]*IsDeviceItemSelected[^>]*)/><label[^>]*>([^<]*)</label>").Cast<Match>()
                .Select(m => Tuple.Create(HttpUtility.HtmlDecode(m.Groups[2].Value), Attribute(m.Value, "name"), m.Groups[1].Value.Contains("checked=")))
                .ToList();
        }

        public string DeviceOrder()
        {
            // e.g. "Pump,Valve*" when only Valve is ticked.
            return string.Join(",", Devices().Select(device => device.Item1 + (device.Item3 ? "*" : "")));
        }

        /// <summary>Checkbox changes that tick exactly these devices.</summary>
        public string[] Tick(params string[] names)
        {
            // Every listed device gets a pair, unticked ones with a null value so that Post
            // removes their field; with devices A and B, Tick("B") gives [A's name, null, B's
            // name, "on"].
            return Devices().SelectMany(device => new[] { device.Item2, names.Contains(device.Item1) ? "on" : null }).ToArray();
        }

        /// <summary>Ticks these devices and clicks Display Table.</summary>
        public void Display(params string[] names)
        {
            // The button's name and caption are posted as a clicked submit button would post them.
            Post("", "", Tick(names).Concat(new[] { Main + "ViewTableButton", "Display Table" }).ToArray());
        }

        /// <summary>The rendered grid: each row's cells as "text" or "text|#colour".</summary>
        public List<string[]> Grid()
        {
            var table = Regex.Match(Html, "id=\"ctl00_MainContent_LiveView\".*?</table>", RegexOptions.Singleline).Value;
            // Only <td> cells with no attributes or exactly one colour style are matched, and a
            // coloured cell comes out as, e.g., "12.5|#FF0000".
            return Regex.Matches(table, "<tr>(.*?)</tr>", RegexOptions.Singleline).Cast<Match>()
                .Select(row => Regex.Matches(row.Groups[1].Value, "<td(?: style=\"color:(#[0-9A-F]{6});\")?>(.*?)</td>").Cast<Match>()
                    .Select(cell => HttpUtility.HtmlDecode(cell.Groups[2].Value) + (cell.Groups[1].Success ? "|" + cell.Groups[1].Value : ""))
                    .ToArray())
                .ToList();
        }

        private static string Attribute(string tag, string name)
        {
            // The attribute name must follow whitespace and is matched case-insensitively. The
            // value is HTML-decoded, so name="a&amp;b" gives "a&b"; the result is null when the
            // attribute is absent.
            var match = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"", RegexOptions.IgnoreCase);
            return match.Success ? HttpUtility.HtmlDecode(match.Groups[1].Value) : null;
        }
    }
}
