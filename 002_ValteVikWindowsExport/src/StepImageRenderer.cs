/*
 * Turns a step's screenshot into a finished PNG or bitmap: it decodes the source, picks a crop
 * around the step's focus, and draws the click or drag marker and the annotations onto the cropped
 * copy. Before any marks are drawn, a copy of the clean crop is kept, so redactions always blur
 * the raw screenshot pixels. Annotations arrive in source-image coordinates and are shifted by the
 * crop origin before drawing. Drawing is layered in a fixed order: interaction, ordinary
 * annotations, spotlights, then mouse pointers on top. If the source image's long side exceeds the
 * pixel limit, the composed result is scaled down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ValteVik.Contracts;
using ValteVik.Windows.Project;
using SkiaSharp;

namespace ValteVik.Windows.Export;

internal static partial class StepImageRenderer
{
    /// <summary>
    /// Double-precision rectangle used for crop and focus maths, where X and Y are the top-left
    /// corner. A width or height of zero or less counts as empty.
    /// </summary>
    private readonly record struct Rectangle(double X, double Y, double Width, double Height)
    {
        public double X { get; init; } = X;
        public double Y { get; init; } = Y;
        public double Width { get; init; } = Width;
        public double Height { get; init; } = Height;
        public double Right => X + Width;
        public double Bottom => Y + Height;
        public double MidX => X + Width / 2;
        public double MidY => Y + Height / 2;
        public bool IsEmpty => Width <= 0 || Height <= 0;
        /// <summary>
        /// Builds the normalized box spanned by two corners, so the drag direction does not matter.
        /// </summary>
        public static Rectangle FromPoints(SKPoint first, SKPoint second) =>
            new(Math.Min(first.X, second.X), Math.Min(first.Y, second.Y),
                Math.Abs(first.X - second.X), Math.Abs(first.Y - second.Y));
        /// <summary>
        /// A negative value grows the box on every side; FocusRect uses this to pad drag
        /// rectangles.
        /// </summary>
        public Rectangle Inset(double value) =>
            new(X + value, Y + value, Width - value * 2, Height - value * 2);
        /// <summary>
        /// Overlap of two boxes, with negative sizes clamped to zero so that disjoint boxes give an
        /// empty result instead of a negative one.
        /// </summary>
        public Rectangle Intersect(Rectangle other)
        {
            var x = Math.Max(X, other.X);
            var y = Math.Max(Y, other.Y);
            var right = Math.Min(Right, other.Right);
            var bottom = Math.Min(Bottom, other.Bottom);
            return new Rectangle(x, y, Math.Max(0, right - x), Math.Max(0, bottom - y));
        }
        /// <summary>
        /// An empty operand is ignored, so a union with an empty box returns the other box
        /// unchanged rather than stretching to its origin.
        /// </summary>
        public Rectangle Union(Rectangle other)
        {
            if (IsEmpty) return other;
            if (other.IsEmpty) return this;
            var x = Math.Min(X, other.X);
            var y = Math.Min(Y, other.Y);
            return new Rectangle(x, y, Math.Max(Right, other.Right) - x,
                Math.Max(Bottom, other.Bottom) - y);
        }
    }

    /// <summary>
    /// Maps FramingTightness 1–5 to the share of the image width kept by a framed crop; 1 keeps the
    /// full width and 5 keeps about a quarter. CropRect clamps the key, so every lookup hits an
    /// entry.
    /// </summary>
    private static readonly IReadOnlyDictionary<int, double> WidthFractions =
        new Dictionary<int, double>
        {
            [1] = 1.00, [2] = 0.72, [3] = 0.52, [4] = 0.38, [5] = 0.26
        };

    /// <summary>
    /// Convenience wrapper that accepts any format SKBitmap.Decode can read, renders it, and
    /// returns PNG bytes; the default limit disables downscaling.
    /// </summary>
    public static byte[] RenderPng(
        ExportBlock block,
        string screenshotPath,
        int maximumSourcePixel = int.MaxValue)
    {
        using var bitmap = RenderBitmap(block, screenshotPath, maximumSourcePixel);
        return EncodePng(bitmap);
    }

    /// <summary>
    /// Like RenderPng, but the source has to be encoded as PNG; see RenderValidatedBitmap.
    /// </summary>
    public static byte[] RenderValidatedPng(ExportBlock block, string screenshotPath,
        int maximumSourcePixel)
    {
        using var bitmap = RenderValidatedBitmap(block, screenshotPath, maximumSourcePixel);
        return EncodePng(bitmap);
    }

    public static SKBitmap RenderValidatedBitmap(ExportBlock block, string screenshotPath,
        int maximumSourcePixel)
    {
        // The opened source goes to the stream overload with requirePng set, so other image
        // formats are refused with InvalidDataException.
        using var source = ScreenshotPngExporter.OpenSource(screenshotPath);
        return RenderBitmap(block, source, maximumSourcePixel, true);
    }

    private static byte[] EncodePng(SKBitmap bitmap)
    {
        using var image = SKImage.FromBitmap(bitmap);
        // A null encode result becomes an IOException, so callers never receive an empty byte
        // array.
        using var data = image.Encode(SKEncodedImageFormat.Png, 100) ??
                         throw new IOException("The composed screenshot could not be encoded.");
        return data.ToArray();
    }

    public static SKBitmap RenderBitmap(
        ExportBlock block,
        string screenshotPath,
        int maximumSourcePixel)
    {
        // A file that cannot be decoded throws here, whereas RenderBitmapIfReadable returns null
        // in the same case.
        using var source = SKBitmap.Decode(screenshotPath);
        return source == null ? throw new InvalidDataException(
            $"The screenshot for step {block.Step.Id} is not a valid PNG.") :
            RenderBitmap(block, source, maximumSourcePixel);
    }

    /// <summary>
    /// Decodes the screenshot from a stream; with requirePng, anything but a PNG is refused.
    /// </summary>
    public static SKBitmap RenderBitmap(
        ExportBlock block,
        Stream input,
        int maximumSourcePixel,
        bool requirePng)
    {
        // The codec is created first so the encoded format can be checked before any pixels are
        // decoded.
        using var codec = SKCodec.Create(input);
        if (codec is null || requirePng && codec.EncodedFormat != SKEncodedImageFormat.Png)
            throw new InvalidDataException($"The screenshot for step {block.Step.Id} is not a valid PNG.");
        using var source = SKBitmap.Decode(codec) ?? throw new InvalidDataException(
            $"The screenshot for step {block.Step.Id} is not a valid PNG.");
        return RenderBitmap(block, source, maximumSourcePixel);
    }

    /// <summary>
    /// Same as the path overload of RenderBitmap, except that unreadable files give null instead of
    /// an exception.
    /// </summary>
    public static SKBitmap? RenderBitmapIfReadable(
        ExportBlock block,
        string screenshotPath,
        int maximumSourcePixel)
    {
        using var source = SKBitmap.Decode(screenshotPath);
        return source == null ? null : RenderBitmap(block, source, maximumSourcePixel);
    }

    /// <summary>
    /// Crops and composes first, then scales the result only when the source's long side exceeds
    /// the limit. The scale factor comes from the source, not the crop, so every output keeps the
    /// same pixels-per-source ratio. Example: a 3000×2000 source with a limit of 1500 gives a scale
    /// of 0.5, so a 1200×800 crop becomes 600×400.
    /// </summary>
    private static SKBitmap RenderBitmap(
        ExportBlock block,
        SKBitmap source,
        int maximumSourcePixel)
    {
        var crop = CropRect(block.Step, source.Width, source.Height);
        var bitmap = RenderCrop(block, source, crop);
        var sourceLongSide = Math.Max(source.Width, source.Height);
        if (sourceLongSide <= maximumSourcePixel)
        {
            return bitmap;
        }
        // The full-size bitmap is disposed once the resized copy exists; in the early-return
        // branch above, the caller owns it instead.
        using (bitmap)
        {
            var scale = maximumSourcePixel / (double)sourceLongSide;
            var information = new SKImageInfo(
                Math.Max(1, (int)Math.Round(crop.Width * scale)),
                Math.Max(1, (int)Math.Round(crop.Height * scale)),
                bitmap.ColorType,
                bitmap.AlphaType);
            return bitmap.Resize(information, SKFilterQuality.High) ??
                   throw new IOException("The composed screenshot could not be resized.");
        }
    }

    private static SKBitmap RenderCrop(ExportBlock block, SKBitmap source, SKRectI crop)
    {
        // The caller owns the returned bitmap, which is sized to the crop, so every later drawing
        // call uses crop-local coordinates.
        var bitmap = new SKBitmap(crop.Width, crop.Height, SKColorType.Rgba8888, SKAlphaType.Premul);
        using var canvas = new SKCanvas(bitmap);
        using (var paint = new SKPaint { FilterQuality = SKFilterQuality.High })
        {
            canvas.DrawBitmap(source, new SKRect(crop.Left, crop.Top,
                                                 crop.Right, crop.Bottom),
                new SKRect(0, 0, crop.Width, crop.Height), paint);
        }
        // Snapshot taken before any overlay is drawn; redactions average these pixels, so arrows
        // or highlights drawn earlier never leak into the mosaic.
        using var cleanBase = bitmap.Copy();
        DrawInteraction(canvas, block.Step, crop);
        // Badges are numbered 1, 2, 3… in list order, counting only badge annotations; other kinds
        // do not advance the count.
        var badgeNumber = 0;
        foreach (var annotation in block.Annotations)
        {
            // Spotlights and pointers are drawn in their own passes below, so the dimming covers
            // ordinary annotations and pointers stay on top.
            if (annotation.Kind is RenderedAnnotationKind.Spotlight or RenderedAnnotationKind.MousePointer)
                continue;
            var shifted = annotation.Offset(-crop.Left, -crop.Top);
            if (shifted.Kind == RenderedAnnotationKind.Badge) badgeNumber++;
            DrawAnnotation(canvas, cleanBase, shifted, badgeNumber);
        }
        DrawSpotlights(canvas, block.Annotations, crop);
        foreach (var pointer in block.Annotations.Where(mark =>
            mark.Kind == RenderedAnnotationKind.MousePointer))
        {
            DrawMousePointer(canvas, pointer.Offset(-crop.Left, -crop.Top));
        }
        canvas.Flush();
        return bitmap;
    }

    /// <summary>
    /// Exposes the same crop that rendering uses, in source pixels, so other code can map between
    /// source and output coordinates.
    /// </summary>
    public static LogicalRect SourceCropBounds(CaptureStep step, int imageWidth, int imageHeight)
    {
        var crop = CropRect(step, imageWidth, imageHeight);
        return new LogicalRect(crop.Left, crop.Top, crop.Width, crop.Height);
    }

    /// <summary>
    /// Chooses the crop in source pixels. A custom crop is clipped to the image, falling back to
    /// the whole image if nothing remains. A framed step is centred on FocusRect. Anything else
    /// keeps the whole image.
    /// </summary>
    private static SKRectI CropRect(CaptureStep step, int imageWidth, int imageHeight)
    {
        var full = new Rectangle(0, 0, imageWidth, imageHeight);
        Rectangle crop;
        if (step.CustomCrop is { } custom) {
            crop = new Rectangle(custom.X, custom.Y, custom.Width, custom.Height)
                .Intersect(full);
            if (crop.IsEmpty) crop = full;
        } else if (step.IsFramed && FocusRect(step, full) is { } focus) {
            // Framed crop keeps the image's aspect ratio and leaves at least 1.7× the focus size.
            // Example: a 2000×1000 image at tightness 3 gives 1040 wide; with a 200×100 focus,
            // height is max(1040/2, 170) = 520, and width stays 1040.
            var widthFraction = WidthFractions[
                Math.Clamp(step.FramingTightness, 1, 5)];
            var aspect = full.Width / full.Height;
            var fractionWidth = Math.Max(full.Width * widthFraction, focus.Width * 1.7);
            var fractionHeight = Math.Max(
                fractionWidth / aspect, focus.Height * 1.7);
            fractionWidth = Math.Max(fractionWidth, fractionHeight * aspect);
            // When the needed box reaches either image dimension, no meaningful crop is possible,
            // so the whole image is used.
            if (fractionWidth >= full.Width || fractionHeight >= full.Height) {
                crop = full;
            } else {
                // Centres on the focus, then slides the box back inside the image; a focus centred
                // at X = 100 with width 1040 gives X = 0 rather than −420.
                var cropX = Math.Clamp(
                    focus.MidX - fractionWidth / 2,
                    0, full.Width - fractionWidth);
                var cropY = Math.Clamp(
                    focus.MidY - fractionHeight / 2,
                    0, full.Height - fractionHeight);
                crop = new Rectangle(cropX, cropY, fractionWidth, fractionHeight);
            }
        } else {
            crop = full;
        }

        // Converts to whole pixels outward (floor for the start, ceiling for the end). The result
        // stays inside the image and is at least one pixel in each dimension, so the bitmap
        // allocation never sees a zero size.
        var left = Math.Clamp((int)Math.Floor(crop.X), 0, imageWidth - 1);
        var top = Math.Clamp((int)Math.Floor(crop.Y), 0, imageHeight - 1);
        var right = Math.Clamp((int)Math.Ceiling(crop.Right),
            left + 1, imageWidth);
        var bottom = Math.Clamp((int)Math.Ceiling(crop.Bottom),
            top + 1, imageHeight);
        return new SKRectI(left, top, right, bottom);
    }

    /// <summary>
    /// Chooses what the crop should frame, in priority order. First, a drag's start-to-end box
    /// padded by 20 logical units and merged with the target element. Next, the target element,
    /// unless it fills more than 90% of both dimensions. Last, a 220-unit square around the action
    /// point. Returns null when none apply, which makes CropRect use the whole image.
    /// </summary>
    private static Rectangle? FocusRect(CaptureStep step, Rectangle bounds)
    {
        if (step.Kind == ActionKind.Drag &&
            ImagePoint(step, step.ActionPoint) is { } start &&
            ImagePoint(step, step.DragEndPoint) is { } end) {
            var dragRect = Rectangle.FromPoints(start, end)
                .Inset(-20 * step.ScaleFactor)
                .Intersect(bounds);
            if (ElementRect(step) is { } dragElement) {
                dragRect = dragRect.Union(dragElement).Intersect(bounds);
            }
            if (!dragRect.IsEmpty) return dragRect;
        }

        if (ElementRect(step) is { } element) {
            var rect = element.Intersect(bounds);
            // An element covering nearly the whole screen, such as a window, would give no useful
            // zoom, so the code falls through to the action-point square.
            var coversAlmostAll = rect.Width > bounds.Width * 0.90 &&
                rect.Height > bounds.Height * 0.90;
            if (!rect.IsEmpty && !coversAlmostAll) return rect;
        }

        if (ImagePoint(step, step.ActionPoint) is { } actionPoint) {
            var radius = 110 * step.ScaleFactor;
            var fallback = new Rectangle(actionPoint.X - radius,
                actionPoint.Y - radius, radius * 2, radius * 2);
            return fallback.Intersect(bounds);
        }
        return null;
    }

    /// <summary>
    /// Converts the element's logical frame to image pixels: subtract the display origin, then
    /// multiply by ScaleFactor. Returns null if the target has no frame.
    /// </summary>
    private static Rectangle? ElementRect(CaptureStep step) {
        if (step.Target.ElementFrame is not { } frame) return null;
        return new Rectangle(
            (frame.X - step.DisplayFrame.X) * step.ScaleFactor,
            (frame.Y - step.DisplayFrame.Y) * step.ScaleFactor,
            frame.Width * step.ScaleFactor,
            frame.Height * step.ScaleFactor);
    }

    /// <summary>
    /// Same logical-to-pixel conversion as ElementRect, for single points; a missing point stays
    /// null.
    /// </summary>
    private static SKPoint? ImagePoint(CaptureStep step, LogicalPoint? point)
    {
        if (point is not { } value) return null;
        return new SKPoint((float)((value.X - step.DisplayFrame.X) * step.ScaleFactor),
            (float)((value.Y - step.DisplayFrame.Y) * step.ScaleFactor));
    }

    /// <summary>
    /// Draws the automatic interaction marker: an arrow from start to end for drags, a stroked
    /// circle for clicks, and nothing for keyboard or text steps or when highlighting is turned
    /// off.
    /// </summary>
    private static void DrawInteraction(SKCanvas canvas, CaptureStep step, SKRectI crop)
    {
        if (!step.ShowsClickHighlight) return;
        if (step.Kind == ActionKind.Drag && ImagePoint(step, step.ActionPoint) is { } start &&
            ImagePoint(step, step.DragEndPoint) is { } end)
        {
            DrawArrow(canvas, new RenderedAnnotation(Guid.Empty,
                RenderedAnnotationKind.Arrow,
                new SKPoint(start.X - crop.Left, start.Y - crop.Top),
                new SKPoint(end.X - crop.Left, end.Y - crop.Top), "", 0xEC3013,
                (float)Math.Max(5.0 * step.ScaleFactor, 3.0), false, 1, 34, false));
            return;
        }
        if (step.Kind is ActionKind.KeyboardShortcut or ActionKind.Text) return;
        if (ClickHighlightPoint(step) is not { } point) return;
        // The floor keeps a zero or negative ScaleFactor from collapsing the default radius and
        // width to nothing; explicit values take precedence over the scaled defaults.
        var scale = Math.Max(step.ScaleFactor, 0.01);
        var radius = step.ClickHighlightRadius ?? 12.0 * scale;
        var width = step.ClickHighlightLineWidth ?? 2.25 * scale;
        using var paint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            StrokeWidth = (float)Math.Max(width, 0.5),
            Color = Color(step.ClickHighlightColorHex, 1),
            IsAntialias = true,
        };
        canvas.DrawCircle(point.X - crop.Left, point.Y - crop.Top,
            (float)Math.Max(radius, 1), paint);
    }

    /// <summary>
    /// A stored highlight point is used as is, without the display-origin and scale conversion
    /// applied to the fallback ActionPoint.
    /// </summary>
    private static SKPoint? ClickHighlightPoint(CaptureStep step)
    {
        if (step.ClickHighlightPoint is not { } value) return ImagePoint(step, step.ActionPoint);
        return new SKPoint((float)value.X, (float)value.Y);
    }

    private static void DrawAnnotation(SKCanvas canvas, SKBitmap cleanBase,
        RenderedAnnotation annotation, int badgeNumber)
    {
        switch (annotation.Kind)
        {
            case RenderedAnnotationKind.Arrow:
                DrawArrow(canvas, annotation); break;
            case RenderedAnnotationKind.Line:
                // A zero-width or zero-length line is skipped instead of drawing a stray dot with
                // the round cap.
                if (annotation.LineWidth > 0 && annotation.Start != annotation.End)
                using (var paint = AnnotationStroke(annotation))
                    canvas.DrawLine(annotation.Start, annotation.End, paint);
                break;
            case RenderedAnnotationKind.Rectangle:
                DrawShape(canvas, annotation, false); break;
            case RenderedAnnotationKind.Ellipse:
                DrawShape(canvas, annotation, true); break;
            case RenderedAnnotationKind.Highlight:
                // Multiply blending tints the pixels underneath like a marker, so text stays
                // readable; the colour is drawn at about a third of the annotation's opacity.
                using (var paint = new SKPaint
                {
                    Color = Color(annotation.ColorHex, annotation.Opacity * 0.34f),
                    BlendMode = SKBlendMode.Multiply,
                })
                    canvas.DrawRect(annotation.Frame, paint);
                break;
            case RenderedAnnotationKind.TextHighlight:
                var frame = annotation.Frame;
                if (frame.Width <= 0 || frame.Height <= 0) break;
                using (var paint = new SKPaint
                {
                    Color = Color(annotation.ColorHex, annotation.Opacity * 0.48f),
                    BlendMode = SKBlendMode.Multiply,
                    IsAntialias = true,
                })
                {
                    // Corner radius is 18% of the height, so the rounding grows with the size of
                    // the highlighted text.
                    var radius = frame.Height * 0.18f;
                    canvas.DrawRoundRect(frame, radius, radius, paint);
                }
                break;
            case RenderedAnnotationKind.Redaction:
                DrawRedaction(canvas, cleanBase, annotation.Frame); break;
            case RenderedAnnotationKind.Text:
                DrawText(canvas, annotation.Text, annotation.Start, annotation.FontSize,
                         Color(annotation.ColorHex, annotation.Opacity));
                break;
            case RenderedAnnotationKind.Badge:
                DrawBadge(canvas, annotation, badgeNumber); break;
        }
    }

    /// <summary>
    /// Dims everything outside the spotlight boxes by 25%, then outlines each box in white. Boxes
    /// that are non-finite, empty or entirely outside the crop are dropped before any drawing takes
    /// place.
    /// </summary>
    private static void DrawSpotlights(
        SKCanvas canvas,
        IReadOnlyList<RenderedAnnotation> annotations,
        SKRectI crop)
    {
        var size = new SKRect(0, 0, crop.Width, crop.Height);
        var rects = new List<(SKRect frame, float radius, float outline)>();
        foreach (var annotation in annotations) {
            if (annotation.Kind != RenderedAnnotationKind.Spotlight) continue;
            var frame = annotation.Offset(-crop.Left, -crop.Top).Frame;
            if (!float.IsFinite(frame.Width) || !float.IsFinite(frame.Height) ||
                frame.Width <= 0 || frame.Height <= 0 ||
                !frame.IntersectsWith(size)) continue;
            var radius = (float)SpotlightAnnotation.CornerRadius(
                frame.Width, frame.Height);
            rects.Add((frame, radius, Math.Max(annotation.LineWidth, 1)));
        }
        if (rects.Count == 0) return;

        // Each Difference clip removes one rounded box, so the single dimming rectangle below
        // covers only the area outside every spotlight; Restore then lifts the clip before the
        // outlines are drawn.
        canvas.Save();
        foreach (var (frame, radius, _) in rects) {
            using var path = new SKRoundRect(frame, radius, radius);
            canvas.ClipRoundRect(path, SKClipOperation.Difference, true);
        }
        using var dim = new SKPaint
        {
            Color = Color(0x000000, 0.25f),
            IsAntialias = true,
        };
        canvas.DrawRect(size, dim);
        canvas.Restore();

        using var outline = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = Color(0xffffff, 0.90f),
            IsAntialias = true,
        };
        foreach (var (frame, radius, width) in rects) {
            outline.StrokeWidth = width;
            canvas.DrawRoundRect(frame, radius, radius, outline);
        }
    }

    /// <summary>
    /// Fills the pointer outline in near-black, then reuses the same paint as a white stroke around
    /// it, so the pointer shows on both light and dark backgrounds. FontSize acts as the pointer's
    /// size.
    /// </summary>
    private static void DrawMousePointer(SKCanvas canvas, RenderedAnnotation pointer)
    {
        if (pointer.FontSize <= 0 || pointer.Opacity <= 0) return;
        var points = MousePointerAnnotation.Points(
            new LogicalPoint(pointer.Start.X, pointer.Start.Y), pointer.FontSize);
        using var path = new SKPath();
        path.MoveTo((float)points[0].X, (float)points[0].Y);
        foreach (var point in points.Skip(1)) path.LineTo((float)point.X, (float)point.Y);
        path.Close();

        using var fill = new SKPaint
        {
            Color = Color(0x161616, pointer.Opacity),
            IsAntialias = true,
        };
        canvas.DrawPath(path, fill);
        fill.Style = SKPaintStyle.Stroke;
        fill.Color = Color(0xffffff, pointer.Opacity);
        fill.StrokeWidth = (float)MousePointerAnnotation.OutlineWidth(pointer.FontSize);
        fill.StrokeJoin = SKStrokeJoin.Round;
        canvas.DrawPath(path, fill);
    }

    private static SKPaint AnnotationStroke(RenderedAnnotation annotation)
    {
        return new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            StrokeWidth = annotation.LineWidth,
            StrokeCap = SKStrokeCap.Round,
            Color = Color(annotation.ColorHex, annotation.Opacity),
            IsAntialias = true,
        };
    }

    /// <summary>
    /// Draws a shaft and a filled triangular head. The head length is LineWidth × 3.6, at least 14
    /// and at most 60% of the arrow's length. Example: width 5 and length 100 give a head of 18.
    /// </summary>
    private static void DrawArrow(SKCanvas canvas, RenderedAnnotation annotation)
    {
        var vx = annotation.End.X - annotation.Start.X;
        var vy = annotation.End.Y - annotation.Start.Y;
        var length = MathF.Sqrt(vx * vx + vy * vy);
        if (length <= 0.5f) return;
        var head = Math.Min(Math.Max(annotation.LineWidth * 3.6f, 14), length * 0.6f);
        // The shaft stops 72% of the head length short of the tip, so the round cap does not poke
        // through the point of the head.
        var inset = head * 0.72f;
        var baseTip = new SKPoint(annotation.End.X - inset * vx / length,
            annotation.End.Y - inset * vy / length);
        using var paint = AnnotationStroke(annotation);
        canvas.DrawLine(annotation.Start, baseTip, paint);
        // The two wings lie ±0.42 radians either side of the shaft direction, measured back from
        // the tip.
        var angle = MathF.Atan2(vy, vx);
        using var path = new SKPath();
        path.MoveTo(annotation.End);
        path.LineTo(annotation.End.X - head * MathF.Cos(angle - 0.42f),
                    annotation.End.Y - head * MathF.Sin(angle - 0.42f));
        path.LineTo(annotation.End.X - head * MathF.Cos(angle + 0.42f),
                    annotation.End.Y - head * MathF.Sin(angle + 0.42f));
        path.Close();
        using var fill = new SKPaint { Color = paint.Color, IsAntialias = true };
        canvas.DrawPath(path, fill);
    }

    private static void DrawShape(SKCanvas canvas, RenderedAnnotation annotation,
        bool ellipse)
    {
        var frame = annotation.Frame;
        // Filled shapes get a fill at 28% of the stroke's opacity beneath the outline.
        if (annotation.IsFilled)
        {
            using var fill = new SKPaint
            {
                Color = Color(annotation.ColorHex, annotation.Opacity * 0.28f),
                IsAntialias = true,
            };
            if (ellipse) canvas.DrawOval(frame, fill);
            else canvas.DrawRect(frame, fill);
        }
        using var stroke = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            StrokeWidth = annotation.LineWidth,
            Color = Color(annotation.ColorHex, annotation.Opacity),
            IsAntialias = true,
        };
        // Skia centres strokes on the path, so shrinking the frame by half the line width keeps
        // the whole stroke inside the annotation's frame. SKRect is a struct, so only this local
        // copy changes.
        frame.Inflate(-annotation.LineWidth / 2, -annotation.LineWidth / 2);
        if (ellipse) canvas.DrawOval(frame, stroke);
        else canvas.DrawRect(frame, stroke);
    }

    /// <summary>
    /// Pixelates a region by averaging cells of the clean snapshot and painting each average over
    /// the same cell. With opaque set, each cell replaces the canvas content at full alpha instead
    /// of blending over it. The token is checked once per row.
    /// </summary>
    internal static void DrawRedaction(
        SKCanvas canvas,
        SKBitmap cleanBase,
        SKRect frame,
        bool opaque = false,
        CancellationToken token = default)
    {
        // Clipped to the snapshot because the frame may extend past the crop; any region under one
        // pixel is ignored.
        var rect = SKRect.Intersect(frame,
            new SKRect(0, 0, cleanBase.Width, cleanBase.Height));
        if (rect.Width < 1 || rect.Height < 1) return;
        var left = Math.Max((int)Math.Floor(rect.Left), 0);
        var top = Math.Max((int)Math.Floor(rect.Top), 0);
        var right = Math.Min((int)Math.Ceiling(rect.Right), cleanBase.Width);
        var bottom = Math.Min((int)Math.Ceiling(rect.Bottom), cleanBase.Height);
        var width = right - left;
        var height = bottom - top;
        // Keep redaction proportional to the actual mark instead of fixed tiny
        // mosaic cells. Oversized blocks destroy sensitive text far more safely
        // than a faint camouflage pattern, while the block cap keeps small
        // boxes from collapsing to a few pixels.
        var targetBlock = Math.Max(Math.Min(width, height) * 0.14f, 8);
        // Example: a 100×50 region gives a block size of max(7, 8) = 8, so 13 columns and 7 rows.
        var columns = Math.Max((int)Math.Ceiling(width / targetBlock), 1);
        var rows = Math.Max((int)Math.Ceiling(height / targetBlock), 1);
        using var paint = new SKPaint { IsAntialias = false,
            BlendMode = opaque ? SKBlendMode.Src : SKBlendMode.SrcOver
        };
        for (var row = 0; row < rows; row++)
        {
            token.ThrowIfCancellationRequested();
            // Integer division spreads the leftover pixels across the cells, so the cells tile the
            // region with no gaps or overlaps even when the size is not a multiple of the grid.
            var sourceTop = top + row * height / rows;
            var sourceBottom = top + (row + 1) * height / rows;
            for (var column = 0; column < columns; column++)
            {
                var sourceLeft = left + column * width / columns;
                var sourceRight = left + (column + 1) * width / columns;
                long red = 0, green = 0, blue = 0, alpha = 0;
                for (var y = sourceTop; y < sourceBottom; y++)
                    for (var x = sourceLeft; x < sourceRight; x++)
                    {
                        var source = cleanBase.GetPixel(x, y);
                        red += source.Red;
                        green += source.Green;
                        blue += source.Blue;
                        alpha += source.Alpha;
                    }
                // The averages are plain per-channel means over the cell's pixels; the floor of 1
                // guards the division if a cell has no pixels.
                var count = Math.Max((sourceRight - sourceLeft) * (sourceBottom - sourceTop), 1);
                paint.Color = new SKColor((byte)(red / count), (byte)(green / count),
                                          (byte)(blue / count), opaque ? (byte)255 : (byte)(alpha / count));
                canvas.DrawRect(new SKRect(sourceLeft, sourceTop, sourceRight,
                    sourceBottom), paint);
            }
        }
    }

    /// <summary>
    /// A filled circle with white centred text, whose radius is 0.95 × FontSize with a minimum of
    /// 14. Empty text shows the badge's ordinal instead.
    /// </summary>
    private static void DrawBadge(SKCanvas canvas, RenderedAnnotation annotation,
        int ordinal)
    {
        var radius = Math.Max(annotation.FontSize * 0.95f, 14);
        using var fill = new SKPaint
        {
            Color = Color(annotation.ColorHex, annotation.Opacity),
            IsAntialias = true,
        };
        canvas.DrawCircle(annotation.Start, radius, fill);
        var text = string.IsNullOrEmpty(annotation.Text) ? ordinal.ToString() : annotation.Text;
        DrawText(canvas, text, annotation.Start, annotation.FontSize * 0.92f,
                 SKColors.White, centered: true);
    }

    /// <summary>
    /// When centred, the text is a single line whose middle sits on the point. Otherwise the point
    /// is the top-left corner and the text may span several lines. Ascent is negative in Skia, so
    /// subtracting it moves the baseline down from the top edge.
    /// </summary>
    private static void DrawText(SKCanvas canvas, string text, SKPoint point,
        float size, SKColor color, bool centered = false)
    {
        if (string.IsNullOrEmpty(text) || size <= 0) return;
        using var typeface = PreferredTypeface();
        using var paint = new SKPaint { Typeface = typeface, TextSize = size,
                                        Color = color, IsAntialias = true };
        paint.TextAlign = centered ? SKTextAlign.Center : SKTextAlign.Left;
        var metrics = paint.FontMetrics;
        var baseline = centered
            ? point.Y - (metrics.Ascent + metrics.Descent) / 2
            : point.Y - metrics.Ascent;
        if (centered)
        {
            canvas.DrawText(text, point.X, baseline, paint);
            return;
        }
        var lineHeight = TextLineHeight(metrics, size);
        foreach (var line in TextLines(text))
        {
            // Blank lines draw nothing but still advance the baseline, so they keep their vertical
            // space.
            if (line.Length > 0) canvas.DrawText(line, point.X, baseline, paint);
            baseline += lineHeight;
        }
    }

    /// <summary>
    /// Measures text with the same typeface, line splitting and line height as DrawText, so the box
    /// matches what is drawn. The width is at least one font size wide, and the height is at least
    /// 1.
    /// </summary>
    internal static LogicalRect TextBounds(StepAnnotation annotation)
    {
        using var typeface = PreferredTypeface();
        var size = (float)annotation.FontSize;
        using var paint = new SKPaint { Typeface = typeface, TextSize = size };
        var lines = TextLines(annotation.Text);
        var width = Math.Max(size, lines.Max(line => paint.MeasureText(line)));
        var height = Math.Max(1, TextLineHeight(paint.FontMetrics, size) * lines.Length);
        return new LogicalRect(annotation.Start.X, annotation.Start.Y,
                               Math.Max(1, width), height);
    }

    /// <summary>
    /// Line spacing is never smaller than the font size, even for fonts whose metrics would give
    /// tighter lines.
    /// </summary>
    private static float TextLineHeight(SKFontMetrics metrics, float size) {
        return Math.Max(size, metrics.Descent - metrics.Ascent + metrics.Leading);
    }

    /// <summary>
    /// Normalizes CRLF and lone CR to LF before splitting, so all three line-ending styles give the
    /// same lines.
    /// </summary>
    private static string[] TextLines(string text)
    {
        return text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
    }

    /// <summary>
    /// Tries the named families in order and uses the default typeface if none of them resolves.
    /// </summary>
    private static SKTypeface PreferredTypeface()
    {
        return SKTypeface.FromFamilyName("Microsoft YaHei") ??
               SKTypeface.FromFamilyName("PingFang SC") ??
               SKTypeface.FromFamilyName("Segoe UI") ??
               SKTypeface.Default;
    }

    /// <summary>
    /// Reads hex as 0xRRGGBB and turns opacity 0–1 into alpha, rounded and clamped; 0.34 gives 87,
    /// and values outside the range become 0 or 255.
    /// </summary>
    private static SKColor Color(uint hex, float opacity)
    {
        return new SKColor((byte)((hex >> 16) & 0xff), (byte)((hex >> 8) & 0xff),
                           (byte)(hex & 0xff),
                           (byte)Math.Clamp((int)Math.Round(opacity * 255), 0, 255));
    }
}
