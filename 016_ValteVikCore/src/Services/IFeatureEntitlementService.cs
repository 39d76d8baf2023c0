/*
 * Answers asynchronously whether a given CloudFeature is enabled.
 */
using ValteVik.Core.Models;

namespace ValteVik.Core.Services;

public interface IFeatureEntitlementService
{
    Task<bool> IsEnabledAsync(
        CloudFeature feature,
        CancellationToken cancellationToken = default);
}
