using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Documents;

namespace BelreVia.Metro
{
    /// <summary>
    /// Step title and notes are stored as simple HTML (p, br, b, i, u, a); these convert an editor's document to
    /// and from it.
    /// </summary>
    public static class RichTextboxAssistant
    {
        public static string FlowDocumentToHtml(FlowDocument document)
        {
            var sb = new StringBuilder();
            // Only Paragraph blocks are written, each as <p>…</p>; every other block type is left
            // out.
            foreach (var p in document.Blocks.OfType<Paragraph>())
            {
                sb.Append("<p>");
                foreach (var inline in p.Inlines) AppendInline(sb, inline);
                sb.Append("</p>");
            }
            return sb.ToString();
        }

        private static void AppendInline(StringBuilder sb, Inline inline)
        {
            if (inline is LineBreak) { sb.Append("<br/>"); return; }
            var link = inline as Hyperlink;
            var run = inline as Run;
            var open = new StringBuilder();
            var close = "";
            // Tags open in the order a, b, i, u. Each close tag is put in front of the others, so
            // tags close in reverse: <a href="x"><b><i>text</i></b></a>.
            if (link != null) { open.Append("<a href=\"" + WebUtility.HtmlEncode(link.NavigateUri == null ? "" : link.NavigateUri.ToString()) + "\">"); close = "</a>"; }
            if (inline.FontWeight == FontWeights.Bold) { open.Append("<b>"); close = "</b>" + close; }
            if (inline.FontStyle == FontStyles.Italic) { open.Append("<i>"); close = "</i>" + close; }
            if (inline.TextDecorations != null && inline.TextDecorations.Contains(TextDecorations.Underline[0])) { open.Append("<u>"); close = "</u>" + close; }
            sb.Append(open);
            // Run text is HTML-encoded, so "a<b" is written as "a&lt;b".
            if (run != null) sb.Append(WebUtility.HtmlEncode(run.Text));
            var span = inline as Span;
            // Spans, including hyperlinks, are written by recursing into their child inlines.
            if (span != null) foreach (var child in span.Inlines) AppendInline(sb, child);
            sb.Append(close);
        }

        public static FlowDocument HtmlToFlowDocument(string html)
        {
            var doc = new FlowDocument();
            Paragraph p = null;
            bool b = false, i = false, u = false;
            System.Uri href = null;
            // Group 1 is the closing slash, group 2 the tag name, group 3 the attributes and group
            // 4 the text between tags. Null input gives an empty document.
            foreach (Match m in Regex.Matches(html ?? "", @"<(/?)(\w+)([^>]*)>|([^<]+)"))
            {
                // Text or a tag with no open paragraph starts a new one, so content after </p>
                // begins the next paragraph.
                if (p == null) { p = new Paragraph(); doc.Blocks.Add(p); }
                if (m.Groups[4].Success)
                {
                    Inline run = new Run(WebUtility.HtmlDecode(m.Groups[4].Value));
                    if (b) run.FontWeight = FontWeights.Bold;
                    if (i) run.FontStyle = FontStyles.Italic;
                    if (u) run.TextDecorations = TextDecorations.Underline;
                    if (href != null) run = new Hyperlink(run) { NavigateUri = href };
                    p.Inlines.Add(run);
                    continue;
                }
                // The formatting flags are plain booleans, not counts: a closing </b> turns bold
                // off however many <b> tags are open.
                bool on = m.Groups[1].Value.Length == 0;
                switch (m.Groups[2].Value.ToLowerInvariant())
                {
                    // An opening <p> does nothing; only </p> ends the current paragraph.
                    case "p": if (!on) p = null; break;
                    case "br": p.Inlines.Add(new LineBreak()); break;
                    case "b": case "strong": b = on; break;
                    case "i": case "em": i = on; break;
                    case "u": u = on; break;
                    case "a":
                        var h = Regex.Match(m.Groups[3].Value, "href=\"([^\"]*)\"");
                        // The link target is the decoded, double-quoted href and may be relative.
                        // </a>, or an <a> with no href, clears it. Unknown tags are ignored.
                        href = on && h.Success ? new System.Uri(WebUtility.HtmlDecode(h.Groups[1].Value), System.UriKind.RelativeOrAbsolute) : null;
                        break;
                }
            }
            return doc;
        }
    }
}
