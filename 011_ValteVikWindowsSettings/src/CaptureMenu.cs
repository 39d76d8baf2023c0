/*
 * Produces an ordered list of menu rows with enabled flags from the capture phase and the caller's
 * flags, and leaves rendering to the caller. The idle phase gets launch commands. Other phases get
 * a disabled status row, plus capture controls only while recording or paused. Every list ends
 * with a separator, OpenWindow and Quit.
 */
namespace ValteVik.Windows.Settings;

/// <summary>A toolkit-neutral desktop-menu row.</summary>
public readonly record struct DesktopCaptureMenuEntry(DesktopCaptureMenuCommand Command, bool Enabled = true);

/// <summary>Builds the ordered rows for the idle (launch) and active desktop menus, independent of any windowing toolkit.</summary>
public static class DesktopCaptureMenu
{
    public static IReadOnlyList<DesktopCaptureMenuEntry> Build(
        DesktopCaptureMenuPhase phase,
        bool canStart,
        bool canScreenshot,
        bool showsStartNow,
        bool canUndo,
        bool changingCapture,
        bool canQuit)
    {
        List<DesktopCaptureMenuEntry> entries = [];
        if (phase is DesktopCaptureMenuPhase.Idle)
        {
            entries.Add(new(DesktopCaptureMenuCommand.NewCapture, canStart));
            entries.Add(new(DesktopCaptureMenuCommand.QuickScreenshot, canScreenshot));
            entries.Add(new(DesktopCaptureMenuCommand.ScrollingScreenshot, canScreenshot));
            if (showsStartNow)
            {
                entries.Add(new(DesktopCaptureMenuCommand.StartNow, canStart));
            }
        }
        else
        {
            // Status is display-only, so it is added disabled.
            entries.Add(new(DesktopCaptureMenuCommand.Status, false));
            if (phase is DesktopCaptureMenuPhase.Recording or DesktopCaptureMenuPhase.Paused)
            {
                entries.Add(new(DesktopCaptureMenuCommand.Separator, true));
                // A manual screenshot needs an unpaused recording. changingCapture disables manual
                // screenshot, Undo and PauseResume, but Finish stays enabled.
                entries.Add(new(DesktopCaptureMenuCommand.ManualScreenshot, phase is DesktopCaptureMenuPhase.Recording && !changingCapture));
                entries.Add(new(DesktopCaptureMenuCommand.Undo, canUndo && !changingCapture));
                entries.Add(new(DesktopCaptureMenuCommand.PauseResume, !changingCapture));
                entries.Add(new(DesktopCaptureMenuCommand.Finish, true));
            }
        }

        entries.Add(new(DesktopCaptureMenuCommand.Separator, true));
        entries.Add(new(DesktopCaptureMenuCommand.OpenWindow, true));
        entries.Add(new(DesktopCaptureMenuCommand.Quit, canQuit));
        return entries;
    }
}
