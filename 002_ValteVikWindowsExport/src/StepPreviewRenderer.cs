/*
 * Preview helpers decode a screenshot with SkiaSharp and hand measuring and drawing to
 * StepImageRenderer, the renderer that also draws export blocks. Each method works on a single
 * step or annotation and keeps no state between calls.
 */
using SkiaSharp;
using ValteVik.Contracts;

namespace ValteVik.Windows.Export
{
    public static class StepPreviewRenderer
    {
        public static LogicalRect SourceBounds(string screenshotPath)
        {
            // Decode gives null for unreadable data, which becomes InvalidDataException. The
            // rectangle starts at the origin and has the bitmap's pixel size.
            using var source = SkiaSharp.SKBitmap.Decode(screenshotPath) ?? throw new InvalidDataException("The screenshot is not a valid bitmap.");
            return new LogicalRect(0d, 0d, source.Width, source.Height);
        }

        public static byte[] RenderPng(CaptureStep step, string screenshotPath)
        {
            ArgumentNullException.ThrowIfNull(step);
            if (string.IsNullOrWhiteSpace(screenshotPath))
                throw new ArgumentException("A screenshot path is required.", nameof(screenshotPath));

            // Annotations are parsed from the step's stored form and then wrapped in a block with
            // no ordinal.
            var annotations = AnnotationParser.Parse(step.Annotations, step.Id);
            return StepImageRenderer.RenderPng(new ExportBlock(step, null, annotations), screenshotPath, int.MaxValue);
        }

        /// <summary>The rectangle that fits a text annotation on the source image. For preview layout only.</summary>
        public static LogicalRect TextAnnotationBounds(StepAnnotation annotation) => StepImageRenderer.TextBounds(annotation);

        /// <summary>The zoom and pan rectangle in source pixels. For preview layout only.</summary>
        public static LogicalRect VisibleSourceBounds(CaptureStep step, string screenshotPath)
        {
            ArgumentNullException.ThrowIfNull(step);
            // Only the decoded bitmap's width and height reach the crop calculation.
            using var source = SkiaSharp.SKBitmap.Decode(screenshotPath) ?? throw new InvalidDataException("The screenshot is not a valid bitmap.");
            return StepImageRenderer.SourceCropBounds(step, source.Width, source.Height);
        }
    }
}
