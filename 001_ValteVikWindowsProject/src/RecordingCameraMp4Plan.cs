/*
 * Plans how a camera recording is laid into an exported MP4 alongside the screen timeline. Build
 * intersects every timeline segment with the camera's available ranges to get camera spans in both
 * source and output time. It then attaches either composited motion, when layouts are mixed or a
 * cutout is used, or flat canvas spans. For split screen, PlanSplitScreenSpans reuses those camera
 * spans to cut each segment into camera and no-camera pieces. ScreenBounds and FitScreenCanvas
 * place the screen image within the canvas.
 */
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

/// <summary>
/// A stretch of camera source time and the output time where it starts; Build treats its output
/// length as equal to its source duration when merging.
/// </summary>
public readonly record struct RecordingCameraMp4Span(
    RecordingTimeRange Source,
    double OutputStart);

/// <summary>
/// InLeftPane is true for split-screen pieces that overlap a camera span, and ScreenBounds then
/// fits the screen into the split pane.
/// </summary>
public readonly record struct RecordingCameraCanvasSpan(
    RecordingTimeRange Source,
    double OutputStart,
    bool ShowsVideo,
    bool InLeftPane);

public sealed record RecordingCameraMp4Plan(
    RecordingCameraLayout Layout,
    IReadOnlyList<RecordingCameraMp4Span> Spans)
{
    public RecordingCameraMotion? Motion { get; private init; }
    public IReadOnlyList<RecordingCameraCanvasSpan> CanvasSpans { get; private init; } =
        Array.Empty<RecordingCameraCanvasSpan>();

    public static LogicalRect ScreenBounds(
        RecordingCanvasSize size, RecordingCanvas canvas, bool inLeftPane)
    {
        var bounds = canvas.SceneBounds(size.Width, size.Height);
        // With inLeftPane false the full scene bounds come back unchanged; otherwise the whole
        // canvas is aspect-fitted into the screen pane of the split layout.
        return inLeftPane ? FitScreenCanvas(size, RecordingCameraPlacement.SplitScreen(bounds).Screen) : bounds;
    }

    /// <summary>Aspect-fits the full export canvas into a split pane without cropping.</summary>
    public static LogicalRect FitScreenCanvas(RecordingCanvasSize size, LogicalRect pane)
    {
        var area = RecordingVideoViewport.Fit(pane.Width, pane.Height, size.Width, size.Height)!.Value;
        // Fit gives the area relative to the pane, so the pane origin is added; a pane at X 960
        // with a fitted X of 20 yields X 980.
        return area with { X = pane.X + area.X, Y = pane.Y + area.Y };
    }

    internal static RecordingCameraMp4Plan Build(
        RecordingCameraScenes scenes,
        RecordingCameraPreview camera,
        RecordingVideoTimeMap timeline)
    {
        // Scenes must hold at least one item; the first scene's layout stands for the whole plan
        // unless the scenes disagree.
        var layout = scenes.Items[0].Layout;
        bool composited = layout == RecordingCameraLayout.CameraCutout ||
                          scenes.Items.Any(scene => scene.Layout != layout);
        // Screen-only with no composition needs no camera, so no spans, motion or canvas spans are
        // planned.
        if (!composited && layout == RecordingCameraLayout.ScreenOnly)
            return new RecordingCameraMp4Plan(layout, Array.Empty<RecordingCameraMp4Span>());

        var cameraRanges = camera.AvailableRanges.ToArray();
        // Camera spans never extend past the end of the last scene.
        double cameraEnd = scenes.Items[^1].End;
        var spans = new List<RecordingCameraMp4Span>();
        foreach (var segment in timeline.Segments)
        {
            foreach (var cameraRange in cameraRanges)
            {
                double start = Math.Max(segment.Source.Start, cameraRange.Start);
                double end = Math.Min(segment.Source.End, Math.Min(cameraRange.End, cameraEnd));
                if (end <= start)
                    continue;

                // Output time keeps the segment's offset: segment source 10–20 at output 0, with
                // camera from 12, gives a span starting at output 2.
                double output = segment.OutputStart + (start - segment.Source.Start);
                if (spans.Count > 0)
                {
                    var last = spans[^1];
                    // Merges a span that continues the previous one in both source and output
                    // time, within a microsecond of float error; source 5–10 at output 0 followed
                    // by source 10–14 at output 5 becomes 5–14 at output 0.
                    if (last.Source.End == start &&
                        Math.Abs(last.OutputStart + last.Source.Duration - output) < 0.000001)
                    {
                        spans[^1] = last with { Source = last.Source with { End = end } };
                        continue;
                    }
                }
                spans.Add(new RecordingCameraMp4Span(new RecordingTimeRange(start, end), output));
            }
        }
        // Composited plans carry Motion and no canvas spans; the others carry canvas spans and no
        // Motion.
        var plan = new RecordingCameraMp4Plan(layout, spans.AsReadOnly())
        {
            Motion = composited ? new RecordingCameraMotion(scenes, timeline) : null,
            CanvasSpans = composited
                ? Array.Empty<RecordingCameraCanvasSpan>()
                : layout == RecordingCameraLayout.SplitScreen
                    ? PlanSplitScreenSpans(timeline, spans)
                    : timeline.Segments.Select(segment => new RecordingCameraCanvasSpan(
                          segment.Source, segment.OutputStart, segment.ShowsVideo, false)).ToArray()
        };
        return plan;
    }

    /// <summary>
    /// Splits each timeline segment into pieces with and without camera, using the spans from
    /// Build; cameraIndex only moves forward, so segments and camera spans must be in ascending
    /// source order.
    /// </summary>
    private static IReadOnlyList<RecordingCameraCanvasSpan> PlanSplitScreenSpans(
        RecordingVideoTimeMap timeline,
        IReadOnlyList<RecordingCameraMp4Span> camera)
    {
        var spans = new List<RecordingCameraCanvasSpan>();
        static void Add(double start, double end, bool split, ref List<RecordingCameraCanvasSpan> spans, RecordingVideoSegment segment)
        {
            // Empty pieces, such as a zero-length gap before a camera span, are dropped.
            if (end <= start)
                return;
            spans.Add(new RecordingCameraCanvasSpan(
                new RecordingTimeRange(start, end),
                segment.OutputStart + (start - segment.Source.Start),
                segment.ShowsVideo,
                split));
        }

        int cameraIndex = 0;
        foreach (var segment in timeline.Segments)
        {
            double cursor = segment.Source.Start;
            while (cameraIndex < camera.Count && camera[cameraIndex].Source.End <= cursor)
                cameraIndex++;
            for (int i = cameraIndex; i < camera.Count && camera[i].Source.Start < segment.Source.End; i++)
            {
                double rangeStart = Math.Max(cursor, camera[i].Source.Start);
                double rangeEnd = Math.Min(segment.Source.End, camera[i].Source.End);
                Add(cursor, rangeStart, false, ref spans, segment);
                Add(rangeStart, rangeEnd, true, ref spans, segment);
                cursor = rangeEnd;
            }
            // Whatever is left of the segment after the last overlapping camera span is added
            // without the split.
            Add(cursor, segment.Source.End, false, ref spans, segment);
        }
        return spans.AsReadOnly();
    }
}
