/*
 * Renders a recording canvas backdrop into PNG bytes with SkiaSharp: a solid, gradient or JPEG
 * image background plus an optional blurred card shadow. Render builds a drawing callback that
 * EncodePng runs on a fresh transparent bitmap. DrawBackground and DrawShadow paint into that
 * bitmap, after clips are set for the viewport or for the card's corners. When a shadow is drawn,
 * the bitmap is half-float linear sRGB and is converted to 8-bit sRGB before encoding. DecodeImage
 * checks background JPEGs and is also exposed through ValidateImage, and gradients are built from
 * stops blended in linear light.
 */
using System.IO;
using SkiaSharp;
using ValteVik.Contracts;
using ValteVik.Windows.Project;

namespace ValteVik.Windows.Export;

public static class VideoCanvasBackdrop
{
    private static void DrawShadow(SKCanvas drawing, RecordingCanvasShadow shadow)
    {
        // Save and Restore keep the shadow's clip from limiting anything drawn later on the same
        // canvas.
        drawing.Save();
        drawing.ClipRect(ToSkRect(shadow.Clip), SKClipOperation.Intersect, false);
        using var blur = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, (float)shadow.Blur);
        using var paint = new SKPaint
        {
            Color = SKColors.Black.WithAlpha((byte)Math.Round(shadow.Opacity * 255)),
            IsAntialias = true,
            MaskFilter = blur,
        };
        drawing.DrawRoundRect(ToSkRect(shadow.Shape), (float)shadow.Radius, (float)shadow.Radius, paint);
        drawing.Restore();
    }

    private static SKRect ToSkRect(LogicalRect rect)
    {
        return new SKRect((float)rect.X, (float)rect.Y,
            (float)(rect.X + rect.Width), (float)(rect.Y + rect.Height));
    }

    private static void DrawBackground(SKCanvas drawing, RecordingCanvas canvas, RecordingCanvasSize size)
    {
        int width = (int)size.Width;
        int height = (int)size.Height;
        (uint first, uint last) = canvas.BackgroundColors;
        var rect = new SKRect(0, 0, width, height);
        using var paint = new SKPaint { Color = new SKColor(first) };
        // A background image, stored as base64 JPEG, takes precedence over the colors and is
        // placed with RecordingVideoViewport.Cover.
        if (canvas.BackgroundImage is { } encoded)
        {
            using SKBitmap bitmap = DecodeImage(Convert.FromBase64String(encoded));
            LogicalRect destination = RecordingVideoViewport.Cover(width, height,
                (uint)bitmap.Width, (uint)bitmap.Height)!.Value;
            var target = new SKRect((float)destination.X, (float)destination.Y,
                (float)(destination.X + destination.Width),
                (float)(destination.Y + destination.Height));
            paint.FilterQuality = SKFilterQuality.Medium;
            drawing.DrawBitmap(bitmap, target, paint);
            return;
        }

        // Equal colors draw a plain fill without building a shader.
        if (first == last)
        {
            drawing.DrawRect(rect, paint);
            return;
        }

        using SKShader shader = SKShader.CreateLinearGradient(
            SKPoint.Empty, new SKPoint(width, height),
            ColorStops(new SKColor(first), new SKColor(last)),
            SKShaderTileMode.Clamp);
        // The gradient runs diagonally from the top-left to the bottom-right corner, with the
        // precomputed stops spread evenly and the edges clamped.
        paint.Shader = shader;
        drawing.DrawRect(rect, paint);
    }

    private static byte[] EncodePng(RecordingCanvasSize size, bool linearLight, Action<SKCanvas> draw)
    {
        // Zero sizes and areas above 35,389,440 pixels are rejected; the product is computed in
        // ulong so large dimensions cannot overflow before the comparison.
        if (size.Width == 0 || size.Height == 0 || (ulong)size.Width * size.Height > 35_389_440UL)
        {
            throw new InvalidDataException("The video backdrop exceeds the supported pixel dimensions.");
        }

        int width = (int)size.Width;
        int height = (int)size.Height;
        using SKColorSpace? linearColorSpace = linearLight ? SKColorSpace.CreateSrgbLinear() : null;
        // In linear mode drawing happens in half-float linear sRGB, so the shadow's blur and alpha
        // blending are computed in linear light.
        SKColorType drawingType = linearLight ? SKColorType.RgbaF16 : SKColorType.Bgra8888;
        using var surface = new SKBitmap(
            new SKImageInfo(width, height, drawingType, SKAlphaType.Premul, linearColorSpace));
        using (var drawing = new SKCanvas(surface))
        {
            // Clearing to transparent means that any area outside the clips stays transparent in
            // the PNG.
            drawing.Clear(SKColors.Transparent);
            draw(drawing);
            drawing.Flush();
            using SKColorSpace? storageColorSpace = linearLight ? SKColorSpace.CreateSrgb() : null;
            using SKBitmap? converted = linearLight
                ? new SKBitmap(new SKImageInfo(width, height,
                    SKColorType.Bgra8888, SKAlphaType.Premul, storageColorSpace))
                : null;
            if (converted is not null)
            {
                using SKPixmap source = surface.PeekPixels();
                using SKPixmap destination = converted.PeekPixels();
                // ReadPixels converts both the color type and the color space, from linear
                // half-float to 8-bit sRGB; a false result is raised as invalid data.
                if (!source.ReadPixels(destination))
                {
                    throw new InvalidDataException("The video backdrop could not be converted to sRGB.");
                }
            }
            using SKData data = (converted ?? surface).Encode(SKEncodedImageFormat.Png, 100)
                ?? throw new InvalidDataException("The video backdrop could not be encoded.");
            return data.ToArray();
        }
    }

    /// <summary>
    /// Renders the canvas backdrop as a PNG: the background and the card's shadow, or with
    /// cornersOnly only the background outside the card's rounded corners, which is laid over the
    /// video to round it. A viewport limits all drawing to that area.
    /// </summary>
    public static byte[] Render(RecordingCanvas canvas, RecordingCanvasSize size, RecordingCanvasLayout? layout,
        bool cornersOnly = false, LogicalRect? viewport = null)
    {
        // cornersOnly needs the layout to locate the card, so a missing layout is rejected before
        // any drawing starts.
        if (cornersOnly && layout is null) throw new ArgumentNullException(nameof(layout));
        // Linear light is used only when a shadow will actually be drawn, meaning not in
        // cornersOnly mode and with a layout that has a shadow.
        return EncodePng(size, !cornersOnly && layout?.Shadow is not null, drawing =>
        {
            // The viewport clip is set first, so every later clip and draw is intersected with it.
            if (viewport is { } area) drawing.ClipRect(ToSkRect(area));
            if (cornersOnly)
            {
                var card = layout!.Value;
                drawing.ClipRect(ToSkRect(card.VisibleCard));
                using var rounded = new SKRoundRect(ToSkRect(card.Card), (float)card.CornerRadius, (float)card.CornerRadius);
                // Clipping to the visible card and then subtracting the rounded card shape leaves
                // only the parts of the visible card outside its rounded outline, that is, the
                // corners, with anti-aliased edges.
                drawing.ClipRoundRect(rounded, SKClipOperation.Difference, true);
            }
            DrawBackground(drawing, canvas, size);
            // The shadow is drawn after, and therefore over, the background.
            if (!cornersOnly && layout?.Shadow is { } shadow) DrawShadow(drawing, shadow);
        });
    }

    public static void ValidateImage(byte[] bytes)
    {
        // The bitmap is decoded and disposed at once; only the exceptions raised by DecodeImage
        // matter.
        using var _ = DecodeImage(bytes);
    }

    private static SKBitmap DecodeImage(byte[] bytes)
    {
        using SKData data = SKData.CreateCopy(bytes);
        using SKCodec? codec = SKCodec.Create(data);
        // Only JPEGs from 1 to 1920 pixels on each side are accepted; a null codec means the bytes
        // were not a recognized image.
        if (codec is null
            || codec.EncodedFormat != SKEncodedImageFormat.Jpeg
            || codec.Info.Width is < 1 or > 1920
            || codec.Info.Height is < 1 or > 1920)
        {
            throw new InvalidDataException("The stored video background is not a supported JPEG.");
        }
        using SKColorSpace colorSpace = SKColorSpace.CreateSrgb();
        // Pixels are decoded into opaque 8-bit BGRA tagged as sRGB.
        var info = new SKImageInfo(
            codec.Info.Width, codec.Info.Height, SKColorType.Bgra8888,
            SKAlphaType.Opaque, colorSpace);
        SKBitmap bitmap = new(info);
        if (codec.GetPixels(info, bitmap.GetPixels()) != SKCodecResult.Success)
        {
            // The bitmap is disposed on failure; on success the caller owns it and must dispose
            // it.
            bitmap.Dispose();
            throw new InvalidDataException("The stored video background could not be decoded.");
        }
        return bitmap;
    }

    private static SKColor[] ColorStops(SKColor first, SKColor last)
    {
        const int Steps = 16;
        // Sixteen steps give 17 stops at 0, 1/16, …, 1, and Skia spaces them evenly because no
        // positions are passed.
        var stops = new SKColor[Steps + 1];
        for (var index = 0; index <= Steps; index++)
        {
            double position = (double)index / Steps;
            stops[index] = new SKColor(
                Blend(first.Red, last.Red, position),
                Blend(first.Green, last.Green, position),
                Blend(first.Blue, last.Blue, position));
        }
        return stops;
    }

    private static byte Blend(byte first, byte last, double position)
    {
        // Interpolates in linear light and then re-encodes with the sRGB curve: blending 0 and 255
        // at 0.5 gives linear 0.5 and byte 188, rather than the 128 of a plain sRGB average.
        double linear = Linear(first) * (1 - position) + Linear(last) * position;
        return (byte)Math.Round(255 * (linear <= 0.0031308
            ? 12.92 * linear
            : 1.055 * Math.Pow(linear, 1 / 2.4) - 0.055));
    }

    private static double Linear(byte color)
    {
        double channel = color / 255d;
        // The inverse sRGB transfer curve maps a byte to a linear intensity between 0 and 1.
        return channel <= 0.04045 ? channel / 12.92 : Math.Pow((channel + 0.055) / 1.055, 2.4);
    }
}
