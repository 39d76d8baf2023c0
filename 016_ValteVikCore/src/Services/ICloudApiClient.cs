/*
 * Cloud calls that register an installation and publish, update or unpublish a guide package.
 * Every call carries the InstallationIdentity.
 */
using ValteVik.Core.Models;

namespace ValteVik.Core.Services;

public interface ICloudApiClient
{
    Task RegisterInstallationAsync(
        InstallationIdentity identity,
        CancellationToken cancellationToken = default);

    Task<CloudPublishResult> PublishAsync(
        InstallationIdentity identity,
        GuidePublishPackage package,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Updating and unpublishing refer to an existing share by its shareId; publishing takes no
    /// shareId.
    /// </summary>
    Task<CloudPublishResult> UpdateAsync(
        InstallationIdentity identity,
        string shareId,
        GuidePublishPackage package,
        CancellationToken cancellationToken = default);

    Task UnpublishAsync(
        InstallationIdentity identity,
        string shareId,
        CancellationToken cancellationToken = default);
}
