/*
 * Holds one finished capture session's id, start and stop times, directory and captured steps.
 */
namespace ValteVik.Core.Models;

public sealed record CaptureSessionResult(
    Guid Id,
    DateTimeOffset StartedAt,
    DateTimeOffset StoppedAt,
    string SessionDirectory,
    IReadOnlyList<CapturedStep> Steps);
