/*
 * Composes a PNG in which a drawn browser frame sits above a captured page image. ComposePng
 * checks the scale and the image header, decodes the page and makes a surface taller by the scaled
 * chrome height. It draws the page in the lower part, then calls DrawChrome in fixed 92-unit
 * coordinates under a scale transform. DrawChrome lays out the tab row, the toolbar and the
 * address box through the small drawing helpers. The fill, line and text paints are shared and
 * changed along the way, so each helper sets the colour it needs before drawing.
 */
using System.Globalization;
using System.Text;
using SkiaSharp;
using ValteVik.Contracts;
using ValteVik.Windows.Project;

namespace ValteVik.Windows.Export;

/// <summary>Draws the recorded browser chrome above a complete page PNG snapshot.</summary>
public static class BrowserScreenshotRenderer
{
    /// <summary>
    /// Logical height of the frame; every coordinate in DrawChrome falls within 0 to 92 and is
    /// scaled to the page's density in ComposePng.
    /// </summary>
    private const int ChromeHeight = 92;
    private static readonly SKColor Background = new(25, 25, 25);
    private static readonly SKColor Card = new(36, 36, 36);
    private static readonly SKColor Border = new(52, 52, 52);
    private static readonly SKColor Secondary = new(179, 179, 179);
    private static readonly SKColor Primary = new(240, 240, 240);
    private static readonly SKColor Disabled = new(83, 83, 83);

    /// <summary>
    /// Composes the page with browser chrome scaled to the page's pixel density.
    /// </summary>
    /// <param name="chromePixels">Rendered output pixels containing browser chrome.</param>
    public static byte[]? ComposePng(
        ReadOnlySpan<byte> pagePng,
        BrowserViewport viewport,
        BrowserScreenshotChrome chrome,
        out int chromePixels)
    {
        chromePixels = 0;
        // Any failure here returns null and leaves chromePixels at 0. The product with
        // ChromeHeight is checked before it is cast to int below.
        if (viewport.ScreenshotScale(pagePng, 0) is not { } scale
            || !BrandLogoPng.TryReadDimensions(pagePng, out var pageWidth, out var pageHeight)
            || scale * ChromeHeight > int.MaxValue)
        {
            return null;
        }

        // Rounded and kept at least 1 pixel, e.g. scale 1.5 gives 138 and scale 1.3 gives 119.6,
        // which rounds to 120.
        var chromeHeight = Math.Max(1, (int)Math.Round(scale * ChromeHeight));
        // Caps the output's total pixel count using the header size, so oversized images are
        // rejected before decoding; the long multiply keeps width times height from overflowing
        // int.
        if ((ulong)((long)pageWidth * (pageHeight + chromeHeight)) > 33_554_432) { return null; }
        using var page = SKBitmap.Decode(pagePng);
        if (page is null) { return null; }

        using var surface = SKSurface.Create(new SKImageInfo(
            page.Width,
            page.Height + chromeHeight,
            SKColorType.Bgra8888,
            SKAlphaType.Opaque));
        if (surface is null) { return null; }
        var canvas = surface.Canvas;
        canvas.Clear(Background);
        // The page is shifted down by the band height, which leaves the top band for the frame.
        canvas.DrawBitmap(page, 0, chromeHeight);
        canvas.Save();
        // The clip keeps the frame from drawing over the page below.
        canvas.ClipRect(new SKRect(0, 0, page.Width, chromeHeight));
        // The vertical factor is band height over 92, not the raw scale, so the rounded band is
        // filled exactly: 120 / 92 ≈ 1.304 against a horizontal 1.3.
        canvas.Scale((float)scale, chromeHeight / (float)ChromeHeight);
        DrawChrome(canvas, viewport.Width, chrome);
        canvas.Restore();

        using var image = surface.Snapshot();
        using var encoded = image.Encode(SKEncodedImageFormat.Png, 100);
        if (encoded is null) { return null; }
        // Set only once encoding has succeeded.
        chromePixels = chromeHeight;
        return encoded.ToArray();
    }

    private static void DrawChrome(SKCanvas canvas, float width, BrowserScreenshotChrome chrome)
    {
        using var fill = new SKPaint { IsAntialias = true };
        using var line = new SKPaint
        {
            IsAntialias = true,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 1.25f,
            StrokeCap = SKStrokeCap.Round,
            StrokeJoin = SKStrokeJoin.Round,
        };
        using var regular = SKTypeface.FromFamilyName("Segoe UI", SKFontStyle.Normal);
        using var medium = SKTypeface.FromFamilyName("Segoe UI", new SKFontStyle(600, 5, SKFontStyleSlant.Upright));
        using var paint = new SKPaint { IsAntialias = true };
        // Width left for tabs after room for the trailing plus or overflow control, kept at least
        // 1.
        var trailingControls = Math.Max(1f, width - 51);
        // Each tab slot takes about 103 units including its 5-unit gap. At width 400 there are 349
        // units, (349 + 5) / 103 = 3 tabs. With no titles this is 0 and no tab is drawn.
        var visibleTabs = Math.Min(
            chrome.TabTitles.Count,
            Math.Max(1, (int)((trailingControls + 5) / 103)));
        var x = 10f;
        if (visibleTabs > 0)
        {
            var selected = Math.Clamp(chrome.SelectedTab, 0, chrome.TabTitles.Count - 1);
            // Centres the visible window on the selected tab and clamps it inside the list: 10
            // tabs, 3 visible, selected 9 gives clamp(8, 0, 7) = 7, showing tabs 7 to 9.
            var first = Math.Clamp(selected - visibleTabs / 2, 0, chrome.TabTitles.Count - visibleTabs);
            // Tabs share the space minus the gaps, up to 172 wide: (349 - 10) / 3 = 113.
            var tabWidth = Math.Min(172f, (trailingControls - (visibleTabs - 1) * 5) / visibleTabs);
            for (var index = first; index < first + visibleTabs; index++)
            {
                var current = index == selected;
                var tab = new SKRect(x, 6, x + tabWidth, 37);
                // Only the selected tab gets a border stroke.
                RoundRect(canvas, fill, line, tab, current ? Card : new SKColor(36, 36, 36), current ? new SKColor(72, 72, 72) : null);
                // Narrower tabs show only their background shape, with no icon, title or close
                // mark.
                if (tabWidth >= 52)
                {
                    Globe(canvas, line, x + 15, 21.5f);
                    paint.Typeface = (current ? medium : regular) ?? SKTypeface.Default;
                    paint.TextSize = 12;
                    paint.Color = current ? Primary : Secondary;
                    DrawText(
                        canvas,
                        paint,
                        chrome.TabTitles[index],
                        x + 29,
                        21.5f,
                        tabWidth - 55,
                        chrome.Language);
                    // The close cross takes the same colour as the title.
                    line.Color = paint.Color;
                    var closeX = x + tabWidth - 15;
                    canvas.DrawLine(closeX - 3, 18.5f, closeX + 3, 24.5f, line);
                    canvas.DrawLine(closeX + 3, 18.5f, closeX - 3, 24.5f, line);
                }
                x += tabWidth + 5;
            }
        }
        line.Color = Secondary;
        // Three dots when some titles are hidden, otherwise a plus sign.
        if (chrome.TabTitles.Count > visibleTabs)
        {
            fill.Color = Secondary;
            for (var dot = 0; dot < 3; dot++) { canvas.DrawCircle(x + 9 + 4 * dot, 21.5f, 0.85f, fill); }
        }
        else
        {
            canvas.DrawLine(x + 8, 21.5f, x + 18, 21.5f, line);
            canvas.DrawLine(x + 13, 16.5f, x + 13, 26.5f, line);
        }

        fill.Color = Card;
        canvas.DrawRect(new SKRect(0, 43, width, 91), fill);
        Chevron(canvas, line, 25, 67, -1, chrome.CanGoBack);
        Chevron(canvas, line, 54, 67, 1, chrome.CanGoForward);
        line.Color = Secondary;
        // Reload icon: an open arc with a short two-line arrowhead.
        canvas.DrawArc(new SKRect(78, 62, 88, 72), -48, 310, false, line);
        canvas.DrawLine(87, 61, 88, 66, line);
        canvas.DrawLine(88, 66, 83, 66, line);
        // The address box needs room; the text width is the box width minus the icon area and
        // padding.
        if (width > 116)
        {
            RoundRect(canvas, fill, line, new SKRect(105, 51, width - 12, 83), Background, Border);
            if (chrome.Secure)
            {
                line.Color = Secondary;
                canvas.DrawRoundRect(new SKRect(117, 66, 125, 72.5f), 1, 1, line);
                canvas.DrawArc(new SKRect(118.5f, 61.5f, 123.5f, 70), 180, 180, false, line);
            }
            else
            {
                Globe(canvas, line, 121, 67);
            }
            paint.Typeface = regular ?? SKTypeface.Default;
            paint.TextSize = 13;
            paint.Color = Primary;
            DrawText(canvas, paint, chrome.Address, 135, 67, width - 158, chrome.Language);
        }
        fill.Color = Border;
        canvas.DrawRect(new SKRect(0, 91, width, 92), fill);
    }

    private static void RoundRect(
        SKCanvas canvas,
        SKPaint fill,
        SKPaint line,
        SKRect bounds,
        SKColor background,
        SKColor? border)
    {
        fill.Color = background;
        canvas.DrawRoundRect(bounds, 7, 7, fill);
        if (border is not { } stroke) { return; }
        line.Color = stroke;
        // Insetting by half a pixel keeps the stroke inside the filled edge.
        bounds.Inflate(-0.5f, -0.5f);
        canvas.DrawRoundRect(bounds, 6.5f, 6.5f, line);
    }

    private static void Globe(SKCanvas canvas, SKPaint line, float x, float y)
    {
        line.Color = Secondary;
        canvas.DrawCircle(x, y, 5.25f, line);
        canvas.DrawOval(new SKRect(x - 2.3f, y - 5.25f, x + 2.3f, y + 5.25f), line);
        canvas.DrawLine(x - 4.8f, y, x + 4.8f, y, line);
    }

    private static void Chevron(
        SKCanvas canvas,
        SKPaint line,
        float x,
        float y,
        int direction,
        bool enabled)
    {
        line.Color = enabled ? Secondary : Disabled;
        // A direction of -1 points the chevron left and 1 points it right.
        canvas.DrawLine(x - 2 * direction, y - 5, x + 3 * direction, y, line);
        canvas.DrawLine(x + 3 * direction, y, x - 2 * direction, y + 5, line);
    }

    private static void DrawText(SKCanvas canvas, SKPaint paint, string value, float x, float y, float width, string language)
    {
        // Skips drawing on empty text or no room, and returns before Save, so nothing is left to
        // restore.
        if (width <= 0 || value.Length == 0) { return; }
        canvas.Save();
        canvas.ClipRect(new SKRect(x, y - 13, x + width, y + 13));
        var originalTypeface = paint.Typeface;
        var metrics = paint.FontMetrics;
        // Moves the baseline so the glyphs' ascent-to-descent span is centred on y.
        var baseline = y - (metrics.Ascent + metrics.Descent) / 2;
        var right = x + width;
        // Fast path: the whole string is drawn at once when the font has every glyph and it fits.
        if (paint.ContainsGlyphs(value) && paint.MeasureText(value) <= width)
        {
            canvas.DrawText(value, x, baseline, paint);
            canvas.Restore();
            return;
        }
        var ellipsisWidth = paint.MeasureText("…");
        // Otherwise the text is walked by text element, so combined characters are never split.
        var enumerator = StringInfo.GetTextElementEnumerator(value);
        while (enumerator.MoveNext() && x < right)
        {
            var glyph = enumerator.GetTextElement();
            // A missing glyph gets a typeface matched to its first code point, with the language
            // as a hint.
            var fallback = paint.ContainsGlyphs(glyph)
                ? null
                : SKFontManager.Default.MatchCharacter(
                    null,
                    [language],
                    (Rune.TryGetRuneAt(glyph, 0, out var rune) ? rune : Rune.ReplacementChar).Value);
            try
            {
                paint.Typeface = fallback ?? originalTypeface;
                var glyphWidth = paint.MeasureText(glyph);
                // Space for the ellipsis is reserved before each element; when it would not fit,
                // the ellipsis is drawn in the original typeface and the loop stops.
                if (x + glyphWidth + ellipsisWidth > right)
                {
                    paint.Typeface = originalTypeface;
                    canvas.DrawText("…", x, baseline, paint);
                    break;
                }
                canvas.DrawText(glyph, x, baseline, paint);
                paint.Typeface = originalTypeface;
                x += glyphWidth;
            }
            finally
            {
                // Each fallback typeface is disposed after its element, including when drawing
                // throws.
                fallback?.Dispose();
            }
        }
        canvas.Restore();
    }
}
