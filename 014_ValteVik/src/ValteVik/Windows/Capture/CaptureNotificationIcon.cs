using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using ValteVik.Windows.Services;
using Drawing = System.Drawing;

namespace ValteVik.Windows.Services
{
    /// <summary>One entry of the tray menu; Separator draws a line.</summary>
    public sealed record NotificationMenuItem(int Id, string Label, bool Enabled)
    {
        /// <summary>
        /// ShowMenu compares by reference. A record equality check would also match any other item
        /// built as (-1, "", false), so only this instance draws a separator.
        /// </summary>
        public static NotificationMenuItem Separator { get; } = new(-1, string.Empty, false);
    }
}

namespace ValteVik.Windows.Capture
{
    public enum NotificationIconState { Idle, Recording, Paused, Progress }

    /// <summary>The tray icon (Shell_NotifyIcon): a click opens the window, the context menu is read fresh
    /// each time and its choice goes back with the window that had the foreground before the menu.</summary>
    public sealed class CaptureNotificationIcon : IDisposable
    {
        private const uint Add = 0, Modify = 1, Delete = 2, SetVersion = 4;
        private const uint MessageFlag = 1, IconFlag = 2, TipFlag = 4, ShowTipFlag = 0x80;
        /// <summary>
        /// The tray event arrives in the low word of lParam, which is the callback format once
        /// version 4 is set.
        /// </summary>
        private const uint CallbackMessage = 0x8001, ContextMenu = 0x007B, Select = 0x0400, KeySelect = 0x0401, LeftUp = 0x0202;
        private readonly CaptureMessageWindow _window;
        /// <summary>
        /// The TaskbarCreated message id is assigned at run time, so it is read once per instance
        /// rather than hard-coded.
        /// </summary>
        private readonly uint _taskbarCreated = RegisterWindowMessageW("TaskbarCreated");
        private readonly Dictionary<NotificationIconState, nint> _icons = new();
        private readonly Func<IReadOnlyList<NotificationMenuItem>> _readMenu;
        private readonly Action<int, ForegroundCaptureWindow> _command;
        private readonly Action _open;
        private readonly Action<bool> _availabilityChanged;
        /// <summary>
        /// This holds the last requested state, even while hidden, so the icon can be restored
        /// after Explorer restarts.
        /// </summary>
        private (bool Visible, NotificationIconState State, string Tip) _shown = (false, NotificationIconState.Idle, "ValteVik");

        public bool IsRegistered { get; private set; }

        public CaptureNotificationIcon(nint owner, Stream artwork, Func<IReadOnlyList<NotificationMenuItem>> readMenu,
            Action<int, ForegroundCaptureWindow> command, Action open, Action<bool> availabilityChanged)
        {
            (_readMenu, _command, _open, _availabilityChanged) = (readMenu, command, open, availabilityChanged);
            using (var source = new Drawing.Bitmap(artwork))
            {
                // One HICON is made per state up front. Each is freed in Dispose, and the source
                // bitmap is released once all icons exist.
                foreach (var state in Enum.GetValues<NotificationIconState>()) _icons[state] = CreateIcon(source, state);
            }
            _window = new CaptureMessageWindow(Receive, messageOnly: false);
        }

        public void Update(bool visible, NotificationIconState state, string tooltip)
        {
            // The state is recorded before any shell call, so a later TaskbarCreated replays what
            // was asked for even if the call failed.
            _shown = (visible, state, tooltip);
            if (!visible)
            {
                if (IsRegistered) Notify(Delete, state, tooltip);
                SetRegistered(false);
                return;
            }
            // If Modify fails, the icon is added again. It counts as registered only when both Add
            // and SetVersion succeed.
            if (IsRegistered && Notify(Modify, state, tooltip)) return;
            SetRegistered(Notify(Add, state, tooltip) && Notify(SetVersion, state, tooltip));
        }

        private nint? Receive(uint message, nint wParam, nint lParam)
        {
            if (message == _taskbarCreated)
            {
                // Explorer restarted: the icon is gone and is added again.
                IsRegistered = false;
                Update(_shown.Visible, _shown.State, _shown.Tip);
                return 0;
            }
            if (message != CallbackMessage) return null;
            switch ((uint)(lParam & 0xFFFF))
            {
                case Select or KeySelect or LeftUp: _open(); break;
                case ContextMenu: ShowMenu(); break;
            }
            return 0;
        }

        private void ShowMenu()
        {
            // The foreground window is read before the menu takes the foreground, so a command
            // acts on the window the user was in.
            var foreground = WindowCaptureProtection.ReadForegroundCaptureWindow();
            var items = _readMenu();
            var menu = CreatePopupMenu();
            try
            {
                // Menu ids are the item index plus one, because TrackPopupMenuEx returns 0 when
                // the menu is dismissed. For example, item 0 gets id 1.
                for (var i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    if (ReferenceEquals(item, NotificationMenuItem.Separator)) AppendMenuW(menu, 0x800, 0, null);
                    else AppendMenuW(menu, item.Enabled ? 0u : 1u, (nuint)(i + 1), item.Label);
                }
                GetCursorPos(out var point);
                // The owner window must be in the foreground, or the menu does not close when the
                // user clicks elsewhere.
                SetForegroundWindow(_window.Handle);
                // 0x0100 returns the chosen id instead of posting WM_COMMAND. 0x0002 lets the
                // right button choose.
                var chosen = TrackPopupMenuEx(menu, 0x0100 | 0x0002, point.X, point.Y, _window.Handle, 0);
                // A null message is posted after the menu returns so that the next menu opening
                // closes properly.
                PostMessageW(_window.Handle, 0, 0, 0);
                // The range check ignores 0 (dismissed) and any id outside the list that was read
                // for this menu.
                if (chosen > 0 && chosen <= items.Count) _command(items[chosen - 1].Id, foreground);
            }
            finally
            {
                DestroyMenu(menu);
            }
        }

        private bool Notify(uint action, NotificationIconState state, string tooltip)
        {
            // Tip is a 128-character buffer, so the tooltip is cut to 127 characters to leave room
            // for the terminator.
            var data = new IconData
            {
                Size = (uint)Marshal.SizeOf<IconData>(),
                Window = _window.Handle,
                ID = 1,
                Flags = MessageFlag | IconFlag | TipFlag | ShowTipFlag,
                CallbackMessage = CallbackMessage,
                Icon = _icons[state],
                Tip = tooltip.Length > 127 ? tooltip[..127] : tooltip,
                Version = 4
            };
            return Shell_NotifyIconW(action, ref data);
        }

        private void SetRegistered(bool registered)
        {
            if (IsRegistered == registered) return;
            IsRegistered = registered;
            _availabilityChanged(registered);
        }

        /// <summary>The artwork at tray size, with a coloured dot for recording, paused and working states.</summary>
        private static nint CreateIcon(Drawing.Bitmap source, NotificationIconState state)
        {
            // The icon is drawn at 32×32. The 13-pixel dot at (18,18) ends at 31, which leaves a
            // 1-pixel margin at the bottom-right.
            using var bitmap = new Drawing.Bitmap(32, 32);
            using (var graphics = Drawing.Graphics.FromImage(bitmap))
            {
                graphics.InterpolationMode = Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(source, 0, 0, 32, 32);
                Drawing.Color? dot = state switch
                {
                    NotificationIconState.Recording => Drawing.Color.FromArgb(220, 38, 38),
                    NotificationIconState.Paused => Drawing.Color.FromArgb(234, 179, 8),
                    NotificationIconState.Progress => Drawing.Color.FromArgb(37, 99, 235),
                    _ => null
                };
                if (dot is { } color)
                {
                    using var brush = new Drawing.SolidBrush(color);
                    graphics.FillEllipse(brush, 18, 18, 13, 13);
                }
            }
            // GetHicon creates a handle the caller owns. It is freed with DestroyIcon in Dispose.
            return bitmap.GetHicon();
        }

        public void Dispose()
        {
            if (IsRegistered) Notify(Delete, _shown.State, _shown.Tip);
            IsRegistered = false;
            _window.Dispose();
            foreach (var icon in _icons.Values) DestroyIcon(icon);
            _icons.Clear();
        }

        /// <summary>
        /// This mirrors NOTIFYICONDATAW field by field, with inline buffers of 128, 256 and 64
        /// characters. Size is taken from Marshal.SizeOf.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct IconData
        {
            public uint Size; public nint Window; public uint ID, Flags, CallbackMessage; public nint Icon;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string Tip;
            public uint State, StateMask;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string Info;
            public uint Version;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string InfoTitle;
            public uint InfoFlags; public Guid Item; public nint BalloonIcon;
        }

        private struct CursorPoint { public int X, Y; }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)] private static extern bool Shell_NotifyIconW(uint message, ref IconData data);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)] private static extern uint RegisterWindowMessageW(string name);
        [DllImport("user32.dll")] private static extern nint CreatePopupMenu();
        [DllImport("user32.dll")] private static extern bool DestroyMenu(nint menu);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)] private static extern bool AppendMenuW(nint menu, uint flags, nuint id, string? text);
        [DllImport("user32.dll")] private static extern int TrackPopupMenuEx(nint menu, uint flags, int x, int y, nint window, nint parameters);
        [DllImport("user32.dll")] private static extern bool GetCursorPos(out CursorPoint point);
        [DllImport("user32.dll")] private static extern bool SetForegroundWindow(nint window);
        [DllImport("user32.dll")] private static extern bool PostMessageW(nint window, uint message, nint wParam, nint lParam);
        [DllImport("user32.dll")] private static extern bool DestroyIcon(nint icon);
    }
}
