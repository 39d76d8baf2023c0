/*
 * Describes one placed stretch of music and its volume multiplier over time.
 */
using System;

namespace ValteVik.Windows.Project;

public readonly record struct RecordingMusicSpan(
    RecordingTimeRange Source,
    double OutputStart,
    RecordingTimeRange? FadeIn,
    RecordingTimeRange? FadeOut)
{
    public double GainAt(double time)
    {
        // The fade-in is checked first. Times outside a fade's range clamp to 0 or 1, so with a
        // fade-in from 0 to 2, time 0.5 gives 0.25.
        if (FadeIn is { } fadeIn && time < fadeIn.End)
            return Math.Clamp((time - fadeIn.Start) / fadeIn.Duration, 0, 1);
        if (FadeOut is { } fadeOut && time > fadeOut.Start)
            return Math.Clamp((fadeOut.End - time) / fadeOut.Duration, 0, 1);
        return 1;
    }
}
