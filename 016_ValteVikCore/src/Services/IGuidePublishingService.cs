/*
 * Top-level publishing contract. It reads a guide's publication state, computes its local
 * revision, and publishes, updates or unpublishes the guide. Publish and update take optional
 * progress and return the resulting GuidePublicationState, while unpublishing needs only the guide
 * id.
 */
using ValteVik.Core.Models;

namespace ValteVik.Core.Services;

public interface IGuidePublishingService
{
    Task<GuidePublicationState> GetStateAsync(
        Guid guideId,
        CancellationToken cancellationToken = default);

    string ComputeLocalRevision(GuideDocument guide);

    Task<GuidePublicationState> PublishAsync(
        GuideDocument guide,
        IProgress<PublishProgress>? progress = null,
        CancellationToken cancellationToken = default);

    Task<GuidePublicationState> UpdateAsync(
        GuideDocument guide,
        IProgress<PublishProgress>? progress = null,
        CancellationToken cancellationToken = default);

    Task UnpublishAsync(
        Guid guideId,
        CancellationToken cancellationToken = default);
}
