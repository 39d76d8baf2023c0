/*
 * Builds an output timeline from recorded video ranges plus the audio stretches that have no
 * video, and drops time covered by neither. The constructor turns uncovered audio into background
 * segments, sorts all segments by source start and lays them end to end, so each OutputStart is
 * the sum of the earlier durations. Lookups then binary-search these ascending keys to convert
 * between source and output seconds.
 */
namespace ValteVik.Windows.Project;

public sealed class RecordingVideoTimeMap
{
    public RecordingVideoTimeMap(IEnumerable<RecordingTimeRange> video, IEnumerable<RecordingTimeRange>? audio = null)
    {
        var videoRanges = Validated(video);
        var cues = videoRanges.Select(range => (range, showsVideo: true)).ToList();
        var cursor = 0;
        // Audio ranges are ordered, so cursor carries over between them, and a video range
        // reaching past one audio range stays current for the next. Example: video [0,2] and [5,6]
        // with audio [1,8] add background [2,5] and [6,8], giving output starts 0, 2, 5 and 6 and
        // a Duration of 8.
        foreach (var signal in Validated(audio ?? []))
        {
            var position = signal.Start;
            while (cursor < videoRanges.Length && videoRanges[cursor].Start < signal.End)
            {
                var range = videoRanges[cursor];
                var end = Math.Min(signal.End, range.Start);
                if (position < end)
                {
                    cues.Add((new(position, end), false));
                }
                position = Math.Max(position, range.End);
                if (range.End >= signal.End)
                {
                    break;
                }
                cursor++;
            }
            if (position < signal.End)
            {
                cues.Add((new(position, signal.End), false));
            }
        }
        var offset = 0d;
        var segments = new List<RecordingVideoSegment>(cues.Count);
        foreach (var cue in cues.OrderBy(span => span.range.Start))
        {
            segments.Add(new(cue.range, offset, cue.showsVideo));
            offset += cue.range.Duration;
        }
        Duration = offset;
        Segments = segments.AsReadOnly();
    }

    public IReadOnlyList<RecordingVideoSegment> Segments { get; }
    public double Duration { get; }
    public bool HasBackgroundFrames => Segments.Any(segment => !segment.ShowsVideo);

    public IEnumerable<RecordingVideoSegment> PictureSegments()
    {
        for (var index = 0; index < Segments.Count; index++)
        {
            var segment = Segments[index];
            if (!segment.ShowsVideo)
            {
                continue;
            }
            // Variable frame rate can split one still into many visual boundaries.
            var end = segment.Source.End;
            while (index + 1 < Segments.Count)
            {
                var next = Segments[index + 1];
                if (!next.ShowsVideo || next.Source.Start != end)
                {
                    break;
                }
                end = next.Source.End;
                index++;
            }
            // The merged segment keeps the first piece's output start and spans to the source end
            // of the last touching piece.
            yield return segment with { Source = new(segment.Source.Start, end) };
        }
    }

    public IReadOnlyList<RecordingTimeRange> PictureRanges(RecordingTimeRange bounds) =>
        PictureSegments().Select(segment => segment.Intersect(bounds)).OfType<RecordingVideoSegment>()
            .Select(segment => segment.Source).ToArray();

    public RecordingVideoSegment? SegmentAtOutputTime(double output)
    {
        if (Segments.Count == 0 || !double.IsFinite(output))
        {
            return null;
        }
        // BoundaryIndex counts the segments that start at or before output, and the one before
        // that count contains it. Negative times clamp to the first segment, and times past
        // Duration land on the last. With output starts 0, 2, 5 and 6, output 5.5 gives a count of
        // 3 and segment [5,6].
        return Segments[Math.Max(0, BoundaryIndex(output, true) - 1)];
    }

    /// <summary>
    /// Source time is capped at the segment end, so output 10 in the example maps to 8.
    /// </summary>
    public double SourceTimeFor(double output) => SegmentAtOutputTime(output) is { } segment
        ? Math.Min(segment.Source.End, segment.Source.Start + Math.Max(0, output - segment.OutputStart))
        : output;

    public double OutputTimeFor(double source)
    {
        if (!double.IsFinite(source))
        {
            return source;
        }
        // Index is the first segment whose source ends after the time. A time in a removed gap
        // snaps to that segment's output start, and a time past every segment maps to Duration.
        // With only video [0,1] and [3,4], source 2 maps to output 1.
        var index = BoundaryIndex(source, false);
        return index >= Segments.Count ? Duration : Segments[index].OutputStart + Math.Max(0, source - Segments[index].Source.Start);
    }

    public RecordingTimeRange? OutputRangeFor(RecordingTimeRange source)
    {
        var start = OutputTimeFor(source.Start);
        var end = OutputTimeFor(source.End);
        // A source range lying wholly in a removed gap maps both ends to one point and yields
        // null.
        return start < end ? new(start, end) : null;
    }

    public bool ContainsSourceTime(double source)
    {
        var index = BoundaryIndex(source, false);
        return index < Segments.Count && Segments[index].Source.Contains(source);
    }

    /// <summary>
    /// Upper-bound search that returns how many leading segments have a key at or below time; it
    /// relies on keys that ascend with the index.
    /// </summary>
    private int BoundaryIndex(double time, bool useOutputStart)
    {
        var lower = 0;
        var upper = Segments.Count;
        while (lower < upper)
        {
            var middle = lower + (upper - lower) / 2;
            var value = useOutputStart ? Segments[middle].OutputStart : Segments[middle].Source.End;
            if (value <= time) lower = middle + 1;
            else upper = middle;
        }
        return lower;
    }

    private static RecordingTimeRange[] Validated(IEnumerable<RecordingTimeRange> ranges)
    {
        var validated = new List<RecordingTimeRange>();
        foreach (var range in ranges)
        {
            // Touching ranges are allowed, but overlap is checked only against ranges already
            // kept, and zero-length ranges pass the checks and are then dropped.
            if (!double.IsFinite(range.Start) || !double.IsFinite(range.End) || range.Start < 0 || range.End < range.Start ||
                (validated.Count > 0 && range.Start < validated[^1].End))
            {
                throw new ArgumentException("Recording ranges must be finite and ordered without overlaps.", nameof(ranges));
            }
            if (range.Duration > 0)
            {
                validated.Add(range);
            }
        }
        return validated.ToArray();
    }
}
