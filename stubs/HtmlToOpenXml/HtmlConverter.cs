// Stand-in for the outside HtmlToOpenXml library: HtmlConverter.ParseHtml turns simple HTML (paragraphs,
// headings, list items, line breaks, bold/italic/underline, links) into Word paragraphs appended to
// the main part's body. Links get hyperlink relationships on that part.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace HtmlToOpenXml
{
    public class HtmlConverter
    {
        private static readonly Regex Token = new Regex(@"<(/?)([a-zA-Z0-9]+)([^>]*?)/?>|<!--.*?-->|([^<]+)", RegexOptions.Singleline);
        private static readonly Regex Href = new Regex(@"href\s*=\s*[""']([^""']*)[""']", RegexOptions.IgnoreCase);
        private static readonly HashSet<string> Blocks = new HashSet<string> { "p", "div", "h1", "h2", "h3", "h4", "h5", "h6", "li", "tr", "blockquote", "pre", "table", "ul", "ol" };
        private readonly MainDocumentPart _mainPart;

        public HtmlConverter(MainDocumentPart mainPart)
        {
            _mainPart = mainPart;
        }

        public IList<OpenXmlCompositeElement> ParseHtml(string html)
        {
            var paragraphs = new List<OpenXmlCompositeElement>();
            Paragraph current = null;
            Hyperlink link = null;
            int bold = 0, italic = 0, underline = 0;

            Func<Paragraph> paragraph = () =>
            {
                if (current == null) { current = new Paragraph(); paragraphs.Add(current); }
                return current;
            };

            foreach (Match m in Token.Matches(html ?? string.Empty))
            {
                if (m.Groups[4].Success)
                {
                    var text = Regex.Replace(WebUtility.HtmlDecode(m.Groups[4].Value), @"\s+", " ");
                    if (current == null && string.IsNullOrWhiteSpace(text)) continue;
                    var props = new RunProperties();
                    if (bold > 0) props.Append(new Bold());
                    if (italic > 0) props.Append(new Italic());
                    if (underline > 0 || link != null) props.Append(new Underline { Val = UnderlineValues.Single });
                    var run = new Run(props, new Text(text) { Space = SpaceProcessingModeValues.Preserve });
                    if (link != null) link.Append(run); else paragraph().Append(run);
                    continue;
                }
                if (!m.Groups[2].Success) continue;
                var tag = m.Groups[2].Value.ToLowerInvariant();
                var closing = m.Groups[1].Value == "/";
                switch (tag)
                {
                    case "b": case "strong": bold += closing ? -1 : 1; break;
                    case "i": case "em": italic += closing ? -1 : 1; break;
                    case "u": underline += closing ? -1 : 1; break;
                    case "br": paragraph().Append(new Run(new Break())); break;
                    case "a":
                        if (closing) link = null;
                        else
                        {
                            var href = Href.Match(m.Groups[3].Value);
                            Uri uri;
                            if (href.Success && Uri.TryCreate(WebUtility.HtmlDecode(href.Groups[1].Value), UriKind.Absolute, out uri))
                            {
                                var rel = _mainPart.AddHyperlinkRelationship(uri, true);
                                link = new Hyperlink { Id = rel.Id };
                                paragraph().Append(link);
                            }
                        }
                        break;
                    default:
                        // List items get a typed bullet character and table cells become plain
                        // paragraphs in this stub, whereas the library builds Word numbering for
                        // lists and Word tables for tables.
                        if (!Blocks.Contains(tag)) break;
                        current = null;
                        if (!closing && tag.Length == 2 && tag[0] == 'h' && char.IsDigit(tag[1]))
                            paragraph().Append(new ParagraphProperties(new ParagraphStyleId { Val = "Heading" + tag[1] }));
                        else if (!closing && tag == "li")
                            paragraph().Append(new Run(new Text("\u2022 ") { Space = SpaceProcessingModeValues.Preserve }));
                        break;
                }
            }

            var body = _mainPart.Document.Body;
            foreach (var p in paragraphs.Where(p => p.HasChildren))
                body.Append(p);
            return paragraphs;
        }
    }
}

namespace NotesFor.HtmlToOpenXml
{
    /// <summary>The same converter under the library's older namespace.</summary>
    public class HtmlConverter : global::HtmlToOpenXml.HtmlConverter
    {
        public HtmlConverter(DocumentFormat.OpenXml.Packaging.MainDocumentPart mainPart) : base(mainPart) { }
    }
}
