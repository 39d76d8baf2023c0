/*
 * Tracks one recording's lifecycle phase and rejects out-of-order transitions with
 * InvalidOperationException. The expected order is environment check, starting, recording, any
 * number of pause/resume pairs, stopping, then complete, which returns the session to Idle. The
 * Can* properties both guard the transitions and expose which commands are valid right now.
 */
namespace ValteVik.Windows.Services;

public sealed class RecordingSessionState
{
    public RecordingSessionPhase Phase { get; private set; }

    /// <summary>
    /// Failed is startable, so a failed session can be retried without any reset step.
    /// </summary>
    public bool CanStart => Phase is
        RecordingSessionPhase.Idle or
        RecordingSessionPhase.Failed;

    public bool CanPause => Phase == RecordingSessionPhase.Recording;

    public bool CanResume => Phase == RecordingSessionPhase.Paused;

    public bool CanStop => Phase is
        RecordingSessionPhase.Recording or
        RecordingSessionPhase.Paused;

    public void BeginEnvironmentCheck()
    {
        Require(CanStart, "A recording can only start from idle or failed state.");
        Phase = RecordingSessionPhase.CheckingEnvironment;
    }

    public void BeginStarting()
    {
        Require(Phase == RecordingSessionPhase.CheckingEnvironment,
            "Environment must be checked before recording starts.");
        Phase = RecordingSessionPhase.Starting;
    }

    public void MarkRecording()
    {
        Require(Phase == RecordingSessionPhase.Starting,
            "Recorder was not starting.");
        Phase = RecordingSessionPhase.Recording;
    }

    public void MarkPaused()
    {
        Require(CanPause, "Only an active recording can be paused.");
        Phase = RecordingSessionPhase.Paused;
    }

    public void MarkResumed()
    {
        Require(CanResume, "Only a paused recording can be resumed.");
        Phase = RecordingSessionPhase.Recording;
    }

    /// <summary>
    /// Returns false instead of throwing, so a repeated or premature stop request is a no-op;
    /// callers should call Complete only after a true result.
    /// </summary>
    public bool BeginStopping()
    {
        if (!CanStop)
            return false;

        Phase = RecordingSessionPhase.Stopping;
        return true;
    }

    public void Complete()
    {
        Require(Phase == RecordingSessionPhase.Stopping,
            "Recorder was not stopping.");
        Phase = RecordingSessionPhase.Idle;
    }

    /// <summary>
    /// Has no precondition and may be called from any phase, including Idle.
    /// </summary>
    public void Fail() => Phase = RecordingSessionPhase.Failed;

    private static void Require(bool condition, string message)
    {
        if (!condition)
            throw new InvalidOperationException(message);
    }
}

public sealed record RecordingEnvironmentIssue(
    string Code,
    RecordingEnvironmentSeverity Severity,
    string Message);
