/*
 * Imports an image from a source path for one step of one guide and returns a string.
 */
namespace ValteVik.Core.Services;

public interface IImageAssetService
{
    Task<string> ImportForGuideStepAsync(
        Guid guideId,
        Guid stepId,
        string sourcePath,
        CancellationToken cancellationToken = default);
}
