/*
 * Reads the camera video track from a recording's MP4 and reports when that camera is visible,
 * with timing and placement helpers for showing it over the screen video. Load parses the ISO base
 * media boxes, picks the second video track and turns its edit list, or else its media duration,
 * into visible time ranges on the track's output timeline. IsVisibleAt and AvailableRanges answer
 * from those ranges. NeedsSeek decides when the camera has drifted from the screen, and
 * OverlayBounds places the camera in the bottom-right corner.
 */
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

public sealed class RecordingCameraPreview
{
    private readonly TimeSpanRange[] _availableRanges;

    private RecordingCameraPreview(RecordingMediaFile file, TimeSpanRange[] availableRanges, double trackEnd)
    {
        File = file;
        _availableRanges = availableRanges;
        TrackEnd = trackEnd;
    }

    /// <summary>
    /// Zero-based index among tracks whose handler type is 'vide', so Load uses the second video
    /// track and returns null if there is none.
    /// </summary>
    public const int VideoTrackIndex = 1;

    public RecordingMediaFile File { get; }
    public double TrackEnd { get; }

    public static RecordingCameraPreview? Load(
        string path,
        CancellationToken cancellationToken = default)
    {
        var file = RecordingMediaFile.Capture(path);
        // Read sharing lets other readers keep the file open while it is parsed.
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        var reader = new IsoMediaReader(stream, cancellationToken);
        var topLevel = reader.Children(0, stream.Length).ToArray();
        var movie = topLevel.FirstOrDefault(box => box.Type == "moov");
        var tracks = reader.Children(movie.Payload, movie.End).Where(box => box.Type == "trak").ToArray();
        var videoTracks = tracks.Where(track =>
            reader.FourCC(reader.Require(reader.Require(track, "mdia"), "hdlr"), 8) == "vide").ToArray();
        if (videoTracks.Length <= VideoTrackIndex)
            return null;

        var track = videoTracks[VideoTrackIndex];
        var media = reader.Require(track, "mdia");
        var table = reader.Require(reader.Require(media, "minf"), "stbl");
        var mdat = topLevel.Where(box => box.Type == "mdat").ToArray();
        if (!reader.HasProgressiveSamples(table, mdat))
            return null;
        var mediaHeader = reader.Require(media, "mdhd");
        var movieHeader = reader.Require(movie, "mvhd");
        uint movieScale = reader.TimeScale(movieHeader);
        var edits = reader.ReadTrackEdits(track);
        var ranges = new List<TimeSpanRange>();
        double outputEnd = 0;
        // Without an edit list, the whole media duration, in the media header's own time scale, is
        // one visible range starting at zero.
        if (edits is null)
        {
            outputEnd = (double)reader.Duration(mediaHeader) / reader.TimeScale(mediaHeader);
            if (DurationInRange(0, outputEnd))
                ranges.Add(new(TimeSpan.Zero, TimeSpan.FromSeconds(outputEnd)));
        }
        else foreach (var edit in edits)
        {
            // Edit durations are in the movie time scale; 90000 at scale 600 adds 150 seconds.
            // Every edit advances the output clock, but only edits with a non-negative media start
            // become visible ranges, since a negative start marks an empty edit in the format.
            double editEnd = outputEnd + (double)edit.Duration / movieScale;
            if (DurationInRange(outputEnd, editEnd) && edit.MediaStart >= 0)
                ranges.Add(new(TimeSpan.FromSeconds(outputEnd), TimeSpan.FromSeconds(editEnd)));
            outputEnd = editEnd;
        }
        file.RequireCurrent();
        // No visible range, or an unusable total length, yields null instead of a preview.
        return ranges.Count == 0 || !DurationInRange(0, outputEnd)
            ? null
            : new(file, ranges.ToArray(), outputEnd);
    }

    /// <summary>
    /// Rejects zero or negative lengths and ends too large for TimeSpan.FromSeconds.
    /// </summary>
    private static bool DurationInRange(double start, double end) =>
        end > start && end < TimeSpan.MaxValue.TotalSeconds;

    public IEnumerable<RecordingTimeRange> AvailableRanges =>
        _availableRanges.Select(range =>
            new RecordingTimeRange(range.Start.TotalSeconds, range.End.TotalSeconds));

    /// <summary>
    /// Ranges are half-open, so a position equal to a range end is not visible.
    /// </summary>
    public bool IsVisibleAt(TimeSpan position) => _availableRanges.Any(range =>
        position >= range.Start && position < range.End);

    public static bool NeedsSeek(TimeSpan screen, TimeSpan camera, bool isPlaying)
    {
        // Allowed drift in milliseconds: screen at 1.000 s against camera at 1.100 s differs by
        // 100 ms, which needs a seek when paused but not while playing.
        double tolerance = isPlaying ? 120 : 45;
        return Math.Abs(screen.TotalMilliseconds - camera.TotalMilliseconds) > tolerance;
    }

    public static LogicalRect? OverlayBounds(
        double viewWidth,
        double viewHeight,
        uint screenWidth,
        uint screenHeight,
        uint cameraWidth,
        uint cameraHeight)
    {
        // Null when the screen cannot be fitted into the view.
        if (RecordingVideoViewport.Fit(viewWidth, viewHeight, screenWidth, screenHeight) is not
            LogicalRect video)
            return null;

        return OverlayBounds(video, cameraWidth, cameraHeight);
    }

    public static LogicalRect? OverlayBounds(
        LogicalRect video,
        uint cameraWidth,
        uint cameraHeight,
        bool personCutout = false)
    {
        // Zero camera dimensions would divide by zero in the scale, so they give null.
        if (cameraWidth == 0 || cameraHeight == 0)
            return null;

        // For 1920×1080 video and a 1280×720 camera: padding 27, box limits 460.8×324, scale
        // min(0.36, 0.45) = 0.36. That gives 460.8×259.2 at X 1432.2, Y 793.8, which keeps the
        // camera aspect ratio in the bottom-right corner.
        double padding = Math.Min(video.Width, video.Height) * 0.025;
        // A person cutout gets a larger box, 30% wide and 55% tall, instead of 24% by 30%.
        double availableWidth = video.Width * (personCutout ? 0.30 : 0.24);
        double availableHeight = video.Height * (personCutout ? 0.55 : 0.30);
        double scale = Math.Min(
            availableWidth / cameraWidth,
            availableHeight / cameraHeight);
        double width = cameraWidth * scale;
        double height = cameraHeight * scale;
        return new LogicalRect(
            video.X + video.Width - width - padding,
            video.Y + video.Height - height - padding,
            width,
            height);
    }

    private readonly record struct TimeSpanRange(TimeSpan Start, TimeSpan End);
}
