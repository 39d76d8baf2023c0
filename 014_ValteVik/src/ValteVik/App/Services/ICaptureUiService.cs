using ValteVik.Core.Models;

namespace ValteVik.App.Services;

/// <summary>Starts a capture session with its controller and reports when the session stops.</summary>
public interface ICaptureUiService
{
    event EventHandler<CaptureSessionCompletedEventArgs>? SessionCompleted;

    Task StartCaptureAsync();
}

/// <summary>
/// Carries a finished session's result to SessionCompleted subscribers.
/// </summary>
public sealed class CaptureSessionCompletedEventArgs : EventArgs
{
    public CaptureSessionCompletedEventArgs(CaptureSessionResult result)
    {
        Result = result;
    }

    public CaptureSessionResult Result { get; }
}

/// <summary>
/// Names a guide and one of its steps by their identifiers.
/// </summary>
public sealed class GuideNavigationEventArgs : EventArgs
{
    public GuideNavigationEventArgs(Guid guideId, Guid stepId)
    {
        GuideId = guideId;
        StepId = stepId;
    }

    public Guid GuideId { get; }
    public Guid StepId { get; }
}
