using System.Runtime.InteropServices;
using Accessibility;
using ValteVik.Contracts;

namespace ValteVik.Windows.Services;

/// <summary>A Win32 low-level input hook on its own thread with a message loop. The callback only
/// queues work: hooks that block stall the whole desktop's input.</summary>
internal sealed class LowLevelHook(int kind, Action<nint, nint> handler) : IDisposable
{
    public const int Mouse = 14, Keyboard = 13;
    private Thread? _thread;
    private uint _threadID;
    private HookProc? _procedure;

    public void Start()
    {
        using var ready = new ManualResetEventSlim();
        var installed = false;
        _thread = new Thread(() =>
        {
            _threadID = GetCurrentThreadId();
            _procedure = (code, wParam, lParam) =>
            {
                if (code >= 0)
                {
                    try { handler(wParam, lParam); }
                    catch (Exception error) { System.Diagnostics.Trace.TraceWarning("Input hook callback failed: {0}", error.Message); }
                }
                return CallNextHookEx(0, code, wParam, lParam);
            };
            var hook = SetWindowsHookEx(kind, _procedure, GetModuleHandle(null), 0);
            installed = hook != 0;
            ready.Set();
            if (!installed) return;
            try
            {
                while (GetMessage(out var message, 0, 0, 0) > 0)
                {
                    TranslateMessage(in message);
                    DispatchMessage(in message);
                }
            }
            finally
            {
                UnhookWindowsHookEx(hook);
            }
        }) { IsBackground = true, Name = "ValteVik input hook" };
        _thread.Start();
        ready.Wait();
        if (!installed)
        {
            _thread = null;
            throw new InvalidOperationException("The input hook could not be installed.");
        }
    }

    public void Dispose()
    {
        var thread = Interlocked.Exchange(ref _thread, null);
        if (thread is null) return;
        PostThreadMessage(_threadID, 0x0012, 0, 0);
        thread.Join(TimeSpan.FromSeconds(2));
    }

    private delegate nint HookProc(int code, nint wParam, nint lParam);

    [StructLayout(LayoutKind.Sequential)]
    private struct Message { public nint Window; public uint Id; public nint WParam, LParam; public uint Time; public int X, Y, Private; }

    [DllImport("user32.dll", SetLastError = true)] private static extern nint SetWindowsHookEx(int kind, HookProc procedure, nint module, uint thread);
    [DllImport("user32.dll")] private static extern bool UnhookWindowsHookEx(nint hook);
    [DllImport("user32.dll")] private static extern nint CallNextHookEx(nint hook, int code, nint wParam, nint lParam);
    [DllImport("user32.dll")] private static extern int GetMessage(out Message message, nint window, uint first, uint last);
    [DllImport("user32.dll")] private static extern bool TranslateMessage(in Message message);
    [DllImport("user32.dll")] private static extern nint DispatchMessage(in Message message);
    [DllImport("user32.dll")] private static extern bool PostThreadMessage(uint thread, uint message, nint wParam, nint lParam);
    [DllImport("kernel32.dll")] private static extern uint GetCurrentThreadId();
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)] private static extern nint GetModuleHandle(string? name);
}

/// <summary>Reads the element at a point, or the focused one, through Microsoft Active
/// Accessibility (oleacc), and shapes it as the observed interaction.</summary>
internal static class AccessibleElementReader
{
    private const uint Unavailable = 0x1, Protected = 0x20000000;

    public static ObservedInteraction AtPoint(ActionKind kind, DateTimeOffset at, double time,
        LogicalPoint point, LogicalPoint? dragEnd = null)
    {
        IAccessible? element = null;
        object child = 0;
        try
        {
            AccessibleObjectFromPoint(new WindowCaptureProtection.Point { X = (int)point.X, Y = (int)point.Y },
                out element, out child);
        }
        catch (Exception error) when (error is COMException or InvalidCastException or ArgumentException) { }
        return Build(kind, at, time, point, dragEnd, null, null, element, child ?? 0,
            WindowCaptureProtection.RootOf(WindowCaptureProtection.WindowAt(point)));
    }

    public static ObservedInteraction Focused(ActionKind kind, DateTimeOffset at, double time,
        TypingIntent? typing = null, string? shortcut = null)
    {
        var info = new GuiThreadInfo { Size = Marshal.SizeOf<GuiThreadInfo>() };
        var focus = GetGUIThreadInfo(0, ref info) ? info.Focus != 0 ? info.Focus : info.Active : 0;
        IAccessible? element = null;
        object child = 0;
        try
        {
            var id = typeof(IAccessible).GUID;
            if (focus != 0 && AccessibleObjectFromWindow(focus, 0xFFFFFFFC, ref id, out var value) == 0 && value is IAccessible window)
            {
                element = window;
                if (Try(() => window.accFocus) is { } focused)
                {
                    if (focused is IAccessible inner) element = inner;
                    else child = focused;
                }
            }
        }
        catch (Exception error) when (error is COMException or InvalidCastException or ArgumentException) { }
        var frame = Location(element, child);
        LogicalPoint? point = frame is { } bounds ? new(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2) : null;
        return Build(kind, at, time, point, null, typing, shortcut, element, child, WindowCaptureProtection.RootOf(focus));
    }

    private static ObservedInteraction Build(ActionKind kind, DateTimeOffset at, double time, LogicalPoint? point,
        LogicalPoint? dragEnd, TypingIntent? typing, string? shortcut, IAccessible? element, object child, nint window)
    {
        var state = element is null ? 0u : Try(() => element.get_accState(child)) is { } value ? Convert.ToUInt32(value) : 0u;
        var role = element is null ? null : Try(() => element.get_accRole(child)) is { } roleValue ? RoleText(Convert.ToUInt32(roleValue)) : null;
        var ancestry = new List<string>();
        var parent = element is null ? null : Try(() => element.accParent) as IAccessible;
        for (var depth = 0; parent is not null && depth < 6; depth++)
        {
            var current = parent;
            if (Try(() => current.get_accName(0)) is { Length: > 0 } name) ancestry.Add(name.Trim());
            parent = Try(() => current.accParent) as IAccessible;
        }
        var display = System.Windows.Forms.Screen.FromPoint(point is { } p
            ? new System.Drawing.Point((int)p.X, (int)p.Y) : System.Windows.Forms.Cursor.Position).Bounds;
        return new ObservedInteraction(kind, at, time, point, dragEnd, typing, shortcut, (state & Protected) != 0,
            new LogicalRect(display.X, display.Y, display.Width, display.Height),
            element is null ? null : Try(() => element.get_accName(child))?.Trim(), role,
            element is null ? null : Try(() => element.get_accDescription(child)), null,
            element is null ? null : Try(() => element.get_accHelp(child)),
            element is null ? null : (state & Unavailable) == 0, ancestry,
            WindowCaptureProtection.ReadAppName(window), WindowCaptureProtection.ReadTitle(window), Location(element, child));
    }

    private static LogicalRect? Location(IAccessible? element, object child)
    {
        if (element is null) return null;
        try
        {
            element.accLocation(out var left, out var top, out var width, out var height, child);
            return width > 0 && height > 0 ? new LogicalRect(left, top, width, height) : null;
        }
        catch (Exception error) when (error is COMException or InvalidCastException or ArgumentException) { return null; }
    }

    private static string? RoleText(uint role)
    {
        var buffer = new char[64];
        var length = GetRoleText(role, buffer, (uint)buffer.Length);
        return length > 0 ? new string(buffer, 0, (int)length) : null;
    }

    private static T? Try<T>(Func<T> read) where T : class
    {
        try { return read(); }
        catch (Exception error) when (error is COMException or InvalidCastException or ArgumentException or NotImplementedException) { return null; }
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct GuiThreadInfo
    {
        public int Size;
        public uint Flags;
        public nint Active, Focus, Capture, MenuOwner, MoveSize, Caret;
        public WindowCaptureProtection.Rect CaretRect;
    }

    [DllImport("user32.dll")] private static extern bool GetGUIThreadInfo(uint thread, ref GuiThreadInfo info);
    [DllImport("oleacc.dll")] private static extern int AccessibleObjectFromPoint(WindowCaptureProtection.Point point,
        [MarshalAs(UnmanagedType.Interface)] out IAccessible element, [MarshalAs(UnmanagedType.Struct)] out object child);
    [DllImport("oleacc.dll")] private static extern int AccessibleObjectFromWindow(nint window, uint objectID, ref Guid id,
        [MarshalAs(UnmanagedType.IUnknown)] out object element);
    [DllImport("oleacc.dll", CharSet = CharSet.Unicode)] private static extern uint GetRoleText(uint role, [Out] char[] text, uint length);
}
