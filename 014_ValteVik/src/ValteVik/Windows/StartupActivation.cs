using Microsoft.UI;
using Microsoft.Windows.Storage.Pickers;

namespace ValteVik.Windows;

/// <summary>
/// Holds a file picker handed over at startup until the window it belongs to takes it; a picker
/// that fails goes back here so a later attempt can use it.
/// </summary>
internal static class StartupActivation
{
    private static readonly object Gate = new();
    private static (WindowId Window, FileOpenPicker Picker)? _pending;

    internal static void Offer(WindowId window, FileOpenPicker picker)
    {
        lock (Gate) _pending = (window, picker);
    }

    internal static FileOpenPicker? TakePending(WindowId window)
    {
        lock (Gate)
        {
            if (_pending is not { } pending || pending.Window.Value != window.Value) return null;
            _pending = null;
            return pending.Picker;
        }
    }
}

/// <summary>One item of a batch operation that failed; the batch goes on and reports these at the end.</summary>
internal sealed record AppOperationFailure(string Message, Exception? Error = null);
