/*
 * Shows a small, dark, always-on-top countdown window before a recording starts, and reports
 * whether the countdown finished. The window is placed on the display the recording targets.
 * WaitAsync skips the window entirely when the countdown is zero; otherwise the constructor builds
 * and places the UI, and RunAsync counts down one second at a time. The cancel button, Escape, the
 * user closing the window and the caller's token all feed one linked cancellation source. The
 * _closed flag is shared between the Closed handler and RunAsync's finally block, so Close runs at
 * most once and a user close counts as a cancel.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using SkiaSharp;
using WindowsColor = Windows.UI.Color;

namespace ValteVik.Windows;

internal sealed class CaptureCountdownWindow : Microsoft.UI.Xaml.Window {
    /// <summary>
    /// Set once the window is closing, whether the user closed it or RunAsync's finally did; the
    /// handlers check it so late clicks or key presses never cancel the token source after RunAsync
    /// has left its using scope.
    /// </summary>
    private bool _closed;
    private readonly Microsoft.UI.Xaml.Controls.TextBlock _remaining = new() { FontSize = 38, FontWeight = Microsoft.UI.Text.FontWeights.SemiBold, HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Center };
    private readonly Microsoft.UI.Xaml.Controls.Button _cancel = new() { HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Center };
    /// <summary>
    /// The Escape accelerator is attached to the panel here, but its Invoked handler is wired up in
    /// RunAsync.
    /// </summary>
    private readonly Microsoft.UI.Xaml.Input.KeyboardAccelerator _escape = new() { Key = global::Windows.System.VirtualKey.Escape };
    private CaptureCountdownWindow(Services.RecordingRequest request, string label, string cancelText) {
        Title = "ValteVik";
        Microsoft.UI.Xaml.Automation.AutomationProperties.SetAutomationId(_remaining, "RecordingCountdownRemaining");
        var panel = new Microsoft.UI.Xaml.Controls.StackPanel { RequestedTheme = Microsoft.UI.Xaml.ElementTheme.Dark, Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(WindowsColor.FromArgb(255, 31, 31, 31)), Spacing = 4, Padding = new Microsoft.UI.Xaml.Thickness(12, 6, 12, 10) };
        panel.Children.Add(_remaining);
        panel.Children.Add(new Microsoft.UI.Xaml.Controls.TextBlock { Text = label, FontSize = 12, TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap, TextAlignment = Microsoft.UI.Xaml.TextAlignment.Center, HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Center });
        _cancel.Content = cancelText;
        _cancel.Margin = new Microsoft.UI.Xaml.Thickness(0, 4, 0, 0);
        panel.Children.Add(_cancel);
        panel.KeyboardAccelerators.Add(_escape);
        Content = panel;
        if (AppWindow.Presenter is Microsoft.UI.Windowing.OverlappedPresenter presenter) {
            presenter.IsAlwaysOnTop = true;
            presenter.IsMaximizable = false;
            presenter.IsMinimizable = false;
            presenter.IsResizable = false;
        }
        // The window is moved onto the target display before sizing, so the 220x132 client area is
        // centered inside that display's work area.
        var display = GetDisplayArea(request);
        var work = WindowPlacement.ScreenWorkArea(display);
        WindowPlacement.MoveToDisplay(AppWindow, display, work);
        var handle = WinRT.Interop.WindowNative.GetWindowHandle(this);
        WindowPlacement.ResizeClientAndCenter(AppWindow, handle, work, 220, 132);
        // The window handle must exist before this call; the result of the exclusion attempt is
        // not checked.
        Services.WindowCaptureProtection.TryExcludeFromCapture(handle);
    }
    /// <summary>
    /// Returns true when recording may start. It throws if the lifetime token is already canceled,
    /// even with a zero countdown; with CountdownSeconds 0 it returns true and creates no window.
    /// </summary>
    public static async Task<bool> WaitAsync(Services.RecordingRequest request, string label, string cancelText, System.Threading.CancellationToken windowLifetime) {
        windowLifetime.ThrowIfCancellationRequested();
        if (request.Options.CountdownSeconds == 0) return true;
        var window = new CaptureCountdownWindow(request, label, cancelText);
        return await window.RunAsync(request.Options.CountdownSeconds, windowLifetime);
    }
    async Task<bool> RunAsync(int seconds, System.Threading.CancellationToken windowLifetime) {
        // Linking to windowLifetime lets a caller cancellation and the local triggers stop the
        // same Task.Delay.
        using var canceled = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(windowLifetime);
        _cancel.Click += (_, _) => { if (!_closed) canceled.Cancel(); };
        _escape.Invoked += (_, args) => {
            args.Handled = true;
            if (!_closed) canceled.Cancel();
        };
        // When the user closes the window, _closed is marked first so finally does not call Close
        // again; the cancel then ends the loop with false.
        Closed += (_, _) => { if (!_closed) { _closed = true; canceled.Cancel(); } };
        _remaining.Text = seconds.ToString();
        // Showing without activation leaves keyboard focus on the current foreground window.
        AppWindow.Show(activateWindow: false);
        try {
            // With seconds = 3 the label shows 3, 2, 1 for one second each, about three seconds in
            // total; 0 is never shown.
            for (var remaining = seconds; remaining > 0; remaining -= 1) {
                _remaining.Text = remaining.ToString();
                await Task.Delay(TimeSpan.FromSeconds(1), canceled.Token);
            }
            // This checks again because a cancel that arrives just as the last delay completes
            // raises no exception.
            return !canceled.IsCancellationRequested;
        } catch (OperationCanceledException) when (canceled.IsCancellationRequested) {
            return false;
        } finally {
            if (!_closed) {
                _closed = true;
                Close();
            }
        }
    }
    /// <summary>
    /// Picks the display in priority order: the target window's display if that window is still
    /// available, then the display nearest the center of the region, then the primary display. For
    /// example, a region at X=100, Y=50, W=800, H=600 gives the point (500, 350); the casts
    /// truncate any fraction.
    /// </summary>
    internal static Microsoft.UI.Windowing.DisplayArea GetDisplayArea(Services.RecordingRequest request) {
        if (request.Kind == Services.RecordingSourceKind.Window && Services.WindowCaptureProtection.IsWindowAvailable(request.WindowHandle, request.WindowIdentity))
            return Microsoft.UI.Windowing.DisplayArea.GetFromWindowId(Microsoft.UI.Win32Interop.GetWindowIdFromWindow(request.WindowHandle), Microsoft.UI.Windowing.DisplayAreaFallback.Nearest);
        if (request.Region is { } region) return Microsoft.UI.Windowing.DisplayArea.GetFromPoint(
            new global::Windows.Graphics.PointInt32((int)(region.X + region.Width / 2), (int)(region.Y + region.Height / 2)), Microsoft.UI.Windowing.DisplayAreaFallback.Nearest);
        return Microsoft.UI.Windowing.DisplayArea.Primary;
    }
}
