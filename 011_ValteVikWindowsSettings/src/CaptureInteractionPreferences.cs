/*
 * Defines shortcut modifier flags, which combine bitwise (Control | Shift = 6), plus shortcut
 * validation outcomes and the capture actions a hotkey can trigger.
 */
using System.Text.Json.Serialization;

namespace ValteVik.Windows.Settings;

[Flags]
public enum ScreenshotShortcutModifiers
{
    None = 0,
    Alt = 1,
    Control = 2,
    Shift = 4,
    Windows = 8
}

public enum ScreenshotShortcutIssue
{
    None,
    NeedsModifier,
    Reserved,
    UnsupportedKey
}

public enum CaptureHotkeyAction
{
    ToggleCapture,
    ManualShot,
    TogglePause,
    UndoLastStep,
    QuickScreenshot
}
