/*
 * Holds optional per-action overrides for capture shortcuts and turns them into a complete binding
 * map with no repeated shortcut. Resolve gives the quick-screenshot shortcut first claim, then
 * accepts each valid override that is not already taken. It then fills the remaining actions from
 * Default, altering any default that collides. FromBindings goes the other way, keeping only
 * bindings that differ from their default so unchanged actions stay null.
 */
using ValteVik.Contracts;

namespace ValteVik.Windows.Settings;

public sealed record CaptureHotkeys
{
    /// <summary>
    /// A null override makes Resolve use the action's Default.
    /// </summary>
    public ScreenshotShortcut? ToggleCapture { get; init; }

    public ScreenshotShortcut? ManualShot { get; init; }

    public ScreenshotShortcut? TogglePause { get; init; }

    public ScreenshotShortcut? UndoLastStep { get; init; }

    public static ScreenshotShortcut Default(CaptureHotkeyAction action) => action switch
    {
        CaptureHotkeyAction.ToggleCapture => new ScreenshotShortcut('5', ScreenshotShortcutModifiers.Control | ScreenshotShortcutModifiers.Alt),
        CaptureHotkeyAction.ManualShot => new ScreenshotShortcut('4', ScreenshotShortcutModifiers.Control | ScreenshotShortcutModifiers.Alt),
        CaptureHotkeyAction.TogglePause => new ScreenshotShortcut('6', ScreenshotShortcutModifiers.Control | ScreenshotShortcutModifiers.Alt),
        CaptureHotkeyAction.UndoLastStep => new ScreenshotShortcut('Z', ScreenshotShortcutModifiers.Control | ScreenshotShortcutModifiers.Alt),
        CaptureHotkeyAction.QuickScreenshot => new ScreenshotShortcut('7', ScreenshotShortcutModifiers.Control | ScreenshotShortcutModifiers.Alt),
        _ => throw new ArgumentOutOfRangeException(nameof(action))
    };

    public IReadOnlyDictionary<CaptureHotkeyAction, ScreenshotShortcut> Resolve(ScreenshotShortcut screenshot)
    {
        Dictionary<CaptureHotkeyAction, ScreenshotShortcut> bindings = new() { [CaptureHotkeyAction.QuickScreenshot] = screenshot };
        HashSet<ScreenshotShortcut> chosen = new() { screenshot };
        Offer(CaptureHotkeyAction.ToggleCapture, ToggleCapture);
        Offer(CaptureHotkeyAction.ManualShot, ManualShot);
        Offer(CaptureHotkeyAction.TogglePause, TogglePause);
        Offer(CaptureHotkeyAction.UndoLastStep, UndoLastStep);
        // Each action still unbound, because its override was null, invalid or already taken, gets
        // its default, in enum value order.
        foreach (CaptureHotkeyAction action in Enum.GetValues<CaptureHotkeyAction>().Where(action => !bindings.ContainsKey(action)))
        {
            ScreenshotShortcut binding = Default(action);
            if (!chosen.Add(binding))
            {
                // On a collision the default gets Shift added. For example, if the screenshot
                // shortcut is Ctrl+Alt+5, ToggleCapture becomes Ctrl+Alt+Shift+5.
                binding = binding with { Modifiers = binding.Modifiers | ScreenshotShortcutModifiers.Shift };
                if (!chosen.Add(binding))
                {
                    // If that is still taken, the Shift-added modifiers are kept with the first
                    // unused key code from 48 to 57, the digits '0' through '9'.
                    binding = Enumerable.Range(48, 10).Select(key => binding with { Key = key }).First(chosen.Add);
                }
            }
            bindings.Add(action, binding);
        }

        return bindings;

        void Offer(CaptureHotkeyAction action, ScreenshotShortcut? value)
        {
            // An invalid or already-claimed override is dropped without error, so its action is
            // filled later from its default.
            if (value is { } shortcut && shortcut.Validate() is ScreenshotShortcutIssue.None && chosen.Add(shortcut))
            {
                bindings.Add(action, shortcut);
            }
        }
    }

    /// <summary>
    /// bindings must contain all four override actions, because the indexer in Override reads each
    /// one. QuickScreenshot is not stored here.
    /// </summary>
    public static CaptureHotkeys FromBindings(IReadOnlyDictionary<CaptureHotkeyAction, ScreenshotShortcut> bindings) => new()
    {
        ToggleCapture = Override(bindings, CaptureHotkeyAction.ToggleCapture),
        ManualShot = Override(bindings, CaptureHotkeyAction.ManualShot),
        TogglePause = Override(bindings, CaptureHotkeyAction.TogglePause),
        UndoLastStep = Override(bindings, CaptureHotkeyAction.UndoLastStep)
    };

    static ScreenshotShortcut? Override(IReadOnlyDictionary<CaptureHotkeyAction, ScreenshotShortcut> bindings, CaptureHotkeyAction action) =>
        bindings[action] == Default(action) ? null : bindings[action];
}
