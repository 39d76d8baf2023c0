namespace ValteVik.Windows.Settings;

/// <summary>A shortcut registered with the system under Id; default (Id 0) means none.</summary>
public readonly record struct RegisteredCaptureHotkey(int Id, CaptureHotkeyAction Action, ScreenshotShortcut Binding);
