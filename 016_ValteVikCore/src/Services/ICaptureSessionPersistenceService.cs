/*
 * Stores a capture session or deletes one by id. PersistAsync returns a CaptureSessionResult,
 * which may differ from the one passed in.
 */
using ValteVik.Core.Models;

namespace ValteVik.Core.Services;

public interface ICaptureSessionPersistenceService
{
    Task<CaptureSessionResult> PersistAsync(
        CaptureSessionResult session,
        CancellationToken cancellationToken = default);

    Task DeleteSessionAsync(
        Guid sessionId,
        CancellationToken cancellationToken = default);
}
