/*
 * Builds a redacted PNG of one uploaded capture step for cloud use, or returns null when the step
 * cannot be shown. LoadAsync checks the step against session.json on disk and reads the screenshot
 * from the project's images folder. It asks the injected scan for regions to hide and adds the
 * step's rectangle annotations as solid masks. Render decodes the image and paints those masks,
 * and Encode shrinks the result until it fits the size cap. A file fingerprint and the manifest
 * check are captured in a closure, so the sample can confirm both again before it is sent.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using SkiaSharp;
using ValteVik.Contracts;
using ValteVik.Intelligence;
using ValteVik.Windows.Project;

namespace ValteVik.Windows.Export;

/// <summary>Reads immutable privacy-redacted snapshots for explicitly uploaded project steps.</summary>
public sealed class ProjectCloudVisualAssets
{
    /// <summary>
    /// Scan callback: it receives the session's source language and the raw PNG bytes and returns
    /// logical regions that Render masks before the user rectangles.
    /// </summary>
    private readonly Func<string, byte[], CancellationToken, Task<IReadOnlyList<LogicalRect>>> _scan;
    /// <summary>
    /// Screenshots outside the range of 33 bytes to 64 MiB are skipped with null rather than read.
    /// </summary>
    private const int MaximumSourceBytes = 64 * 1024 * 1024;
    /// <summary>
    /// A manifest larger than 32 MiB makes ManifestMatchesAsync report a mismatch instead of
    /// reading it.
    /// </summary>
    private const int MaximumManifestBytes = 32 * 1024 * 1024;
    private readonly string _directory;

    public ProjectCloudVisualAssets(string projectDirectory, Func<string, byte[], CancellationToken, Task<IReadOnlyList<LogicalRect>>> scan)
    {
        _scan = scan;
        _directory = Path.GetFullPath(projectDirectory);
    }

    /// <summary>
    /// Returns null for each expected reason the step cannot be shown: a stale manifest, a bad
    /// name, the size, the dimensions, an empty mask, a changed file or a failed decode. Unexpected
    /// IO, access, state or argument errors surface wrapped in IOException, and cancellation is not
    /// caught.
    /// </summary>
    public async Task<CloudVisualSample?> LoadAsync(SessionManifest source, CaptureStep step, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        // The step must still exist unchanged in session.json before any image is touched.
        if (!await ManifestMatchesAsync(source, step, token).ConfigureAwait(false)) return null;
        // Only a bare .png basename without separators, a colon or NUL is accepted, so the
        // combined path stays directly inside the images folder.
        if (step.ScreenshotFile is not { } file || !IsScreenshotBasename(file)) return null;
        string path = Path.Combine(_directory, "images", file);
        try
        {
            await using var input = new FileStream(
                path,
                FileMode.Open,
                FileAccess.Read,
                FileShare.Read,
                65_536,
                FileOptions.Asynchronous | FileOptions.SequentialScan);
            // The version read after opening becomes the fingerprint's baseline; an unreadable
            // status is an error, not a skip.
            ProjectMediaVersion version = ProjectMediaVersion.Read(path) ??
                throw new IOException("Could not read the screenshot file status.");
            // The PNG header size drives the render buffer; the codec in Render must agree with it.
            byte[] header = new byte[33];
            // The lower bound is the header length read below; the upper bound rejects oversized
            // files before anything is buffered.
            if (input.Length is < 33 or > MaximumSourceBytes) return null;
            await input.ReadExactlyAsync(header, token).ConfigureAwait(false);
            // Caps the image at 33,554,432 pixels; the product is taken in ulong so two large uint
            // dimensions cannot overflow. For example, 8192 × 4096 passes exactly and 8193 × 4096
            // does not.
            if (!BrandLogoPng.TryReadDimensions(header, out uint pngWidth, out uint pngHeight) ||
                (ulong)pngWidth * pngHeight > 33_554_432) return null;
            int width = (int)pngWidth, height = (int)pngHeight;
            // The fingerprint is taken before the full read, so any later change to the file makes
            // the media checks fail.
            ProjectFileFingerprint fingerprint = ProjectFileFingerprint.Capture(path, version);
            byte[] png = File.ReadAllBytes(path);
            LogicalRect[] redact = (await _scan(source.SourceLanguage, png, token).ConfigureAwait(false)).ToArray();
            LogicalRect[] obscure = RedactionGeometry(step).Select(NormalizedBounds).ToArray();
            // A user rectangle that is degenerate or lies wholly outside the image would mask
            // nothing, so the whole sample is dropped rather than sent partly unmasked.
            if (obscure.Any(region => PixelBounds(region, width, height).IsEmpty)) return null;
            // The media check runs only when the manifest still matches, and both must pass.
            Func<CancellationToken, Task<bool>> isCurrent = async cancellation =>
                await ManifestMatchesAsync(source, step, cancellation).ConfigureAwait(false) &&
                await MediaMatchesAsync(path, fingerprint, cancellation).ConfigureAwait(false);
            // Confirms the media and the manifest again after the scan and before rendering; a
            // change in between yields null.
            if (!MediaMatches(path, fingerprint) || !await isCurrent(token).ConfigureAwait(false))
                return null;
            // Render returns null when the codec disagrees with the header, when a user rectangle
            // has no pixels, or when no encoding fits.
            byte[]? redacted = Render(png, width, height, redact, obscure, token);
            // The sample rechecks the manifest and the media before it is sent.
            return redacted is null ? null : new CloudVisualSample(redacted, isCurrent) { IsMediaCurrent = () => MediaMatches(path, fingerprint) };
        }
        catch (FileNotFoundException) { return null; }
        catch (DirectoryNotFoundException) { return null; }
        catch (PathTooLongException) { return null; }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or InvalidOperationException or ArgumentException) { throw new IOException("Could not read a project screenshot.", exception); }
    }

    /// <summary>
    /// Synchronous check behind IsMediaCurrent: the project folder must not be a reparse point, and
    /// a fresh fingerprint taken at the same version must equal the captured one. IO and access
    /// errors mean the media is not current.
    /// </summary>
    private bool MediaMatches(string path, ProjectFileFingerprint fingerprint)
    {
        try
        {
            // A link could redirect the opened file while command IO still re-resolves the path.
            return !HasLink(_directory) &&
                ProjectFileFingerprint.Capture(path, fingerprint.Version) == fingerprint;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException) { return false; }
    }

    /// <summary>
    /// Async counterpart used by the isCurrent closure; the fingerprint is read first, then the
    /// link check runs, and both must pass.
    /// </summary>
    private async Task<bool> MediaMatchesAsync(string path, ProjectFileFingerprint fingerprint, CancellationToken token)
    {
        try
        {
            ProjectFileFingerprint current = await ProjectFileFingerprint.CaptureAsync(path, fingerprint.Version, token)
                .ConfigureAwait(false);
            return !HasLink(_directory) && current == fingerprint;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException) { return false; }
    }

    /// <summary>
    /// Re-reads session.json and reports whether it has the same session Id and holds a step with
    /// the same Id that compares equal to the given step. A missing file and each listed read or
    /// parse failure return false.
    /// </summary>
    private async Task<bool> ManifestMatchesAsync(SessionManifest source, CaptureStep step, CancellationToken token)
    {
        try
        {
            string path = Path.Combine(_directory, "session.json");
            await using var input = new FileStream(
                path,
                FileMode.Open,
                FileAccess.Read,
                FileShare.Read,
                65_536,
                FileOptions.Asynchronous | FileOptions.SequentialScan);
            if (input.Length > MaximumManifestBytes) return false;
            using var reader = new StreamReader(input);
            SessionManifest? current = ManifestJson.Read(await reader.ReadToEndAsync(token).ConfigureAwait(false));
            // A null parse, a different session, or a missing or altered step all count as stale.
            return current is not null &&
                current.Id == source.Id &&
                current.Steps.FirstOrDefault(candidate => candidate.Id == step.Id) == step;
        }
        catch (FileNotFoundException) { return false; }
        catch (DirectoryNotFoundException) { return false; }
        catch (PathTooLongException) { return false; }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or InvalidDataException or System.Text.Json.JsonException or InvalidTimeZoneException or ArgumentException or ObjectDisposedException) { return false; }
    }

    /// <summary>
    /// Only rectangle annotations become masks; annotations of other kinds are ignored here.
    /// </summary>
    private static IEnumerable<(LogicalPoint, LogicalPoint)> RedactionGeometry(CaptureStep step) =>
        step.Annotations.Where(annotation => annotation.Kind == AnnotationKind.Rectangle)
            .Select(annotation => (annotation.Start, annotation.End));

    /// <summary>
    /// Turns two corners given in any order into an origin and a size. For example, Start (50, 80)
    /// and End (10, 20) give X 10, Y 20, Width 40 and Height 60.
    /// </summary>
    private static LogicalRect NormalizedBounds((LogicalPoint, LogicalPoint) points) => new(
        Math.Min(points.Item1.X, points.Item2.X),
        Math.Min(points.Item1.Y, points.Item2.Y),
        Math.Abs(points.Item1.X - points.Item2.X),
        Math.Abs(points.Item1.Y - points.Item2.Y));

    private static bool IsScreenshotBasename(string filename) =>
        filename == Path.GetFileName(filename) && filename.IndexOfAny(['/', '\\', ':', '\0']) < 0 &&
        Path.GetExtension(filename).Equals(".png", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Checks only the given path itself, not its parents or the files inside it.
    /// </summary>
    private static bool HasLink(string path) =>
        File.GetAttributes(path).HasFlag(FileAttributes.ReparsePoint);

    /// <summary>
    /// Converts a logical rectangle to a pixel rectangle clamped to the image. It returns Empty for
    /// non-finite values, a non-positive size, or no overlap with the image.
    /// </summary>
    private static SKRect PixelBounds(LogicalRect region, int width, int height)
    {
        double right = region.X + region.Width, bottom = region.Y + region.Height;
        if (!double.IsFinite(region.X) || !double.IsFinite(region.Y) || !double.IsFinite(right) ||
            !double.IsFinite(bottom) || region.Width <= 0 || region.Height <= 0)
            return SKRect.Empty;
        // Round outward so every fractional masked edge remains covered after conversion.
        SKRect pixels = new(
            (float)Math.Clamp(Math.Floor(region.X), 0, width),
            (float)Math.Clamp(Math.Floor(region.Y), 0, height),
            (float)Math.Clamp(Math.Ceiling(right), 0, width),
            (float)Math.Clamp(Math.Ceiling(bottom), 0, height));
        // For example, X 10.4 and Width 20.2 on a 25-pixel-wide image give left 10 and right
        // min(31, 25) = 25. A region at X -50 with Width 10 clamps to 0..0 and becomes Empty.
        return pixels.Width > 0 && pixels.Height > 0 ? pixels : SKRect.Empty;
    }

    /// <summary>
    /// Decodes the PNG, paints the scan regions and then the user rectangles over it, and encodes
    /// the result.
    /// </summary>
    private static byte[]? Render(byte[] png, int width, int height, IEnumerable<LogicalRect> redact, IEnumerable<LogicalRect> obscure, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        using SKData data = SKData.CreateCopy(png);
        using SKCodec? codec = SKCodec.Create(data);
        // The decoded size must equal the header size, because the bitmap is allocated from the
        // header values.
        if (codec is null || codec.EncodedFormat != SKEncodedImageFormat.Png ||
            codec.Info.Width != width || codec.Info.Height != height) return null;
        using SKColorSpace? colorSpace = SKColorSpace.CreateSrgb();
        SKImageInfo info = new(width, height, SKColorType.Bgra8888, SKAlphaType.Premul, colorSpace);
        using SKBitmap bitmap = new(info);
        // Decode directly to the fixed wire format and matching byte order.
        if (codec.GetPixels(info, bitmap.GetPixels()) != SKCodecResult.Success) return null;
        // Opaque dark gray with Src blending and no anti-aliasing replaces the masked pixels
        // outright instead of mixing with them.
        using (SKCanvas canvas = new(bitmap))
        using (SKPaint paint = new() { Color = new SKColor(40, 40, 40), IsAntialias = false, BlendMode = SKBlendMode.Src })
        {
            foreach (LogicalRect region in redact)
            {
                token.ThrowIfCancellationRequested();
                SKRect bounds = PixelBounds(region, width, height);
                // Very small capture-time marks are fully redacted; only larger regions keep pixelation.
                if (Math.Min(bounds.Width, bounds.Height) < 10) canvas.DrawRect(bounds, paint);
                else StepImageRenderer.DrawRedaction(canvas, bitmap, bounds, true, token);
            }
            // User rectangles are always solid fills, drawn after the scan regions.
            foreach (LogicalRect region in obscure)
            {
                token.ThrowIfCancellationRequested();
                SKRect rect = PixelBounds(region, width, height);
                // Repeats the empty check from LoadAsync, because Render takes its regions as
                // given.
                if (rect.IsEmpty) return null;
                canvas.DrawRect(rect, paint);
            }
            canvas.Flush();
        }
        return Encode(bitmap, token);
    }

    /// <summary>
    /// Tries longest sides of 1280, 960 and 640 in turn and returns the first PNG of at most
    /// 2,097,152 bytes, or null when none fits. An image already smaller than a step is encoded at
    /// full size.
    /// </summary>
    private static byte[]? Encode(SKBitmap bitmap, CancellationToken token)
    {
        foreach (int side in new[] { 1280, 960, 640 })
        {
            token.ThrowIfCancellationRequested();
            // For 2560 × 1440 the first pass gives scale 0.5 and a 1280 × 720 image. An 800 × 600
            // image keeps scale 1 for 1280 and 960 and only shrinks to 640 × 480 on the last pass.
            double scale = Math.Min(1, side / (double)Math.Max(bitmap.Width, bitmap.Height));
            using SKBitmap? resized = scale < 1
                ? bitmap.Resize(new SKImageInfo(Math.Max(1, (int)Math.Round(bitmap.Width * scale)),
                    Math.Max(1, (int)Math.Round(bitmap.Height * scale)), bitmap.ColorType, bitmap.AlphaType, bitmap.ColorSpace),
                    SKFilterQuality.High)
                : null;
            // A failed resize ends the search with null instead of falling back to the larger
            // image.
            if (scale < 1 && resized is null) return null;
            using SKData? output = (resized ?? bitmap).Encode(SKEncodedImageFormat.Png, 100);
            // Both the native data size and the copied array must stay below 2,097,153 bytes.
            if (output is { Size: > 0 and < 2_097_153 } && output.ToArray() is { Length: < 2_097_153 } encoded) return encoded;
        }
        return null;
    }
}
