/*
 * Renders an export project into a vector PDF. WriteAsync hands ExportPublisher a callback that
 * renders into a staging file on a thread-pool task. RenderAsync picks the page size, typefaces
 * and logo, then draws an optional cover page and the body pages. The body loop keeps a running y
 * cursor, lays out each block's number, title, caption and screenshot top-down, and opens a new
 * page when content would pass the bottom bound. An optional PreviewPageText gathers each page's
 * drawn text and publishes it once, after the page ends.
 */
using System.Globalization;
using ValteVik.Contracts;
using SkiaSharp;

namespace ValteVik.Windows.Export;

/// <summary>Renders project exports as vector PDF pages with Skia typefaces.</summary>
public static partial class PdfProjectExporter
{
    /// <summary>
    /// Page margin in points. It is applied left and right, and together with FooterReserve it sets
    /// the body's bottom bound: on A4 that is 841.89 - 64 - 30 = 747.89.
    /// </summary>
    private const float Margin = 64;
    /// <summary>
    /// Body content starts here on every new page, just below the header baseline at 68.
    /// </summary>
    private const float ContentTop = 98;
    private const float FooterReserve = 30;
    /// <summary>
    /// Added after every block in both densities, not only in compact mode.
    /// </summary>
    private const float CompactGap = 22;
    private const float ImageGap = 10;
    private static readonly SKColor Ink = new(32, 31, 29);
    private static readonly SKColor Muted = new(111, 104, 98);
    private static readonly SKColor Hairline = new(221, 218, 214);

    /// <summary>Publishes the project as a PDF in the requested layout.</summary>
    public static Task WriteAsync(ExportProject project,
                                  string destination,
                                  CancellationToken cancellationToken = default)
    {
        return ExportPublisher.PublishFileAsync(destination, async (staging, token) =>
        {
            // Screenshot decode and PDF drawing are synchronous Skia work; keep UI responsive.
            await Task.Run(async () =>
            {
                var document = new ExportDocument(project, ProjectExportFormat.Pdf);
                // CreateNew throws if the staging path already exists, so an existing file is
                // never overwritten.
                using var stream = new FileStream(staging, FileMode.CreateNew,
                                                  FileAccess.Write, FileShare.None);
                // The page count is only needed by preview callers, so it is discarded here.
                _ = await RenderAsync(document, stream, token).ConfigureAwait(false);
                // Flush(true) pushes the bytes through to the disk before the publisher takes over
                // the staged file.
                stream.Flush(true);
            }, token).ConfigureAwait(false);
        }, project.AuthorizeStagedFile, cancellationToken, false, true, null,
        project.LocalDestination, project.OpenPublicationSourcesAsync);
    }

    /// <summary>
    /// Returns the number of pages drawn: body pages plus one when a cover is included. If
    /// onPreviewPage is given, it receives the text of each page as that page finishes.
    /// </summary>
    internal static async Task<int> RenderAsync(ExportDocument document,
                                                Stream stream,
                                                CancellationToken token,
                                                Action<string>? onPreviewPage = null)
    {
        var layout = document.Options.PdfLayout;
        if (layout is null || !layout.IsSupported())
            throw new InvalidDataException("The PDF layout is not supported.");
        // Sizes are in PDF points. US Letter is 612 x 792 (8.5 x 11 in at 72 pt/in); any other
        // paper uses A4, 595.28 x 841.89.
        var page = layout.Paper == PdfPaper.UsLetter
            ? new SKSize(612, 792)
            : new SKSize(595.28f, 841.89f);
        // A null renderer is turned into an IOException, so nothing below has to null-check pdf.
        using var pdf = SKDocument.CreatePdf(stream)
            ?? throw new IOException("The PDF renderer could not start.");
        var language = DocumentExportMetadata.SupportedLanguage(document.Manifest.SourceLanguage);
        using var regular = PreferredTypeface(false, language);
        using var bold = PreferredTypeface(true, language);
        using var typography = new ExportTextLayout(language);
        using var logo = DecodeLogo(document.Options.LogoPng);
        PreviewPageText? previewText = onPreviewPage is null ? null : new(onPreviewPage);
        // The source language drives script fonts; natural metadata may be mixed-language prose.
        if (layout.IncludesCover)
        {
            // This typeface is chosen from the metadata language and is used only for the cover
            // summary line.
            using var metadataTypeface = PreferredTypeface(false, document.Metadata.Language);
            DrawCover(pdf, document, regular, bold, metadataTypeface, logo, page,
                      typography, previewText);
        }
        int screenshots = await DrawBodyAsync(pdf, document, regular, bold, logo, page,
                                              layout.Density == PdfPageDensity.Compact,
                                              typography, token, previewText)
                             .ConfigureAwait(false);
        // Close finalises the PDF into the stream before the cancellation check, so a late cancel
        // still throws after the bytes are written.
        pdf.Close();
        token.ThrowIfCancellationRequested();
        // For example, 5 body pages plus a cover returns 6.
        return screenshots + (layout.IncludesCover ? 1 : 0);
    }

    private static void DrawCover(SKDocument pdf, ExportDocument document, SKTypeface regular,
                                  SKTypeface bold, SKTypeface metadataTypeface, SKBitmap? logo,
                                  SKSize page,
                                  ExportTextLayout typography, PreviewPageText? previewText)
    {
        // The cover stacks, from top = 154 downward, the logo, the brand line, the title, the
        // summary and the accent rule.
        using var canvas = pdf.BeginPage(page.Width, page.Height);
        canvas.Clear(SKColors.White);
        float top = 154, width = page.Width - Margin * 2;
        if (logo is not null)
        {
            DrawLogo(canvas, logo, top, 34, width);
            // The logo is at most 34 points tall, plus 22 points of spacing.
            top += 56;
        }
        string brand = BrandName(document, logo);
        if (brand.Length > 0)
        {
            using var brandPaint = Paint(regular, 10, Muted);
            // Only the first wrapped line of the brand is drawn; anything wider is cut off.
            if (WrapText(brand.ToUpperInvariant(), width, brandPaint, typography).FirstOrDefault() is { } brandLine)
            {
                typography.Draw(canvas, brandLine, Margin, top + brandPaint.TextSize + 2, brandPaint);
                previewText?.Add(brandLine);
            }
            top += 40;
        }
        using var titlePaint = Paint(bold, 30, Ink);
        var titleLines = WrapText(document.Manifest.Name, width, titlePaint, typography);
        // The title is capped to what fits above a 70-point reserve at 38 points per line. On A4
        // with a brand and no logo, top = 194 gives (841.89 - 64 - 194 - 70) / 38 = 13.5, so 13
        // lines.
        int maxLines = (int)((page.Height - Margin - top - 70) / 38);
        foreach (var line in titleLines.Take(maxLines))
        {
            typography.Draw(canvas, line, Margin, top + titlePaint.TextSize, titlePaint);
            previewText?.Add(line);
            top += 38;
        }
        using var metaPaint = Paint(metadataTypeface, 12, Muted);
        // The summary is drawn on one line without wrapping, 32 points below the title. The accent
        // rule follows 16 points lower.
        typography.Draw(canvas, document.Metadata.Summary, Margin, top + 32, metaPaint);
        previewText?.Add(document.Metadata.Summary);
        DrawAccentRule(canvas, document, top + 48);
        // On the cover the footer text defaults to the metadata date, and no page number is
        // passed.
        DrawFooter(canvas, document, regular, page, document.Metadata.Date, typography,
                   previewText);
        DrawWatermark(canvas, document, bold, page, typography, previewText);
        pdf.EndPage();
        // Finish runs after EndPage so the cover's collected text is published as its own page.
        previewText?.Finish();
    }

    /// <summary>
    /// Returns the number of body pages started. The local functions share canvas, y, pageNumber
    /// and footerNumber; they hold the page state for the whole loop.
    /// </summary>
    private static async Task<int> DrawBodyAsync(SKDocument pdf, ExportDocument document,
                                                 SKTypeface regular, SKTypeface bold, SKBitmap? logo,
                                                 SKSize page, bool compact,
                                                 ExportTextLayout typography,
                                                 CancellationToken token,
                                                 PreviewPageText? previewText)
    {
        float bottom = page.Height - Margin - FooterReserve;
        float contentHeight = bottom - ContentTop;
        float contentWidth = page.Width - Margin * 2;
        // Only numbered blocks count, and the count forms the "n / total" footer.
        int total = document.Blocks.Count(block => block.Ordinal is not null);
        using var number = Paint(bold, compact ? 15 : 34, AccentColor(document.Options));
        using var caption = Paint(regular, compact ? 11 : 11.5f, Muted);
        using var imagePaint = new SKPaint { IsAntialias = true, FilterQuality = SKFilterQuality.High };
        using var imageBorder = new SKPaint { Style = SKPaintStyle.Stroke, Color = Hairline, StrokeWidth = 0.75f };
        SKCanvas? canvas = null;
        int pageNumber = 0;
        string? footerNumber = null;
        float y = ContentTop;
        // The null check makes this idempotent, so StartPage and the finally block can both call
        // it safely.
        void FinishPage()
        {
            if (canvas is null) return;
            DrawWatermark(canvas, document, bold, page, typography, previewText);
            pdf.EndPage();
            previewText?.Finish();
            canvas.Dispose();
            canvas = null;
        }
        // The header and footer are drawn as soon as a page opens, so the footer number is fixed
        // then. In compact mode it is the running page number; otherwise it is the footerNumber of
        // the block that opened the page.
        SKCanvas StartPage()
        {
            token.ThrowIfCancellationRequested();
            FinishPage();
            canvas = pdf.BeginPage(page.Width, page.Height);
            canvas.Clear(SKColors.White);
            DrawHeader(canvas, document, regular, logo, page, typography, previewText);
            pageNumber++;
            DrawFooter(canvas, document, regular, page, document.Manifest.Name, typography,
                       previewText, compact ? pageNumber.ToString(CultureInfo.InvariantCulture) : footerNumber);
            y = ContentTop;
            return canvas;
        }
        SKCanvas CurrentPage(float height)
        {
            // The 0.01 tolerance absorbs float rounding. This call does not advance y; callers add
            // the height themselves.
            return canvas is not null && y + height <= bottom + 0.01f ? canvas : StartPage();
        }
        void Append(IReadOnlyList<string> lines, float x, float lineHeight, SKPaint paint)
        {
            // Each line is checked on its own, so long text breaks across pages between lines.
            foreach (string line in lines)
            {
                SKCanvas current = CurrentPage(lineHeight);
                typography.Draw(current, line, x, y + paint.TextSize, paint);
                previewText?.Add(line);
                y += lineHeight;
            }
        }
        try
        {
            foreach (var block in document.Blocks)
            {
                token.ThrowIfCancellationRequested();
                var step = block.Step;
                bool isSection = step.Kind == ActionKind.Heading;
                bool isNote = step.Kind == ActionKind.Note;
                caption.TextSize = compact ? 11 : isSection || isNote ? 12 : 11.5f;
                float captionLineHeight = compact ? 16.5f : caption.TextSize * 1.55f;
                int captionGap = compact ? 6 : isSection ? 22 : isNote ? 19 : 16;
                float imageGap = compact ? ImageGap : 17;
                int dividerGap = isSection ? (compact ? 10 : 23) : 0;
                using var title = Paint(bold, isSection ? (compact ? 20 : 26) : (compact ? 14 : 17), Ink);
                float titleLineHeight = title.TextSize * (compact ? 1.48f : 1.35f);
                float titleIndent = compact && block.Ordinal is not null ? 26 : 0;
                var titleLines = WrapText(step.Title, contentWidth - titleIndent, title, typography);
                var captionLines = WrapText(step.Caption, contentWidth, caption, typography);
                using var screenshot = block.Ordinal is null ? null
                    : await document.RenderScreenshotAsync(block, token, false).ConfigureAwait(false);
                var imageSize = screenshot is not null && compact
                    ? FitImage(screenshot, contentWidth, contentHeight * 0.3f) : default;
                // This estimate is used only in compact mode, to move a whole block to a new page.
                // Example: a numbered compact step with 2 title lines (14 × 1.48 = 20.72 each), 1
                // caption line and an image of height h gives 41.44 + 6 + 16.5 + 10 + h + 22 =
                // 95.94 + h.
                float blockHeight = titleLines.Count * titleLineHeight
                    + (captionLines.Count > 0 ? captionGap + captionLines.Count * captionLineHeight
                                               : 0) +
                    (screenshot is not null && compact
                        ? imageGap + imageSize.Height
                        : 0) + dividerGap + CompactGap;
                // Set before any StartPage call so that a page opened by this block shows, for
                // example, "3 / 12". Unnumbered blocks give null, which means no page number.
                footerNumber = block.Ordinal is int countable
                    ? FormattableString.Invariant($"{countable} / {total}")
                    : null;
                // In the detailed density every block opens a new page. Compact opens one only
                // when no page is open, or when the block won't fit and the page already holds
                // content. The y > ContentTop test stops a block taller than a page from leaving
                // an empty page behind; such a block spills over through CurrentPage instead.
                if (canvas is null || !compact || (y > ContentTop && y + blockHeight > bottom))
                    StartPage();
                // In the detailed density, unnumbered blocks are placed at fixed heights. Headings
                // go at 38% of the page plus 6 (A4: 325.92); other steps go at 110.
                if (!compact && block.Ordinal is null) y = isSection ? page.Height * .38f + 6 : 110;
                if (block.Ordinal is int count)
                {
                    float numberHeight = compact ? titleLineHeight : 60;
                    var current = CurrentPage(numberHeight);
                    string numberText = count.ToString(CultureInfo.InvariantCulture);
                    // The baseline is y plus the text size, plus 8 extra in the detailed density.
                    current.DrawText(numberText, Margin, y + number.TextSize
                        + (compact ? 0 : 8), number);
                    previewText?.Add(numberText);
                    if (!compact) y += 60;
                    // In compact mode the number shares a row with the title, which is indented 26
                    // points. y advances by the row height only when there is no title.
                    if (compact && titleLines.Count == 0) y += numberHeight;
                }
                Append(titleLines, Margin + titleIndent, titleLineHeight, title);
                if (isSection)
                {
                    // The rule sits 14 points below the cursor in the detailed density and at the
                    // cursor in compact; y then skips dividerGap.
                    DrawAccentRule(CurrentPage(dividerGap), document, y + (compact ? 0 : 14));
                    y += dividerGap;
                }
                if (captionLines.Count > 0)
                {
                    // Reserving the gap plus the first caption line keeps the two on one page. If
                    // they don't fit, the new page starts at ContentTop and the gap is added
                    // there.
                    CurrentPage(captionGap + captionLineHeight);
                    y += captionGap;
                    Append(captionLines, Margin, captionLineHeight, caption);
                }
                if (screenshot is not null)
                {
                    // Compact images were already fitted to 30% of the content height. Detailed
                    // images are first fitted to the full content height.
                    var image = compact ? imageSize : FitImage(screenshot, contentWidth, contentHeight - imageGap);
                    // A new page starts when less than the gap plus min(80, image height) remains.
                    // Otherwise the image is refitted to the space left. Example on A4: y = 600
                    // leaves 147.89 ≥ 17 + 80, so the image shrinks to at most 130.89 tall.
                    if (!compact && bottom - y < imageGap + Math.Min(80, image.Height))
                        StartPage();
                    if (!compact) image = FitImage(screenshot, contentWidth, bottom - y - imageGap);
                    var current = CurrentPage(imageGap + image.Height);
                    y += imageGap;
                    var rect = SKRect.Create(Margin, y, image.Width, image.Height);
                    current.DrawBitmap(screenshot, rect, imagePaint);
                    // The border is inflated by half of its 0.75 stroke so the stroke sits just
                    // outside the image instead of covering its edge.
                    rect.Inflate(0.375f, 0.375f);
                    current.DrawRect(rect, imageBorder);
                    y += image.Height;
                }
                y += CompactGap;
            }
        }
        finally
        {
            // Closes the open page even when cancellation or a failure leaves the loop early.
            FinishPage();
        }
        return pageNumber;
    }

    private static SKSize FitImage(SKBitmap bitmap, float maxWidth, float maxHeight)
    {
        // One uniform scale fits both bounds and keeps the aspect ratio; small images are scaled
        // up too. Example: a 1600x900 image in 467.28 x 194.97 gives min(0.292, 0.2166), so about
        // 346.6 x 194.97.
        float scale = Math.Min(maxWidth / bitmap.Width, maxHeight / bitmap.Height);
        return new SKSize(bitmap.Width * scale, bitmap.Height * scale);
    }

    private static List<string> WrapText(string text, float maxWidth, SKPaint paint,
                                         ExportTextLayout typography)
    {
        // Greedy wrapping over grapheme clusters, breaking after the last whitespace. Null or
        // whitespace-only text gives an empty list. A word wider than maxWidth is split at the
        // point where it overflows.
        var lines = new List<string>();
        if (string.IsNullOrWhiteSpace(text)) return lines;
        var current = new System.Text.StringBuilder();
        // Hard newlines, including CRLF, start a new paragraph, and each paragraph is wrapped
        // separately.
        foreach (string paragraph in text.Replace("\r\n", "\n").Split('\n'))
        {
            int lastBreak = -1;
            var elements = StringInfo.GetTextElementEnumerator(paragraph);
            while (elements.MoveNext())
            {
                var element = elements.GetTextElement();
                if (string.IsNullOrWhiteSpace(element))
                {
                    // Whitespace at the start of a line is dropped. lastBreak points just past the
                    // whitespace, so the broken line keeps it until TrimEnd removes it.
                    if (current.Length > 0) { current.Append(element); lastBreak = current.Length; }
                    continue;
                }
                if (current.Length > 0 && typography.Measure(current + element, paint) > maxWidth)
                {
                    // With no whitespace seen on this line, the whole current text is emitted and
                    // the overflowing element starts the next line.
                    int breakAt = lastBreak > 0 ? lastBreak : current.Length;
                    lines.Add(current.ToString(0, breakAt).TrimEnd());
                    current.Remove(0, breakAt);
                    lastBreak = -1;
                }
                current.Append(element);
            }
            // Even an empty paragraph adds a "" line, so blank lines in the source keep their
            // vertical space.
            lines.Add(current.ToString().TrimEnd());
            current.Clear();
        }
        return lines;
    }

    private static SKPaint Paint(SKTypeface typeface, float size, SKColor color)
    {
        return new SKPaint
        {
            Typeface = typeface,
            TextSize = size,
            Color = color,
            IsAntialias = true
        };
    }

    private static void DrawHeader(SKCanvas canvas, ExportDocument document,
                                   SKTypeface regular, SKBitmap? logo, SKSize page,
                                   ExportTextLayout typography, PreviewPageText? previewText)
    {
        // The header baseline is 68. The logo is fitted to 132x20 and rests on that baseline, the
        // wordmark follows it, and the date is aligned right by measuring it.
        const float y = 68;
        float width = page.Width - Margin * 2;
        using var paint = Paint(regular, 8.5f, Muted);
        // left is where the wordmark starts; right tracks the end of the drawn content so the
        // hairline starts after it.
        float left = Margin, right = left;
        if (logo is not null)
        {
            float scale = Math.Min(132f / logo.Width, 20f / logo.Height);
            DrawLogo(canvas, logo, y - logo.Height * scale, 20, 132);
            right += logo.Width * scale;
            left = right + ImageGap;
        }
        float dateWidth = paint.MeasureText(document.Metadata.Date);
        float dateLeft = page.Width - Margin - dateWidth;
        // The wordmark is limited to half the content width and to the space before the date minus
        // 24, floored at 0. An empty brand (logo-only) wraps to no lines, so nothing is drawn.
        if (WrapText(BrandName(document, logo).ToUpperInvariant(),
                     Math.Min(width * 0.5f, Math.Max(0, dateLeft - left - 24)),
                     paint, typography).FirstOrDefault() is { } wordmark)
        {
            typography.Draw(canvas, wordmark, left, y, paint);
            previewText?.Add(wordmark);
            right = left + typography.Measure(wordmark, paint);
        }
        canvas.DrawText(document.Metadata.Date, dateLeft, y, paint);
        previewText?.Add(document.Metadata.Date);
        // The hairline appears only when more than 24 points separate the content from the date,
        // which leaves 12 points of padding on each side.
        if (dateLeft - right > 24)
        {
            using var rule = new SKPaint { Color = Hairline, StrokeWidth = 0.75f };
            canvas.DrawLine(right + 12, y - 2, dateLeft - 12, y - 2, rule);
        }
    }

    private static void DrawFooter(SKCanvas canvas, ExportDocument document, SKTypeface regular,
                                   SKSize page, string defaultText, ExportTextLayout typography,
                                   PreviewPageText? previewText, string? pageNumber = null)
    {
        using var paint = Paint(regular, 8.5f, Muted);
        // The footer baseline is 32 points below the bottom margin, inside the space kept free by
        // FooterReserve.
        float baseline = page.Height - Margin + 32;
        // A non-empty FooterNote overrides defaultText. Only the first line within 70% of the
        // content width is drawn.
        if (WrapText(document.Options.FooterNote.Length > 0 ? document.Options.FooterNote : defaultText,
                     (page.Width - Margin * 2) * 0.7f, paint, typography).FirstOrDefault() is { } note)
        {
            typography.Draw(canvas, note, Margin, baseline, paint);
            previewText?.Add(note, footer: true);
        }
        if (pageNumber is not null)
        {
            string text = pageNumber;
            // Right alignment is set only after the note has been drawn, so it affects just the
            // page number.
            paint.TextAlign = SKTextAlign.Right;
            canvas.DrawText(text, page.Width - Margin, baseline, paint);
            previewText?.Add(text, footer: true);
        }
    }

    private static void DrawAccentRule(SKCanvas canvas, ExportDocument document, float top)
    {
        using var paint = new SKPaint { Color = AccentColor(document.Options) };
        // A 52 x 3 point bar at the left margin, in the accent color.
        canvas.DrawRect(SKRect.Create(Margin, top, 52, 3), paint);
    }

    /// <summary>Uses the typed fallback, including a logo-only heading.</summary>
    private static string BrandName(ExportDocument document, SKBitmap? logo)
    {
        // The typed name wins. With a logo, an empty name returns "" so the header shows only the
        // logo; without one, the fixed product name is used.
        return document.Options.BrandName.Length > 0 ? document.Options.BrandName
            : logo is not null ? "" : "ValteVik";
    }

    private static SKBitmap? DecodeLogo(byte[]? bytes)
    {
        // Returns null for missing bytes, bytes that fail the BrandLogoPng size check, data no
        // codec recognises, non-positive dimensions, or more than 33,554,432 pixels. The product
        // is computed as long so it cannot overflow.
        if (bytes is null || !BrandLogoPng.HasSupportedDecodeSize(bytes)) return null;
        using var data = SKData.CreateCopy(bytes);
        using var codec = SKCodec.Create(data);
        var info = codec?.Info ?? default;
        return codec is null || info.Width <= 0 || info.Height <= 0
            || (long)info.Width * info.Height > 33_554_432L ? null
            : SKBitmap.Decode(codec);
    }

    private static void DrawLogo(SKCanvas canvas, SKBitmap logo, float top, float maximumHeight,
                                 float maximumWidth)
    {
        float scale = Math.Min(maximumWidth / logo.Width, maximumHeight / logo.Height);
        var rect = SKRect.Create(Margin, top, logo.Width * scale, logo.Height * scale);
        using var paint = new SKPaint { FilterQuality = SKFilterQuality.High, IsAntialias = true };
        canvas.DrawBitmap(logo, rect, paint);
    }

    private static SKColor AccentColor(ProjectExportOptions options)
    {
        string hex = options.AccentHex;
        // The first character is skipped and the rest is read as hex; the low 24 bits become R, G
        // and B. Example: "#1A73E8" gives 0x1A, 0x73, 0xE8, fully opaque.
        uint value = Convert.ToUInt32(hex[1..], 16);
        return new SKColor((byte)(value >> 16), (byte)(value >> 8), (byte)value);
    }

    /// <summary>Match metadata prose and UI chrome to one supported non-Latin family.</summary>
    private static SKTypeface PreferredTypeface(bool bold, string? language)
    {
        var style = bold ? SKFontStyle.Bold : SKFontStyle.Normal;
        // For Japanese or Simplified Chinese, the font manager is asked for a font that covers a
        // sample character of that script, with the language as a hint. If that finds nothing, or
        // for any other language, the named-family chain below is used, ending in the default
        // typeface.
        if (language is "ja" or "zh-Hans")
        {
            var cjk = SKFontManager.Default.MatchCharacter(null,
                bold ? SKFontStyleWeight.Bold : SKFontStyleWeight.Normal, SKFontStyleWidth.Normal,
                SKFontStyleSlant.Upright, [language], language == "ja" ? 'で' : '约');
            if (cjk is not null) return cjk;
        }
        return SKTypeface.FromFamilyName("Microsoft YaHei", style)
            ?? SKTypeface.FromFamilyName("PingFang SC", style)
            ?? SKTypeface.FromFamilyName("Segoe UI", style)
            ?? SKTypeface.Default;
    }

    /// <summary>
    /// Buffers one page's text. Body and footer are kept apart so the footer comes after the body
    /// in the output, even though footers are drawn when a page starts.
    /// </summary>
    private sealed class PreviewPageText
    {
        private readonly Action<string> publish;
        private readonly System.Text.StringBuilder body = new();
        private readonly System.Text.StringBuilder footer = new();

        public PreviewPageText(Action<string> publish) => this.publish = publish;

        public void Add(string text, bool footer = false)
        {
            (footer ? this.footer : body).AppendLine(text);
        }

        public void Finish()
        {
            // Joins body then footer and trims trailing line breaks before publishing. Clearing
            // both buffers lets the same instance serve the next page.
            publish((body.Append(footer).ToString().TrimEnd('\r', '\n')));
            body.Clear();
            footer.Clear();
        }
    }
}
