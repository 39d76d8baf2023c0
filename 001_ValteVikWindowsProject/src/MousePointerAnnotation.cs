/*
 * Geometry for a cursor-shaped annotation whose tip sits at Start, whose height is FontSize and
 * whose width is 0.74 of that.
 */
using ValteVik.Contracts;
namespace ValteVik.Windows.Project;
public static class MousePointerAnnotation
{
    private static readonly LogicalPoint[] Shape =
    [
        new(0, 0), new(0.74, 0.65), new(0.43, 0.67), new(0.55, 0.93),
        new(0.39, 1), new(0.27, 0.74), new(0.05, 0.94)
    ];
    private const double WidthRatio = 0.74;
    public static LogicalPoint[] Points(LogicalPoint tip, double size) =>
        Shape.Select(point => new LogicalPoint(tip.X + point.X * size, tip.Y + point.Y * size)).ToArray();
    public static double OutlineWidth(double size) => size * 0.075;
    public static LogicalPoint SizeHandle(StepAnnotation pointer) =>
        new(pointer.Start.X + WidthRatio * pointer.FontSize, pointer.Start.Y + pointer.FontSize);
    /// <summary>
    /// Widens by half the outline on each side: size 40 gives a 1.5 margin and a 32.6 by 43 box.
    /// </summary>
    public static LogicalRect Bounds(StepAnnotation pointer)
    {
        var margin = OutlineWidth(pointer.FontSize) / 2;
        return new(
            pointer.Start.X - margin, pointer.Start.Y - margin,
            WidthRatio * pointer.FontSize + margin * 2,
            pointer.FontSize + margin * 2);
    }
    /// <summary>
    /// A 1920-wide source allows 672.
    /// </summary>
    public static double MaximumSize(double sourceWidth) =>
        Math.Clamp(Math.Floor(sourceWidth * 0.35), 64, 4096);
    internal static double Resize(
        StepAnnotation pointer,
        LogicalPoint origin,
        LogicalPoint current,
        double sourceWidth)
    {
        // Projects the drag onto the diagonal (0.74, 1), so a drag of (7.4, 10) adds exactly 10.
        // The clamp keeps sizes between 12 and MaximumSize. It only stops an out-of-range size
        // from moving further out.
        var delta = (WidthRatio * (current.X - origin.X) + current.Y - origin.Y) /
            (WidthRatio * WidthRatio + 1);
        return Math.Clamp(
            pointer.FontSize + delta,
            Math.Min(pointer.FontSize, 12),
            Math.Max(pointer.FontSize, MaximumSize(sourceWidth)));
    }
}
