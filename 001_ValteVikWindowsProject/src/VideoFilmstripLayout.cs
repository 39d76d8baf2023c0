/*
 * Turns time sections into fixed-width filmstrip tiles placed along a VideoTimelineViewport. Each
 * public entry builds a sequence of Section values: the video-showing segments of a time map, the
 * clips, or camera scenes cut to the camera's available ranges. PlanTiles then keeps only the
 * tiles near the scrolled view and gives each one a thumbnail time, snapped to one of SampleCount
 * evenly spaced samples when that sample lies inside its section.
 */
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

public readonly record struct VideoFilmstripTile(
    double Left,
    double VisibleLeft,
    double VisibleWidth,
    TimeSpan SourceTime,
    int Lane = 0,
    Guid? ClipId = null);

/// <summary>Plans only output-backed filmstrip tiles visible inside the scrollable timeline viewport.</summary>
public static class VideoFilmstripLayout
{
    public const int SampleCount = 48;
    public const double TrackHeight = 56;
    /// <summary>
    /// A 16:9 tile at track height, about 99.56 pixels wide.
    /// </summary>
    public const double TileWidth = TrackHeight * 16 / 9;

    public static IReadOnlyList<VideoFilmstripTile> VisibleTiles(
        VideoTimelineViewport viewport, double offset, double sourceDuration, RecordingVideoTimeMap? timeMap = null, bool useSourceClock = false)
    {
        // Without a time map the whole source becomes one visible section starting at output time
        // 0.
        IReadOnlyList<RecordingVideoSegment> segments = timeMap?.Segments ??
            [new RecordingVideoSegment(new RecordingTimeRange(0, sourceDuration), 0, true)];
        return PlanTiles(viewport, offset, sourceDuration, segments
            .Where(segment => segment.ShowsVideo)
            .Select(segment => new Section(
                segment.Source,
                useSourceClock ? segment.Source.Start : segment.OutputStart)));
    }

    public static IReadOnlyList<VideoFilmstripTile> VisibleClipTiles(
        VideoTimelineViewport viewport, double offset, double sourceDuration, RecordingVideoClips clips) =>
        PlanTiles(viewport, offset, sourceDuration, clips.Items.Select(clip => new Section(clip.Range, clip.Start, clip.Lane, clip.Id)));

    public static IReadOnlyList<VideoFilmstripTile> VisibleCameraTiles(
        VideoTimelineViewport viewport, double offset, double sourceDuration, RecordingCameraScenes scenes, RecordingCameraPreview camera) =>
        PlanTiles(viewport, offset, sourceDuration, CameraSections(scenes, camera));

    private static IEnumerable<Section> CameraSections(RecordingCameraScenes scenes, RecordingCameraPreview camera)
    {
        int sceneIndex = 0;
        foreach (RecordingTimeRange available in camera.AvailableRanges)
        {
            // Scenes ending at or before this range's start are skipped, and sceneIndex carries
            // over to the next range, so the walk only moves forward through both lists.
            while (sceneIndex < scenes.Items.Count && scenes.Items[sceneIndex].End <= available.Start)
                ++sceneIndex;

            for (int index = sceneIndex; index < scenes.Items.Count && scenes.Items[index].Start < available.End; ++index)
            {
                RecordingCameraScene scene = scenes.Items[index];
                double start = Math.Max(available.Start, scene.Start);
                double end = Math.Min(available.End, scene.End);
                // Only overlaps of positive length are kept, and each one is placed at its own
                // source start.
                if (start < end)
                    yield return new Section(new RecordingTimeRange(start, end), start, ClipId: scene.Id);
            }
        }
    }

    private static IReadOnlyList<VideoFilmstripTile> PlanTiles(
        VideoTimelineViewport viewport, double offset, double sourceDuration, IEnumerable<Section> sections)
    {
        // A viewport with no duration or width, or a source duration that is not finite, not
        // positive, or too large for a TimeSpan, yields no tiles.
        if (viewport.Duration <= 0 || viewport.VisibleWidth <= 0 || !double.IsFinite(sourceDuration) ||
            sourceDuration <= 0 || sourceDuration >= TimeSpan.MaxValue.TotalSeconds)
            return [];

        var tiles = new List<VideoFilmstripTile>();
        double clampedOffset = viewport.ClampOffset(offset);
        // The band is widened by one tile on each side, so tiles partly scrolled into view are
        // still planned.
        double visibleLeft = Math.Max(0, clampedOffset - TileWidth);
        double visibleRight = Math.Min(viewport.ContentWidth, clampedOffset + viewport.VisibleWidth + TileWidth);
        double sampleDuration = sourceDuration / SampleCount;
        foreach (Section section in sections)
        {
            // Sections are cut at the source duration; a section starting at or past it is
            // skipped.
            double sourceLimit = Math.Min(section.Source.End, sourceDuration);
            double sourceSize = sourceLimit - section.Source.Start;
            if (sourceSize <= 0)
                continue;

            double outputStart = section.Start;
            double left = viewport.XAt(outputStart);
            double right = viewport.XAt(outputStart + sourceSize);
            // Sections outside the band or spanning no more than one pixel produce no tiles.
            if (left >= visibleRight || right <= visibleLeft || right <= left + 1)
                continue;

            double scale = (right - left) / sourceSize;
            // The phase aligns the tile grid to source time rather than to the section's left
            // edge: at 10 px/s and a source start of 25 s, the phase is 250 % 99.56 ≈ 50.9, so the
            // grid begins about 50.9 px left of the section.
            double phase = section.Source.Start * scale % TileWidth;
            double origin = left - phase;
            // first and last are the grid cells covering the section's overlap with the band.
            int first = (int)Math.Floor((Math.Max(left, visibleLeft) - origin) / TileWidth);
            int last = (int)Math.Ceiling((Math.Min(right, visibleRight) - origin) / TileWidth);
            for (int cell = first; cell < last; ++cell)
            {
                double tileLeft = origin + cell * TileWidth;
                // Tiles are inset by 0.4 px on each side and stop 0.5 px before the section's end,
                // leaving thin gaps between them.
                double visibleTileLeft = Math.Max(left, tileLeft + 0.4);
                double visibleRightEdge = Math.Min(right - 0.5, tileLeft + TileWidth - 0.4);
                if (visibleRightEdge <= visibleTileLeft)
                    continue;

                // The thumbnail time is the source time at the middle of the tile's visible part.
                double sourceTime = section.Source.Start + ((visibleTileLeft + visibleRightEdge) / 2 - left) / scale;
                // Example: a 96 s source gives 2 s samples; a center time of 13.3 s falls in
                // sample 6, which is shown at 13 s. If that time lies outside the section, the
                // exact center time is kept instead.
                int sample = Math.Clamp((int)(sourceTime / sampleDuration), 0, SampleCount - 1);
                double sampledTime = sampleDuration * (sample + 0.5);
                if (sampledTime < section.Source.Start || sampledTime >= sourceLimit)
                    sampledTime = sourceTime;

                tiles.Add(new VideoFilmstripTile(
                    tileLeft,
                    visibleTileLeft,
                    visibleRightEdge - visibleTileLeft,
                    TimeSpan.FromSeconds(sampledTime),
                    section.Lane,
                    section.ClipId));
            }
        }

        return tiles.AsReadOnly();
    }

    private readonly record struct Section(
        RecordingTimeRange Source,
        double Start,
        int Lane = 0,
        Guid? ClipId = null);
}
