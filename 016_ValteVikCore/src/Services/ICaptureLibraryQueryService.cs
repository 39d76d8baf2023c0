/*
 * Read-side contract for the capture library. It returns assets that match a CaptureLibraryQuery,
 * a list of guide options and storage statistics, all asynchronously.
 */
using ValteVik.Core.Models;

namespace ValteVik.Core.Services;

public interface ICaptureLibraryQueryService
{
    Task<IReadOnlyList<CaptureAsset>> QueryAsync(
        CaptureLibraryQuery query,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<CaptureGuideOption>> GetGuidesAsync(
        CancellationToken cancellationToken = default);

    Task<CaptureStorageStatistics> GetStatisticsAsync(
        CancellationToken cancellationToken = default);
}
