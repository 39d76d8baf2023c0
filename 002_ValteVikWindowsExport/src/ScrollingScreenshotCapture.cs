namespace ValteVik.Windows.Export;

/// Whether automatic scrolling is allowed or has reached a natural end.
public enum ScrollingScreenshotAutoState
{
    Idle,
    Running,
    Stopped,
    TargetUnavailable,
}

/// No virtual scroll is sent while a natural interruption is present.
public enum ScrollingScreenshotInterruption
{
    None,
    LeftCapturableContent,
    TargetLost,
}

/// Tracks automatic scrolling progress across captured frames.
public sealed class ScrollingScreenshotProgress
{
    private int _stationaryFrames;
    private int _missedFrames;

    public ScrollingScreenshotAutoState Auto { get; private set; }

    public ScrollingScreenshotInterruption Interruption { get; private set; }

    /// <summary>
    /// Stays false once the capture is full or while an interruption is recorded.
    /// </summary>
    public bool CanStartAuto => !IsFull && Interruption == ScrollingScreenshotInterruption.None;

    public bool IsFull { get; private set; }

    public bool NeedsOverlap { get; private set; }

    public void StartAuto(bool targetAvailable)
    {
        if (!CanStartAuto)
        {
            return;
        }
        Auto = targetAvailable
            ? ScrollingScreenshotAutoState.Running
            : ScrollingScreenshotAutoState.TargetUnavailable;
        // Clears the count so that stopping requires three new unchanged frames.
        _stationaryFrames = 0;
    }

    public void PauseAuto() => Auto = ScrollingScreenshotAutoState.Idle;

    public void TargetUnavailable() => Auto = ScrollingScreenshotAutoState.TargetUnavailable;

    /// A natural boundary stops scrolling until the task is explicitly resumed.
    public void Interrupt(ScrollingScreenshotInterruption reason)
    {
        Interruption = reason;
        _stationaryFrames = 0;
        _missedFrames = 0;
        NeedsOverlap = false;
        PauseAuto();
    }

    public void Observe(ScrollingScreenshotUpdate update, bool sentScroll)
    {
        // A discarded frame after a boundary may still prove the target is back
        // inside the captured area. Re-entry never starts Auto by itself.
        Interruption = ScrollingScreenshotInterruption.None;
        if (IsFull)
        {
            return;
        }
        switch (update)
        {
            case ScrollingScreenshotUpdate.Appended:
            case ScrollingScreenshotUpdate.Unchanged:
            case ScrollingScreenshotUpdate.Revisited:
                _missedFrames = 0;
                NeedsOverlap = false;
                if (update != ScrollingScreenshotUpdate.Unchanged)
                {
                    _stationaryFrames = 0;
                    break;
                }
                // Three unchanged frames after automatic scrolls mean the end was reached.
                if (sentScroll && Auto == ScrollingScreenshotAutoState.Running
                    && ++_stationaryFrames >= 3)
                {
                    Auto = ScrollingScreenshotAutoState.Stopped;
                }
                break;
            case ScrollingScreenshotUpdate.NoOverlap:
                _missedFrames++;
                // Overlap is needed after a sent scroll or three consecutive misses.
                NeedsOverlap |= sentScroll || _missedFrames >= 3;
                if (sentScroll)
                {
                    PauseAuto();
                }
                break;
            case ScrollingScreenshotUpdate.Full:
                // Full is terminal: later calls to Observe return early and never clear it.
                IsFull = true;
                PauseAuto();
                break;
        }
    }
}
