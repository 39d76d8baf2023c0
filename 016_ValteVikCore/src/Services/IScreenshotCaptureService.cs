/*
 * Captures a screenshot for a click position to an output path and returns its metadata.
 */
using ValteVik.Core.Models;

namespace ValteVik.Core.Services;

public interface IScreenshotCaptureService
{
    Task<ScreenshotMetadata> CaptureAsync(
        ScreenPoint clickPosition,
        string outputPath,
        CancellationToken cancellationToken = default);
}
