/*
 * Lays out and draws caption text for screenshot images with SkiaSharp. The constructor fixes a
 * semibold primary typeface, one shared paint, default font metrics and a minimum line height.
 * Wrap splits each logical line into grapheme clusters through ReadGlyphs, which picks a cached
 * fallback typeface for clusters the primary font lacks, then breaks lines at whitespace or
 * mid-word and throws once the running height passes the limit. Draw replays a Layout, switching
 * the shared paint's typeface and synthetic bold per glyph, so drawn positions match the advances
 * measured at this paint's text size.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using SkiaSharp;

namespace ValteVik.Windows.Export;

/// <summary>Measurement and drawing of captions used only by native Screenshot Mode images.</summary>
internal sealed class ScreenshotReplyCaption : IDisposable
{
    private readonly SKTypeface _typeface;
    private readonly SKPaint _paint;
    /// <summary>
    /// Keyed by the first code point of a cluster; a null match is stored too, so a failed lookup
    /// is not repeated.
    /// </summary>
    private readonly Dictionary<int, SKTypeface> _fallback = new();
    private readonly string[] _languages;
    private readonly Metrics _defaultMetrics;
    private readonly int _minimumLineHeight;

    public ScreenshotReplyCaption(int size, string language)
    {
        _typeface = SKTypeface.FromFamilyName("Segoe UI", SKFontStyleWeight.SemiBold,
                SKFontStyleWidth.Normal, SKFontStyleSlant.Upright) ??
            SKTypeface.Default;
        _paint = new SKPaint {
            Typeface = _typeface, TextSize = size, IsAntialias = true,
            Color = new SKColor(31, 31, 31)
        };
        _languages = [language];
        // Read while the paint still holds the primary typeface; these values are the floor for
        // every line's ascent and descent, so empty lines and small glyphs keep full height.
        _defaultMetrics = CurrentMetrics();
        // For example, size 20 gives ceil(23.2) = 24 pixels.
        _minimumLineHeight = (int)Math.Ceiling(size * 1.16);
    }

    /// <summary>Metrics for one rendered UTF-16 text element.</summary>
    internal readonly record struct Metrics(float Ascent, float Descent);

    /// <summary>One selected typeface and its arithmetic advance.</summary>
    internal sealed record Glyph(string Text, SKTypeface Typeface, float Advance, Metrics Metrics);

    /// <summary>A logical line and its final height.</summary>
    internal sealed record Line(IReadOnlyList<Glyph> Glyphs, float Ascent, int Height);

    /// <summary>Exact height required for all explicitly wrapped logical lines.</summary>
    internal sealed record Layout(IReadOnlyList<Line> Lines, int Height);

    /// <summary>Wraps on grapheme clusters and throws when the pane cannot contain them.</summary>
    public Layout Wrap(string text, float width, float heightLimit)
    {
        var lines = new List<Line>();
        var height = 0;
        void AddLine(IReadOnlyList<Glyph> glyphs)
        {
            var ascent = _defaultMetrics.Ascent;
            var descent = _defaultMetrics.Descent;
            foreach (var glyph in glyphs)
            {
                ascent = Math.Max(ascent, glyph.Metrics.Ascent);
                descent = Math.Max(descent, glyph.Metrics.Descent);
            }
            // For example, ascent 18.6 and descent 4.9 give ceil(23.5) = 24, which beats a minimum
            // of 24 only on ties.
            var lineHeight = Math.Max(_minimumLineHeight, (int)Math.Ceiling(ascent + descent));
            height += lineHeight;
            // The check runs after adding, so the first line that overflows throws; the limit is
            // compared without the 4 pixels of padding added at the end.
            if (height > heightLimit) throw new InvalidDataException("A screenshot reply caption exceeds the available height.");
            // The baseline sits in the middle of any spare room: with height 24 and ascent plus
            // descent 23.5, it moves down 0.25 to 18.85.
            lines.Add(new Line(glyphs, ascent + ((lineHeight - ascent - descent) / 2f), lineHeight));
        }
        // Only a truly empty string yields zero height; a lone line break still yields two empty
        // lines.
        if (text.Length == 0) return new Layout(lines, 0);

        foreach (var logicalLine in text.ReplaceLineEndings("\n").Split('\n'))
        {
            if (logicalLine.Length == 0) AddLine([]);
            else
            {
                var glyphs = ReadGlyphs(logicalLine);
                for (var start = 0; start < glyphs.Count; )
                {
                    var end = start;
                    var breakBefore = -1;
                    var lineWidth = 0f;
                    // The end == start test always takes at least one glyph, so a cluster wider
                    // than the pane still advances the loop instead of spinning.
                    while (end < glyphs.Count && (end == start || lineWidth + glyphs[end].Advance <= width))
                    {
                        // Remembers the last whitespace cluster inside the span that fits.
                        if (char.IsWhiteSpace(glyphs[end].Text, 0)) breakBefore = end;
                        lineWidth += glyphs[end++].Advance;
                    }
                    // When text remains and a space was found after the line start, the line ends
                    // before that space; otherwise it breaks mid-word at the overflow point.
                    if (end < glyphs.Count && breakBefore > start) end = breakBefore;
                    AddLine(glyphs.GetRange(start, end - start));
                    // Whitespace after a break is skipped next so a wrapped line does not begin
                    // with spaces.
                    start = end;
                    while (start < glyphs.Count && char.IsWhiteSpace(glyphs[start].Text, 0)) start++;
                }
            }
        }
        // Adds 4 pixels of padding; Draw shifts the text down by 2 of them.
        return new Layout(lines, height + 4);
    }

    private List<Glyph> ReadGlyphs(string text)
    {
        var glyphs = new List<Glyph>();
        var elements = StringInfo.GetTextElementEnumerator(text);
        while (elements.MoveNext())
        {
            var element = elements.GetTextElement();
            // Reset because the previous cluster may have left a fallback typeface on the shared
            // paint.
            _paint.Typeface = _typeface;
            if (!_paint.ContainsGlyphs(element) && Rune.TryGetRuneAt(element, 0, out var rune))
            {
                if (!_fallback.TryGetValue(rune.Value, out var fallback))
                    _fallback[rune.Value] = fallback = SKFontManager.Default.MatchCharacter(null,
                        SKFontStyleWeight.SemiBold, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright,
                        _languages, rune.Value);
                _paint.Typeface = fallback ?? _typeface;
            }
            // Set before measuring so the advance includes the width of synthetic bold.
            _paint.FakeBoldText = NeedsBold(_paint.Typeface);
            var bounds = SKRect.Empty;
            var advance = _paint.MeasureText(element, ref bounds);
            // Metrics come from this cluster's ink bounds, whose Top is negative above the
            // baseline.
            glyphs.Add(new Glyph(element, _paint.Typeface, advance, new Metrics(-bounds.Top, bounds.Bottom)));
        }
        return glyphs;
    }

    private Metrics CurrentMetrics()
    {
        var metrics = _paint.FontMetrics;
        return new Metrics(-metrics.Ascent, metrics.Descent);
    }

    /// <summary>Draws caption text without scaling it.</summary>
    public void Draw(SKCanvas canvas, Layout layout, SKRect frame)
    {
        // Centres the laid-out block vertically within the frame.
        var y = frame.Top + (frame.Height - layout.Height) / 2f + 2;
        // Restores the canvas clip when the method returns.
        using var restore = new SKAutoCanvasRestore(canvas, true);
        canvas.ClipRect(frame);
        foreach (var line in layout.Lines)
        {
            var x = frame.Left;
            foreach (var glyph in line.Glyphs)
            {
                _paint.Typeface = glyph.Typeface;
                _paint.FakeBoldText = NeedsBold(glyph.Typeface);
                canvas.DrawText(glyph.Text, x, y + line.Ascent, _paint);
                x += glyph.Advance;
            }
            y += line.Height;
        }
    }

    /// <summary>Draws a numbered bullet at the bullet's exact frame.</summary>
    public void DrawNumber(SKCanvas canvas, int number, SKRect frame)
    {
        using (var circle = new SKPaint { Color = new SKColor(38, 48, 69), IsAntialias = true }) canvas.DrawOval(frame, circle);
        using var numberPaint = new SKPaint {
            Typeface = _typeface, TextSize = frame.Width * .56f, Color = SKColors.White,
            IsAntialias = true, TextAlign = SKTextAlign.Center, FakeBoldText = NeedsBold(_typeface)
        };
        var metrics = numberPaint.FontMetrics;
        // Ascent is negative and descent positive, so subtracting half their sum centres the text
        // box on MidY; ascent -10 and descent 3 put the baseline at MidY + 3.5.
        canvas.DrawText(number.ToString(CultureInfo.InvariantCulture), frame.MidX, frame.MidY - (metrics.Ascent + metrics.Descent) / 2f,
            numberPaint);
    }

    /// <summary>Synthetic bold is used only when the typeface is lighter than SemiBold.</summary>
    private static bool NeedsBold(SKTypeface typeface) => typeface.FontWeight < (int)SKFontStyleWeight.SemiBold;

    public void Dispose()
    {
        _paint.Dispose();
        // Null cache entries, from characters with no match, are skipped.
        foreach (var typeface in _fallback.Values) typeface?.Dispose();
        // The shared default typeface is left undisposed because other code may use it.
        if (!ReferenceEquals(_typeface, SKTypeface.Default)) _typeface.Dispose();
    }
}
