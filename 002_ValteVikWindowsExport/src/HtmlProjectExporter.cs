/*
 * Builds one HTML page from an export project and writes it to the staging path that
 * ExportPublisher.PublishFileAsync hands to the callback. ExportDocument supplies the options,
 * manifest, metadata and ordered blocks. Each block becomes a heading section, an aside note, or a
 * step section with an optional number, a caption and a PNG rendered by the document. The logo and
 * screenshots go in as base64 data URIs and the stylesheet is embedded, so the page loads no other
 * file. Titles, captions, names and notes pass through Escape before they enter the markup.
 */
using System.Text;
using ValteVik.Contracts;

namespace ValteVik.Windows.Export;

/// <summary>Single self-contained HTML file with embedded images, no external assets, no JavaScript.</summary>
public static class HtmlProjectExporter
{
    /// <summary>
    /// The callback only writes the page to the staging path it is given; the other arguments are
    /// passed through to the publisher unchanged.
    /// </summary>
    public static Task WriteAsync(
        ExportProject project,
        string destination,
        CancellationToken cancellationToken = default) =>
        ExportPublisher.PublishFileAsync(destination, async (staging, token) =>
        {
            var document = new ExportDocument(project, ProjectExportFormat.Html);
            // An empty or null watermark produces no watermark div in the page template below.
            var watermark = document.Options.EffectiveWatermark;
            // Data URI, not a path: the page is a single self-contained file.
            var logo = document.Options.LogoPng;
            // With no logo bytes the header holds only the title; otherwise the image alt text is
            // the escaped brand name.
            var logoMarkup = logo is null
                ? ""
                : $"<img class=\"logo\" alt=\"{Escape(document.Options.BrandName)}\" src=\"data:image/png;base64,{Convert.ToBase64String(logo)}\">";
            // A custom footer note always wins. Without one, the generator footer appears only
            // when there is neither a logo nor a brand name. For example, a logo with no note
            // gives an empty footer.
            var footer = !string.IsNullOrEmpty(document.Options.FooterNote)
                ? "<footer>" + Escape(document.Options.FooterNote) + "</footer>"
                : (logo is null && string.IsNullOrEmpty(document.Options.BrandName)
                    ? $"<footer lang=\"{document.Metadata.Language}\">{Escape(document.Metadata.GeneratedBy)}</footer>"
                    : "");
            var body = new StringBuilder();
            foreach (var block in document.Blocks)
            {
                // Checked once per block, so a cancelled export stops between screenshot renders
                // rather than after the whole page.
                token.ThrowIfCancellationRequested();
                var step = block.Step;
                // Headings and annotations never get a number or a screenshot; continue skips the
                // step markup below.
                if (step.Kind == ActionKind.SectionHeading)
                {
                    body.Append("<section class=\"heading\"><h2>").Append(Escape(step.Title)).Append("</h2>");
                    AppendCaption(body, step.Caption);
                    body.AppendLine("</section>");
                    continue;
                }
                // The title and caption paragraphs of a note are each left out when blank, so an
                // all-blank note renders as an empty aside.
                if (step.Kind == ActionKind.Annotation)
                {
                    body.Append("<aside class=\"note\">");
                    if (!string.IsNullOrWhiteSpace(step.Title))
                        body.Append("<p class=\"note-title\">").Append(Escape(step.Title)).Append("</p>");
                    if (!string.IsNullOrWhiteSpace(step.Caption))
                        body.Append("<p>").Append(Escape(step.Caption)).Append("</p>");
                    body.AppendLine("</aside>");
                    continue;
                }
                body.Append("<section class=\"step\"><h3>");
                // Ordinal is nullable; a step without one gets no number span, and the heading
                // holds only its title.
                if (block.Ordinal is { } ordinal)
                    body.Append("<span class=\"num\">").Append(ordinal).Append("</span>");
                body.Append(Escape(step.Title)).Append("</h3>");
                AppendCaption(body, step.Caption);
                // A null result means the step has no screenshot, so its section ends after the
                // caption.
                var rendered = await document.RenderScreenshotPngAsync(block, token);
                if (rendered is not null)
                    body.Append("<img alt=\"").Append(Escape(step.Title)).Append("\" src=\"")
                        .Append("data:image/png;base64,").Append(Convert.ToBase64String(rendered)).Append("\">");
                body.AppendLine("</section>");
            }

            // With $$ the single braces of the CSS stay literal, and only {{ }} interpolate. The
            // second :root rule comes after the stylesheet in the same style element, so its
            // --accent replaces the stylesheet's default.
            var html = $$"""
            <!doctype html>
            <html lang="{{Escape(document.Manifest.SourceLanguage)}}"><head>
            <meta charset="utf-8"><meta name="viewport" content="width=device-width,initial-scale=1">
            <title>{{Escape(document.Manifest.Name)}}</title><style>
            {{Stylesheet}}
            :root { --accent: {{document.Options.AccentHex}}; }
            </style></head><body>
            {{(string.IsNullOrEmpty(watermark) ? "" : "<div class=\"watermark\" aria-hidden=\"true\">" + Escape(watermark) + "</div>")}}
            <header>{{logoMarkup}}<h1>{{Escape(document.Manifest.Name)}}</h1>
            <p class="meta" lang="{{document.Metadata.Language}}">{{Escape(document.Metadata.MetadataLine(document.Options.BrandName))}}</p></header>
            <main>{{body}}</main>{{footer}}</body></html>
            """;
            // UTF8Encoding(false) writes no byte order mark; the page declares utf-8 in its meta
            // tag instead.
            await File.WriteAllTextAsync(staging, html, new UTF8Encoding(false), token);
        }, project.AuthorizeStagedFile, cancellationToken, tutorialDestination: project.LocalDestination, openPublicationSources: project.OpenPublicationSourcesAsync);

    /// <summary>
    /// Self-contained stylesheet. Everything here is static text — nothing is interpolated from
    /// user content, so plain CSS braces are safe; only $$""" interpolates.
    /// The page follows the OS scheme rather than forcing one.
    /// </summary>
    const string Stylesheet = """
        :root {
          --ink: #201e1d;
          --muted: #6f6861;
          --rule: #ddd9d4;
          --bg: #ffffff;
          --card: #faf9f8;
          --accent: #ec3013;
        }
        @media (prefers-color-scheme: dark) {
          :root {
            --ink: #f2efec;
            --muted: #a29a92;
            --rule: #35322f;
            --bg: #1a1918;
            --card: #232120;
          }
        }
        * { box-sizing: border-box; }
        body {
          margin: 0 auto;
          padding: 48px 24px 64px;
          max-width: 820px;
          background: var(--bg);
          color: var(--ink);
          font: 16px/1.6 -apple-system, BlinkMacSystemFont, "Segoe UI", "PingFang SC",
                "Hiragino Sans GB", "Microsoft YaHei", sans-serif;
        }
        .watermark {
          position: fixed; inset: 0; z-index: 3; pointer-events: none;
          display: flex; align-items: center; justify-content: center;
          transform: rotate(-30deg);
          color: color-mix(in srgb, var(--ink) 7%, transparent);
          font-size: clamp(42px, 9vw, 92px); font-weight: 800;
          letter-spacing: 0.08em; text-transform: uppercase; text-align: center;
          white-space: nowrap;
        }
        header, main, footer { position: relative; z-index: 1; }
        header { border-bottom: 1px solid var(--rule); padding-bottom: 20px; margin-bottom: 8px; }
        /* Height-bounded, not width-bounded: a wordmark and a square glyph then sit at the
           same visual weight above the title. */
        .logo { max-height: 40px; width: auto; max-width: 60%; margin-bottom: 14px;
                border: 0; border-radius: 0; background: none; }
        h1 { font-size: 30px; line-height: 1.25; margin: 0 0 8px; letter-spacing: -0.01em; }
        .meta { color: var(--muted); font-size: 13px; margin: 0; }
        .step { padding: 32px 0; border-bottom: 1px solid var(--rule); }
        .step:last-child { border-bottom: 0; }
        h3 {
          display: flex; align-items: baseline; gap: 12px;
          font-size: 19px; line-height: 1.35; margin: 0 0 10px; font-weight: 600;
        }
        /* A section heading has to outrank the steps it groups, or the grouping is invisible. */
        .heading { padding: 40px 0 8px; border-bottom: 0; }
        .heading h2 {
          font-size: 23px; line-height: 1.3; margin: 0; font-weight: 700;
          letter-spacing: -0.01em;
        }
        .heading + .step { padding-top: 16px; }
        /* An aside is not a step: no number, no rule, and a visible left edge instead. */
        .note {
          margin: 24px 0; padding: 14px 16px;
          background: var(--card); border-left: 3px solid var(--accent);
          border-radius: 0 6px 6px 0;
        }
        .note p { margin: 0; font-size: 14.5px; color: var(--muted); }
        .note .note-title { font-weight: 600; color: var(--ink); margin-bottom: 4px; }
        .num {
          flex: none; color: var(--accent); font-size: 26px; font-weight: 700;
          font-variant-numeric: tabular-nums;
        }
        .caption { color: var(--muted); font-size: 14.5px; margin: 0 0 16px; }
        /* Screenshots are wide; never let one push the page into horizontal scroll. */
        img {
          display: block; max-width: 100%; height: auto;
          border: 1px solid var(--rule); border-radius: 6px; background: var(--card);
        }
        footer {
          margin-top: 40px; padding-top: 20px; border-top: 1px solid var(--rule);
          color: var(--muted); font-size: 12px;
        }
        """;

    /// <summary>
    /// Null or whitespace captions add nothing, so no empty caption paragraph ends up in the page.
    /// </summary>
    static void AppendCaption(StringBuilder output, string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return;
        output.Append("<p class=\"caption\">").Append(Escape(value)).Append("</p>");
    }

    /// <summary>
    /// HtmlEncode turns &lt;, &gt;, &amp; and quote characters into entities, so the result fits
    /// both element text and the double-quoted attribute values it is placed in.
    /// </summary>
    internal static string Escape(string value) => System.Net.WebUtility.HtmlEncode(value);
}
