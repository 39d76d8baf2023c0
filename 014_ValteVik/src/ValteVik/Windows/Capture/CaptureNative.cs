using System;
using System.Runtime.InteropServices;
using ValteVik.Windows.Settings;

namespace ValteVik.Windows.Capture
{

/// <summary>A hidden message-only window on the calling (UI) thread; its messages go to the handler.</summary>
internal sealed class CaptureMessageWindow : IDisposable
{
    internal delegate nint WindowProc(nint window, uint message, nint wParam, nint lParam);
    /// <summary>
    /// Kept in a field because native code holds only the function pointer from
    /// GetFunctionPointerForDelegate, which does not keep the delegate alive.
    /// </summary>
    private readonly WindowProc _proc;
    /// <summary>
    /// Each instance registers its own class name, so the hotkey and tray windows can coexist and
    /// each can unregister its class on Dispose.
    /// </summary>
    private readonly string _className = "ValteVik.Capture." + Guid.NewGuid().ToString("N");
    private readonly Func<uint, nint, nint, nint?> _handler;

    internal nint Handle { get; private set; }

    internal CaptureMessageWindow(Func<uint, nint, nint, nint?> handler, bool messageOnly = true)
    {
        _handler = handler;
        _proc = Receive;
        var instance = GetModuleHandleW(null);
        var windowClass = new WindowClass
        {
            Size = (uint)Marshal.SizeOf<WindowClass>(),
            Proc = Marshal.GetFunctionPointerForDelegate(_proc),
            Instance = instance,
            ClassName = _className
        };
        if (RegisterClassExW(ref windowClass) == 0) throw new ExternalException("RegisterClassEx failed.", Marshal.GetLastWin32Error());
        // A tray icon needs a top-level (hidden) window to receive TaskbarCreated broadcasts.
        Handle = CreateWindowExW(0, _className, string.Empty, 0, 0, 0, 0, 0, messageOnly ? -3 : 0, 0, instance, 0);
        if (Handle == 0) throw new ExternalException("CreateWindowEx failed.", Marshal.GetLastWin32Error());
    }

    /// <summary>
    /// A null from the handler means "not handled", and the message goes to DefWindowProcW. Any
    /// value is returned as the result.
    /// </summary>
    private nint Receive(nint window, uint message, nint wParam, nint lParam) =>
        _handler(message, wParam, lParam) ?? DefWindowProcW(window, message, wParam, lParam);

    public void Dispose()
    {
        // Dispose is idempotent. The window is destroyed before its class is unregistered, because
        // a class cannot be unregistered while a window still uses it.
        if (Handle == 0) return;
        DestroyWindow(Handle);
        Handle = 0;
        UnregisterClassW(_className, GetModuleHandleW(null));
    }

    /// <summary>
    /// Field order and types must match WNDCLASSEXW. Size is filled from Marshal.SizeOf, so
    /// changing a field changes the size reported to Windows.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct WindowClass
    {
        public uint Size, Style; public nint Proc; public int ClassExtra, WindowExtra;
        public nint Instance, Icon, Cursor, Background; public string? MenuName; public string ClassName; public nint SmallIcon;
    }

    [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)] private static extern ushort RegisterClassExW(ref WindowClass windowClass);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] private static extern bool UnregisterClassW(string className, nint instance);
    [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern nint CreateWindowExW(uint exStyle, string className, string name, uint style, int x, int y, int width, int height, nint parent, nint menu, nint instance, nint param);
    [DllImport("user32.dll")] private static extern bool DestroyWindow(nint window);
    [DllImport("user32.dll")] private static extern nint DefWindowProcW(nint window, uint message, nint wParam, nint lParam);
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)] private static extern nint GetModuleHandleW(string? name);
}

/// <summary>System-wide capture shortcuts: RegisterHotKey on a hidden message window; WM_HOTKEY is matched
/// against the committed registration and handed to the callback.</summary>
public sealed class CaptureNativeHotkeys : IDisposable
{
    private const uint HotkeyMessage = 0x0312, NoRepeat = 0x4000;
    private readonly CaptureMessageWindow _window;

    public CaptureHotkeyRegistration Registration { get; }

    public CaptureNativeHotkeys(nint owner, Action<RegisteredCaptureHotkey> pressed)
    {
        _window = new CaptureMessageWindow((message, wParam, lParam) =>
        {
            // Only WM_HOTKEY is answered here. It returns 0 whether or not it matched a registered
            // key.
            if (message != HotkeyMessage) return null;
            // Registration is assigned after the window exists, so a hotkey message that arrives
            // before then is ignored.
            if (Registration?.FindActiveMessage((nuint)wParam, (nuint)lParam) is { } hotkey) pressed(hotkey);
            return 0;
        });
        // NoRepeat stops a held shortcut from firing WM_HOTKEY repeatedly. The hotkeys are bound
        // to this window's handle.
        Registration = new CaptureHotkeyRegistration(
            (id, key) => RegisterHotKey(_window.Handle, id, (uint)key.Modifiers | NoRepeat, (uint)key.Key),
            id => UnregisterHotKey(_window.Handle, id));
    }

    public void Dispose()
    {
        // Hotkeys are unregistered before their window is destroyed, while the handle they were
        // registered on is still valid.
        Registration.Dispose();
        _window.Dispose();
    }

    [DllImport("user32.dll")] private static extern bool RegisterHotKey(nint window, int id, uint modifiers, uint key);
    [DllImport("user32.dll")] private static extern bool UnregisterHotKey(nint window, int id);
}

}

// Imported by the HUD and live document windows through ValteVik.Windows.Services.
namespace ValteVik.Windows.Services
{
/// <summary>Keeps a capture window (HUD, live document) from taking activation when clicked, so the
/// recorded app keeps the focus: WM_MOUSEACTIVATE answers MA_NOACTIVATE through a window subclass.</summary>
public sealed class CaptureWindowMouseActivation : IDisposable
{
    private const uint MouseActivate = 0x0021;
    private const nint NoActivate = 3;
    private delegate nint SubclassProc(nint window, uint message, nint wParam, nint lParam, nuint id, nuint data);
    /// <summary>
    /// The same delegate instance must be passed to RemoveWindowSubclass, and the field keeps it
    /// alive while the subclass is installed.
    /// </summary>
    private readonly SubclassProc _proc;
    private readonly nint _window;
    private bool _attached;

    public CaptureWindowMouseActivation(nint window)
    {
        _window = window;
        _proc = Receive;
        // A zero window or a failed SetWindowSubclass leaves _attached false, and Dispose then
        // does nothing.
        _attached = window != 0 && SetWindowSubclass(window, _proc, 1, 0);
    }

    /// <summary>
    /// Every message other than WM_MOUSEACTIVATE goes on to the next handler in the subclass chain.
    /// </summary>
    private nint Receive(nint window, uint message, nint wParam, nint lParam, nuint id, nuint data) =>
        message == MouseActivate ? NoActivate : DefSubclassProc(window, message, wParam, lParam);

    public void Dispose()
    {
        if (!_attached) return;
        _attached = false;
        RemoveWindowSubclass(_window, _proc, 1);
    }

    [DllImport("comctl32.dll")] private static extern bool SetWindowSubclass(nint window, SubclassProc proc, nuint id, nuint data);
    [DllImport("comctl32.dll")] private static extern bool RemoveWindowSubclass(nint window, SubclassProc proc, nuint id);
    [DllImport("comctl32.dll")] private static extern nint DefSubclassProc(nint window, uint message, nint wParam, nint lParam);
}
}
