/*
 * Loads and saves AppPreferences asynchronously; both calls accept an optional cancellation token.
 */
using ValteVik.Core.Models;

namespace ValteVik.Core.Services;

public interface IUserSettingsStore
{
    Task<AppPreferences> LoadAsync(
        CancellationToken cancellationToken = default);

    Task SaveAsync(
        AppPreferences preferences,
        CancellationToken cancellationToken = default);
}
