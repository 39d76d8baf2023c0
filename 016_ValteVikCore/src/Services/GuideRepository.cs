/*
 * Declares the guide storage contracts. IGuideSummarySource only returns recent summaries.
 * IGuideRepository extends it with querying, loading, saving, duplicating, deleting and counting
 * guides. Consumers that only need recent guides can depend on the narrow interface alone.
 */
using ValteVik.Core.Models;

namespace ValteVik.Core.Services;

public interface IGuideSummarySource
{
    Task<IReadOnlyList<GuideSummary>> GetRecentAsync(
        int count,
        CancellationToken cancellationToken = default);
}

public interface IGuideRepository : IGuideSummarySource
{
    Task<IReadOnlyList<GuideSummary>> QueryAsync(
        GuideQuery query,
        CancellationToken cancellationToken = default);

    Task<GuideDocument> GetAsync(
        Guid guideId,
        CancellationToken cancellationToken = default);

    Task SaveAsync(
        GuideDocument guide,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the new copy as a full GuideDocument, not just its id.
    /// </summary>
    Task<GuideDocument> DuplicateAsync(
        Guid guideId,
        CancellationToken cancellationToken = default);

    Task DeleteAsync(
        Guid guideId,
        CancellationToken cancellationToken = default);

    Task<int> GetCountAsync(CancellationToken cancellationToken = default);
}
