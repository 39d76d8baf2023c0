/*
 * Bundles a capture decision's inputs, its accept-or-ignore result, and the event payloads that
 * report a captured step or a capture failure.
 */
namespace ValteVik.Core.Services;

using ValteVik.Core.Models;

public sealed record CaptureDecisionContext(
    RawMouseEvent MouseEvent,
    bool IsPaused,
    bool IsValteVikOwnedWindow,
    long? LastAcceptedTimestamp,
    long StopwatchFrequency,
    TimeSpan DebounceInterval);

public sealed record CaptureDecision(bool IsAccepted, CaptureIgnoreReason IgnoreReason)
{
    /// <summary>
    /// A single shared accepted instance, always paired with the reason None.
    /// </summary>
    public static CaptureDecision Accept { get; } = new(true, CaptureIgnoreReason.None);

    /// <summary>
    /// Ignored decisions always set IsAccepted to false and keep the reason the caller passes in.
    /// </summary>
    public static CaptureDecision Ignore(CaptureIgnoreReason reason) => new(false, reason);
}

public sealed class CapturedStepEventArgs : EventArgs
{
    public CapturedStepEventArgs(CapturedStep step)
    {
        Step = step;
    }

    public CapturedStep Step { get; }
}

public sealed class CaptureFailedEventArgs : EventArgs
{
    public CaptureFailedEventArgs(string message, Exception? exception)
    {
        Message = message;
        Exception = exception;
    }

    public string Message { get; }
    /// <summary>
    /// May be null, while Message is set either way.
    /// </summary>
    public Exception? Exception { get; }
}
