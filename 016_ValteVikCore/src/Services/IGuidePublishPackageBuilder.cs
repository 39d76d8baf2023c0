/*
 * Computes a guide's local revision string and builds a publish package against an expected cloud
 * revision, with optional progress reporting.
 */
using ValteVik.Core.Models;

namespace ValteVik.Core.Services;

public interface IGuidePublishPackageBuilder
{
    string ComputeLocalRevision(GuideDocument guide);

    Task<GuidePublishPackage> BuildAsync(
        GuideDocument guide,
        int expectedCloudRevision,
        IProgress<PublishProgress>? progress = null,
        CancellationToken cancellationToken = default);
}
