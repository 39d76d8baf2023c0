/*
 * Sizes a screenshot for the editor canvas. The constructor fits the source into the view less its
 * insets, multiplies that scale by a zoom step, and centres the result in a scrollable content
 * area at least as large as the view. VisibleImageArea and OffsetKeepingPosition then use
 * Composition to report what is on screen and to keep a point fixed across zoom or resize.
 */
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

/// <summary>
/// Keeps the real screenshot bounded on first open while preserving normalized editing geometry.
/// </summary>
public readonly record struct ScreenshotCanvasViewport
{
    /// <summary>
    /// Factors[3] is 1, so this index shows the plain fit.
    /// </summary>
    public const int FitIndex = 3;

    private const double Inset = 24;
    private const double TopInset = 36;
    private static readonly double[] Factors =
        [0.5, 0.67, 0.8, 1, 1.25, 1.5, 2, 3, 4, 6, 8, 12, 16];

    private readonly LogicalRect _source;

    /// <summary>
    /// Keeps the index inside Factors, which the constructor indexes without a check.
    /// </summary>
    public static int AdjustZoom(int index, int delta) => Math.Clamp(index + delta, 0, Factors.Length - 1);

    public double ContentWidth { get; }
    public double ContentHeight { get; }
    public LogicalRect Composition { get; }

    public ScreenshotCanvasViewport(
        double viewWidth,
        double viewHeight,
        LogicalRect source,
        int zoomIndex)
    {
        _source = source;
        var availableWidth = Math.Max(1, viewWidth - Inset * 2);
        var availableHeight = Math.Max(1, viewHeight - TopInset - Inset);
        var fitScale = Math.Min(
            availableWidth / source.Width,
            availableHeight / source.Height) * Factors[zoomIndex];
        var width = source.Width * fitScale;
        var height = source.Height * fitScale;
        ContentWidth = Math.Max(viewWidth, width + Inset * 2);
        ContentHeight = Math.Max(viewHeight, height + TopInset + Inset);
        // Example: a view of 848x636 and a source of 1600x1200 at FitIndex give an available area
        // of 800x576, a scale of 0.48, an image of 768x576 and a Composition at (40,36). The
        // content equals the view, so nothing scrolls.
        Composition = new(
            (ContentWidth - width) / 2,
            TopInset + (ContentHeight - TopInset - Inset - height) / 2,
            width,
            height);
    }

    /// <summary>Part of the composition visible through the viewport, relative to the composition's origin.</summary>
    public LogicalRect? VisibleImageArea(LogicalPoint offset, double viewWidth, double viewHeight)
    {
        var viewport = new LogicalRect(offset.X, offset.Y, viewWidth, viewHeight);
        if (RecordingVideoViewport.Intersect(Composition, viewport) is not { } visible)
        {
            return null;
        }
        return new(visible.X - Composition.X, visible.Y - Composition.Y, visible.Width, visible.Height);
    }

    /// <summary>Scroll offset that keeps the image point seen at the anchor (or, on a resize, at the old view centre) under the anchor.</summary>
    public LogicalPoint OffsetKeepingPosition(ScreenshotCanvasViewport previous, LogicalPoint previousOffset,
        LogicalPoint previousCenter, double viewWidth, double viewHeight, LogicalPoint anchor)
    {
        var oldX = previousOffset.X + anchor.X + previousCenter.X - viewWidth / 2 - previous.Composition.X;
        var oldY = previousOffset.Y + anchor.Y + previousCenter.Y - viewHeight / 2 - previous.Composition.Y;
        // oldX and oldY are the point's distance from the previous image origin. Scaling them by
        // the width and height ratios puts the same image point under the anchor in the new
        // composition.
        var x = Composition.X + oldX / previous.Composition.Width * Composition.Width - anchor.X;
        var y = Composition.Y + oldY / previous.Composition.Height * Composition.Height - anchor.Y;
        // Clamping keeps the offset inside the scroll range, which is zero when the content fits
        // the view.
        return new(Math.Clamp(x, 0, Math.Max(0, ContentWidth - viewWidth)), Math.Clamp(y, 0, Math.Max(0, ContentHeight - viewHeight)));
    }
}
