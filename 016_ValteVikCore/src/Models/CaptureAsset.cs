/*
 * Immutable record for one captured screenshot: its image and thumbnail paths, its guide, step and
 * session, the window, process and click details, the pixel size and bounds, and whether the file
 * is on disk.
 */
namespace ValteVik.Core.Models;

public sealed record CaptureAsset(
    Guid Id,
    Guid GuideId,
    Guid GuideStepId,
    Guid SessionId,
    string FilePath,
    string ThumbnailPath,
    DateTimeOffset CapturedAtUtc,
    string GuideTitle,
    int StepNumber,
    string StepTitle,
    string WindowTitle,
    string ProcessName,
    int PixelWidth,
    int PixelHeight,
    int ClickX,
    int ClickY,
    PixelRect CaptureBounds,
    bool IsAvailableOnDisk,
    long FileSizeBytes,
    DateTimeOffset CreatedAtUtc,
    DateTimeOffset UpdatedAtUtc);
