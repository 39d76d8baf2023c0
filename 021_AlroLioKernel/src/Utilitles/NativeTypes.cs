using System.Runtime.InteropServices;

namespace ValteVik.Kr.Utilitles {
    /// <summary>Win32 POINT.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT {
        /// <summary>
        /// Sequential layout keeps the field order of the Win32 structure, so fields must not be
        /// reordered.
        /// </summary>
        public int X;
        public int Y;

        public POINT(int x, int y) {
            X = x;
            Y = y;
        }
    }

    /// <summary>Win32 RECT.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        /// <summary>
        /// Left 10 and Right 110 give a width of 100.
        /// </summary>
        public int Width { get { return Right - Left; } }
        public int Height { get { return Bottom - Top; } }
    }

    /// <summary>Win32 ShowWindow commands (SW_*).</summary>
    public enum WindowShowStyle : uint {
        /// <summary>
        /// Values are passed straight to Win32, so they must match the SW_* numbers.
        /// </summary>
        Hide = 0,
        ShowNormal = 1,
        ShowMinimized = 2,
        ShowMaximized = 3,
        ShowNormalNoActivate = 4,
        Show = 5,
        Minimize = 6,
        ShowMinNoActivate = 7,
        ShowNoActivate = 8,
        Restore = 9,
        ShowDefault = 10,
        ForceMinimized = 11
    }
}
