/*
 * Runs Windows OCR locally on PNG screenshots and turns the recognized text into rectangles,
 * either for sensitive-content detection or as plain line bounds. Every public path goes through
 * the stream-based ReadLinesAsync. It checks the size and the PNG dimensions from the header,
 * downscales the image to the OCR engine's limit, runs recognition and maps each word box back to
 * the original image size. The engine is chosen once in the constructor. Without an engine,
 * dimensions are still checked but no lines come back, and ScanVisualSampleAsync returns null
 * instead.
 */
using System.IO;
using System.Runtime.ExceptionServices;
using ValteVik.Contracts;
using ValteVik.Intelligence;
using Windows.Graphics.Imaging;
using Windows.Media.Ocr;
using Windows.Storage.Streams;
using WindowsRect = Windows.Foundation.Rect;

namespace ValteVik.Windows.Services;

/// <summary>Recognize visible secure content locally with the user's language.</summary>
public sealed partial class WindowsSensitiveContentScanner
{
    private const int NoPackageIdentity = unchecked((int)0x80073D54);
    /// <summary>
    /// Upper limit of 64 MiB on the source length, checked before any bytes are read.
    /// </summary>
    private const int MaximumSourceBytes = 64 * 1024 * 1024;
    private readonly OcrEngine? _engine;

    public WindowsSensitiveContentScanner(string language) { _engine = SelectEngine(language); }

    public bool CanRecognizeText => _engine is not null;

    public async Task<IReadOnlyList<LogicalRect>> DetectAsync(CaptureStep step, string pngPath, CancellationToken token = default)
    {
        var (width, height, lines) = await ReadLinesAsync(pngPath, token).ConfigureAwait(false);
        // Passes the secure field regions for this step as the last argument; when no engine
        // exists the line list is empty.
        return SensitiveContentDetector.FindRegions(lines, width, height, SensitiveContentDetector.SecureFieldRegions(step));
    }

    public async Task<IReadOnlyList<LogicalRect>?> ScanVisualSampleAsync(
        byte[] png, CancellationToken token = default)
    {
        if (_engine is null) return null;
        using var source = new MemoryStream(png, writable: false);
        var (width, height, lines) = await ReadLinesAsync(source, token).ConfigureAwait(false);
        // A raw sample has no step, so it passes no field regions and asks for a complete scan.
        return SensitiveContentDetector.FindRegions(lines, width, height, null, requireCompleteScan: true);
    }

    public async Task<IReadOnlyList<LogicalRect>> RecognizeTextLineBoundsAsync(string pngPath, CancellationToken token = default)
    {
        var (_, _, lines) = await ReadLinesAsync(pngPath, token).ConfigureAwait(false);
        var bounds = new List<LogicalRect>();
        foreach (var line in lines)
        {
            // Drops zero-sized word boxes so they cannot pull the minimum or maximum edges.
            var words = line.Words.Select(static word => word.Bounds)
                .Where(static word => word.Width > 0 && word.Height > 0).ToArray();
            if (words.Length == 0) continue;
            // Takes the union of the word boxes: words at (10,5,20,8) and (40,6,15,9) give left
            // 10, top 5, width 55-10=45 and height 15-5=10.
            var left = words.Min(static word => word.X);
            var top = words.Min(static word => word.Y);
            bounds.Add(new LogicalRect(left, top,
                words.Max(static word => word.X + word.Width) - left,
                words.Max(static word => word.Y + word.Height) - top));
        }
        return bounds;
    }

    private async Task<(uint Width, uint Height, IReadOnlyList<SensitiveOcrLine> Lines)> ReadLinesAsync(
        string pngPath, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        var fileInfo = new FileInfo(pngPath);
        // Refuses missing files, link targets and reparse points on either the file or its parent
        // directory before anything is opened.
        if (!fileInfo.Exists || fileInfo.LinkTarget is not null ||
            fileInfo.Attributes.HasFlag(FileAttributes.ReparsePoint) ||
            fileInfo.Directory?.Attributes.HasFlag(FileAttributes.ReparsePoint) == true)
        {
            throw new InvalidDataException("The screenshot is unavailable for local recognition.");
        }
        var source = new FileStream(fileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.Read,
            bufferSize: 64 * 1024, FileOptions.Asynchronous | FileOptions.SequentialScan);
        Exception? failure = null;
        (uint Width, uint Height, IReadOnlyList<SensitiveOcrLine> Lines) result = default;
        // The failure is held so the stream is always disposed asynchronously first;
        // ExceptionDispatchInfo then rethrows it with its original stack trace.
        try { result = await ReadLinesAsync(source, token).ConfigureAwait(false); }
        catch (Exception error) { failure = error; }
        await source.DisposeAsync();
        if (failure is not null) ExceptionDispatchInfo.Capture(failure).Throw();
        return result;
    }

    private async Task<(uint Width, uint Height, IReadOnlyList<SensitiveOcrLine> Lines)> ReadLinesAsync(
        Stream source, CancellationToken token)
    {
        var length = source.Length;
        // 33 bytes is the 8-byte PNG signature plus the 25-byte IHDR chunk, the least needed to
        // read dimensions.
        if (length is < 33 or > MaximumSourceBytes)
            throw new InvalidDataException("The screenshot size is unsupported for local recognition.");
        var header = new byte[33];
        await source.ReadExactlyAsync(header, token).ConfigureAwait(false);
        uint width = 0, height = 0;
        // The product is taken in ulong, so a large width times height cannot wrap around uint;
        // the cap is 33,554,432 pixels.
        const uint maximumPixels = 8_192u * 4_096u;
        if (!BrandLogoPng.TryReadDimensions(header, out width, out height) ||
            (ulong)width * height > maximumPixels)
            throw new InvalidDataException("The screenshot dimensions are unsupported for local recognition.");
        if (_engine is null) return (width, height, []);
        // Rewinds because the header read moved the position to 33.
        source.Position = 0;
        using IRandomAccessStream image = source.AsRandomAccessStream();
        BitmapDecoder decoder = await BitmapDecoder.CreateAsync(BitmapDecoder.PngDecoderId, image)
            .AsTask(token).ConfigureAwait(false);
        // The scale never exceeds 1, so small images are never enlarged; larger ones shrink until
        // their longer side fits MaxImageDimension, and each scaled side is at least 1 pixel.
        double scale = Math.Min(1, (double)OcrEngine.MaxImageDimension / Math.Max(width, height));
        var transform = new BitmapTransform
        {
            ScaledWidth = Math.Max(1, (uint)Math.Round(width * scale)),
            ScaledHeight = Math.Max(1, (uint)Math.Round(height * scale)),
            InterpolationMode = BitmapInterpolationMode.Fant
        };
        using SoftwareBitmap decoded = await decoder.GetSoftwareBitmapAsync(
                BitmapPixelFormat.Bgra8, BitmapAlphaMode.Ignore, transform,
                ExifOrientationMode.IgnoreExifOrientation, ColorManagementMode.DoNotColorManage)
            .AsTask(token).ConfigureAwait(false);
        var result = await _engine.RecognizeAsync(decoded).AsTask(token).ConfigureAwait(false);
        // Checks the token again after recognition, since the result may arrive after
        // cancellation.
        token.ThrowIfCancellationRequested();
        uint scanWidth = (uint)decoded.PixelWidth, scanHeight = (uint)decoded.PixelHeight;
        // A null text angle is treated as no rotation.
        double angle = result.TextAngle ?? 0;
        var lines = result.Lines.Select(line => new SensitiveOcrLine(line.Text,
            line.Words.Select(word =>
            {
                WindowsRect rectangle = word.BoundingRect;
                // Word boxes are in scanned-bitmap pixels; the mapping receives the scanned size,
                // the original size and the angle, so callers get coordinates in the original
                // image.
                var mapped = SensitiveContentDetector.MapWordBounds(
                    new LogicalRect(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height),
                    scanWidth, scanHeight, width, height, angle);
                return new SensitiveOcrWord(word.Text, mapped);
            }).ToArray())).ToArray();
        // Returns the original PNG dimensions, not the scaled ones, to match the mapped word
        // bounds.
        return (width, height, lines);
    }
}
