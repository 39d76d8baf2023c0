/*
 * Compares two opened tutorial projects by checking both manifests, shrinking each step's rendered
 * screenshot to a 64 by 64 pixel signature keyed by step id, and passing both signature maps with
 * the manifests to TutorialUpdateComparison.Compare. The async entry points run this work on the
 * thread pool. The review variant captures a media snapshot before rendering and requires it to
 * still be current afterwards, so the comparison it returns matches the captured media. Preview
 * PNGs go through the same step preparation and edge size as the signatures.
 */
using SkiaSharp;
using ValteVik.Contracts;
using ValteVik.Intelligence;
using ValteVik.Windows.Project;

namespace ValteVik.Windows.Export;

/// <summary>Compares tutorial revisions through small rendered signatures of each step image.</summary>
public static class TutorialComparisonRenderer
{
    /// <summary>
    /// Edge length given to StepImageRenderer both for preview PNGs and for the intermediate image
    /// that is then shrunk into a signature.
    /// </summary>
    const int PreviewEdge = 480;

    public static Task<TutorialUpdateComparison> CompareAsync(
        OpenedProject original, OpenedProject revision, CancellationToken token = default) =>
        Task.Run(() => Compare(original, revision, token), token);

    /// <summary>Pairs the comparison with a media snapshot that is verified after rendering.</summary>
    public static Task<(TutorialUpdateComparison Comparison, TutorialUpdateMediaSnapshot Media)> ReviewAsync(
        OpenedProject original, OpenedProject revision, CancellationToken token = default) => Task.Run(
        async () =>
        {
            // The snapshot is captured before Compare so that RequireCurrentAsync afterwards fails
            // if the media changed while signatures were being rendered.
            var media = await TutorialUpdateMediaSnapshot.CaptureAsync(original, revision, token)
                .ConfigureAwait(false);
            var comparison = Compare(original, revision, token);
            await media.RequireCurrentAsync(token).ConfigureAwait(false);
            return (comparison, media);
        }, token);

    static TutorialUpdateComparison Compare(
        OpenedProject original, OpenedProject revision, CancellationToken token)
    {
        TutorialUpdateComparison.Validate(original.Manifest);
        TutorialUpdateComparison.Validate(revision.Manifest);
        var originalSignatures = RenderSignatures(original, token);
        var revisedSignatures = RenderSignatures(revision, token);
        return TutorialUpdateComparison.Compare(
            original.Manifest, revision.Manifest, originalSignatures, revisedSignatures, token);
    }

    /// <summary>Renders the headless preview artifact through the same neutral pipeline as visual review.</summary>
    public static byte[] RenderPreviewPng(CaptureStep step, string path) =>
        StepImageRenderer.RenderValidatedPng(PreparePreview(step), path, PreviewEdge);

    static ExportBlock PreparePreview(CaptureStep step) =>
        new(step, null, AnnotationParser.Parse(step.Annotations, step.Id));

    /// <summary>
    /// Each signature is the raw Rgba8888 premultiplied sRGB buffer, 64 × 64 × 4 = 16384 bytes.
    /// Steps with no screenshot file or no resolved path get no entry. Steps whose image fails with
    /// an IO, invalid-data or access error also get no entry, while other exceptions propagate.
    /// </summary>
    static Dictionary<Guid, byte[]> RenderSignatures(OpenedProject project, CancellationToken token)
    {
        using var color = SKColorSpace.CreateSrgb();
        // One bitmap, canvas and paint are reused for every step, which is why each step's pixels
        // are copied out with ToArray before the next step is drawn.
        using var bitmap = new SKBitmap(new SKImageInfo(64, 64, SKColorType.Rgba8888, SKAlphaType.Premul, color));
        using var canvas = new SKCanvas(bitmap);
        using var paint = new SKPaint { FilterQuality = SKFilterQuality.Medium };
        var signatures = new Dictionary<Guid, byte[]>();
        foreach (var step in project.Manifest.Steps)
        {
            token.ThrowIfCancellationRequested();
            if (step.ScreenshotFile is null ||
                !project.ScreenshotPaths.TryGetValue(step.Id, out var path)) continue;
            try
            {
                using var rendered = StepImageRenderer.RenderValidatedBitmap(
                    PreparePreview(step), path, PreviewEdge);
                // Clearing first keeps the previous step's pixels from showing through transparent
                // areas of this image.
                canvas.Clear(SKColors.Transparent);
                // The whole rendered image is stretched into the 64 × 64 rectangle whatever its
                // aspect ratio, with medium filtering.
                canvas.DrawBitmap(rendered, new SKRect(0, 0, 64, 64), paint);
                // Flush makes sure the drawing has reached the bitmap before its pixels are read.
                canvas.Flush();
                // Dictionary.Add throws on a repeated step id, and that exception is not caught
                // below.
                signatures.Add(step.Id, bitmap.GetPixelSpan().ToArray());
            }
            catch (Exception exception) when (exception is IOException or InvalidDataException or
                                               UnauthorizedAccessException)
            {
                // A step whose image cannot be read is left without a signature.
            }
        }
        return signatures;
    }
}
