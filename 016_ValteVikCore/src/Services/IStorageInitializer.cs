/*
 * Single asynchronous entry point for preparing storage, with optional cancellation.
 */
namespace ValteVik.Core.Services;

public interface IStorageInitializer
{
    Task InitializeAsync(CancellationToken cancellationToken = default);
}
