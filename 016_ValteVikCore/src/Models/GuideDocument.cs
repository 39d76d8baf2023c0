/*
 * Immutable records for a guide, its steps with screenshot and marker data, and an export result;
 * each step works out which screenshot and crop to show.
 */
namespace ValteVik.Core.Models;

public sealed record GuideDocument(
    Guid Id,
    string Title,
    string Description,
    GuideStatus Status,
    DateTimeOffset CreatedAtUtc,
    DateTimeOffset UpdatedAtUtc,
    DateTimeOffset? LastOpenedAtUtc,
    Guid? SourceCaptureSessionId,
    IReadOnlyList<GuideStepDocument> Steps);

public sealed record GuideStepDocument(
    Guid Id,
    Guid GuideId,
    int Position,
    string Title,
    string Description,
    Guid? CaptureAssetId,
    string ScreenshotPath,
    string WindowTitle,
    string ProcessName,
    int PixelWidth,
    int PixelHeight,
    double MarkerX,
    double MarkerY,
    bool MarkerVisible,
    bool IsScreenshotAvailable,
    DateTimeOffset CreatedAtUtc,
    DateTimeOffset UpdatedAtUtc,
    string? ReplacementScreenshotPath = null,
    CropRegion? Crop = null)
{
    /// <summary>
    /// A non-null replacement wins even if it is empty, which the availability check then treats as
    /// missing.
    /// </summary>
    public string? EffectiveScreenshotPath => ReplacementScreenshotPath ?? ScreenshotPath;

    /// <summary>
    /// An absent crop falls back to CropRegion.Full, and Normalize runs in both cases.
    /// </summary>
    public CropRegion EffectiveCrop => (Crop ?? CropRegion.Full).Normalize();

    /// <summary>
    /// Checks the disk on every read, so the result can change between calls.
    /// </summary>
    public bool IsEffectiveScreenshotAvailable =>
        !string.IsNullOrWhiteSpace(EffectiveScreenshotPath) && File.Exists(EffectiveScreenshotPath);
}

public sealed record GuideExportResult(
    string OutputPath,
    string Format);
