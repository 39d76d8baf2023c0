/*
 * Reads local image files into bounded, optionally downscaled `SoftwareBitmap`s and encodes
 * bitmaps into size-capped byte arrays through the WinRT imaging APIs. Reading checks file size
 * and pixel count before full decoding. Encoding runs entirely in memory before its size is
 * checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;

namespace ValteVik.Windows;

internal static class LocalImageFile
{
    /// <summary>
    /// 64 MiB upper limit on the source file size.
    /// </summary>
    private const ulong MaximumSourceBytes = 64UL * 1024 * 1024;
    /// <summary>
    /// 64 Mi pixels; an 8192 × 8192 image is exactly 67,108,864 pixels and still passes, because
    /// the check uses greater-than.
    /// </summary>
    private const ulong MaximumSourcePixels = 64UL * 1024 * 1024;

    /// <summary>
    /// Gathers extensions from all installed decoders, keeps only those with a leading dot and at
    /// least one character after it, and drops case-insensitive duplicates.
    /// </summary>
    public static IEnumerable<string> FileExtensions() =>
        BitmapDecoder.GetDecoderInformationEnumerator()
            .SelectMany(codec => codec.FileExtensions)
            .Where(extension => extension.StartsWith('.') && extension.Length > 1)
            .Distinct(StringComparer.OrdinalIgnoreCase);

    public static async Task<SoftwareBitmap> ReadBitmapAsync(
        StorageFile source,
        uint maximumSide,
        BitmapAlphaMode alpha,
        CancellationToken cancellationToken)
    {
        using var input = await source.OpenAsync(FileAccessMode.Read)
            .AsTask(cancellationToken)
            .ConfigureAwait(false);
        // Empty files are rejected along with oversized ones.
        if (input.Size > MaximumSourceBytes || input.Size == 0)
        {
            throw new InvalidDataException("The source image size is unsupported.");
        }
        var decoder = await BitmapDecoder.CreateAsync(input).AsTask(cancellationToken)
            .ConfigureAwait(false);
        // The `ulong` product avoids `uint` overflow; for example, 70000 × 70000 would wrap in 32
        // bits and could slip under the limit.
        if (decoder.PixelWidth == 0 || decoder.PixelHeight == 0 ||
            (ulong)decoder.PixelWidth * decoder.PixelHeight > MaximumSourcePixels)
        {
            throw new InvalidDataException("The source image dimensions are unsupported.");
        }
        // Scale is capped at 1, so images are never enlarged. 4000 × 3000 with `maximumSide` 1000
        // gives 0.25, producing 1000 × 750. `Max(1, …)` keeps thin images visible: 10000 × 2 gives
        // a height of 0.2, which rounds to 0 and is raised to 1.
        var scale = Math.Min(1, maximumSide /
            (double)Math.Max(decoder.PixelWidth, decoder.PixelHeight));
        var transform = new BitmapTransform
        {
            ScaledWidth = Math.Max(1, (uint)Math.Round(decoder.PixelWidth * scale)),
            ScaledHeight = Math.Max(1, (uint)Math.Round(decoder.PixelHeight * scale)),
            InterpolationMode = BitmapInterpolationMode.Fant,
        };
        // Produces BGRA8 pixels with EXIF orientation applied and colours converted to sRGB.
        return await decoder.GetSoftwareBitmapAsync(
            BitmapPixelFormat.Bgra8,
            alpha,
            transform,
            ExifOrientationMode.RespectExifOrientation,
            ColorManagementMode.ColorManageToSRgb).AsTask(cancellationToken)
            .ConfigureAwait(false);
    }

    public static async Task<byte[]> EncodeAsync(
        SoftwareBitmap bitmap,
        Guid codec,
        int maximumBytes,
        CancellationToken cancellationToken,
        BitmapPropertySet? properties = null)
    {
        using var output = new InMemoryRandomAccessStream();
        // The overload with encoder options is used only when properties are supplied.
        var encoder = await (properties is null
            ? BitmapEncoder.CreateAsync(codec, output)
            : BitmapEncoder.CreateAsync(codec, output, properties))
            .AsTask(cancellationToken).ConfigureAwait(false);
        encoder.SetSoftwareBitmap(bitmap);
        await encoder.FlushAsync().AsTask(cancellationToken).ConfigureAwait(false);
        // An empty result or one over `maximumBytes` is rejected before any bytes are copied out.
        if (output.Size == 0 || output.Size > (ulong)maximumBytes)
        {
            throw new InvalidDataException("The encoded image exceeds its permitted size.");
        }
        var bytes = new byte[checked((int)output.Size)];
        // Reads from the start of the stream, whatever its current position after flushing.
        using var reader = new DataReader(output.GetInputStreamAt(0));
        // A short read throws instead of returning a partly filled array.
        if (await reader.LoadAsync((uint)bytes.Length).AsTask(cancellationToken)
            .ConfigureAwait(false) != bytes.Length)
        {
            throw new EndOfStreamException("The encoded image could not be read.");
        }
        reader.ReadBytes(bytes);
        return bytes;
    }
}
