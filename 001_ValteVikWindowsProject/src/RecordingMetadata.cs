/*
 * Turns browser pointer down/up events into timed presses, stores them as a QuickTime
 * timed-metadata track, reads them back, and computes the fading highlight drawn for each press
 * during playback; it also sizes and scrolls the recording preview. AppendConfirmedAsync encodes
 * events into millisecond samples and appends the track, and its verification step reloads the
 * staged file through Load. Load parses samples back into events and hands them to FromEvents,
 * whose presses come out sorted by start time, which HighlightAt's binary search relies on.
 */
using System.Globalization;
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

public sealed class RecordingPointerActivity
{
    public const int MaximumRecordingEvents = 100_000;
    public IReadOnlyList<RecordingPointerPress> Presses { get; }
    private RecordingPointerActivity(IReadOnlyList<RecordingPointerPress> presses) => Presses = presses;

    /// <summary>
    /// Invalid events are dropped and the rest sorted by time. Each down is paired only with the
    /// event right after it, so a down followed by another down becomes a zero-length press, and a
    /// down with nothing after it gives a zero-length trailing press.
    /// </summary>
    public static RecordingPointerActivity FromEvents(IEnumerable<RecordingPointerEvent> events)
    {
        var presses = new List<RecordingPointerPress>();
        RecordingPointerEvent? down = null;
        foreach (var entry in events.Where(IsValid).OrderBy(item => item.Time))
        {
            if (down is { } start)
            {
                // A press keeps its up time only if the up comes within 8 seconds: down 1.0 and up
                // 1.2 gives 1.0–1.2, but down 1.0 and up 10.0 gives 1.0–1.0.
                var click = !entry.IsDown && entry.Time - start.Time <= 8;
                presses.Add(new(start.Time, click ? entry.Time : start.Time, start.Point));
            }
            down = entry.IsDown ? entry : null;
        }
        if (down is { } trailing) presses.Add(new(trailing.Time, trailing.Time, trailing.Point));
        return new(presses.AsReadOnly());
    }

    public static async Task AppendToRecordingAsync(string path, IReadOnlyList<RecordingPointerEvent> events, double duration, CancellationToken token = default)
        => await AppendConfirmedAsync(path, events, duration, null, token).ConfigureAwait(false);

    /// <summary>
    /// Returns null instead of a fingerprint when no down event falls before the duration, and in
    /// that case no track is written.
    /// </summary>
    public static async Task<ProjectFileFingerprint> AppendConfirmedAsync(string path, IReadOnlyList<RecordingPointerEvent> events, double duration, ProjectFileFingerprint? original, CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        if (!double.IsFinite(duration) || duration <= 0 || duration >= TimeSpan.MaxValue.TotalSeconds || events.Count > MaximumRecordingEvents)
            throw new InvalidDataException("Browser pointer metadata has invalid timing or exceeds the recording limit.");
        var samples = new List<QuickTimeMetadataWriteSample>();
        var hasPress = false;
        foreach (var item in events.Where(item => IsValid(item) && item.Time < duration).OrderBy(item => item.Time))
        {
            token.ThrowIfCancellationRequested();
            // Sample keys are milliseconds: 1.2345 s gives 1234.5, which rounds away from zero to
            // 1235.
            var time = (ulong)Math.Round(item.Time * 1_000, MidpointRounding.AwayFromZero);
            // The "R" format writes the exact seconds, so Load recovers the original time rather
            // than the rounded millisecond key.
            var record = string.Create(CultureInfo.InvariantCulture, $"{(item.IsDown ? "down" : "up")},{item.Time:R},{item.Point.X:R},{item.Point.Y:R}");
            if (samples.Count > 0 && samples[^1].Time == time)
            {
                // Events sharing a millisecond share one sample, joined by ';'. A record that
                // would push the sample past 320 characters is skipped before hasPress is updated,
                // so it never counts as a press.
                if (samples[^1].Value.Length + 1 + record.Length > 320) continue;
                samples[^1] = samples[^1] with { Value = $"{samples[^1].Value};{record}" };
            }
            else samples.Add(new(time, "-|" + record));
            hasPress |= item.IsDown;
        }
        if (!hasPress) return null!;
        var track = new QuickTimeMetadataTrack(RecordingCursor.BakedIdentifier, samples);
        // The append is accepted only if reloading the staged file yields at least one press.
        return await QuickTimeTimedMetadata.AppendAsync(path, ".browser-pointer", [track], (staging, cancellation)
            => RecordingPointerActivity.Load(staging, cancellation).Presses.Count > 0, token, original).ConfigureAwait(false);
    }

    /// <summary>
    /// Samples without '|' and records without four fields or an up/down tag are skipped.
    /// Out-of-range values are filtered later by FromEvents.
    /// </summary>
    public static RecordingPointerActivity Load(string path, CancellationToken cancellationToken = default)
    {
        var events = new List<RecordingPointerEvent>();
        foreach (var sample in RecordingCursor.ReadBakedTrack(path, cancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            var separator = sample.Value.IndexOf('|');
            if (separator < 0) continue;
            var pointers = sample.Value[(separator + 1)..].Split(';');
            foreach (var pointer in pointers)
            {
                var parts = pointer.Split(',');
                if (parts.Length != 4 || parts[0] is not ("up" or "down")) continue;
                if (double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var time)
                    && double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var x)
                    && double.TryParse(parts[3], NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
                    events.Add(new(time, parts[0] == "down", new(x, y)));
            }
        }
        return FromEvents(events);
    }

    /// <summary>
    /// A press is removed if any given time falls between 0.12 s before its start and 0.25 s after
    /// its end. For a press from 2.0 to 2.1, a time of 2.3 removes it.
    /// </summary>
    public RecordingPointerActivity ExcludingPressesNear(IReadOnlyList<double> times)
        => new(Array.AsReadOnly(Presses.Where(press => !times.Any(time => time >= press.Start - 0.12 && time <= press.End + 0.25)).ToArray()));

    /// <summary>
    /// The search finds the last press starting at or before time, so presses must be sorted by
    /// Start. The highlight holds for the press length clamped to 0.08–0.35 s, then fades over 0.25
    /// s: the second value falls from 1 to 0 while the third grows from 1 to 1.28. For a press from
    /// 1.0 to 1.05, the hold is 0.08, and at 1.205 progress is 0.5, giving 0.5 and 1.14.
    /// </summary>
    public static RecordingPointerHighlight? HighlightAt(IReadOnlyList<RecordingPointerPress> presses, double time)
    {
        if (!double.IsFinite(time)) return null;
        var low = 0; var high = presses.Count;
        while (low < high) { var middle = (low + high) / 2; if (presses[middle].Start <= time) low = middle + 1; else high = middle; }
        if (low == 0) return null;
        var press = presses[low - 1];
        var elapsed = time - press.Start;
        var hold = Math.Clamp(press.End - press.Start, .08, .35);
        if (elapsed >= hold + .25) return null;
        var progress = Math.Max(0, elapsed - hold) / .25;
        return new(press.Point, 1 - progress, 1 + .28 * progress);
    }

    /// <summary>
    /// Points are normalized, so both coordinates must lie within 0–1.
    /// </summary>
    private static bool IsValid(RecordingPointerEvent entry) => double.IsFinite(entry.Time) && entry.Time >= 0 && entry.Point.X is >= 0 and <= 1 && entry.Point.Y is >= 0 and <= 1;
}

public readonly record struct RecordingPreviewViewport(
    double Width, double Height, double ContentWidth, double ContentHeight, LogicalRect Canvas)
{
    public const double MinimumScale = .5, MaximumScale = 3, Step = .25;
    private const double WindowedMargin = 16, WindowedMaximumDimension = 900;
    public static LogicalPoint Center { get; } = new(.5, .5);

    /// <summary>
    /// Windowed mode uses a 16 margin, shrunk for tiny windows (a 20-high window gets 9.5). It caps
    /// the fitted area at 900 and clamps scale to 0.5–3, while full screen forces scale 1. With a
    /// 1000x800 window, a 600x400 fit and scale 2, the content is 1200x800, the total is 1232x832,
    /// and the canvas is centered at (16,16).
    /// </summary>
    public static RecordingPreviewViewport? Create(double width, double height, uint sourceWidth, uint sourceHeight, double scale, bool fullScreen = false)
    {
        if (!double.IsFinite(width) || !double.IsFinite(height) || !double.IsFinite(scale) || width <= 0 || height <= 0)
            return null;
        var margin = fullScreen ? 0 : Math.Min(WindowedMargin, Math.Max(0, (Math.Min(width, height) - 1) / 2));
        var availableWidth = width - 2 * margin;
        var availableHeight = height - 2 * margin;
        if (!fullScreen)
        {
            availableWidth = Math.Min(availableWidth, WindowedMaximumDimension);
            availableHeight = Math.Min(availableHeight, WindowedMaximumDimension);
        }
        if (RecordingVideoViewport.Fit(availableWidth, availableHeight, sourceWidth, sourceHeight)
            is not { } fitted) return null;
        var clamped = fullScreen ? 1 : Math.Clamp(scale, MinimumScale, MaximumScale);
        var contentWidth = fitted.Width * clamped;
        var contentHeight = fitted.Height * clamped;
        if (!double.IsFinite(contentWidth) || !double.IsFinite(contentHeight)
            || contentWidth <= 0 || contentHeight <= 0) return null;
        var totalWidth = Math.Max(width, contentWidth + 2 * margin);
        var totalHeight = Math.Max(height, contentHeight + 2 * margin);
        var canvas = new LogicalRect((totalWidth - contentWidth) / 2, (totalHeight - contentHeight) / 2,
            contentWidth, contentHeight);
        return new(width, height, totalWidth, totalHeight, canvas);
    }

    /// <summary>
    /// Maps a scroll offset to the normalized canvas point under the viewport centre, clamped to
    /// the canvas.
    /// </summary>
    public LogicalPoint AnchorAt(double horizontalOffset, double verticalOffset)
        => new(Math.Clamp((horizontalOffset + Width / 2 - Canvas.X) / Canvas.Width, 0, 1),
            Math.Clamp((verticalOffset + Height / 2 - Canvas.Y) / Canvas.Height, 0, 1));

    /// <summary>
    /// Does the reverse of AnchorAt, returning the scroll offset that centres the anchor.
    /// ContentWidth and ContentHeight are never below Width and Height, so the clamp range is never
    /// empty.
    /// </summary>
    public LogicalPoint OffsetFor(LogicalPoint anchor)
        => new(Math.Clamp(Canvas.X + anchor.X * Canvas.Width - Width / 2, 0, ContentWidth - Width),
            Math.Clamp(Canvas.Y + anchor.Y * Canvas.Height - Height / 2, 0, ContentHeight - Height));
}

public sealed record DetectedRedactions(
    ProjectMediaVersion Source, IReadOnlyList<LogicalRect> Regions);
