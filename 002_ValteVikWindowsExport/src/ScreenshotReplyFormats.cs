/*
 * Extension helpers give each reply format its title, paid-access rule and file extension, and
 * WriteAsync encodes an SKBitmap to a staging path. PNG and JPEG are encoded into memory and
 * written with File.WriteAllBytesAsync, TIFF goes to a caller-supplied encoder, and PDF is drawn
 * into a one-page SkiaSharp document. Cancellation is checked before and after the write.
 */
using System.IO;

namespace ValteVik.Windows.Export;

/// Prices and renders replies without changing ordinary PNG copy-save.
public static class ScreenshotReplyFormats
{
    /// <summary>
    /// For example, Jpeg gives "JPEG" and Png gives "PNG".
    /// </summary>
    public static string Title(this ScreenshotReplyFormat format) =>
        format.ToString().ToUpperInvariant();

    /// <summary>
    /// Only PNG with at most one screenshot is free: Png with 1 gives false, Png with 2 gives true,
    /// and Jpeg with 1 gives true.
    /// </summary>
    public static bool RequiresPaidAccess(this ScreenshotReplyFormat format, int screenshotCount) =>
        format != ScreenshotReplyFormat.Png || screenshotCount > 1;

    public static string FileExtension(this ScreenshotReplyFormat format) => format switch
    {
        ScreenshotReplyFormat.Png => ".png",
        ScreenshotReplyFormat.Jpeg => ".jpg",
        ScreenshotReplyFormat.Tiff => ".tiff",
        ScreenshotReplyFormat.Pdf => ".pdf",
        _ => throw new ArgumentOutOfRangeException(nameof(format)),
    };

    internal static async Task WriteAsync(
        ScreenshotReplyFormat format,
        SkiaSharp.SKBitmap image,
        string staging,
        Func<SkiaSharp.SKBitmap, string, CancellationToken, Task>? writeTiff,
        CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        switch (format)
        {
            case ScreenshotReplyFormat.Png:
                await File.WriteAllBytesAsync(staging, EncodeImage(
                    image,
                    SkiaSharp.SKEncodedImageFormat.Png,
                    quality: 100), token).ConfigureAwait(false);
                break;
            case ScreenshotReplyFormat.Jpeg:
                {
                    // JPEG has no alpha channel, so the image is drawn over an opaque white bitmap
                    // and transparent areas come out white.
                    using var flattened = new SkiaSharp.SKBitmap(
                        image.Width,
                        image.Height,
                        isOpaque: true);
                    using var canvas = new SkiaSharp.SKCanvas(flattened);
                    canvas.Clear(SkiaSharp.SKColors.White);
                    canvas.DrawBitmap(image, 0, 0);
                    // Flushed so all drawing is complete before the bitmap is encoded.
                    canvas.Flush();
                    await File.WriteAllBytesAsync(staging, EncodeImage(
                        flattened,
                        SkiaSharp.SKEncodedImageFormat.Jpeg,
                        quality: 92), token).ConfigureAwait(false);
                    break;
                }
            case ScreenshotReplyFormat.Tiff:
                if (writeTiff is null)
                {
                    throw new InvalidDataException("The Windows TIFF encoder is unavailable.");
                }
                await writeTiff(image, staging, token).ConfigureAwait(false);
                break;
            case ScreenshotReplyFormat.Pdf:
                // Runs synchronously, so the token is not observed while the PDF is written.
                WritePdf(staging, image);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(format));
        }
        token.ThrowIfCancellationRequested();
    }

    internal static byte[] EncodeImage(
        SkiaSharp.SKBitmap image,
        SkiaSharp.SKEncodedImageFormat format,
        int quality)
    {
        // Encode yields null when encoding fails, which is turned into InvalidDataException here.
        using var data = image.Encode(format, quality) ??
            throw new InvalidDataException("Unable to encode the screenshot reply.");
        return data.ToArray();
    }

    private static void WritePdf(string path, SkiaSharp.SKBitmap image)
    {
        // Caps the longer side at 14,400 points and never enlarges: 20,000×5,000 gives scale 0.72
        // and a 14,400×3,600 page, while 3,000×2,000 gives scale 1.
        var scale = Math.Min(1, 14_400f / Math.Max(image.Width, image.Height));
        var width = image.Width * scale;
        var height = image.Height * scale;
        // CreateNew throws if the staging file already exists, unlike the File.WriteAllBytesAsync
        // branches, which overwrite it.
        using var stream = File.Open(path, FileMode.CreateNew, FileAccess.Write, FileShare.None);
        using var document = SkiaSharp.SKDocument.CreatePdf(stream) ??
            throw new IOException("Unable to create the screenshot reply PDF.");
        using (var canvas = document.BeginPage(width, height))
        {
            // The bitmap is stretched into the scaled page rectangle.
            canvas.DrawBitmap(image, new SkiaSharp.SKRect(0, 0, width, height));
        }
        document.EndPage();
        // Close finishes the PDF before the stream is disposed.
        document.Close();
    }
}
