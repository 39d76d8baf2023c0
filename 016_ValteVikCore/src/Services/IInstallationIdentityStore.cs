/*
 * Returns the installation identity, creating one when none exists yet.
 */
using ValteVik.Core.Models;

namespace ValteVik.Core.Services;

public interface IInstallationIdentityStore
{
    Task<InstallationIdentity> GetOrCreateAsync(
        CancellationToken cancellationToken = default);
}
