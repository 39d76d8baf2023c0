/*
 * Stores a GuidePublicationState for each guide. GetAsync and DeleteAsync take a guide id, while
 * SaveAsync takes the whole state object.
 */
using ValteVik.Core.Models;

namespace ValteVik.Core.Services;

public interface IGuidePublicationStore
{
    Task<GuidePublicationState> GetAsync(
        Guid guideId,
        CancellationToken cancellationToken = default);

    Task SaveAsync(
        GuidePublicationState state,
        CancellationToken cancellationToken = default);

    Task DeleteAsync(
        Guid guideId,
        CancellationToken cancellationToken = default);
}
