/*
 * Models a timed zoom onto a normalized focus point of a recording. Place eases the layout's
 * visible source region from the frame's own crop toward a magnified viewport and back, and
 * FadeDuration sets both ramps. TrackSpans and PreviewTime relate the clip's source time range to
 * the kept video segments.
 */
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

public readonly record struct RecordingFocusClip(
    Guid Id,
    double Start,
    double End,
    LogicalPoint Focus,
    double Magnification = 1.8,
    bool Automatic = false,
    bool? FollowsCursor = null,
    double? TransitionDuration = null)
{
    public const double StandardTransition = 0.62;
    public const double MinimumDuration = 0.299;

    /// <summary>
    /// Caps each ramp at 42% of the clip so the in and out ramps never overlap; a 1 s clip with the
    /// standard transition gets 0.42 s.
    /// </summary>
    public double FadeDuration =>
        Math.Min(TransitionDuration ?? StandardTransition, (End - Start) * 0.42);

    internal bool IsValid =>
        Id != Guid.Empty &&
        double.IsFinite(Start) &&
        double.IsFinite(End) &&
        Start >= 0 &&
        End - Start >= MinimumDuration &&
        Focus.X is >= 0 and <= 1 &&
        Focus.Y is >= 0 and <= 1 &&
        Magnification is >= 1.15 and <= 3 &&
        (TransitionDuration ?? StandardTransition) is >= 0.15 and <= 0.8;

    public IEnumerable<RecordingTimeRange> TrackSpans(IReadOnlyList<RecordingVideoSegment>? picture)
    {
        var request = new RecordingTimeRange(Start, End);
        if (picture is null) { yield return request; yield break; }
        foreach (var source in picture)
        {
            if (source.Source.End <= Start) continue;
            // Stops at the first segment starting at or after End, so the loop relies on segments
            // arriving in ascending source order.
            if (source.Source.Start >= End) yield break;
            if (source.Intersect(request) is { } part)
            {
                yield return part.OutputRange();
            }
        }
    }

    public double? PreviewTime(RecordingVideoTimeMap? timeline, double? preferredTime = null)
    {
        var preferred = preferredTime ?? Start + FadeDuration;
        if (timeline is null) return preferred;
        // Clamps the preferred time into each picture range, keeping the upper bound just inside
        // the range end, and returns the closest; with no ranges, MinBy yields null.
        return ((IEnumerable<RecordingTimeRange>)timeline.PictureRanges(new RecordingTimeRange(Start, End)))
            .Select(range => (double?)Math.Clamp(preferred, range.Start, range.End - Math.Min(.001, range.Duration / 2.0)))
            .MinBy(time => Math.Abs(time!.Value - preferred));
    }

    public RecordingCanvasLayout Place(
        RecordingCanvasLayout frame,
        uint sourceWidth,
        uint sourceHeight,
        double time,
        LogicalPoint? cursor = null)
    {
        // Outside the open interval (Start, End), or with an empty source, the frame is returned
        // unchanged.
        if (time <= Start || time >= End || sourceWidth == 0 || sourceHeight == 0) return frame;
        var fade = Math.Min(1, Math.Min(time - Start, End - time) / FadeDuration);
        // Smootherstep 6t^5 - 15t^4 + 10t^3 of the ramp progress; fade 0.5 gives ease 0.5.
        var ease = fade * fade * fade * (10 + fade * (-15 + 6 * fade));
        // Maps ease 0..1 to 0..1 so the effective magnification is Magnification^ease; with
        // Magnification 2 and ease 0.5, the viewport moves 0.586 of the way toward the zoomed
        // size, a width of 0.707 of the crop.
        var scale = (1 - 1 / Math.Pow(Magnification, ease)) / (1 - 1 / Magnification);
        var crop = RecordingVideoViewport.SourceCrop(frame.Screen, frame.Card, sourceWidth, sourceHeight);
        var viewportSize = new LogicalSize(crop.Width / Magnification, crop.Height / Magnification);
        var focus = FollowsCursor == true ? cursor ?? Focus : Focus;
        var target = new LogicalRect(
            Mix(crop.X, Math.Clamp(focus.X * sourceWidth - viewportSize.Width / 2, 0, sourceWidth - viewportSize.Width), scale),
            Mix(crop.Y, Math.Clamp(focus.Y * sourceHeight - viewportSize.Height / 2, 0, sourceHeight - viewportSize.Height), scale),
            Mix(crop.Width, viewportSize.Width, scale),
            Mix(crop.Height, viewportSize.Height, scale));
        // Scales the whole source so the interpolated target fills Card, then offsets it so the
        // target's corner lands on Card's corner.
        var sourceScale = frame.Card.Width / target.Width;
        var verticalScale = frame.Card.Height / target.Height;
        var screen = new LogicalRect(
            frame.Card.X - target.X * sourceScale,
            frame.Card.Y - target.Y * verticalScale,
            sourceWidth * sourceScale,
            sourceHeight * verticalScale);
        return frame with
        {
            Screen = screen,
            SourceCrop = RecordingVideoViewport.SourceCrop(screen, frame.VisibleCard, sourceWidth, sourceHeight)
        };
    }

    private static double Mix(double from, double to, double amount) => from + (to - from) * amount;
}
