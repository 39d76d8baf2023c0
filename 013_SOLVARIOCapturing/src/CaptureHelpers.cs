using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SOLVARIO.Common;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace SOLVARIO.Capturing
{
    /// <summary>Conversions between WinForms/GDI+ and WPF geometry and images.</summary>
    public static class WpfToWinFormsHelper
    {
        public static Point ToWpf(this System.Drawing.Point point) { return new Point(point.X, point.Y); }
        public static Size ToWpf(this System.Drawing.Size size) { return new Size(size.Width, size.Height); }
        /// <summary>
        /// An all-zero Rectangle becomes Rect.Empty, not a zero-size rect at the origin, so IsEmpty
        /// checks further on still see it as empty.
        /// </summary>
        public static Rect ToWpf(this Rectangle rect) { return rect.IsEmpty ? Rect.Empty : new Rect(rect.X, rect.Y, rect.Width, rect.Height); }
        /// <summary>
        /// The casts truncate toward zero, so 10.9 becomes 10 and -1.5 becomes -1.
        /// </summary>
        public static System.Drawing.Point ToWinForms(this Point point) { return new System.Drawing.Point((int)point.X, (int)point.Y); }

        public static Rectangle ToWinForms(this Rect rect)
        {
            // Rect.Empty holds infinite values that have no int form, so it is mapped explicitly.
            // Other values are truncated, so a width of 10.7 becomes 10.
            return rect.IsEmpty ? Rectangle.Empty : new Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
        }

        /// <summary>
        /// Rectangle is a struct, so Offset moves only this copy and the caller's value is left as
        /// it was.
        /// </summary>
        public static Rectangle LocationOffset(this Rectangle rect, int x, int y)
        {
            rect.Offset(x, y);
            return rect;
        }

        public static BitmapSource ToImageSource(this Bitmap bitmap)
        {
            // GetHbitmap makes a new GDI object on each call. The finally deletes it even when the
            // conversion throws.
            IntPtr handle = bitmap.GetHbitmap();
            try
            {
                return Imaging.CreateBitmapSourceFromHBitmap(handle, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                NativeMethods.DeleteObject(handle);
            }
        }
    }

    /// <summary>
    /// Screen geometry: "zero-based" coordinates are relative to the top-left corner of the virtual
    /// screen (all monitors), which is where the full-screen surfaces place their origin.
    /// </summary>
    public static class CaptureHelpers
    {
        /// <summary>
        /// The scale stays at 1 (96 dpi) until one of the InitDpi overloads runs.
        /// </summary>
        private static double _dpiX = 1, _dpiY = 1;

        public static double DpiX { get { return _dpiX; } }
        public static double DpiY { get { return _dpiY; } }

        /// <summary>Reads the system DPI scale (1.0 at 96 dpi).</summary>
        /// <summary>Reads the DPI scale of the display the visual is shown on; falls back to the desktop's.</summary>
        public static void InitDpi(System.Windows.Media.Visual visual)
        {
            // M11 and M22 of TransformToDevice are device pixels per WPF unit, e.g. 1.5 at 144
            // dpi.
            var source = System.Windows.PresentationSource.FromVisual(visual);
            // A visual that is not shown has no presentation source and no device transform, so
            // the desktop DPI is read instead.
            if (source == null || source.CompositionTarget == null) { InitDpi(); return; }
            _dpiX = source.CompositionTarget.TransformToDevice.M11;
            _dpiY = source.CompositionTarget.TransformToDevice.M22;
        }

        public static void InitDpi()
        {
            // A Graphics for the zero window handle reports the desktop DPI. For example, 120 dpi
            // / 96 gives a scale of 1.25.
            using (var g = Graphics.FromHwnd(IntPtr.Zero))
            {
                _dpiX = g.DpiX / 96d;
                _dpiY = g.DpiY / 96d;
            }
        }

        public static Rect GetScreenBounds()
        {
            // The virtual screen spans all monitors. Its origin is negative when a monitor sits
            // left of or above the primary one.
            return System.Windows.Forms.SystemInformation.VirtualScreen.ToWpf();
        }

        /// <summary>
        /// With the virtual screen at (-1920, 0), zero-based (100, 50) becomes screen (-1820, 50).
        /// </summary>
        public static Point ZeroBasedToScreen(Point point)
        {
            var origin = System.Windows.Forms.SystemInformation.VirtualScreen.Location;
            return new Point(point.X + origin.X, point.Y + origin.Y);
        }

        public static Rect ZeroBasedToScreen(Rect rect)
        {
            // An empty rect is passed through, because adding the origin to its infinite location
            // would give nonsense.
            return rect.IsEmpty ? rect : new Rect(ZeroBasedToScreen(rect.Location), rect.Size);
        }

        /// <summary>
        /// This is the inverse of ZeroBasedToScreen. The origin is read on each call, so a changed
        /// monitor layout takes effect at once.
        /// </summary>
        public static Rect ScreenTo0Based(Rect rect)
        {
            if (rect.IsEmpty) return rect;
            var origin = System.Windows.Forms.SystemInformation.VirtualScreen.Location;
            return new Rect(rect.X - origin.X, rect.Y - origin.Y, rect.Width, rect.Height);
        }
    }

    /// <summary>A window (or child control) and its screen rectangle.</summary>
    public class WindowInfo
    {
        public WindowInfo(IntPtr handle, Rect rect)
        {
            Handle = handle;
            Rect = rect;
        }

        public IntPtr Handle { get; protected set; }
        public Rect Rect { get; protected set; }
    }

    /// <summary>
    /// Snapshot of the visible windows in Z order (topmost first), with their child controls when
    /// asked, for finding the window under a point.
    /// </summary>
    public class OSWindowManager
    {
        private readonly bool _includeControls;
        private readonly List<WindowInfo> _windows = new List<WindowInfo>();

        public OSWindowManager(bool includeControls)
        {
            _includeControls = includeControls;
            IgnoreWindows = new List<IntPtr>();
        }

        public List<IntPtr> IgnoreWindows { get; protected set; }

        /// <summary>
        /// The snapshot is rebuilt from scratch. Windows that move or appear afterwards are not
        /// seen until the next Refresh.
        /// </summary>
        public void Refresh()
        {
            _windows.Clear();
            // EnumWindows reports top-level windows topmost first, which gives _windows its Z
            // order.
            NativeMethods.EnumWindows((hwnd, l) =>
            {
                // Returning true keeps the enumeration going. Ignored, hidden and minimized
                // windows are skipped together with all their controls.
                if (IgnoreWindows.Contains(hwnd) || !NativeMethods.IsWindowVisible(hwnd) || NativeMethods.IsIconic(hwnd)) return true;
                if (_includeControls)
                {
                    var children = new List<WindowInfo>();
                    NativeMethods.EnumChildWindows(hwnd, (child, l2) =>
                    {
                        // Only visibility is checked here. Controls with an empty rect are still
                        // listed, but GetWindowAtPoint passes over them.
                        if (NativeMethods.IsWindowVisible(child)) children.Add(new WindowInfo(child, GetRect(child)));
                        return true;
                    }, IntPtr.Zero);
                    // Children come parent first, so the deepest controls are tried first.
                    children.Reverse();
                    // A window's controls are added before the window itself, so a point over a
                    // control returns the control.
                    _windows.AddRange(children);
                }
                _windows.Add(new WindowInfo(hwnd, GetRect(hwnd)));
                return true;
            }, IntPtr.Zero);
        }

        public WindowInfo GetWindowAtPoint(Point point)
        {
            // The first match in list order wins, which is the topmost window and its deepest
            // control.
            foreach (var window in _windows)
                if (!window.Rect.IsEmpty && window.Rect.Contains(point)) return window;
            return null;
        }

        /// <summary>The top-level window under a screen point, or null.</summary>
        public static WindowInfo GetWindowAtPointStatic(Point point)
        {
            var hwnd = NativeMethods.WindowFromPoint(point.ToWinForms());
            if (hwnd == IntPtr.Zero) return null;
            // Climbs from the window under the point to an ancestor. When that call yields zero,
            // the hit window itself is kept.
            var root = NativeMethods.GetAncestor(hwnd, 2);
            if (root != IntPtr.Zero) hwnd = root;
            return new WindowInfo(hwnd, GetRect(hwnd));
        }

        internal static Rect GetRect(IntPtr hwnd)
        {
            NativeMethods.RECT r;
            // A failed call or a zero or negative width or height gives Rect.Empty. Callers treat
            // that as "no window".
            if (!NativeMethods.GetWindowRect(hwnd, out r) || r.Right <= r.Left || r.Bottom <= r.Top) return Rect.Empty;
            return new Rect(r.Left, r.Top, r.Right - r.Left, r.Bottom - r.Top);
        }
    }

    internal static class NativeMethods
    {
        internal delegate bool EnumWindowsProc(IntPtr hwnd, IntPtr lParam);
        internal struct RECT { public int Left, Top, Right, Bottom; }

        /// <summary>The system double-click time, used to drop the second click of a double click.</summary>
        public static TimeSpan GetDoubleClickTime()
        {
            return TimeSpan.FromMilliseconds(Se7enRedLines.UI.NativeMethods.GetDoubleClickTime());
        }

        [DllImport("user32.dll")] public static extern bool GetCursorInfo(out SOLVARIO.Common.CursorInfo info);
        [DllImport("user32.dll")] public static extern IntPtr CopyIcon(IntPtr hIcon);
        [DllImport("user32.dll")] public static extern bool GetIconInfo(IntPtr hIcon, out IconInfo info);
        [DllImport("gdi32.dll")] public static extern bool DeleteObject(IntPtr hObject);
        [DllImport("user32.dll")] public static extern bool EnumWindows(EnumWindowsProc proc, IntPtr lParam);
        [DllImport("user32.dll")] public static extern bool EnumChildWindows(IntPtr parent, EnumWindowsProc proc, IntPtr lParam);
        [DllImport("user32.dll")] public static extern bool IsWindowVisible(IntPtr hwnd);
        [DllImport("user32.dll")] public static extern bool IsIconic(IntPtr hwnd);
        [DllImport("user32.dll")] public static extern bool GetWindowRect(IntPtr hwnd, out RECT rect);
        [DllImport("user32.dll")] public static extern IntPtr WindowFromPoint(System.Drawing.Point point);
        [DllImport("user32.dll")] public static extern IntPtr GetAncestor(IntPtr hwnd, uint flags);
        [DllImport("user32.dll")] public static extern IntPtr GetForegroundWindow();
    }
}
