/*
 * Represents recording time as half-open ranges in source seconds and maps source segments onto
 * output positions. A seek is stored in source seconds and is converted to and from the
 * output-time slider through an optional time map; without a map, output and source time are taken
 * as equal. Small tolerances decide when playback counts as ended or as having reached a requested
 * position.
 */
namespace ValteVik.Windows.Project;

public readonly record struct RecordingTimeRange(double Start, double End)
{
    public double Duration => End - Start;
    /// <summary>
    /// Start is included and End excluded, so adjacent ranges sharing a boundary never both contain
    /// it.
    /// </summary>
    public bool Contains(double seconds) => seconds >= Start && seconds < End;
}

public readonly record struct RecordingVideoSegment(
    RecordingTimeRange Source, double OutputStart, bool ShowsVideo)
{
    public RecordingTimeRange OutputRange() => new(OutputStart, OutputStart + Source.Duration);
    public RecordingVideoSegment? Intersect(RecordingTimeRange range)
    {
        var start = Math.Max(Source.Start, range.Start);
        var end = Math.Min(Source.End, range.End);
        // The output start shifts by however much the overlap trims off the front; for example,
        // source 10–20 at output 100 intersected with 15–30 gives source 15–20 at output 105,
        // while touching or disjoint ranges give null.
        return end <= start ? null : new(new RecordingTimeRange(start, end),
            OutputStart + (start - Source.Start), ShowsVideo);
    }
}

/// <summary>A source-time seek, distinguished from the visible output-time slider.</summary>
public readonly record struct RecordingPlaybackSeek(double SourceSeconds, bool Play)
{
    public bool PreserveStepSelection { get; init; }

    public static RecordingPlaybackSeek FromOutput(double output, RecordingVideoTimeMap? timeline, bool play) =>
        new((timeline?.SourceTimeFor(output) ?? output), play);

    public double OutputPosition(RecordingVideoTimeMap? timeline, double duration) =>
        Math.Clamp(timeline?.OutputTimeFor(SourceSeconds) ?? SourceSeconds, 0, Math.Max(0, duration - .001));

    /// <summary>
    /// A 20 ms tolerance treats positions just short of the end as finished; a zero duration is
    /// never at the end.
    /// </summary>
    public static bool IsAtEnd(double output, double duration) => duration > 0 && output >= Math.Max(0, duration - .02);

    public static bool PositionMatches(TimeSpan requested, TimeSpan confirmed) =>
        Math.Abs((requested - confirmed).TotalMilliseconds) <= 50;
}
