using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;

namespace Se7enRedLines.UI {
    public static class UIEnvironment {
        public static bool IsInDesignMode {
            get { return DesignerProperties.GetIsInDesignMode(new DependencyObject()); }
        }
    }

    public static class ImageFormatHelper {
        /// <summary>File extension with its dot for an image format (".png" when unknown).</summary>
        public static string GetExtension(this ImageFormat format) {
            if (format == null || format.Guid == ImageFormat.Png.Guid) return ".png";
            if (format.Guid == ImageFormat.Jpeg.Guid) return ".jpg";
            if (format.Guid == ImageFormat.Bmp.Guid || format.Guid == ImageFormat.MemoryBmp.Guid) return ".bmp";
            if (format.Guid == ImageFormat.Gif.Guid) return ".gif";
            if (format.Guid == ImageFormat.Tiff.Guid) return ".tiff";
            if (format.Guid == ImageFormat.Icon.Guid) return ".ico";
            if (format.Guid == ImageFormat.Emf.Guid) return ".emf";
            if (format.Guid == ImageFormat.Wmf.Guid) return ".wmf";
            return ".png";
        }
    }

    public static class NativeMethods {
        [DllImport("user32.dll")] public static extern uint GetDoubleClickTime();
        [DllImport("user32.dll")] internal static extern short GetAsyncKeyState(int vKey);
        [DllImport("user32.dll", SetLastError = true)] internal static extern bool RegisterHotKey(IntPtr hWnd, int id, uint modifiers, uint vk);
        [DllImport("user32.dll", SetLastError = true)] internal static extern bool UnregisterHotKey(IntPtr hWnd, int id);
        [DllImport("user32.dll", SetLastError = true)] internal static extern IntPtr SetWindowsHookEx(int idHook, HookProc proc, IntPtr hMod, uint threadId);
        [DllImport("user32.dll", SetLastError = true)] internal static extern bool UnhookWindowsHookEx(IntPtr hhk);
        [DllImport("user32.dll")] internal static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);
        [DllImport("kernel32.dll")] internal static extern IntPtr GetModuleHandle(string name);

        internal delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);
    }

    public static class KeyboardHelper {
        private static bool IsDown(int vk) { return (NativeMethods.GetAsyncKeyState(vk) & 0x8000) != 0; }
        public static bool IsCtrlKeyDown() { return IsDown(0x11); }
        public static bool IsAltKeyDown() { return IsDown(0x12); }
        public static bool IsShiftKeyDown() { return IsDown(0x10); }
    }

    /// <summary>Runs a delegate on a fresh STA thread and waits for it (UI Automation, COM).</summary>
    public class SyncSTAInvoke {
        public void RunSync(Action action) {
            Exception error = null;
            var thread = new Thread(() => { try { action(); } catch (Exception e) { error = e; } });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            thread.Join();
            if (error != null) throw new System.Reflection.TargetInvocationException(error);
        }
    }

    /// <summary>Low-level Windows hook installed on the thread of the first subscriber.</summary>
    internal sealed class LowLevelHook {
        private readonly int _type;
        private readonly Func<int, IntPtr, IntPtr, bool> _handler;
        private readonly NativeMethods.HookProc _proc;
        private IntPtr _hook;

        public LowLevelHook(int type, Func<int, IntPtr, IntPtr, bool> handler) {
            _type = type;
            _handler = handler;
            _proc = Callback;
        }

        public void Update(bool needed) {
            if (needed && _hook == IntPtr.Zero)
                _hook = NativeMethods.SetWindowsHookEx(_type, _proc, NativeMethods.GetModuleHandle(Process.GetCurrentProcess().MainModule.ModuleName), 0);
            else if (!needed && _hook != IntPtr.Zero) {
                NativeMethods.UnhookWindowsHookEx(_hook);
                _hook = IntPtr.Zero;
            }
        }

        private IntPtr Callback(int nCode, IntPtr wParam, IntPtr lParam) {
            if (nCode >= 0 && _handler(wParam.ToInt32(), wParam, lParam)) return new IntPtr(1);
            return NativeMethods.CallNextHookEx(_hook, nCode, wParam, lParam);
        }

        internal static PresentationSource Source {
            get { return PresentationSource.CurrentSources.OfType<PresentationSource>().FirstOrDefault(); }
        }
    }

    /// <summary>Global key-down events (WH_KEYBOARD_LL); a handled event is swallowed.</summary>
    public static class KeyboardHook {
        private static KeyEventHandler _keyDown;
        private static readonly LowLevelHook Hook = new LowLevelHook(13, OnKey);

        public static event KeyEventHandler KeyDown {
            add { _keyDown += value; Hook.Update(_keyDown != null); }
            remove { _keyDown -= value; Hook.Update(_keyDown != null); }
        }

        private static bool OnKey(int message, IntPtr wParam, IntPtr lParam) {
            var handler = _keyDown;
            var source = LowLevelHook.Source;
            if (handler == null || source == null || (message != 0x100 && message != 0x104)) return false;
            var key = KeyInterop.KeyFromVirtualKey(Marshal.ReadInt32(lParam));
            var args = new KeyEventArgs(Keyboard.PrimaryDevice, source, Environment.TickCount, key) { RoutedEvent = Keyboard.KeyDownEvent };
            handler(null, args);
            return args.Handled;
        }
    }

    /// <summary>Global mouse events (WH_MOUSE_LL); a handled event is swallowed.</summary>
    public static class MouseHook {
        private static MouseEventHandler _move;
        private static MouseWheelEventHandler _wheel;
        private static MouseButtonEventHandler _down, _up;
        private static readonly LowLevelHook Hook = new LowLevelHook(14, OnMouse);

        private static void Update() { Hook.Update(_move != null || _wheel != null || _down != null || _up != null); }

        public static event MouseEventHandler MouseMove { add { _move += value; Update(); } remove { _move -= value; Update(); } }
        public static event MouseWheelEventHandler MouseWheel { add { _wheel += value; Update(); } remove { _wheel -= value; Update(); } }
        public static event MouseButtonEventHandler MouseDown { add { _down += value; Update(); } remove { _down -= value; Update(); } }
        public static event MouseButtonEventHandler MouseUp { add { _up += value; Update(); } remove { _up -= value; Update(); } }

        private static bool OnMouse(int message, IntPtr wParam, IntPtr lParam) {
            int time = Environment.TickCount;
            switch (message) {
                case 0x200:
                    if (_move == null) return false;
                    var move = new MouseEventArgs(Mouse.PrimaryDevice, time) { RoutedEvent = Mouse.MouseMoveEvent };
                    _move(null, move);
                    return move.Handled;
                case 0x20A:
                    if (_wheel == null) return false;
                    int delta = (short)(Marshal.ReadInt32(lParam, 8) >> 16);
                    var wheel = new MouseWheelEventArgs(Mouse.PrimaryDevice, time, delta) { RoutedEvent = Mouse.MouseWheelEvent };
                    _wheel(null, wheel);
                    return wheel.Handled;
                case 0x201: return Button(_down, MouseButton.Left, time, Mouse.MouseDownEvent);
                case 0x204: return Button(_down, MouseButton.Right, time, Mouse.MouseDownEvent);
                case 0x207: return Button(_down, MouseButton.Middle, time, Mouse.MouseDownEvent);
                case 0x202: return Button(_up, MouseButton.Left, time, Mouse.MouseUpEvent);
                case 0x205: return Button(_up, MouseButton.Right, time, Mouse.MouseUpEvent);
                case 0x208: return Button(_up, MouseButton.Middle, time, Mouse.MouseUpEvent);
            }
            return false;
        }

        private static bool Button(MouseButtonEventHandler handler, MouseButton button, int time, RoutedEvent routedEvent) {
            if (handler == null) return false;
            var args = new MouseButtonEventArgs(Mouse.PrimaryDevice, time, button) { RoutedEvent = routedEvent };
            handler(null, args);
            return args.Handled;
        }
    }

    public enum HotkeyStatus {
        None,
        Ok,
        Failed
    }

    /// <summary>A named global hotkey and whether its registration succeeded.</summary>
    public class HotkeyInfo {
        public HotkeyInfo(string name, KeyGesture keyGesture) {
            Name = name;
            KeyGesture = keyGesture;
        }

        public string Name { get; private set; }
        public KeyGesture KeyGesture { get; private set; }
        public HotkeyStatus Status { get; set; }
        internal int Id { get; set; }
    }

    public class HotkeyEventArgs : EventArgs {
        public HotkeyEventArgs(HotkeyInfo hotkey) {
            Hotkey = hotkey;
        }

        public HotkeyInfo Hotkey { get; private set; }
        public KeyGesture KeyGesture { get { return Hotkey.KeyGesture; } }
        public bool Handled { get; set; }
    }

    /// <summary>
    /// Global hotkeys (RegisterHotKey on a hidden window of the first caller's thread); subscribers
    /// are called for the gesture they subscribed to.
    /// </summary>
    public static class HotkeyManager {
        private class Subscription {
            public object Owner;
            public KeyGesture Gesture;
            public Action<HotkeyEventArgs> Handler;
        }

        private static readonly List<HotkeyInfo> Hotkeys = new List<HotkeyInfo>();
        private static readonly List<Subscription> Subscriptions = new List<Subscription>();
        private static HwndSource _window;
        private static int _nextId = 0x1000;
        private static bool _paused;

        private static IntPtr Handle {
            get {
                if (_window == null) {
                    _window = new HwndSource(new HwndSourceParameters("HotkeyManager") { Width = 0, Height = 0, WindowStyle = 0 });
                    _window.AddHook(WndProc);
                }
                return _window.Handle;
            }
        }

        private static bool Same(KeyGesture a, KeyGesture b) {
            return a != null && b != null && a.Key == b.Key && a.Modifiers == b.Modifiers;
        }

        private static bool Register(HotkeyInfo info) {
            var gesture = info.KeyGesture;
            uint modifiers = 0;
            if ((gesture.Modifiers & ModifierKeys.Alt) != 0) modifiers |= 1;
            if ((gesture.Modifiers & ModifierKeys.Control) != 0) modifiers |= 2;
            if ((gesture.Modifiers & ModifierKeys.Shift) != 0) modifiers |= 4;
            if ((gesture.Modifiers & ModifierKeys.Windows) != 0) modifiers |= 8;
            if (info.Id == 0) info.Id = _nextId++;
            bool ok = NativeMethods.RegisterHotKey(Handle, info.Id, modifiers | 0x4000, (uint)KeyInterop.VirtualKeyFromKey(gesture.Key));
            info.Status = ok ? HotkeyStatus.Ok : HotkeyStatus.Failed;
            return ok;
        }

        public static bool AddHotkey(HotkeyInfo info) {
            if (info == null || info.KeyGesture == null) return false;
            Hotkeys.Add(info);
            return _paused ? true : Register(info);
        }

        public static void RemoveHotkey(HotkeyInfo info) {
            if (info == null || !Hotkeys.Remove(info)) return;
            if (info.Status == HotkeyStatus.Ok) NativeMethods.UnregisterHotKey(Handle, info.Id);
            info.Status = HotkeyStatus.None;
        }

        /// <summary>Drops every registered hotkey and registers the given ones.</summary>
        public static void ReInitHotkey(HotkeyInfo[] hotkeys) {
            foreach (var info in Hotkeys.ToArray()) RemoveHotkey(info);
            foreach (var info in hotkeys) AddHotkey(info);
        }

        public static void Subscribe(object owner, KeyGesture gesture, Action<HotkeyEventArgs> handler) {
            Subscriptions.Add(new Subscription { Owner = owner, Gesture = gesture, Handler = handler });
        }

        public static void Unsubscribe(object owner) {
            Subscriptions.RemoveAll(s => ReferenceEquals(s.Owner, owner));
        }

        public static void Pause() {
            if (_paused) return;
            _paused = true;
            foreach (var info in Hotkeys.Where(h => h.Status == HotkeyStatus.Ok)) NativeMethods.UnregisterHotKey(Handle, info.Id);
        }

        public static void Resume() {
            if (!_paused) return;
            _paused = false;
            foreach (var info in Hotkeys) Register(info);
        }

        public static void CleanupAll() {
            foreach (var info in Hotkeys.ToArray()) RemoveHotkey(info);
            Subscriptions.Clear();
            if (_window != null) {
                _window.Dispose();
                _window = null;
            }
        }

        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) {
            if (msg != 0x312) return IntPtr.Zero;
            var info = Hotkeys.FirstOrDefault(h => h.Id == wParam.ToInt32());
            if (info == null) return IntPtr.Zero;
            var args = new HotkeyEventArgs(info);
            foreach (var s in Subscriptions.Where(s => Same(s.Gesture, info.KeyGesture)).ToArray()) {
                s.Handler(args);
                if (args.Handled) break;
            }
            handled = true;
            return IntPtr.Zero;
        }
    }

    public class SingletonAppStartupEventArgs : EventArgs {
        public SingletonAppStartupEventArgs(string[] args, bool isFirstInstance) {
            Args = args;
            IsFirstInstance = isFirstInstance;
        }

        public string[] Args { get; private set; }
        public bool IsFirstInstance { get; private set; }
    }

    /// <summary>
    /// Application that runs once per user: a second start hands its arguments to the first
    /// (named pipe) and exits; the first raises SingletonStartup for its own and each handed-on start.
    /// </summary>
    public class SingletonApplication : Application {
        private Mutex _mutex;

        public event EventHandler<SingletonAppStartupEventArgs> SingletonStartup;

        private static string InstanceName {
            get { return "SingletonApplication." + Environment.UserName + "." + Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.FileName); }
        }

        protected override void OnStartup(StartupEventArgs e) {
            base.OnStartup(e);
            bool created;
            _mutex = new Mutex(true, InstanceName, out created);
            if (!created) {
                try {
                    using (var pipe = new NamedPipeClientStream(".", InstanceName, PipeDirection.Out)) {
                        pipe.Connect(3000);
                        using (var writer = new StreamWriter(pipe)) writer.Write(string.Join("\n", e.Args));
                    }
                } catch (Exception) { }
                Shutdown();
                return;
            }
            new Thread(Listen) { IsBackground = true }.Start();
            RaiseStartup(e.Args, true);
        }

        private void Listen() {
            while (true) {
                try {
                    using (var pipe = new NamedPipeServerStream(InstanceName, PipeDirection.In)) {
                        pipe.WaitForConnection();
                        string text = new StreamReader(pipe).ReadToEnd();
                        var args = text.Length == 0 ? new string[0] : text.Split('\n');
                        Dispatcher.BeginInvoke(new Action(() => RaiseStartup(args, false)));
                    }
                } catch (Exception) {
                    return;
                }
            }
        }

        private void RaiseStartup(string[] args, bool first) {
            var handler = SingletonStartup;
            if (handler != null) handler(this, new SingletonAppStartupEventArgs(args, first));
        }

        protected override void OnExit(ExitEventArgs e) {
            if (_mutex != null) _mutex.Dispose();
            base.OnExit(e);
        }
    }
}
