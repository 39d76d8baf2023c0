/*
 * Restyles a PNG screenshot by placing it on a padded backdrop and re-encoding the result as a
 * PNG. ApplyAsync loads an optional wallpaper through LoadBackgroundAsync, decodes the shot, and
 * lets Compose size an output bitmap that Draw fills. Draw paints the backdrop via DrawBackground,
 * then the rounded and optionally shadowed screenshot. The wallpaper loaders reject images that
 * are oversized in bytes or declared dimensions, and files behind links or reparse points, by
 * returning null.
 */
using System.Linq;
using ValteVik.Contracts;
using ValteVik.Windows.Project;
using SkiaSharp;

namespace ValteVik.Windows.Export;

internal static class ScreenshotReplyBackdrop
{
    public static async Task<ScreenshotPng> ApplyAsync(
        ScreenshotPng source, ScreenshotReplyStyle style, string? projectDirectory,
        CancellationToken token,
        Func<string, CancellationToken, Task<FileStream>>? openSource = null)
    {
        // A default style skips all decoding and returns the same screenshot instance.
        if (style == ScreenshotReplyStyle.Default)
            return source;

        using var wallpaper = await LoadBackgroundAsync(projectDirectory, style.Image, token, openSource).ConfigureAwait(false);
        using var shot = SKBitmap.Decode(source.Bytes)
            ?? throw new InvalidDataException("Unable to decode screenshot.");
        using var composed = Compose(shot, style, wallpaper, token);
        using var image = SKImage.FromBitmap(composed);
        using var encoded = image.Encode(SKEncodedImageFormat.Png, 100)
            ?? throw new InvalidDataException("Unable to encode styled screenshot.");

        // Bounds grow by the same padding rule as CompositionSize, but in logical units and
        // unaffected by Compose's pixel cap; e.g. bounds (10, 20, 400×300) at padding 5 gives 20
        // and (-10, 0, 440×340).
        var exteriorPadding = source.VisibleBounds.Width * style.Padding / 100;
        var bounds = source.VisibleBounds;
        var result = source with
        {
            Bytes = encoded.ToArray(),
            CompositionBounds = new LogicalRect(
                bounds.X - exteriorPadding,
                bounds.Y - exteriorPadding,
                bounds.Width + 2 * exteriorPadding,
                bounds.Height + 2 * exteriorPadding)
        };
        return result;
    }

    internal static SKBitmap Compose(
        SKBitmap shot, ScreenshotReplyStyle style, SKBitmap? wallpaper, CancellationToken token)
    {
        // Cancellation is checked before allocating and again after drawing.
        token.ThrowIfCancellationRequested();
        if (!style.IsValid)
            throw new InvalidDataException("Unsupported screenshot style.");
        var (width, height) = CompositionSize(style, shot.Width, shot.Height);
        // Caps output at 16000 px per side and about 24 million pixels, never upscaling; e.g.
        // 1000×500 at padding 10 composes to 1200×700 with scale 1, while 8000×6000 at padding 0
        // scales by √0.5 to 5656×4242.
        var scale = Math.Min(1, Math.Min(
            16000 / Math.Max(width, height), Math.Sqrt(2400 * 10_000 / (width * height))));
        var outputWidth = Math.Max(1, (int)Math.Floor(width * scale));
        var outputHeight = Math.Max(1, (int)Math.Floor(height * scale));
        var bitmap = new SKBitmap(outputWidth, outputHeight, false);
        // On success the caller owns the bitmap; any failure, including cancellation, disposes it
        // before rethrowing.
        try
        {
            using var canvas = new SKCanvas(bitmap);
            // Areas DrawBackground leaves unpainted stay transparent, e.g. when the style has no
            // wallpaper, gradient or colour.
            canvas.Clear(SKColors.Transparent);
            Draw(canvas, new SKRect(0, 0, outputWidth, outputHeight), shot, style, wallpaper);
            canvas.Flush();
            token.ThrowIfCancellationRequested();
            return bitmap;
        }
        catch
        {
            bitmap.Dispose();
            throw;
        }
    }

    /// <summary>
    /// The style's padding is measured as a percentage of the screenshot's width and adds
    /// the same amount around each side. The result is the total composition size.
    /// </summary>
    internal static (double Width, double Height) CompositionSize(
        ScreenshotReplyStyle style, double width, double height)
    {
        var padding = width * style.Padding / 100;
        return (width + 2 * padding, height + 2 * padding);
    }

    internal static void Draw(
        SKCanvas canvas, SKRect frame, SKBitmap shot, ScreenshotReplyStyle style, SKBitmap? wallpaper)
    {
        var (compositionWidth, compositionHeight) = CompositionSize(style, shot.Width, shot.Height);
        var pad = (float)(shot.Width * style.Padding / 100);
        // Disposal restores the caller's clip and transform after the scaling below.
        using var restore = new SKAutoCanvasRestore(canvas, true);
        canvas.ClipRect(frame);
        canvas.Translate(frame.Left, frame.Top);
        // Maps composition units onto the frame, so all later drawing can use unscaled composition
        // coordinates.
        canvas.Scale((float)(frame.Width / compositionWidth), (float)(frame.Height / compositionHeight));
        frame = new SKRect(0, 0, (float)compositionWidth, (float)compositionHeight);

        DrawBackground(canvas, frame, style, wallpaper);
        var capture = new SKRect(pad, pad, frame.Right - pad, frame.Bottom - pad);
        // Corners is a percentage of the capture's shorter side.
        var radius = Math.Min(capture.Width, capture.Height) * style.Corners / 100f;
        using var rounded = new SKRoundRect(capture, radius, radius);
        using var paint = new SKPaint { IsAntialias = true, FilterQuality = SKFilterQuality.High };

        void DrawScreenshot()
        {
            canvas.Save();
            canvas.ClipRoundRect(rounded, SKClipOperation.Intersect, true);
            canvas.DrawBitmap(shot, capture, paint);
            canvas.Restore();
        }

        if (style.Shadow > 0)
        {
            // Blur is 4.5% of the capture's shorter side; the shadow sits blur/2 lower with sigma
            // blur/2, and alpha tops out at 140 when Shadow is 100.
            var blur = Math.Min(capture.Width, capture.Height) * 0.045f;
            using var filter = SKImageFilter.CreateDropShadow(0, blur / 2, blur / 2, blur / 2,
                SKColors.Black.WithAlpha((byte)Math.Round(140.25 * style.Shadow / 100)));
            using var layer = new SKPaint { ImageFilter = filter };
            // The layer applies the shadow to the already clipped screenshot, so the shadow
            // follows the rounded corners.
            canvas.SaveLayer(layer);
            DrawScreenshot();
            canvas.Restore();
        }
        else
            DrawScreenshot();
    }

    private static void DrawBackground(SKCanvas canvas, SKRect frame, ScreenshotReplyStyle style, SKBitmap? wallpaper)
    {
        // Wallpaper takes precedence over a gradient, and a gradient over a solid colour.
        if (wallpaper is not null)
        {
            // Scale to cover the whole rectangle, centred.
            var scale = Math.Max(frame.Width / wallpaper.Width, frame.Height / wallpaper.Height);
            var width = wallpaper.Width * scale;
            var height = wallpaper.Height * scale;
            // E.g. a 1920×1080 wallpaper on a 1200×700 frame scales by 0.648 to about 1244×700,
            // with left at about -22.
            var left = (frame.Width - width) / 2;
            var top = (frame.Height - height) / 2;
            using var paint = new SKPaint { FilterQuality = SKFilterQuality.High };
            canvas.DrawBitmap(wallpaper, new SKRect(left, top, left + width, top + height), paint);
        }
        else if (style.Gradient is { } gradient)
        {
            // A diagonal from top-left to bottom-right; null positions spread the colours evenly.
            using var shader = SKShader.CreateLinearGradient(
                SKPoint.Empty, new SKPoint(frame.Width, frame.Height),
                ScreenshotReplyStyle.GradientColors(gradient)
                    .Select(Opaque).ToArray(), null, SKShaderTileMode.Clamp);
            using var paint = new SKPaint { Shader = shader };
            canvas.DrawRect(frame, paint);
        }
        else if (style.Color is { } color)
        {
            using var paint = new SKPaint { Color = Opaque(color) };
            canvas.DrawRect(frame, paint);
        }
    }

    /// <summary>
    /// Forces full alpha onto a 24-bit colour, e.g. 0x336699 becomes 0xFF336699; any alpha bits
    /// already in the value are overwritten.
    /// </summary>
    private static SKColor Opaque(uint hex) => new(0xFF000000u | hex);

    internal static async Task<SKBitmap?> LoadBackgroundAsync(
        string? directory, Guid? id, CancellationToken token,
        Func<string, CancellationToken, Task<FileStream>>? openSource = null)
    {
        // A style without a background image id loads nothing.
        if (id is not { } imageId)
            return null;
        var path = Path.Combine(directory!, ScreenshotReplyStyle.BackgroundFileName(imageId));

        // When a custom opener is supplied, the file-system checks below are skipped and only the
        // stream checks apply.
        if (openSource is not null)
        {
            await using (var stream = await openSource(path, token).ConfigureAwait(false))
                return await LoadBackgroundAsync(stream, token).ConfigureAwait(false);
        }

        var info = new FileInfo(path);
        // Missing, empty or over-16 MiB files, links, and reparse points on the file or its
        // directory all yield null rather than an exception.
        if (!info.Exists || info.Length <= 0 || info.Length > 16 * 1024 * 1024 ||
            info.LinkTarget is not null || info.Attributes.HasFlag(FileAttributes.ReparsePoint) ||
            info.Directory?.Attributes.HasFlag(FileAttributes.ReparsePoint) == true)
            return null;

        await using (var fileStream = info.Open(FileMode.Open, FileAccess.Read, FileShare.Read))
            return await LoadBackgroundAsync(fileStream, token).ConfigureAwait(false);
    }

    // Checks the declared PNG dimensions before decoding so an oversized canvas is
    // rejected without allocating its pixels.
    internal static async Task<SKBitmap?> LoadBackgroundAsync(Stream stream, CancellationToken token)
    {
        var length = stream.Length;
        if (length is <= 0 or > 16 * 1024 * 1024)
            return null;
        // Reads the whole stream into memory so the dimension check and decoding use the same
        // bytes.
        var bytes = new byte[(int)stream.Length];
        await stream.ReadExactlyAsync(bytes, token).ConfigureAwait(false);
        // Images wider or taller than 1920 pixels, or whose dimensions cannot be read, are
        // refused.
        if (!BrandLogoPng.TryReadDimensions(bytes, out var width, out var height) ||
            width > 1920 || height > 1920)
            return null;
        // An undecodable image also yields null here.
        return SKBitmap.Decode(bytes);
    }
}
