using ValteVik.Contracts;

namespace ValteVik.Windows.Services;

/// When a deliberate pause counts as intent. Shared by the video hints and the keystroke
/// recorder's target resolution so the two can never drift apart.
internal sealed class RecordingDwellDetector
{
    private const double StillSeconds = 1.5;
    private const double GapSeconds = 2.0;
    private const double Radius = 8.0;
    private const double RequiredTravel = 40.0;

    private LogicalPoint? _anchor;
    private double _anchorAt;
    private double _travelled;
    /// <summary>
    /// Negative infinity means the gap never delays a dwell before the first action.
    /// </summary>
    private double _lastActionAt = double.NegativeInfinity;

    public bool RecordMove(LogicalPoint point, double time)
    {
        if (_anchor is { } anchor)
        {
            var dx = point.X - anchor.X;
            var dy = point.Y - anchor.Y;
            var step = Math.Sqrt(dx * dx + dy * dy);
            // Jitter within the radius leaves the anchor and its time alone, so the still clock
            // keeps running.
            if (step <= Radius)
            {
                return false;
            }

            // Only steps beyond the radius count toward travel; the first point just sets the
            // anchor.
            _travelled += step;
        }

        _anchor = point;
        _anchorAt = time;
        return true;
    }

    /// Seconds until the current pointer position would count as a dwell, or null when there is
    /// no qualifying anchor. Pure: the visual cue is timed by this, while `TryResolve` does the
    /// consuming once the pause has actually arrived.
    public double? SecondsUntilDwell(double time)
    {
        // At least 40 units of travel since the last reset are needed before any pause qualifies.
        if (_anchor is null || _travelled < RequiredTravel)
        {
            return null;
        }

        // Anchor at t=10 and last action at t=9 give ready = max(11.5, 11.0) = 11.5.
        var ready = Math.Max(_anchorAt + StillSeconds, _lastActionAt + GapSeconds);
        return Math.Max(0, ready - time);
    }

    public LogicalPoint? TryResolve(double time)
    {
        // Null (no anchor) also fails here, so only a pause that has fully elapsed resolves.
        if (SecondsUntilDwell(time) != 0)
        {
            return null;
        }

        var anchor = _anchor;
        // Consuming clears the anchor and travel, so one pause resolves once, and it also starts
        // the gap.
        NoteAction(time);
        return anchor;
    }

    /// A real click or key stroke consumes the pause it arrived in.
    public void NoteAction(double time)
    {
        _lastActionAt = time;
        Reset();
    }

    public void Reset()
    {
        _anchor = null;
        _travelled = 0;
    }
}
