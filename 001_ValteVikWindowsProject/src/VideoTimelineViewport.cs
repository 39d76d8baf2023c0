/*
 * Maps seconds to horizontal pixels: TimeWidth is the visible width minus two insets, scaled by
 * the clamped zoom, and ContentWidth adds the insets back without dropping below the visible
 * width. Scroll offsets are kept within the content by ClampOffset.
 */
namespace ValteVik.Windows.Project;

/// <summary>Maps finite source time into the editor-style viewport: fit at zoom 1x, never narrower than the visible lanes.</summary>
public readonly record struct VideoTimelineViewport
{
    public const double Inset = 14;
    /// <summary>
    /// Index 3 in ZoomStops is the 1x zoom.
    /// </summary>
    public const int DefaultZoomIndex = 3;
    public static IReadOnlyList<double> ZoomStops { get; } = Array.AsReadOnly(new[]
    {
        0.25, 0.5, 0.75, 1, 2, 3, 4, 5, 6, 7, 8,
    });

    public VideoTimelineViewport(double duration, double visibleWidth, double zoom)
    {
        Duration = double.IsFinite(duration) && duration > 0 && duration < TimeSpan.MaxValue.TotalSeconds ? duration : 0;
        VisibleWidth = double.IsFinite(visibleWidth) ? Math.Max(0, visibleWidth) : 0;
        // Example: a visible width of 800 fits 772 px of time; at zoom 2 TimeWidth is 1544 and
        // ContentWidth 1572.
        double fittedWidth = Math.Max(1, VisibleWidth - Inset * 2);
        TimeWidth = fittedWidth * (double.IsFinite(zoom) ? Math.Clamp(zoom, ZoomStops[0], ZoomStops[^1]) : 1);
        ContentWidth = Math.Max(VisibleWidth, TimeWidth + Inset * 2);
    }

    public double Duration { get; }
    public double VisibleWidth { get; }
    public double TimeWidth { get; }
    public double ContentWidth { get; }
    public double Scale => TimeWidth / Math.Max(Duration, 0.001);

    public double MajorInterval
    {
        get
        {
            // The target is the number of seconds that spans 88 px; at 10 px/s it is 8.8 s, so 10
            // s is chosen. Targets beyond an hour round up to whole hours.
            double target = 88 / Scale;
            return TickIntervals.FirstOrDefault(interval => interval >= target, Math.Ceiling(target / 3600) * 3600);
        }
    }

    private static readonly double[] TickIntervals =
    [0.1, 0.2, 0.5, 1, 2, 5, 10, 15, 30, 60, 120, 300, 600, 900, 1800, 3600];

    /// <summary>
    /// Times outside 0 to Duration are clamped to the ends, and a zero duration or a non-finite
    /// time maps to the inset.
    /// </summary>
    public double XAt(double seconds) =>
        Inset + (Duration > 0 && double.IsFinite(seconds) ? Math.Clamp(seconds, 0, Duration) / Duration * TimeWidth : 0);

    public double TimeAt(double x) =>
        !double.IsFinite(x) ? 0 : Math.Clamp((x - Inset) / TimeWidth, 0, 1) * Duration;

    /// <summary>Anchor the pointer's over-track time, or the visible center when zooming from keyboard or pinch.</summary>
    public double OffsetAfterZoom(VideoTimelineViewport previous, double currentOffset, double seconds)
    {
        double anchorX = previous.XAt(seconds) - currentOffset;
        // When the time was not inside the previous visible area, the new view is anchored on its
        // center.
        double anchor = anchorX >= 0 && anchorX <= previous.VisibleWidth ? anchorX : VisibleWidth * 0.5;
        return ClampOffset(XAt(seconds) - anchor);
    }

    /// <summary>Returns the page scroll needed during playback, or to center a seek outside the view (null if already in view).</summary>
    public double? PlayheadFollowOffset(double seconds, double currentOffset, bool seeking)
    {
        if (Duration <= 0 || VisibleWidth <= 0 || ContentWidth <= VisibleWidth)
            return null;

        double playheadX = XAt(seconds) - currentOffset;
        // While seeking, nothing scrolls if the playhead is already in view; during playback,
        // scrolling starts once it passes 86% of the width.
        if (seeking ? playheadX >= 0 && playheadX < VisibleWidth : playheadX < VisibleWidth * 0.86)
            return null;

        double requested = ClampOffset(XAt(seconds) - VisibleWidth * (seeking ? 0.5 : 0.44));
        // Moves of less than one pixel are dropped as null.
        return Math.Abs(requested - currentOffset) >= 1 ? requested : null;
    }

    public double ClampOffset(double offset) =>
        double.IsFinite(offset) ? Math.Clamp(offset, 0, Math.Max(0, ContentWidth - VisibleWidth)) : 0;
}
