/*
 * Validates click-highlight settings and applies them to a capture step. It returns the same step
 * when nothing changes, or a copy carrying the new values. Update checks the bounds, color, radius
 * and line width against the step's scale factor. It clamps any explicit point into the screenshot
 * bounds and requires some usable point when the highlight is on. EffectivePoint and CanShow
 * prefer the stored point and otherwise derive one from the action point, display frame and scale
 * factor.
 */
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

public static class ProjectClickHighlight
{
    public static CaptureStep Update(
        CaptureStep step,
        bool showsClickHighlight,
        LogicalPoint? point,
        uint colorHex,
        double radius,
        double lineWidth,
        LogicalRect sourceBounds)
    {
        if (!double.IsFinite(sourceBounds.X) ||
            !double.IsFinite(sourceBounds.Y) ||
            !double.IsFinite(sourceBounds.Width) ||
            !double.IsFinite(sourceBounds.Height) ||
            sourceBounds.Width <= 0 ||
            sourceBounds.Height <= 0)
            throw new InvalidDataException("The screenshot bounds are invalid.");
        // Only 24-bit RGB values pass, so a value with any bits above 0xFFFFFF, such as an alpha
        // byte, is rejected.
        if (colorHex > 0x00FFFFFF)
            throw new InvalidDataException("The click highlight color is invalid.");
        // The 0.01 floor keeps the ranges positive when the scale is zero or negative. At scale 2
        // the radius must lie in 12..120 and the line width in 2..24.
        var scale = Math.Max(step.ScaleFactor, 0.01);
        if (!double.IsFinite(radius) || radius < 6 * scale || radius > 60 * scale)
            throw new InvalidDataException("The click highlight radius is outside its supported range.");
        if (!double.IsFinite(lineWidth) || lineWidth < scale || lineWidth > 12 * scale)
            throw new InvalidDataException("The click highlight line width is outside its supported range.");
        if (showsClickHighlight &&
            step.Kind is ActionKind.Scroll or ActionKind.WindowDimensionsChanged)
            throw new InvalidDataException("This step kind cannot show a click highlight.");
        LogicalPoint? resolved = null;
        if (point is { } value)
        {
            if (!double.IsFinite(value.X) || !double.IsFinite(value.Y))
                throw new InvalidDataException("The click highlight position is invalid.");
            // Clamping pins an outside point to the nearest edge: with bounds X 0 and width 800,
            // an X of 900 becomes 800.
            resolved = new LogicalPoint(
                Math.Clamp(value.X, sourceBounds.X, sourceBounds.X + sourceBounds.Width),
                Math.Clamp(value.Y, sourceBounds.Y, sourceBounds.Y + sourceBounds.Height));
        }
        LogicalPoint? fallback;
        // The fallback is computed only when the highlight is on and no explicit point was given.
        // Its value is not stored, so a null ClickHighlightPoint leaves EffectivePoint to derive
        // the point from the action point.
        if (showsClickHighlight && resolved is null && (fallback = ActionPointInImage(step)) is null)
            throw new InvalidDataException("This step has no click position.");
        // When every field already matches, the original instance is returned rather than an equal
        // copy.
        if (step.ShowsClickHighlight == showsClickHighlight &&
            step.ClickHighlightPoint == resolved &&
            step.ClickHighlightColorHex == colorHex &&
            step.ClickHighlightRadius == radius &&
            step.ClickHighlightLineWidth == lineWidth)
            return step;
        return step with
        {
            ShowsClickHighlight = showsClickHighlight,
            ClickHighlightPoint = resolved,
            ClickHighlightColorHex = colorHex,
            ClickHighlightRadius = radius,
            ClickHighlightLineWidth = lineWidth
        };
    }

    public static bool CanShow(CaptureStep step) => EffectivePoint(step) is not null;

    public static LogicalPoint? EffectivePoint(CaptureStep step) =>
        step.ClickHighlightPoint ?? ActionPointInImage(step);

    private static LogicalPoint? ActionPointInImage(CaptureStep step)
    {
        if (step.ActionPoint is not { } point) return null;
        // Maps screen coordinates into image pixels: action point (150, 90), frame origin (100,
        // 50) and scale 2 give (100, 80).
        return new LogicalPoint(
            (point.X - step.DisplayFrame.X) * step.ScaleFactor,
            (point.Y - step.DisplayFrame.Y) * step.ScaleFactor);
    }
}
