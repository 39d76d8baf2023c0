/*
 * Defines the desktop capture menu's phases and commands; ScreenshotWithReply shares
 * ScrollingScreenshot's value, so the two cannot be told apart at runtime.
 */
namespace ValteVik.Windows.Settings;

public enum DesktopCaptureMenuPhase
{
    Idle,
    Starting,
    Recording,
    Paused,
    Finishing
}

public enum DesktopCaptureMenuCommand
{
    Separator,
    Status,
    NewCapture,
    QuickScreenshot,
    ScrollingScreenshot,
    StartNow,
    ManualScreenshot,
    Undo,
    PauseResume,
    Finish,
    OpenWindow,
    Quit,
    ScreenshotWithReply = ScrollingScreenshot
}
