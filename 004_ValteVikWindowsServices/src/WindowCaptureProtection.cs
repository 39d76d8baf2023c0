using System.Diagnostics;
using System.Runtime.InteropServices;
using ValteVik.Contracts;

namespace ValteVik.Windows.Services;

/// <summary>Win32 reads of capture targets (window identity, visible bounds, foreground) and the
/// display affinity that keeps ValteVik's own windows out of a capture.</summary>
public static partial class WindowCaptureProtection
{
    /// <summary>
    /// Display affinity that keeps a window out of screen captures; TryAllowCapture sets 0 to undo
    /// it.
    /// </summary>
    private const uint ExcludeFromCapture = 0x11;
    private const uint RootOwner = 3;
    private const int ExtendedFrameBounds = 9;
    /// <summary>
    /// Equal to ExtendedFrameBounds only by coincidence: this is a ShowWindow command and that is a
    /// DWM attribute, so changing one does not change the other.
    /// </summary>
    private const int Restore = 9;

    public static CaptureWindowIdentity ReadIdentity(nint window)
    {
        // A missing window or unreadable owner yields the default identity.
        if (window == 0 || !IsWindow(window) || GetWindowThreadProcessId(window, out var processID) == 0 || processID == 0)
            return default;
        var process = OpenProcess(0x1000, false, processID);
        // If the process cannot be opened, the identity still carries the process ID, with a zero
        // creation time.
        if (process == 0) return new(processID, 0);
        try
        {
            // The creation time tells apart two processes that reuse the same ID.
            return new(processID, GetProcessTimes(process, out var created, out _, out _, out _) ? created : 0);
        }
        finally
        {
            CloseHandle(process);
        }
    }

    /// <summary>The window still exists, is shown, and belongs to the same process as when chosen.</summary>
    public static bool IsWindowAvailable(nint window, CaptureWindowIdentity identity) =>
        window != 0 && IsWindow(window) && IsWindowVisible(window) && !IsIconic(window) &&
        (!identity.IsKnown || ReadIdentity(window) == identity);

    public static LogicalRect? ReadVisibleBounds(nint window, CaptureWindowIdentity identity)
    {
        if (!IsWindowAvailable(window, identity)) return null;
        // DWM returns an HRESULT, so nonzero means failure. The fallback GetWindowRect rectangle
        // also includes the invisible resize borders.
        if (DwmGetWindowAttribute(window, ExtendedFrameBounds, out var bounds, Marshal.SizeOf<Rect>()) != 0 &&
            !GetWindowRect(window, out bounds))
            return null;
        // An empty or inverted rectangle counts as no visible bounds.
        return bounds.Right > bounds.Left && bounds.Bottom > bounds.Top
            ? new LogicalRect(bounds.Left, bounds.Top, bounds.Right - bounds.Left, bounds.Bottom - bounds.Top)
            : null;
    }

    /// <summary>
    /// A popup owned by the same root counts as foreground, so a dialog opened by the chosen window
    /// does not lose focus status.
    /// </summary>
    public static bool IsForegroundWindow(nint window) =>
        window != 0 && GetForegroundWindow() is var foreground && foreground != 0 &&
        (foreground == window || GetAncestor(foreground, RootOwner) == GetAncestor(window, RootOwner));

    /// <summary>Input on ValteVik's own windows, or on the excluded window's tree, is never a step.</summary>
    public static bool IsExcludedInputWindow(nint window, nint excludedWindow)
    {
        // Input with no window is never made a step.
        if (window == 0) return true;
        var root = GetAncestor(window, RootOwner);
        if (excludedWindow != 0 && (window == excludedWindow || root == GetAncestor(excludedWindow, RootOwner)))
            return true;
        // Uses the window itself when it has no root owner.
        return GetWindowThreadProcessId(root == 0 ? window : root, out var processID) != 0 &&
               processID == (uint)Environment.ProcessId;
    }

    public static bool TryExcludeFromCapture(nint window) => window != 0 && SetWindowDisplayAffinity(window, ExcludeFromCapture);

    public static bool TryAllowCapture(nint window) => window != 0 && SetWindowDisplayAffinity(window, 0);

    public static double GetWindowDpiScale(nint window)
    {
        // GetDpiForWindow returns 0 for an invalid window, which gives a scale of 1. For example,
        // 144 DPI gives 1.5.
        var dpi = window == 0 ? 0u : GetDpiForWindow(window);
        return dpi == 0 ? 1 : dpi / 96.0;
    }

    public static bool TryFocusSelectedWindow(nint window, CaptureWindowIdentity identity)
    {
        // Unlike IsWindowAvailable, a minimized or hidden window is accepted here because it is
        // restored below.
        if (window == 0 || !IsWindow(window) || identity.IsKnown && ReadIdentity(window) != identity) return false;
        if (IsIconic(window)) ShowWindow(window, Restore);
        // Windows may refuse the focus change, so the result is read back rather than taken from
        // this call.
        SetForegroundWindow(window);
        return IsForegroundWindow(window);
    }

    /// <summary>
    /// Math.Round rounds halves to even, so 10.5 becomes 10 and 11.5 becomes 12.
    /// </summary>
    internal static nint WindowAt(LogicalPoint point) =>
        WindowFromPoint(new Point { X = (int)Math.Round(point.X), Y = (int)Math.Round(point.Y) });

    internal static nint RootOf(nint window) => window == 0 ? 0 : GetAncestor(window, 2);

    internal static string? ReadTitle(nint window)
    {
        var length = window == 0 ? 0 : GetWindowTextLength(window);
        if (length <= 0) return null;
        // The extra character leaves room for the terminator. The title may have shrunk since the
        // length was read, so only the returned count is used.
        var buffer = new char[length + 1];
        var read = GetWindowText(window, buffer, buffer.Length);
        return read > 0 ? new string(buffer, 0, read) : null;
    }

    internal static string? ReadAppName(nint window)
    {
        if (window == 0 || GetWindowThreadProcessId(window, out var processID) == 0) return null;
        try
        {
            using var process = Process.GetProcessById((int)processID);
            // Prefers the file description and falls back to the process name. The exceptions
            // caught below cover a process that has exited or whose modules cannot be read.
            return process.MainModule?.FileVersionInfo.FileDescription is { Length: > 0 } name ? name : process.ProcessName;
        }
        catch (Exception error) when (error is ArgumentException or InvalidOperationException or System.ComponentModel.Win32Exception)
        {
            return null;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct Rect { public int Left, Top, Right, Bottom; }

    [StructLayout(LayoutKind.Sequential)]
    internal struct Point { public int X, Y; }

    [DllImport("user32.dll")] private static extern bool IsWindow(nint window);
    [DllImport("user32.dll")] private static extern bool IsWindowVisible(nint window);
    [DllImport("user32.dll")] private static extern bool IsIconic(nint window);
    [DllImport("user32.dll")] private static extern nint GetForegroundWindow();
    [DllImport("user32.dll")] private static extern bool SetForegroundWindow(nint window);
    [DllImport("user32.dll")] private static extern bool ShowWindow(nint window, int command);
    [DllImport("user32.dll")] private static extern nint GetAncestor(nint window, uint flags);
    [DllImport("user32.dll")] private static extern bool GetWindowRect(nint window, out Rect rect);
    [DllImport("user32.dll")] private static extern uint GetWindowThreadProcessId(nint window, out uint processID);
    [DllImport("user32.dll")] private static extern bool SetWindowDisplayAffinity(nint window, uint affinity);
    [DllImport("user32.dll")] private static extern uint GetDpiForWindow(nint window);
    [DllImport("user32.dll")] private static extern nint WindowFromPoint(Point point);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] private static extern int GetWindowText(nint window, char[] text, int count);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] private static extern int GetWindowTextLength(nint window);
    [DllImport("dwmapi.dll")] private static extern int DwmGetWindowAttribute(nint window, int attribute, out Rect value, int size);
    [DllImport("kernel32.dll")] private static extern nint OpenProcess(uint access, bool inherit, uint processID);
    [DllImport("kernel32.dll")] private static extern bool CloseHandle(nint handle);
    [DllImport("kernel32.dll")] private static extern bool GetProcessTimes(nint process, out long created, out long exited, out long kernel, out long user);
}
