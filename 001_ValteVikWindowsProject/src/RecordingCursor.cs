/*
 * Reads cursor samples from a recording's QuickTime timed-metadata track, trying the editable
 * track first and then the baked-pointer track, and turns "x,y" text values into normalized
 * points. The samples are smoothed twice: once with a short window that stops at jumps, for
 * drawing the pointer, and once with a wider window and no jump limit, for zoom focus. PointAt,
 * FocusPointAt, the anchor searches and ApproachStart all use UpperBound binary searches over
 * these arrays. Those searches depend on the strictly increasing times that Load enforces.
 * PrepareTrack works in the other direction: it turns recorded samples into a metadata track in
 * which "-" marks a hidden pointer.
 */
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using ValteVik.Contracts;
using ValteVik.Windows.Storage;

namespace ValteVik.Windows.Project;

/// <summary>Editable zoom-focus points with timing and motion smoothing baked in.</summary>
public sealed class RecordingCursor
{
    private static readonly byte[] EditableIdentifier = "mdtaapp.valtevik.cursor"u8.ToArray();
    internal static readonly byte[] BakedIdentifier = "mdtaapp.valtevik.cursorPositions"u8.ToArray();
    public const int MaximumSamples = 1_000_000;
    internal const int MaximumSampleBytes = 320;
    /// <summary>
    /// Seconds; neighbors this far or farther from a sample get no weight in the pointer smoothing.
    /// </summary>
    private const double SmoothingWindow = 0.090;
    /// <summary>
    /// A move of 0.1 normalized units or more counts as a jump: it ends smoothing and disables
    /// interpolation between the two samples.
    /// </summary>
    private const double JumpLimitSquared = 0.1 * 0.1;
    private readonly Sample[] _samples;
    private readonly Sample[] _focusSamples;

    private RecordingCursor(
        Sample[] samples,
        Sample[] focusSamples,
        bool hasBakedPointer)
    {
        _samples = samples;
        _focusSamples = focusSamples;
        HasBakedPointer = hasBakedPointer;
    }

    public bool HasBakedPointer { get; }

    public static RecordingCursor? Load(
        string path,
        CancellationToken cancellationToken = default)
    {
        var metadata = ReadTrack(path, EditableIdentifier, cancellationToken);
        // An empty result, whether the track is missing or has no samples, switches to the baked
        // track, which HasBakedPointer then reports.
        var usesBaked = metadata.Length == 0;
        if (usesBaked)
        {
            metadata = ReadBakedTrack(path, cancellationToken);
        }

        var raw = new List<Sample>(metadata.Length);
        var hasPoint = false;
        foreach (var sample in metadata)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Only strictly increasing times are kept, so a repeated or earlier timestamp loses to
            // the sample already kept; UpperBound relies on this order.
            if (raw.Count != 0 && sample.Time <= raw[^1].Time)
            {
                continue;
            }

            // Unparsable values are kept as samples with a null point, so they still break
            // smoothing and interpolation like a hidden pointer.
            var point = ParsePoint(sample.Value);
            hasPoint |= point is not null;
            raw.Add(new Sample(sample.Time, point));
        }

        if (!hasPoint)
        {
            return null;
        }

        var primary = Smooth(raw, SmoothingWindow, JumpLimitSquared, cancellationToken);
        const double FocusSmoothingWindow = 0.24;
        // The focus track smooths with an infinite jump limit and keeps only visible samples, so
        // FocusPointAt and NearestFocusAnchor never see hidden entries.
        return new RecordingCursor(
            primary,
            Smooth(raw, FocusSmoothingWindow, double.PositiveInfinity, cancellationToken)
                .Where(static sample => sample.Point is not null)
                .ToArray(),
            hasBakedPointer: usesBaked);
    }

    internal static QuickTimeMetadataSample[] ReadBakedTrack(
        string path,
        CancellationToken cancellationToken)
        => ReadTrack(path, BakedIdentifier, cancellationToken);

    /// <summary>
    /// Only the first track matching the key is used; no match yields an empty array.
    /// </summary>
    private static QuickTimeMetadataSample[] ReadTrack(
        string path,
        byte[] key,
        CancellationToken cancellationToken)
        => QuickTimeTimedMetadata.ReadTracks(
                path,
                key,
                MaximumSamples,
                MaximumSampleBytes,
                cancellationToken)
            .FirstOrDefault() ?? [];

    /// <summary>
    /// Anything after a '|' is ignored, and both numbers must parse invariantly and lie within 0–1.
    /// For example, "0.25,0.5|x" gives (0.25, 0.5), while "-" or "1.2,0" gives null.
    /// </summary>
    private static LogicalPoint? ParsePoint(ReadOnlySpan<char> value)
    {
        var pipe = value.IndexOf('|');
        if (pipe >= 0)
        {
            value = value[..pipe];
        }

        var comma = value.IndexOf(',');
        if (comma >= 0
            && double.TryParse(
                value[..comma],
                NumberStyles.Float,
                CultureInfo.InvariantCulture,
                out var x)
            && double.TryParse(
                value[(comma + 1)..],
                NumberStyles.Float,
                CultureInfo.InvariantCulture,
                out var y)
            && x >= 0 && x <= 1 && y >= 0 && y <= 1)
        {
            return new LogicalPoint(x, y);
        }

        return null;
    }

    /// <summary>
    /// Each visible sample becomes a weighted average of itself (weight 1) and up to 16 neighbors
    /// on each side. The walk stops at the first hidden neighbor, the first one a full window away,
    /// or the first jump. Hidden samples are copied unchanged.
    /// </summary>
    private static Sample[] Smooth(
        List<Sample> samples,
        double window,
        double jumpLimitSquared,
        CancellationToken cancellationToken)
    {
        var result = new Sample[samples.Count];
        for (var index = 0; index < samples.Count; index++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var sample = samples[index];
            result[index] = sample;
            if (sample.Point is not { } anchor)
            {
                continue;
            }

            var x = anchor.X;
            var y = anchor.Y;
            var total = 1.0;
            for (var step = -1; step <= 1; step += 2)
            {
                var neighbor = index + step;
                // The uint cast turns a negative index into a large value, so one comparison
                // covers both ends of the list.
                while ((uint)neighbor < samples.Count && int.Abs(neighbor - index) <= 16)
                {
                    var other = samples[neighbor];
                    var difference = Math.Abs((other.Time - sample.Time).TotalSeconds);
                    if (other.Point is not { } point || difference >= window ||
                        DistanceSquared(anchor, point) >= jumpLimitSquared)
                    {
                        break;
                    }

                    var linear = difference / window;
                    // At half the window, the weight is exp(-1) ≈ 0.37; it falls to exp(-4) near
                    // the window edge.
                    var weight = Math.Exp(-4 * linear * linear);
                    x += point.X * weight;
                    y += point.Y * weight;
                    total += weight;
                    neighbor += step;
                }
            }

            result[index] = new Sample(sample.Time, new LogicalPoint(x / total, y / total));
        }

        return result;
    }

    /// <summary>
    /// The pointer holds the last sample at or before the time, for less than 0.20 s. It
    /// interpolates linearly only toward a visible next sample that is under 0.15 s away and not a
    /// jump. Samples at 1.00 s (0.2, 0.2) and 1.10 s (0.3, 0.2) give (0.25, 0.2) at 1.05 s.
    /// </summary>
    public LogicalPoint? PointAt(TimeSpan time)
    {
        var index = UpperBound(time);
        if (index == 0)
        {
            return null;
        }

        var sample = _samples[index - 1];
        if (sample.Point is not { } start || (time - sample.Time).TotalSeconds >= 0.20)
        {
            return null;
        }

        if (index == _samples.Length || _samples[index].Point is not { } end)
        {
            return start;
        }

        var span = (_samples[index].Time - sample.Time).TotalSeconds;
        if (span >= 0.15 || DistanceSquared(start, end) >= JumpLimitSquared)
        {
            return start;
        }

        var progress = (time - sample.Time).TotalSeconds / span;
        return new LogicalPoint(
            start.X + ((end.X - start.X) * progress),
            start.Y + ((end.Y - start.Y) * progress));
    }

    public LogicalPoint? FocusPointAt(TimeSpan time)
    {
        var index = UpperBound(time, _focusSamples);
        if (index == 0)
        {
            // Before the first focus sample this returns the first point, or null when the array
            // is empty, because the default Sample has no point.
            return _focusSamples.FirstOrDefault().Point;
        }

        var sample = _focusSamples[index - 1];
        if (sample.Point is not { } start || index == _focusSamples.Length ||
            _focusSamples[index].Point is not { } end)
        {
            return sample.Point;
        }

        var boundaryTime = _focusSamples[index].Time;
        var span = (boundaryTime - sample.Time).TotalSeconds;
        if (span <= 0)
        {
            return end;
        }

        // Ease into the later point only across a practical authoring span.
        var leadIn = Math.Min(0.45, span);
        var remaining = (boundaryTime - time).TotalSeconds;
        // The start point is held until leadIn seconds before the next sample. With a 1 s span,
        // leadIn is 0.45; at 0.225 s before the boundary, progress is 0.5, and smoothstep also
        // gives 0.5.
        var progress = Math.Clamp(1 - (remaining / leadIn), 0, 1);
        var eased = span <= 0.2
            ? progress
            : progress * progress * (3 - 2 * progress);
        return new LogicalPoint(
            start.X + ((end.X - start.X) * eased),
            start.Y + ((end.Y - start.Y) * eased));
    }

    /// <summary>
    /// Stable pointer rests after motion: each rest that held for a dwell
    /// and moved away from the previous rest.
    /// </summary>
    internal IEnumerable<(double Time, LogicalPoint Point)> StableFocusAnchors(
        CancellationToken token)
    {
        const double dwellSeconds = 0.18;
        const double settleDistanceSquared = 0.035 * 0.035;
        const double restDistanceSquared = 0.085 * 0.085;

        // previous is the last accepted rest; the first rest only seeds it and is never yielded.
        LogicalPoint? previous = null;
        (double Time, LogicalPoint Point)? plateauStart = null;
        double visibleEnd = double.NegativeInfinity;

        foreach (var sample in _samples)
        {
            token.ThrowIfCancellationRequested();
            if (sample.Point is not { } point)
            {
                plateauStart = null;
                visibleEnd = double.NegativeInfinity;
                continue;
            }

            var time = sample.Time.TotalSeconds;
            // A gap of more than 0.18 s between visible samples restarts the plateau, as a hidden
            // sample does.
            var gap = time - visibleEnd > 0.18;
            visibleEnd = time;
            if (plateauStart is not { } start
                || gap
                || DistanceSquared(start.Point, point) > settleDistanceSquared)
            {
                plateauStart = (time, point);
                continue;
            }

            if (time - start.Time < dwellSeconds)
            {
                continue;
            }

            // After a yield, previous equals the plateau's start, so later samples of the same
            // plateau are skipped; each plateau yields at most once.
            if (previous is { } lastRest
                && DistanceSquared(lastRest, start.Point) < restDistanceSquared)
            {
                continue;
            }

            if (previous is not null)
            {
                yield return start;
            }

            previous = start.Point;
        }
    }

    // Picks the focus point nearest to the position among those whose time
    // lies inside a space, short of its last 0.51 seconds.
    internal (double Time, LogicalPoint Point)? NearestFocusAnchor(
        double position,
        IEnumerable<RecordingTimeRange> spaces)
    {
        if (!double.IsFinite(position))
        {
            return null;
        }

        (double Time, LogicalPoint Point)? best = null;

        foreach (var range in spaces)
        {
            var last = range.End - 0.51;
            if (last < range.Start)
            {
                continue;
            }

            // Per range, only the focus samples on either side of the clamped position are
            // compared; on equal distance, the candidate found first is kept.
            var anchorIndex = UpperBound(
                TimeSpan.FromSeconds(Math.Clamp(position, range.Start, last)),
                _focusSamples);
            for (var index = Math.Max(0, anchorIndex - 1);
                 index <= anchorIndex && index < _focusSamples.Length;
                 index++)
            {
                var sample = _focusSamples[index];
                var time = sample.Time.TotalSeconds;
                if (time < range.Start || time > last || sample.Point is not { } point)
                {
                    continue;
                }

                if (best is null
                    || Math.Abs(time - position) < Math.Abs(best.Value.Time - position))
                {
                    best = (time, point);
                }
            }
        }

        return best;
    }

    /// <summary>
    /// The start of the pointer motion that leads to the sample at the given
    /// moment. Walks back while samples stay visible, within 2.6s of the
    /// moment, no more than 0.95s before the first movement and 0.32s between
    /// later movements; a movement is a step of at least 0.008
    /// recording-normalized points. Returns 0.12s before the earliest movement.
    /// <c>null</c> when there is no visible sample or no movement.
    /// </summary>
    public double? ApproachStart(double seconds)
    {
        if (!double.IsFinite(seconds) || seconds < 0
            || seconds >= TimeSpan.MaxValue.TotalSeconds)
        {
            return null;
        }

        var index = UpperBound(TimeSpan.FromSeconds(seconds));
        if (index == 0 || _samples[index - 1].Point is not { } target)
        {
            return null;
        }

        var successor = seconds;
        double? first = null;
        // Example: visible samples at 5.0 s (0.5, 0.5), 4.8 s (0.45, 0.5), 4.5 s (0.45, 0.5) and
        // 4.4 s. The step at 4.8 s moves 0.05, so first is 4.68. The sample at 4.5 s is within
        // 0.32 s and does not move. The sample at 4.4 s is 0.4 s from 4.8 and ends the walk,
        // giving 4.68.
        for (var step = index - 1; step >= 0; step--)
        {
            var sample = _samples[step];
            var time = sample.Time.TotalSeconds;
            if (seconds - time > 2.6
                || successor - time > (first is null ? 0.95 : 0.32)
                || sample.Point is not { } point)
            {
                break;
            }

            // 6.4e-5 is 0.008 squared; successor tracks only movements, so a sample that stays put
            // does not reset the 0.32 s limit.
            if (DistanceSquared(point, target) >= 6.4e-5)
            {
                target = point;
                successor = time;
                first = Math.Max(0, time - 0.12);
            }
        }

        return first;
    }

    private int UpperBound(TimeSpan time) => UpperBound(time, _samples);

    /// <summary>
    /// Returns the number of samples at or before the time, which is the index of the first later
    /// sample. Times 1, 2 and 3 with a time of 2 give 2.
    /// </summary>
    private static int UpperBound(TimeSpan time, Sample[] samples)
    {
        var low = 0;
        var high = samples.Length;
        while (low < high)
        {
            var middle = low + ((high - low) / 2);
            if (samples[middle].Time <= time)
            {
                low = middle + 1;
            }
            else
            {
                high = middle;
            }
        }

        return low;
    }

    /// <summary>
    /// The rectangle is 46 by 62 units, placed so the point lies 5 units across and 6 units down.
    /// Its height is the pointer size in video units: a 1920×1080 source shown 540 high gives 45.36
    /// × 0.5 ≈ 22.7.
    /// </summary>
    public static LogicalRect PointerBounds(
        LogicalRect video,
        uint sourceWidth,
        uint sourceHeight,
        LogicalPoint point)
    {
        // The pointer scales with the smaller source dimension, clamped to
        // 18–64 pixels.
        var side = Math.Clamp(Math.Min(sourceWidth, sourceHeight) * 0.042, 18.0, 64.0)
            * (video.Height / sourceHeight) / 62.0;
        return new LogicalRect(
            point.X * video.Width - (side * 5),
            point.Y * video.Height - (side * 6),
            side * 46,
            side * 62);
    }

    private static double DistanceSquared(LogicalPoint first, LogicalPoint second)
    {
        var dx = second.X - first.X;
        var dy = second.Y - first.Y;
        return dx * dx + dy * dy;
    }

    /// <summary>
    /// Samples outside 0 to duration are dropped, and times are rounded to whole milliseconds. A
    /// time earlier than the last kept one throws. The checked cast throws on overflow.
    /// </summary>
    internal static QuickTimeMetadataTrack PrepareTrack(
        IReadOnlyList<RecordingCursorSample> samples,
        bool editable,
        TimeSpan duration,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(samples);
        if (samples.Count > MaximumSamples)
        {
            throw new InvalidDataException("The recording has too many cursor samples.");
        }

        var metadata = new List<QuickTimeMetadataWriteSample>(samples.Count);
        foreach (var sample in samples)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (sample.Position < TimeSpan.Zero || sample.Position >= duration)
            {
                continue;
            }

            var time = checked((ulong)Math.Round(
                sample.Position.TotalMilliseconds,
                MidpointRounding.AwayFromZero));
            if (metadata.Count > 0 && time < metadata[^1].Time)
            {
                throw new InvalidDataException("Cursor samples must be in recording order.");
            }

            var value = "-";
            if (sample.Point is { } point)
            {
                if (point.X < 0 || point.X > 1 || point.Y < 0 || point.Y > 1)
                {
                    throw new InvalidDataException(
                        "Cursor coordinates must be within the recording frame.");
                }

                // Up to six decimals are written, so 0.3333333 is written as 0.333333.
                value = string.Create(
                    CultureInfo.InvariantCulture,
                    $"{point.X:0.######},{point.Y:0.######}");
            }

            // A sample in the same millisecond replaces the last entry. A hidden "-" is added only
            // after a visible value, so leading and repeated hidden runs collapse to one entry.
            if (metadata.Count > 0 && time == metadata[^1].Time)
            {
                metadata[^1] = new QuickTimeMetadataWriteSample(time, value);
            }
            else if (value != "-" || (metadata.Count > 0 && metadata[^1].Value != "-"))
            {
                metadata.Add(new QuickTimeMetadataWriteSample(time, value));
            }
        }

        // When no entry is visible, the result is null rather than a track.
        return metadata.Any(sample => sample.Value != "-")
            ? new QuickTimeMetadataTrack(editable ? EditableIdentifier : BakedIdentifier, metadata)
            : null;
    }

    /// <summary>
    /// A null Point means the pointer was hidden or the stored value could not be parsed.
    /// </summary>
    private readonly record struct Sample(
        TimeSpan Time,
        LogicalPoint? Point);
}
