/*
 * Works out the image rectangles that should be masked. They come from secure input fields in a
 * capture step and from OCR lines whose text SensitiveTextRules reports as sensitive. OCR ranges
 * are mapped back to the union of the word boxes that cover them, or to the whole line when the
 * words cannot be aligned. FindRegions adds secure-field regions first, then padded text regions,
 * clipping each one to the image and folding it into an earlier region that lies within 8 units.
 * With requireCompleteScan, text that cannot be located throws InvalidDataException instead of
 * being skipped. MapWordBounds is a separate helper that converts a word box from a rotated scan
 * back to image coordinates.
 */
using System.IO;
using ValteVik.Contracts;

namespace ValteVik.Intelligence;

public static class SensitiveContentDetector
{
    public const string WindowsPasswordSubrole = "IsPassword";

    /// <summary>
    /// Matches either the macOS secure-text subrole or the Windows password subrole; a null target
    /// or null subrole gives false.
    /// </summary>
    public static bool IsSecureField(ActionTarget? target) =>
        target?.Subrole is "AXSecureTextField" or WindowsPasswordSubrole;

    public static LogicalRect MapWordBounds(
        LogicalRect word,
        uint scanWidth,
        uint scanHeight,
        uint imageWidth,
        uint imageHeight,
        double clockwiseDegrees)
    {
        // A zero scan size would divide by zero in the scale factors, and a non-finite angle would
        // make every coordinate NaN, so both cases return the default rect.
        if (scanWidth == 0 || scanHeight == 0 || !double.IsFinite(clockwiseDegrees))
        {
            return default;
        }

        var (sin, cos) = Math.SinCos(clockwiseDegrees * Math.PI / 180);
        // The word's centre relative to the scan centre: a word at (10,20) sized 40x10 in a 100x50
        // scan gives cx=-20, cy=0.
        double cx = word.X + word.Width / 2 - scanWidth / 2.0;
        double cy = word.Y + word.Height / 2 - scanHeight / 2.0;
        // These are the half extents of the axis-aligned box around the rotated word. At 90
        // degrees, width and height swap.
        double expandedHalfWidth = (Math.Abs(cos) * word.Width + Math.Abs(sin) * word.Height) / 2;
        double expandedHalfHeight = (Math.Abs(sin) * word.Width + Math.Abs(cos) * word.Height) / 2;
        double scaleX = imageWidth / (double)scanWidth;
        double scaleY = imageHeight / (double)scanHeight;
        // Rotates the centre about the scan centre, rebuilds the box around it and scales it to
        // image size. In the example above at 90 degrees with equal sizes, the centre moves to
        // (50,5), giving a box at (45,-15) sized 10x40.
        return new LogicalRect(
            ((scanWidth / 2.0 + cx * cos - cy * sin) - expandedHalfWidth) * scaleX,
            ((scanHeight / 2.0 + cx * sin + cy * cos) - expandedHalfHeight) * scaleY,
            2 * expandedHalfWidth * scaleX,
            2 * expandedHalfHeight * scaleY);
    }

    public static IReadOnlyList<LogicalRect> FindRegions(
        IEnumerable<SensitiveOcrLine> lines,
        uint imageWidth,
        uint imageHeight,
        IEnumerable<LogicalRect>? secureRegions = null,
        bool requireCompleteScan = false)
    {
        if (imageWidth == 0 || imageHeight == 0)
        {
            return Array.Empty<LogicalRect>();
        }

        var result = new List<LogicalRect>();
        var image = new LogicalRect(0, 0, imageWidth, imageHeight);
        // Drops invalid or off-image regions and clips the rest to the image. A clipped region is
        // unioned into the first existing region whose 8-unit inflated box overlaps it; otherwise
        // it is appended.
        void AddRegion(LogicalRect region)
        {
            if (!Valid(region) || Intersect(region, image) is not { } clipped)
            {
                return;
            }

            int mergeIndex = result.FindIndex(existing =>
                Intersect(Inflate(existing, 8, 8), clipped) is not null);
            if (mergeIndex >= 0)
            {
                result[mergeIndex] = Union(result[mergeIndex], clipped);
            }
            else
            {
                result.Add(clipped);
            }
        }

        // Secure-field regions go in before any OCR region, so text boxes tend to merge into them.
        foreach (var region in secureRegions ?? Array.Empty<LogicalRect>())
        {
            AddRegion(region);
        }

        foreach (var line in lines)
        {
            foreach (var region in MapLine(line, requireCompleteScan))
            {
                // Pads each text box by 6 horizontally and 4 vertically, and the 8-unit merge test
                // then works on these padded boxes.
                var padded = Inflate(region, 6, 4);
                // In complete-scan mode, a flagged box that is invalid or lies wholly outside the
                // image throws instead of being silently dropped.
                if (requireCompleteScan && (!Valid(padded) || Intersect(padded, image) is null))
                {
                    throw new InvalidDataException("A recognized sensitive region could not be located.");
                }

                AddRegion(padded);
            }
        }

        return result.AsReadOnly();
    }

    /// <summary>
    /// Moves element frames into capture pixels by subtracting the display origin and multiplying
    /// by the scale factor; a frame at x=300 on a display at x=100 with scale 2 maps to x=400.
    /// </summary>
    public static IEnumerable<LogicalRect> SecureFieldRegions(CaptureStep step)
    {
        if (!double.IsFinite(step.ScaleFactor) || step.ScaleFactor <= 0)
        {
            yield break;
        }

        foreach (var target in new[] { step.Target, step.OutcomeTarget })
        {
            if (IsSecureField(target) && target?.ElementFrame is { } frame)
            {
                yield return new LogicalRect(
                    (frame.X - step.DisplayFrame.X) * step.ScaleFactor,
                    (frame.Y - step.DisplayFrame.Y) * step.ScaleFactor,
                    frame.Width * step.ScaleFactor,
                    frame.Height * step.ScaleFactor);
            }
        }
    }

    private static IEnumerable<LogicalRect> MapLine(SensitiveOcrLine line, bool requireCompleteScan)
    {
        // No sensitive range means no box, even if the word geometry is broken.
        var ranges = SensitiveTextRules.FindRanges(line.Text, requireCompleteScan);
        if (ranges.Count == 0)
        {
            yield break;
        }

        var bounded = line.Words.Where(word =>
            !string.IsNullOrWhiteSpace(word.Text) && Valid(word.Bounds)).ToArray();
        // A complete scan needs at least one usable word and no word that has text but unusable
        // bounds.
        if (requireCompleteScan &&
            (bounded.Length == 0 || line.Words.Any(word =>
                !string.IsNullOrWhiteSpace(word.Text) && !Valid(word.Bounds))))
        {
            throw new InvalidDataException("Sensitive text did not have reliable image coordinates.");
        }
        if (bounded.Length == 0)
        {
            yield break;
        }

        // This is the fallback box used whenever a range cannot be tied to specific words.
        var wholeLine = bounded.Select(word => word.Bounds).Aggregate(Union);
        var boxes = new List<(SensitiveTextRules.TextRange Range, LogicalRect Bounds)>();
        int cursor = 0;
        foreach (var word in bounded)
        {
            // Finds the words in order from the cursor to give each one a character span. If any
            // word is missing from the text, the whole line is returned once and mapping stops.
            int index = line.Text.IndexOf(word.Text, cursor, StringComparison.Ordinal);
            if (index < 0)
            {
                yield return wholeLine;
                yield break;
            }

            cursor = index + word.Text.Length;
            boxes.Add((new SensitiveTextRules.TextRange(index, cursor), word.Bounds));
        }

        foreach (var range in ranges)
        {
            LogicalRect? result = null;
            int coveredTo = range.Start;
            foreach (var box in boxes)
            {
                if (box.Range.End <= range.Start)
                {
                    continue;
                }
                if (box.Range.Start >= range.End)
                {
                    break;
                }

                // A gap between covered words that holds non-whitespace text ends the match,
                // because those characters have no known box.
                if (box.Range.Start > coveredTo &&
                    !string.IsNullOrWhiteSpace(line.Text[coveredTo..box.Range.Start]))
                {
                    break;
                }

                coveredTo = Math.Max(coveredTo, box.Range.End);
                result = result is { } current ? Union(current, box.Bounds) : box.Bounds;
            }

            // The word union is kept only when coverage reaches the range end, or only whitespace
            // is left. For example, a range of 4..12 covered by words at 4..8 and 9..12 keeps the
            // union, while an unmatched letter falls back to the whole line.
            yield return result is { } mapped &&
                (coveredTo >= range.End ||
                string.IsNullOrWhiteSpace(line.Text[coveredTo..range.End])) ?
                mapped : wholeLine;
        }
    }

    /// <summary>
    /// Requires a finite origin, a finite far edge and a positive size; a NaN width or height fails
    /// the positivity test.
    /// </summary>
    private static bool Valid(LogicalRect rect) =>
        double.IsFinite(rect.X) && double.IsFinite(rect.Y) &&
        rect.Width > 0 && rect.Height > 0 &&
        double.IsFinite(rect.X + rect.Width) && double.IsFinite(rect.Y + rect.Height);

    private static LogicalRect Inflate(LogicalRect rect, double x, double y) =>
        new(rect.X - x, rect.Y - y, rect.Width + 2 * x, rect.Height + 2 * y);

    private static LogicalRect Union(LogicalRect a, LogicalRect b)
    {
        double x = Math.Min(a.X, b.X), y = Math.Min(a.Y, b.Y);
        return new(x, y,
            Math.Max(a.X + a.Width, b.X + b.Width) - x,
            Math.Max(a.Y + a.Height, b.Y + b.Height) - y);
    }

    private static LogicalRect? Intersect(LogicalRect a, LogicalRect b)
    {
        double x = Math.Max(a.X, b.X), y = Math.Max(a.Y, b.Y);
        double right = Math.Min(a.X + a.Width, b.X + b.Width);
        double bottom = Math.Min(a.Y + a.Height, b.Y + b.Height);
        // A zero-area overlap returns null, so boxes that only share an edge do not count as
        // intersecting.
        return right > x && bottom > y ? new LogicalRect(x, y, right - x, bottom - y) : null;
    }
}
