/*
 * Chooses the output canvas and codec for a capture of the given size. Resolve caps the longer
 * side at 5120, rounds each side down to an even number of at least 2, and keeps H.264 when the
 * canvas fits it. Otherwise it switches to HEVC, or, when h264Fallback is set, shrinks the canvas
 * and marks it Reduced.
 */
namespace ValteVik.Windows.Project;

public readonly record struct RecordingCaptureOutput(
    RecordingCanvasSize Size,
    bool UsesHevc,
    bool Reduced)
{
    public static RecordingCaptureOutput? Resolve(
        double width,
        double height,
        bool h264Fallback = false)
    {
        if (!double.IsFinite(width) || !double.IsFinite(height) || width < 2 || height < 2)
        {
            return null;
        }

        var scale = Math.Min(1, 5120 / Math.Max(width, height));
        var size = EvenSize(width * scale, height * scale);
        if (RecordingVideoExportSettings.FitsH264Canvas(size))
        {
            return new RecordingCaptureOutput(size, false, false);
        }

        if (!h264Fallback)
        {
            return new RecordingCaptureOutput(size, true, false);
        }

        // The smaller factor caps the longer side at 4096 and the area at 9,437,184 pixels:
        // 5120×2880 gives min(0.8, √0.64 = 0.8), so the result is 4096×2304.
        var reduction = Math.Min(
            4096.0 / Math.Max(size.Width, size.Height),
            Math.Sqrt(9_437_184.0 / ((double)size.Width * size.Height)));
        return new RecordingCaptureOutput(
            EvenSize(size.Width * reduction, size.Height * reduction),
            false,
            true);
    }

    private static RecordingCanvasSize EvenSize(double width, double height)
        => new(Math.Max(2u, (uint)width & ~1u), Math.Max(2u, (uint)height & ~1u));
}
