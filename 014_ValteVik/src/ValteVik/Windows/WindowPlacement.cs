using System.Drawing;
using System.Runtime.InteropServices;
using Microsoft.UI.Windowing;
using ValteVik.Windows.Project;
using Windows.Graphics;

namespace ValteVik.Windows;

/// <summary>Places app windows on a display in physical pixels (AppWindow plus Get/SetWindowPlacement).</summary>
internal static class WindowPlacement
{
    /// <summary>A window's restored bounds and show state as Win32 keeps them.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct NativePlacement
    {
        public int Length, Flags, ShowCommand;
        public int MinX, MinY, MaxX, MaxY;
        public int Left, Top, Right, Bottom;
    }

    private const int SwShowMinimized = 2, SwRestore = 9;

    /// <summary>The display's work area in screen coordinates.</summary>
    internal static Rectangle ScreenWorkArea(DisplayArea display) =>
        DesktopWindowLayout.ScreenWorkArea(new Point(display.OuterBounds.X, display.OuterBounds.Y),
            new Rectangle(display.WorkArea.X, display.WorkArea.Y, display.WorkArea.Width, display.WorkArea.Height));

    /// <summary>Moves the window onto the display first, so its size is then measured at that display's scale.</summary>
    internal static void MoveToDisplay(AppWindow window, DisplayArea display, Rectangle workArea)
    {
        var position = window.Position;
        if (display.OuterBounds.X <= position.X && position.X < display.OuterBounds.X + display.OuterBounds.Width &&
            display.OuterBounds.Y <= position.Y && position.Y < display.OuterBounds.Y + display.OuterBounds.Height)
            return;
        window.Move(new PointInt32(workArea.X, workArea.Y));
    }

    /// <summary>Sizes the client area to width × height DIPs (capped at the work area) and centres the window in it.</summary>
    internal static void ResizeClientAndCenter(AppWindow window, nint handle, Rectangle workArea, double width, double height)
    {
        var dpi = handle == 0 ? 0u : GetDpiForWindow(handle);
        var scale = dpi == 0 ? 1.0 : dpi / 96.0;
        var frame = new Size(Math.Max(0, window.Size.Width - window.ClientSize.Width),
            Math.Max(0, window.Size.Height - window.ClientSize.Height));
        var client = DesktopWindowLayout.FitClientSize(workArea.Size, frame, scale, width, height);
        window.ResizeClient(new SizeInt32(client.Width, client.Height));
        var position = DesktopWindowLayout.Position(workArea, new Size(window.Size.Width, window.Size.Height));
        window.Move(new PointInt32(position.X, position.Y));
    }

    /// <summary>The placement of a visible, not minimized window; null otherwise or when Windows can't read it.</summary>
    internal static NativePlacement? ReadVisiblePlacement(nint handle)
    {
        var placement = new NativePlacement { Length = Marshal.SizeOf<NativePlacement>() };
        return handle != 0 && IsWindowVisible(handle) && GetWindowPlacement(handle, ref placement) &&
            placement.ShowCommand != SwShowMinimized
            ? placement
            : null;
    }

    /// <summary>Puts back a placement read earlier; a minimized one comes back restored.</summary>
    internal static bool RestorePlacement(nint handle, NativePlacement placement)
    {
        placement.Length = Marshal.SizeOf<NativePlacement>();
        if (placement.ShowCommand == SwShowMinimized) placement.ShowCommand = SwRestore;
        return handle != 0 && SetWindowPlacement(handle, ref placement);
    }

    [DllImport("user32.dll", ExactSpelling = true)]
    private static extern uint GetDpiForWindow(nint window);

    [DllImport("user32.dll", ExactSpelling = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool IsWindowVisible(nint window);

    [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool GetWindowPlacement(nint window, ref NativePlacement placement);

    [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool SetWindowPlacement(nint window, ref NativePlacement placement);
}
