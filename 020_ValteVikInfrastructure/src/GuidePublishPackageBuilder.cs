/*
 * Turns a guide document into a publish package and keeps a per-installation cloud identity.
 * BuildAsync walks the steps in Position order. Each step with a screenshot is cropped, capped in
 * size, PNG-encoded and named by its SHA-256, and marker coordinates are re-expressed inside the
 * crop. ComputeRevision hashes the guide's text, status, marker scale, step fields, crops and
 * screenshot bytes into a revision string. InstallationIdentityStore reads the stored identity, or
 * on first use creates one and writes it through WindowsDataProtection.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ValteVik.Core.Models;
using ValteVik.Core.Services;

namespace ValteVik.Infrastructure;

public sealed class GuidePublishPackageBuilder : IGuidePublishPackageBuilder
{
    /// <summary>
    /// Longest side in pixels allowed for a published image; larger crops are scaled down to fit.
    /// </summary>
    private const int MaxDimension = 2400;
    private readonly MarkerRenderSettings _markerSettings;

    public GuidePublishPackageBuilder(MarkerRenderSettings? markerSettings = null)
    {
        _markerSettings = markerSettings ?? new MarkerRenderSettings();
    }

    /// <summary>
    /// Uses the configured marker scale, so the same guide gives a different revision under a
    /// different scale.
    /// </summary>
    public string ComputeLocalRevision(GuideDocument guide) => ComputeRevision(guide, _markerSettings.Scale);

    public async Task<GuidePublishPackage> BuildAsync(
        GuideDocument guide,
        int expectedCloudRevision,
        IProgress<PublishProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        // Keyed by content hash, so steps with identical rendered pixels share one asset.
        var assets = new Dictionary<string, GuidePublishAsset>(StringComparer.Ordinal);
        var steps = new List<GuidePublishStep>(guide.Steps.Count);
        var ordered = guide.Steps.OrderBy(static step => step.Position).ToArray();

        // Published step numbers are 1-based and consecutive, whatever gaps exist in the Position
        // values.
        for (var index = 0; index < ordered.Length; index++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var step = ordered[index];
            string? assetName = null;
            if (step.IsEffectiveScreenshotAvailable)
            {
                // Decoding and encoding run off the caller's thread. The token only stops a render
                // that has not started; the per-step check above handles cancellation between
                // steps.
                var png = await Task.Run(() => RenderVisiblePng(step), cancellationToken);
                // A null result means the image could not be read or rendered, and the step is
                // published with no asset.
                if (png is not null)
                {
                    assetName = Convert.ToHexString(SHA256.HashData(png)).ToLowerInvariant() + ".png";
                    assets.TryAdd(assetName, new GuidePublishAsset(assetName, "image/png", png));
                }
            }

            var crop = step.EffectiveCrop;
            // Maps the marker into crop-relative 0..1 space. For example, crop X 0.25 and Width
            // 0.5 with MarkerX 0.5 gives (0.5 - 0.25) / 0.5 = 0.5.
            var markerX = Math.Clamp((step.MarkerX - crop.X) / crop.Width, 0, 1);
            var markerY = Math.Clamp((step.MarkerY - crop.Y) / crop.Height, 0, 1);
            // Clamping alone would pin an outside marker to an edge, so visibility also requires
            // the marker to lie within the crop, bounds inclusive.
            var markerVisible = step.MarkerVisible
                && step.MarkerX >= crop.X && step.MarkerX <= crop.X + crop.Width
                && step.MarkerY >= crop.Y && step.MarkerY <= crop.Y + crop.Height;
            steps.Add(new GuidePublishStep(index + 1, step.Title, step.Description, assetName, markerX, markerY, markerVisible, _markerSettings.Scale));
            progress?.Report(new PublishProgress(index + 1, ordered.Length, "Preparing images"));
        }

        return new GuidePublishPackage(
            guide.Id,
            guide.Title,
            guide.Description,
            guide.UpdatedAtUtc,
            ComputeLocalRevision(guide),
            expectedCloudRevision,
            steps,
            assets.Values.ToArray());
    }

    public static string ComputeRevision(GuideDocument guide, double markerScale = 1)
    {
        using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        Append(hash, guide.Title);
        Append(hash, guide.Description);
        Append(hash, ((int)guide.Status).ToString(CultureInfo.InvariantCulture));
        // The "R" format with the invariant culture gives a stable, round-trippable text for each
        // double, independent of locale.
        Append(hash, markerScale.ToString("R", CultureInfo.InvariantCulture));
        foreach (var step in guide.Steps.OrderBy(static step => step.Position))
        {
            Append(hash, step.Position.ToString(CultureInfo.InvariantCulture));
            Append(hash, step.Title);
            Append(hash, step.Description);
            Append(hash, step.MarkerX.ToString("R", CultureInfo.InvariantCulture));
            Append(hash, step.MarkerY.ToString("R", CultureInfo.InvariantCulture));
            Append(hash, step.MarkerVisible.ToString(CultureInfo.InvariantCulture));
            var crop = step.EffectiveCrop;
            Append(hash, string.Join(',',
                crop.X.ToString("R", CultureInfo.InvariantCulture),
                crop.Y.ToString("R", CultureInfo.InvariantCulture),
                crop.Width.ToString("R", CultureInfo.InvariantCulture),
                crop.Height.ToString("R", CultureInfo.InvariantCulture)));
            // Screenshot bytes are appended raw, so editing the image file changes the revision. A
            // missing file contributes nothing.
            if (step.EffectiveScreenshotPath is { } path && File.Exists(path))
            {
                using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                var buffer = new byte[81920];
                int read;
                while ((read = stream.Read(buffer)) > 0) hash.AppendData(buffer, 0, read);
            }
        }

        return Convert.ToHexString(hash.GetHashAndReset()).ToLowerInvariant();
    }

    /// <summary>
    /// The trailing NUL separates fields, so "ab" + "c" and "a" + "bc" hash differently.
    /// </summary>
    private static void Append(IncrementalHash hash, string value) => hash.AppendData(Encoding.UTF8.GetBytes(value + "\0"));

    private static byte[]? RenderVisiblePng(GuideStepDocument step)
    {
        try
        {
            using var stream = new FileStream(step.EffectiveScreenshotPath!, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            // OnLoad decodes the whole image before the stream is disposed at the end of this
            // scope.
            var frame = BitmapFrame.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            var crop = step.EffectiveCrop;
            // Crop values are fractions of the image size. Clamping keeps the rectangle inside the
            // bitmap with at least 1 pixel per side. For a 1000-px-wide image, X 0.9 with Width
            // 0.3 gives x 900 and width 300, clamped to 100.
            var x = Math.Clamp((int)Math.Round(crop.X * frame.PixelWidth), 0, frame.PixelWidth - 1);
            var y = Math.Clamp((int)Math.Round(crop.Y * frame.PixelHeight), 0, frame.PixelHeight - 1);
            var width = Math.Clamp((int)Math.Round(crop.Width * frame.PixelWidth), 1, frame.PixelWidth - x);
            var height = Math.Clamp((int)Math.Round(crop.Height * frame.PixelHeight), 1, frame.PixelHeight - y);
            BitmapSource source = new CroppedBitmap(frame, new Int32Rect(x, y, width, height));
            // For example, a 4800 × 3000 crop gets scale 2400 / 4800 = 0.5. Crops at or under 2400
            // px are left unscaled.
            var scale = Math.Min(1, MaxDimension / (double)Math.Max(width, height));
            if (scale < 1) source = new TransformedBitmap(source, new ScaleTransform(scale, scale));
            using var output = new MemoryStream();
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(source));
            encoder.Save(output);
            return output.ToArray();
        }
        catch (Exception exception) when (exception is IOException or NotSupportedException or ArgumentException or InvalidOperationException)
        {
            return null;
        }
    }
}

/// <summary>
/// Persists a random installation id and 32-byte base64 secret as JSON under local application
/// data.
/// </summary>
public sealed class InstallationIdentityStore : IInstallationIdentityStore
{
    private readonly string _path = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "ValteVik",
        "cloud-identity.dat");

    public async Task<InstallationIdentity> GetOrCreateAsync(CancellationToken cancellationToken = default)
    {
        // When the file exists, it is unprotected and deserialized. A JSON null throws
        // InvalidDataException rather than creating a new identity.
        if (File.Exists(_path))
        {
            var protectedBytes = await File.ReadAllBytesAsync(_path, cancellationToken);
            return System.Text.Json.JsonSerializer.Deserialize<InstallationIdentity>(Encoding.UTF8.GetString(WindowsDataProtection.Unprotect(protectedBytes)))
                ?? throw new InvalidDataException("Cloud identity is invalid.");
        }

        var identity = new InstallationIdentity(Guid.NewGuid(), Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)));
        // Creates the ValteVik folder on first run, so the write below has a directory to go into.
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        var protectedData = WindowsDataProtection.Protect(Encoding.UTF8.GetBytes(System.Text.Json.JsonSerializer.Serialize(identity)));
        await File.WriteAllBytesAsync(_path, protectedData, cancellationToken);
        return identity;
    }
}
