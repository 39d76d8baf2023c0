/*
 * Copies a share URL asynchronously or opens it; Open returns a bool.
 */
namespace ValteVik.Core.Services;

public interface IShareLinkService
{
    Task CopyAsync(string url, CancellationToken cancellationToken = default);

    bool Open(string url);
}
