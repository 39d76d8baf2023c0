using System;
using System.Runtime.InteropServices;
using ValteVik.Windows.Services;

namespace ValteVik.Windows.Capture;

/// <summary>Whether windows of other processes may join a selection made from a program's own windows.</summary>
public sealed record WindowCaptureMembershipPolicy(bool AllowCrossProcessGroup)
{
    /// <summary>After a window of the same program was chosen, only that program's process counts.</summary>
    public static WindowCaptureMembershipPolicy AfterSameProgramDescendantSelection() => new(false);
}

/// <summary>The start of a capture from a shortcut or the tray: the app window it came from, the process
/// tree left out of the capture and the window that had the foreground.</summary>
public sealed record WindowCaptureLaunch(nint Entry, WindowCaptureProcessTreeTargets Excluded, ForegroundCaptureWindow ForegroundWindow);

public static class WindowCaptureDescendantPolicy
{
    public static WindowCaptureLaunch Launch(nint entry, Func<nint, bool> isWindow,
        Func<nint, WindowCaptureProcessTreeTargets> resolveExcluded) =>
        new(entry, entry != 0 && isWindow(entry) ? resolveExcluded(entry) : WindowCaptureProcessTreeTargets.None,
            WindowCaptureProtection.ReadForegroundCaptureWindow());
}

/// <summary>Hands the foreground back to the target program when a start is abandoned.</summary>
public static class Win32WindowTargetMove
{
    public static bool TryMoveToTarget(nint window, uint process) =>
        process != 0 && process != (uint)Environment.ProcessId && AllowSetForegroundWindow(process);

    [DllImport("user32.dll")] private static extern bool AllowSetForegroundWindow(uint process);
}
