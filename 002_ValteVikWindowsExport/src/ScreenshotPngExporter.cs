/*
 * Turns a stored PNG screenshot into bytes for saving, sharing, editor display, card previews and
 * rotation. The public path-based methods open the file through OpenSource or a caller-supplied
 * opener, then hand the stream to internal overloads. RenderAsync either returns the original
 * bytes untouched or draws the step's edits through StepImageRenderer, and RenderStyledAsync then
 * passes that result through ScreenshotReplyBackdrop. SaveStyledAsync rejects destinations that
 * would overwrite the source or the style's background file, and writes through ExportPublisher.
 */
using ValteVik.Contracts;
using SkiaSharp;
using ValteVik.Windows.Project;

namespace ValteVik.Windows.Export;

public static class ScreenshotPngExporter
{
    /// <summary>
    /// Any crop, frame, click highlight or annotation counts as an edit; RenderAsync uses this to
    /// decide whether the original bytes can be returned unchanged.
    /// </summary>
    public static bool HasVisualEdits(CaptureStep step) => step.CustomCrop is not null || step.IsFramed || step.ShowsClickHighlight || step.Annotations.Count > 0;

    /// <summary>
    /// With no step, RenderAsync returns the original PNG bytes, and the default style is applied
    /// with an empty project directory.
    /// </summary>
    public static Task SaveAsync(string source, string destination, CancellationToken token = default) =>
        SaveAsync(source, destination, null, token);

    public static Task SaveAsync(string source, string destination, CaptureStep? step, CancellationToken token = default) =>
        SaveStyledAsync(source, destination, step, ScreenshotReplyStyle.Default, string.Empty, token);

    public static async Task SaveStyledAsync(string source, string destination, CaptureStep? step, ScreenshotReplyStyle style, string projectDirectory, CancellationToken token = default)
    {
        // Both paths are made absolute so the equality checks below compare the same form of each
        // path, not relative spellings.
        var input = Path.GetFullPath(source);
        var output = Path.GetFullPath(destination);
        // The destination must end in .png and must differ, ignoring case, from the source and
        // from the style's background file in projectDirectory; otherwise the export stops with
        // InvalidDataException.
        if (!string.Equals(Path.GetExtension(output), ".png", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(input, output, StringComparison.OrdinalIgnoreCase) ||
            style.Image is { } background &&
                string.Equals(output, Path.GetFullPath(Path.Combine(projectDirectory, ScreenshotReplyStyle.BackgroundFileName(background))), StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException("Choose a separate PNG destination.");
        // Rendering with forSharing set to true makes annotations that still require privacy
        // review block the save.
        var png = await RenderStyledAsync(input, step, style, projectDirectory, true, token).ConfigureAwait(false);
        await ExportPublisher.PublishFileAsync(
            output,
            (path, cancellation) => File.WriteAllBytesAsync(path, png.Bytes, cancellation),
            static () => { }, token).ConfigureAwait(false);
    }

    public static async Task<ScreenshotPng> RenderStyledAsync(
        string source,
        CaptureStep? step,
        ScreenshotReplyStyle style,
        string projectDirectory,
        bool forSharing,
        CancellationToken token = default,
        int maximumSourcePixel = int.MaxValue,
        Func<string, CancellationToken, Task<FileStream>>? openSource = null)
    {
        // The same opener is forwarded below so the backdrop step receives it too.
        await using var input = await OpenArtworkAsync(source, token, openSource).ConfigureAwait(false);
        return await RenderStyledAsync(input, step, style, projectDirectory, forSharing, token, maximumSourcePixel, openSource).ConfigureAwait(false);
    }

    /// <summary>
    /// The step's edits are rendered first, and the backdrop is applied to that finished image.
    /// </summary>
    internal static async Task<ScreenshotPng> RenderStyledAsync(
        Stream input,
        CaptureStep? step,
        ScreenshotReplyStyle style,
        string projectDirectory,
        bool forSharing,
        CancellationToken token,
        int maximumSourcePixel = int.MaxValue,
        Func<string, CancellationToken, Task<FileStream>>? openSource = null) =>
        await ScreenshotReplyBackdrop.ApplyAsync(
            await RenderAsync(input, step, forSharing, token, maximumSourcePixel).ConfigureAwait(false),
            style, projectDirectory, token, openSource).ConfigureAwait(false);

    /// <summary>
    /// Returns the background's fingerprint alongside the artwork when a background image was
    /// actually used, so the caller can tell which file version it was drawn from.
    /// </summary>
    public static async Task<(ScreenshotPng Artwork, ProjectFileFingerprint? Fingerprint)> RenderEditorArtworkAsync(
        Stream input,
        CaptureStep? step,
        ScreenshotReplyStyle style,
        string directory,
        CancellationToken token,
        int maximumSourcePixel = int.MaxValue)
    {
        // With no background image there is nothing to fingerprint, so the plain styled render is
        // returned with a null fingerprint.
        if (style.Image is not { } background)
            return (await RenderStyledAsync(input, step, style, directory, false, token, maximumSourcePixel).ConfigureAwait(false), null);
        var path = Path.Combine(directory, ScreenshotReplyStyle.BackgroundFileName(background));
        var version = ProjectMediaVersion.Read(path);
        // If the background's version cannot be read, or its length is zero or above 16,777,216
        // bytes, the render still succeeds but without the background image.
        if (version is not { } stable || stable.Length is <= 0 or > 16_777_216)
            return (await RenderStyledAsync(input, step, style with { Image = null }, directory, false, token, maximumSourcePixel).ConfigureAwait(false), null);
        // The fingerprint is taken from the same version that passed the length check above.
        var fingerprint = await ProjectFileFingerprint.CaptureAsync(path, stable, token).ConfigureAwait(false);
        // Background reads in the backdrop step go through OpenVerifiedAsync, tying the drawn file
        // to the fingerprint returned alongside it.
        return (await RenderStyledAsync(input, step, style, directory, false, token, maximumSourcePixel,
            (source, cancellation) => fingerprint.OpenVerifiedAsync(source, cancellation)).ConfigureAwait(false), fingerprint);
    }

    public static byte[] RenderCardPreview(string source, CaptureStep step, int width, int height)
    {
        // OpenSource applies the file and size checks before any decoding.
        using var input = OpenSource(source);
        return RenderCardPreview(input, step, width, height);
    }

    internal static byte[] RenderCardPreview(Stream input, CaptureStep step, int width, int height)
    {
        // The pixel count is multiplied as long so large sizes cannot overflow; 8192×4096 is
        // exactly 33,554,432 and still allowed.
        if (width <= 0 || height <= 0 || (long)width * height > 33_554_432)
            throw new ArgumentOutOfRangeException(nameof(width), "The screenshot preview size is outside the supported range.");
        // The full edited image is rendered with no source size limit before scaling to the card.
        using var bitmap = StepImageRenderer.RenderBitmap(new ExportBlock(step,
            null, AnnotationParser.Parse(step.Annotations, step.Id)), input, int.MaxValue, true);
        // The larger ratio fills the whole card and crops the overflow. Example: a 1000×500 bitmap
        // and a 200×200 card give scale max(0.2, 0.4) = 0.4, so the source rectangle is 500×500 at
        // x = 250, y = 0, the centred square.
        var scale = Math.Max((float)width / bitmap.Width, (float)height / bitmap.Height);
        var source = SKRect.Create((bitmap.Width - width / scale) / 2, (bitmap.Height - height / scale) / 2,
            width / scale, height / scale);
        using var output = new SKBitmap(width, height, false);
        using var canvas = new SKCanvas(output);
        using var paint = new SKPaint { FilterQuality = SKFilterQuality.High };
        // Clearing first keeps any area the bitmap does not cover transparent.
        canvas.Clear(SKColors.Transparent);
        canvas.DrawBitmap(bitmap, source, SKRect.Create(width, height), paint);
        canvas.Flush();
        return ScreenshotReplyFormats.EncodeImage(output, SKEncodedImageFormat.Png, 100);
    }

    /// <summary>
    /// The privacy check runs here, before the file is opened, so a blocked share never reads it.
    /// </summary>
    public static async Task<ScreenshotPng> RenderAsync(
        string source,
        CaptureStep? step,
        bool forSharing,
        CancellationToken token = default,
        int maximumSourcePixel = int.MaxValue,
        Func<string, CancellationToken, Task<FileStream>>? openSource = null)
    {
        token.ThrowIfCancellationRequested();
        if (forSharing && step?.Annotations.Any(annotation => annotation.RequiresPrivacyReview) == true)
            throw new InvalidDataException("Review the screenshot redactions before sharing.");
        await using var input = await OpenArtworkAsync(source, token, openSource).ConfigureAwait(false);
        return await RenderAsync(input, step, forSharing, token, maximumSourcePixel).ConfigureAwait(false);
    }

    internal static async Task<ScreenshotPng> RenderAsync(Stream stream, CaptureStep? step, bool forSharing, CancellationToken token,
        int maximumSourcePixel = int.MaxValue)
    {
        // Repeated here because internal callers reach this overload directly.
        token.ThrowIfCancellationRequested();
        if (forSharing && step?.Annotations.Any(annotation => annotation.RequiresPrivacyReview) == true)
            throw new InvalidDataException("Review the screenshot redactions before sharing.");
        // 33 bytes is the PNG signature plus the full IHDR chunk, the least needed to read
        // dimensions; 96,000,000 bytes is the upper bound.
        if (stream.Length is < 33 or > 96_000_000)
            throw new InvalidDataException("The original screenshot is outside the supported size.");
        var header = new byte[33];
        // ReadDimensions also rejects images above 33,554,432 pixels before any decode.
        await stream.ReadExactlyAsync(header, token).ConfigureAwait(false);
        var size = ReadDimensions(header);
        var source = new LogicalRect(0, 0, size.Width, size.Height);
        // Because && binds tighter than ||, a null step always passes through unchanged; with a
        // step, pass-through needs no edits and a longest side within maximumSourcePixel.
        if (step is null || !HasVisualEdits(step) && Math.Max(size.Width, size.Height) <= maximumSourcePixel)
        {
            // The buffer is sized from the length checked above; if the file shrank,
            // ReadExactlyAsync throws instead of returning partial data.
            var bytes = new byte[stream.Length];
            header.CopyTo(bytes, 0);
            await stream.ReadExactlyAsync(bytes.AsMemory(header.Length), token).ConfigureAwait(false);
            // An extra byte means the file grew after the length was read.
            if (stream.ReadByte() != -1) throw new IOException("The source screenshot changed during export.");
            // Without edits the output and source bounds are both the full image.
            return new(bytes, source, source);
        }
        token.ThrowIfCancellationRequested();
        var block = new ExportBlock(step,
            null, AnnotationParser.Parse(step.Annotations, step.Id));
        // The header was already consumed, so the stream is rewound for the renderer; this
        // requires a seekable stream.
        stream.Position = 0;
        using var bitmap = StepImageRenderer.RenderBitmap(block, stream, maximumSourcePixel, true);
        // The second rectangle is the region of the source kept after the step's crop.
        return new(ScreenshotReplyFormats.EncodeImage(bitmap, SKEncodedImageFormat.Png, 100), source,
            StepImageRenderer.SourceCropBounds(step, size.Width, size.Height));
    }

    public static async Task<(byte[] Bytes, int Width, int Height)> RotateLeftAsync(string source, CancellationToken token)
    {
        // OpenSource runs synchronously and applies the same existence, link and size checks as
        // every other path-based entry.
        await using var input = OpenSource(source);
        return await RotateLeftAsync(input, token).ConfigureAwait(false);
    }

    /// <summary>
    /// Only the 33-byte header is read; the image is never decoded.
    /// </summary>
    internal static async Task<(int Width, int Height)> ReadSourceSizeAsync(string path, CancellationToken token,
        Func<string, CancellationToken, Task<FileStream>>? openSource = null)
    {
        await using var stream = await OpenArtworkAsync(path, token, openSource).ConfigureAwait(false);
        var header = new byte[33];
        await stream.ReadExactlyAsync(header, token).ConfigureAwait(false);
        return ReadDimensions(header);
    }

    /// <summary>
    /// A caller-supplied opener replaces OpenSource entirely, including its checks.
    /// </summary>
    private static Task<FileStream> OpenArtworkAsync(string path, CancellationToken token, Func<string, CancellationToken, Task<FileStream>>? openSource) =>
        openSource is not null ? openSource(path, token) : Task.FromResult(OpenSource(path));

    internal static async Task<(byte[] Bytes, int Width, int Height)> RotateLeftAsync(Stream source, CancellationToken token)
    {
        // A null step makes RenderAsync return the original bytes after its size and dimension
        // checks, so rotation always starts from the unedited image.
        var png = await RenderAsync(source, null, false, token).ConfigureAwait(false);
        // Decoding, drawing and encoding run on the thread pool.
        return await Task.Run(() =>
        {
            using var original = SKBitmap.Decode(png.Bytes) ?? throw new InvalidDataException("The screenshot could not be decoded.");
            using var space = SKColorSpace.CreateSrgb();
            // Width and height are swapped for the quarter turn.
            using var rotated = new SKBitmap(new SKImageInfo(original.Height, original.Width,
                SKColorType.Rgba8888, SKAlphaType.Premul, space));
            using (var canvas = new SKCanvas(rotated))
            {
                canvas.Clear(SKColors.Transparent);
                // Translating by the original width, then rotating by -90 degrees, maps a point
                // (x, y) to (y, W − x). A 1920×1080 source becomes 1080×1920, and its top-right
                // corner lands at the top-left.
                canvas.Translate(0, original.Width);
                canvas.RotateDegrees(-90);
                canvas.DrawBitmap(original, 0, 0);
                canvas.Flush();
                // The last cancellation check happens before the costly encode.
                token.ThrowIfCancellationRequested();
                using var data = rotated.Encode(SKEncodedImageFormat.Png, 100)
                    ?? throw new IOException("The rotated PNG could not be encoded.");
                return (data.ToArray(), rotated.Width, rotated.Height);
            }
        }, token).ConfigureAwait(false);
    }

    /// <summary>
    /// Missing files, reparse points, symbolic links and files inside a reparse-point directory are
    /// all rejected before opening.
    /// </summary>
    internal static FileStream OpenSource(string path)
    {
        var info = new FileInfo(path);
        if (!info.Exists || info.Attributes.HasFlag(FileAttributes.ReparsePoint) ||
            info.LinkTarget is not null || info.Directory?.Attributes.HasFlag(FileAttributes.ReparsePoint) == true)
            throw new InvalidDataException("The original screenshot is unavailable.");
        // FileShare.Read lets other readers open the file, but not writers, while the export reads
        // it.
        var stream = new FileStream(info.FullName, FileMode.Open, FileAccess.Read, FileShare.Read, 65_536,
            FileOptions.SequentialScan | FileOptions.Asynchronous);
        // The stream is disposed before throwing so a rejected file is not left open.
        if (stream.Length is < 33 or > 96_000_000)
        {
            stream.Dispose();
            throw new InvalidDataException("The original screenshot is outside the supported size.");
        }
        return stream;
    }

    internal static (int Width, int Height) ReadDimensions(ReadOnlySpan<byte> png)
    {
        // The product is computed as ulong so large widths and heights cannot overflow before the
        // 33,554,432-pixel limit is applied.
        if (!BrandLogoPng.TryReadDimensions(png, out var width, out var height) ||
            (ulong)width * height > 33_554_432)
            throw new InvalidDataException("The original screenshot is not a supported PNG.");
        return ((int)width, (int)height);
    }
}
