/*
 * Sets size rules for canvas text and handles hit testing, dragging and resizing of a click
 * highlight circle. The circle's center and radius are in source coordinates. Hit tests project
 * them into the view through AnnotationCanvasEditing.SourceToView and compare distances in view
 * pixels, so handle size and padding stay constant at any zoom. Move and Resize work directly in
 * source coordinates.
 */
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

/// <summary>A text-specific font size and solid color.</summary>
public readonly record struct CanvasTextStyle(double FontSize, uint Color)
{
    /// <summary>
    /// The default is 2.2% of the source width clamped to 18–1365, so width 1920 gives 42.24. A
    /// zero, negative or non-finite width falls back to 34.
    /// </summary>
    public static double DefaultSize(double sourceWidth) =>
        double.IsFinite(sourceWidth) && sourceWidth > 0
            ? Math.Clamp(sourceWidth * .022, 18, 1365)
            : 34;

    /// <summary>
    /// The range runs from 45% to 300% of the default, with a floor of 9. For example, width 1920
    /// gives (19.008, 126.72) and the fallback gives (15.3, 102).
    /// </summary>
    public static (double Minimum, double Maximum) SizeRange(double sourceWidth)
    {
        var size = DefaultSize(sourceWidth);
        return (Math.Max(9, size * .45), size * 3);
    }
}

/// <summary>Coordinate-stable interaction geometry for a click highlight circle.</summary>
public static class ClickHighlightCanvasEditing
{
    public const double DefaultHandleRadius = 10;
    public const double DefaultHitPadding = 8;

    public static bool HitsResizeHandle(
        LogicalPoint center, double radius, LogicalPoint viewPoint, LogicalRect visibleSourceBounds,
        double viewWidth, double viewHeight, double handleRadius = DefaultHandleRadius)
    {
        Validate(center, radius, viewPoint, handleRadius);
        // True when the view point is within handleRadius view pixels of any of the four handle
        // points.
        return HandlePoints(center, radius).Any(point =>
            Distance(AnnotationCanvasEditing.SourceToView(point, visibleSourceBounds, viewWidth, viewHeight), viewPoint) <= handleRadius);
    }

    public static bool Contains(
        LogicalPoint center, double radius, LogicalPoint viewPoint, LogicalRect visibleSourceBounds,
        double viewWidth, double viewHeight, double hitPadding = DefaultHitPadding)
    {
        Validate(center, radius, viewPoint, hitPadding);
        var centerOnCanvas = AnnotationCanvasEditing.SourceToView(center, visibleSourceBounds, viewWidth, viewHeight);
        // The radius is measured on screen by projecting the circle's rightmost point, so under
        // unequal horizontal and vertical scaling the horizontal scale sets the hit area.
        var edgeOnCanvas = AnnotationCanvasEditing.SourceToView(new(center.X + radius, center.Y), visibleSourceBounds, viewWidth, viewHeight);
        return Distance(centerOnCanvas, viewPoint) <= Distance(centerOnCanvas, edgeOnCanvas) + hitPadding;
    }

    public static LogicalPoint Move(LogicalPoint center, LogicalPoint sourceOrigin, LogicalPoint sourceCurrent, LogicalRect visibleSourceBounds)
    {
        if (!Finite(center) || !Finite(sourceOrigin) || !Finite(sourceCurrent) || !FiniteBounds(visibleSourceBounds))
            throw new ArgumentOutOfRangeException(nameof(sourceCurrent));
        // Applies the pointer's source-space movement to the center, then clamps the center to the
        // visible bounds; the rest of the circle is not clamped.
        return Clamp(new(center.X + sourceCurrent.X - sourceOrigin.X, center.Y + sourceCurrent.Y - sourceOrigin.Y), visibleSourceBounds);
    }

    public static double Resize(LogicalPoint center, LogicalPoint sourceCurrent, double minimum, double maximum)
    {
        if (!Finite(center) || !Finite(sourceCurrent) || !double.IsFinite(minimum) || !double.IsFinite(maximum) ||
            minimum < 0 || maximum < minimum) throw new ArgumentOutOfRangeException(nameof(sourceCurrent));
        // The new radius is the pointer's distance from the center, limited to the caller's range.
        return Math.Clamp(Distance(center, sourceCurrent), minimum, maximum);
    }

    /// <summary>
    /// Handles sit at the top, right, bottom and left of the circle, in that order.
    /// </summary>
    public static IReadOnlyList<LogicalPoint> HandlePoints(LogicalPoint center, double radius)
    {
        if (!Finite(center) || !double.IsFinite(radius) || radius < 0) throw new ArgumentOutOfRangeException(nameof(radius));
        return
        [
            new(center.X, center.Y - radius), new(center.X + radius, center.Y),
            new(center.X, center.Y + radius), new(center.X - radius, center.Y)
        ];
    }

    private static void Validate(LogicalPoint center, double radius, LogicalPoint viewPoint, double tolerance)
    {
        // Every point must be finite and the radius and tolerance must be finite and non-negative;
        // otherwise ArgumentOutOfRangeException is thrown.
        if (!Finite(center) || !Finite(viewPoint) || !double.IsFinite(radius) || radius < 0 ||
            !double.IsFinite(tolerance) || tolerance < 0) throw new ArgumentOutOfRangeException(nameof(viewPoint));
    }

    private static LogicalPoint Clamp(LogicalPoint point, LogicalRect bounds) => new(
        Math.Clamp(point.X, bounds.X, bounds.X + bounds.Width),
        Math.Clamp(point.Y, bounds.Y, bounds.Y + bounds.Height));
    private static bool Finite(LogicalPoint point) =>
        double.IsFinite(point.X) && double.IsFinite(point.Y);
    private static bool FiniteBounds(LogicalRect bounds) => double.IsFinite(bounds.X) && double.IsFinite(bounds.Y) &&
        double.IsFinite(bounds.Width) && bounds.Width > 0 && double.IsFinite(bounds.Height) && bounds.Height > 0;
    private static double Distance(LogicalPoint left, LogicalPoint right) =>
        Math.Sqrt(Math.Pow(left.X - right.X, 2) + Math.Pow(left.Y - right.Y, 2));
}
