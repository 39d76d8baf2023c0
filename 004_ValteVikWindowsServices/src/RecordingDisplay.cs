/*
 * Maps a requested logical region onto the one display that fully contains it, giving both global
 * and display-local coordinates. Resolve normalizes the region through RecordingRequest.ForRegion
 * and keeps the displays whose bounds enclose it. When a display confirmed earlier is supplied,
 * the result must still be exactly that display, or the target-changed exception is thrown.
 */
using ValteVik.Contracts;

namespace ValteVik.Windows.Services;

public sealed record RecordingDisplay(string DeviceName, LogicalRect Bounds)
{
    /// <summary>
    /// Device names compare case-insensitively; bounds must be equal.
    /// </summary>
    internal bool Matches(RecordingDisplay? other) =>
        other is not null &&
        string.Equals(DeviceName, other.DeviceName, StringComparison.OrdinalIgnoreCase) &&
        Bounds == other.Bounds;
}

public sealed class RecordingCaptureTargetChangedException()
    : InvalidOperationException(
        "The selected recording target changed before capture started.");

public sealed record ResolvedRecordingRegion(
    RecordingDisplay Display,
    LogicalRect GlobalRegion,
    LogicalRect LocalRegion);

public static class RecordingRegionGeometry
{
    public static ResolvedRecordingRegion Resolve(
        LogicalRect region,
        IEnumerable<RecordingDisplay> displays,
        RecordingDisplay? confirmed = null)
    {
        var normalized = RecordingRequest
            .ForRegion(region, null)
            .Region!.Value;
        var candidates = displays
            .Where(display => Contains(display.Bounds, normalized))
            .ToArray();

        // This runs before the count check, so a confirmed display that vanished, or now has a
        // rival, reports a target change rather than an out-of-range region.
        if (confirmed is not null &&
            (candidates.Length != 1 || !confirmed.Matches(candidates[0])))
            throw new RecordingCaptureTargetChangedException();

        // Overlapping displays that both contain the region also fail here, because the count is
        // then 2.
        if (candidates.Length != 1)
            throw new ArgumentOutOfRangeException(
                nameof(region),
                "A recording region must fit completely inside one connected display.");

        var display = candidates[0];
        // The local region is offset by the display origin; display bounds X=1920, Y=0 and a
        // region at (2020, 100, 800, 600) give local (100, 100, 800, 600).
        return new ResolvedRecordingRegion(
            display,
            normalized,
            new LogicalRect(
                normalized.X - display.Bounds.X,
                normalized.Y - display.Bounds.Y,
                normalized.Width,
                normalized.Height));
    }

    /// <summary>
    /// All edges are inclusive, so a region ending exactly on the display's right or bottom edge
    /// still fits.
    /// </summary>
    private static bool Contains(LogicalRect outer, LogicalRect inner) =>
        inner.X >= outer.X &&
        inner.Y >= outer.Y &&
        inner.X + inner.Width <= outer.X + outer.Width &&
        inner.Y + inner.Height <= outer.Y + outer.Height;
}
