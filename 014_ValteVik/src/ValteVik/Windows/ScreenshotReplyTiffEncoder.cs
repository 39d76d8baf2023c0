/*
 * Converts an SKBitmap into unpremultiplied BGRA pixels, creates the destination file and encodes
 * one TIFF frame at 72 DPI with the Windows imaging encoder. Cancellation is checked before any
 * work and passed to encoder creation and the final flush.
 */
using SkiaSharp;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;

namespace ValteVik.Windows;

// Writes a screenshot as an LZW-compressed TIFF through the Windows
// imaging encoder.
internal static class ScreenshotReplyTiffEncoder
{
    public static async Task WriteAsync(
        SKBitmap image,
        string destination,
        CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        // The copy's layout matches the Bgra8 format and Straight alpha given to SetPixelData, and
        // ReadPixels performs the colour and alpha conversion.
        using var pixels = new SKBitmap(new SKImageInfo(
            image.Width, image.Height, SKColorType.Bgra8888, SKAlphaType.Unpremul));
        using var source = image.PeekPixels();
        using var target = pixels.PeekPixels();
        if (!source.ReadPixels(target))
        {
            throw new InvalidDataException("Unable to convert the screenshot pixels for TIFF.");
        }
        // CreateNew throws IOException if the destination already exists, so an existing file is
        // never overwritten.
        await using var file = new FileStream(
            destination, FileMode.CreateNew, FileAccess.ReadWrite,
            FileShare.None, 65536, FileOptions.Asynchronous);
        using var output = file.AsRandomAccessStream();
        var properties = new BitmapPropertySet
        {
            // 4 is WIC's LZW TIFF compression option.
            ["TiffCompressionMethod"] = new BitmapTypedValue(
                (byte)4,
                global::Windows.Foundation.PropertyType.UInt8)
        };
        var encoder = await BitmapEncoder.CreateAsync(
            BitmapEncoder.TiffEncoderId, output, properties).AsTask(token)
            .ConfigureAwait(false);
        encoder.SetPixelData(
            BitmapPixelFormat.Bgra8,
            BitmapAlphaMode.Straight,
            (uint)image.Width,
            (uint)image.Height,
            72,
            72,
            pixels.GetPixelSpan().ToArray());
        await encoder.FlushAsync().AsTask(token).ConfigureAwait(false);
    }
}
