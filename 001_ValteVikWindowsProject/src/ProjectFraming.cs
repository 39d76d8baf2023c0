/*
 * Turns a drag between two points into a crop rectangle clipped to the visible bounds, and records
 * that crop on a capture step.
 */
namespace ValteVik.Windows.Project;

public static class ProjectFraming
{
    public static ValteVik.Contracts.LogicalRect? CropFromDrag(
        ValteVik.Contracts.LogicalPoint start,
        ValteVik.Contracts.LogicalPoint end,
        ValteVik.Contracts.LogicalRect visibleBounds)
    {
        // For example, a drag from (10,10) to (50,60) inside bounds (0,0,100,100) yields a 40×50
        // rectangle. Either side of 24 or less returns null.
        var left = Math.Max(visibleBounds.X, Math.Min(start.X, end.X));
        var top = Math.Max(visibleBounds.Y, Math.Min(start.Y, end.Y));
        var right = Math.Min(visibleBounds.X + visibleBounds.Width, Math.Max(start.X, end.X));
        var bottom = Math.Min(visibleBounds.Y + visibleBounds.Height, Math.Max(start.Y, end.Y));
        return right - left > 24 && bottom - top > 24
            ? new ValteVik.Contracts.LogicalRect(left, top, right - left, bottom - top)
            : null;
    }

    /// <summary>
    /// A null crop clears the custom crop but leaves IsFramed as it was, while any crop sets it
    /// true.
    /// </summary>
    public static ValteVik.Contracts.CaptureStep SetCustomCrop(
        ValteVik.Contracts.CaptureStep step,
        ValteVik.Contracts.LogicalRect? crop) =>
        step with
        {
            CustomCrop = crop,
            IsFramed = crop is not null || step.IsFramed
        };
}
