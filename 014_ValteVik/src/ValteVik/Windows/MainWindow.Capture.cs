using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Services;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    private ForegroundCaptureWindow _foregroundCaptureWindow;
    private bool _stopAfterRecordingStarts;

    /// <summary>A shortcut or tray start: the target comes from the capture preferences and the
    /// window that had the foreground, through the hotkey capture path.</summary>
    private Task StartRecordingFromEntryAsync(nint entry, ForegroundCaptureWindow foreground,
        WindowCaptureProcessTreeTargets excluded, WindowCaptureMembershipPolicy selection) =>
        StartHotkeyCaptureAsync(foreground);

    /// <summary>Runs the background enrichment of a finalized capture; its failure is logged, not thrown.</summary>
    private async Task TrackFinalizedProjectMediaAsync(Guid projectId, Task finalization)
    {
        try
        {
            await finalization;
        }
        catch (OperationCanceledException) when (_windowClosed)
        {
        }
        catch (Exception error)
        {
            Trace.TraceWarning("Finalizing the media of project {0} failed: {1}", projectId, error.Message);
        }
    }

    [DllImport("user32.dll")] private static extern bool IsWindow(nint window);
    [DllImport("user32.dll")] private static extern uint GetWindowThreadProcessId(nint window, out uint processId);
}
