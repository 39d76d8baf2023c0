// Stand-in for CsWin32's generated Windows.Win32 code (NativeMethods.txt is not in the sources).
// The app imports these namespaces but calls no Win32 function through them, so each namespace
// holds only its basic handle or enum type; a called function is added to PInvoke with a
// DllImport of the real Windows function.
namespace Windows.Win32
{
    public static partial class PInvoke
    {
    }

    namespace Foundation
    {
        public readonly struct HWND(nint value)
        {
            public readonly nint Value = value;
            public static implicit operator nint(HWND handle) => handle.Value;
            public static explicit operator HWND(nint value) => new(value);
        }
    }

    namespace Graphics.Gdi
    {
        public readonly struct HMONITOR(nint value)
        {
            public readonly nint Value = value;
        }
    }

    namespace Graphics.Dwm
    {
        public enum DWMWINDOWATTRIBUTE
        {
        }
    }

    namespace UI.WindowsAndMessaging
    {
        public enum SHOW_WINDOW_CMD
        {
        }
    }

    namespace UI.Input.KeyboardAndMouse
    {
        public enum VIRTUAL_KEY : ushort
        {
        }
    }
}
