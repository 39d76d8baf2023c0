/*
 * Measures, breaks, bounds and draws text with SkiaSharp when the paint's typeface lacks glyphs
 * for some characters. Each public method first tries the paint as it is, and only when
 * ContainsGlyphs fails does it split the text into runs of grapheme clusters that share a
 * typeface. Runs asks Resolve for each cluster, and Resolve finds a fallback typeface per (face,
 * scalar) and caches it in _fallback. The search tries a system match for the given language, then
 * a fixed list of family names. Work is done on a clone of the paint, so the caller's typeface and
 * alignment stay unchanged. Dispose releases the cached fallbacks, so faces from runs must not
 * outlive it.
 */
using System.Globalization;
using SkiaSharp;

namespace ValteVik.Windows.Export;

internal sealed class ExportTextLayout : IDisposable
{
    private static readonly string[] ChineseFamilies =
    [
        "Microsoft YaHei UI",
        "Microsoft YaHei",
        "SimSun",
    ];

    private static readonly string[] JapaneseFamilies =
    [
        "Yu Gothic UI",
        "Meiryo",
        "MS Gothic",
        "MS UI Gothic",
    ];

    private readonly string[] _languages;
    private readonly string[] _fallbackFamilies;
    /// <summary>
    /// Cache of fallback searches keyed by primary face and code point; a search that finds nothing
    /// stores null, so a miss is not searched again, and Dispose skips those nulls with OfType.
    /// </summary>
    private readonly Dictionary<(SKTypeface Font, int Scalar), SKTypeface> _fallback = new();

    public ExportTextLayout(string language)
    {
        _languages = [language];
        // "ja" or any "ja-" tag puts the Japanese families ahead of the Chinese ones, which
        // decides the family tried first for characters both cover; every other language gets
        // Chinese first, and Arial Unicode MS is always last.
        _fallbackFamilies = (language.Equals("ja", StringComparison.OrdinalIgnoreCase) ||
                             language.StartsWith("ja-", StringComparison.OrdinalIgnoreCase)
            ? JapaneseFamilies.Concat(ChineseFamilies)
            : ChineseFamilies.Concat(JapaneseFamilies)).Append("Arial Unicode MS").ToArray();
    }

    public float Measure(string text, SKPaint paint)
    {
        if (paint.ContainsGlyphs(text)) return paint.MeasureText(text);
        using var copy = paint.Clone();
        return MeasureRuns(Runs(text, paint.Typeface), copy);
    }

    public int FitPrefix(string text, float width, SKPaint paint)
    {
        if (paint.ContainsGlyphs(text)) return (int)paint.BreakText(text, width);
        using var copy = paint.Clone();
        var characterIndex = 0;
        foreach (var (run, face) in Runs(text, paint.Typeface))
        {
            copy.Typeface = face;
            var runWidth = copy.MeasureText(run);
            // Example: width 100 with runs "abc" (40) and a fallback run (80): after the first run
            // the index is 3 and 60 is left, and the second run overflows, so the result is 3 plus
            // the prefix of that run fitting in 60.
            if (runWidth > width) return characterIndex + (int)copy.BreakText(run, width);
            characterIndex += run.Length;
            width -= runWidth;
        }
        // Every run fitted, and since runs cover the whole text this equals text.Length.
        return characterIndex;
    }

    public (float Top, float Bottom) LineBounds(IReadOnlyList<string> lines, SKPaint paint)
    {
        var metrics = paint.FontMetrics;
        var top = metrics.Ascent;
        // A negative leading is ignored, so it can never pull the bottom above the descent.
        var bottom = metrics.Descent + Math.Max(0, metrics.Leading);
        using var copy = paint.Clone();
        // Font metrics cover lines the primary face draws fully; only lines needing fallbacks are
        // measured glyph by glyph, because fallback glyphs can reach beyond the primary face's
        // ascent or descent (Top is negative, so Min extends upward).
        foreach (var line in lines.Where(line => !paint.ContainsGlyphs(line)))
            foreach (var (run, face) in Runs(line, paint.Typeface))
            {
                var bounds = SKRect.Empty;
                copy.Typeface = face;
                copy.MeasureText(run, ref bounds);
                top = Math.Min(top, bounds.Top);
                bottom = Math.Max(bottom, bounds.Bottom);
            }
        return (top, bottom);
    }

    public void Draw(SKCanvas canvas, string text, float x, float y, SKPaint paint)
    {
        if (paint.ContainsGlyphs(text))
        {
            canvas.DrawText(text, x, y, paint);
            return;
        }
        var runs = Runs(text, paint.Typeface);
        using var single = paint.Clone();
        // Runs are drawn one after another from the left, so alignment is applied by hand: Center
        // with width 80 at x 100 starts at 60, and Right starts at 20.
        single.TextAlign = SKTextAlign.Left;
        if (paint.TextAlign != SKTextAlign.Left)
        {
            var width = MeasureRuns(runs, single);
            x -= paint.TextAlign == SKTextAlign.Center ? width / 2 : width;
        }
        foreach (var (run, face) in runs)
        {
            single.Typeface = face;
            canvas.DrawText(run, x, y, single);
            x += single.MeasureText(run);
        }
    }

    private static float MeasureRuns(List<(string Run, SKTypeface Face)> runs, SKPaint paint)
    {
        var width = 0f;
        foreach (var (run, face) in runs)
        {
            paint.Typeface = face;
            width += paint.MeasureText(run);
        }
        return width;
    }

    /// <summary>
    /// Resolves each grapheme cluster independently.
    /// </summary>
    private List<(string Run, SKTypeface Face)> Runs(string text, SKTypeface face)
    {
        // Consecutive clusters that resolve to the same face share one run; a new run starts at
        // the cluster where the face changes, e.g. "ab漢c" with 漢 missing gives ("ab", face), ("漢",
        // fallback), ("c", face).
        var runs = new List<(string Run, SKTypeface Face)>();
        var start = 0;
        var currentFace = face;
        var cluster = StringInfo.GetTextElementEnumerator(text);
        while (cluster.MoveNext())
        {
            var resolved = Resolve(face, cluster.GetTextElement());
            // Compared by instance; the cache returns the same instance per key, so repeated
            // fallbacks merge into one run.
            if (!ReferenceEquals(resolved, currentFace))
            {
                var index = cluster.ElementIndex;
                if (index > start) runs.Add((text[start..index], currentFace));
                currentFace = resolved;
                start = index;
            }
        }
        // Adds the tail run; empty text yields an empty list.
        if (start < text.Length) runs.Add((text[start..], currentFace));
        return runs;
    }

    private SKTypeface Resolve(SKTypeface face, string cluster)
    {
        // The first missing code point whose fallback covers every character of the whole cluster
        // decides; if none does, the primary face is kept.
        foreach (var rune in cluster.EnumerateRunes())
        {
            if (face.GetGlyph(rune.Value) is not 0) continue;
            if (!_fallback.TryGetValue((face, rune.Value), out var fallback))
            {
                fallback = MatchFallback(face, rune.Value);
                _fallback.Add((face, rune.Value), fallback);
            }
            if (fallback is not null && fallback.GetGlyphs(cluster).All(glyph => glyph is not 0)) return fallback;
        }
        return face;
    }

    private SKTypeface? MatchFallback(SKTypeface face, int scalar)
    {
        var manager = SKFontManager.Default;
        using var style = face.FontStyle;
        // A language-aware system match is accepted only after GetGlyph confirms it really covers
        // the code point.
        var match = manager.MatchCharacter(null, style, _languages!, scalar);
        if (match is not null && match.GetGlyph(scalar) is not 0) return match;
        // Candidates are disposed only when they are neither the primary face nor an instance
        // already held in the cache.
        ReleaseUnused(match, face);
        foreach (var family in _fallbackFamilies)
        {
            match = manager.MatchFamily(family, style);
            if (match is not null && match.GetGlyph(scalar) is not 0) return match;
            ReleaseUnused(match, face);
            match = manager.MatchCharacter(family, style, _languages!, scalar);
            if (match is not null && match.GetGlyph(scalar) is not 0) return match;
            ReleaseUnused(match, face);
        }
        return null;
    }

    private void ReleaseUnused(SKTypeface? candidate, SKTypeface face)
    {
        if (candidate is not null && !ReferenceEquals(candidate, face) && !_fallback.Values.Contains(candidate)) candidate.Dispose();
    }

    public void Dispose()
    {
        // Distinct because one typeface instance can be cached under several keys and must be
        // disposed once.
        foreach (var face in _fallback.Values.OfType<SKTypeface>().Distinct()) face.Dispose();
    }
}
