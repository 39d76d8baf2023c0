/*
 * Sizes and places desktop windows in pixels. Logical sizes are multiplied by the display scale
 * and fitted to the work area minus the window frame, and positions align the window within the
 * work area by fractions, centered by default.
 */
using System.Drawing;

namespace ValteVik.Windows.Project;

/// <summary>Geometry for normal desktop windows after Windows scaling is applied.</summary>
public static class DesktopWindowLayout
{
    public static Rectangle ScreenWorkArea(Point displayOrigin, Rectangle displayWorkArea)
    {
        // Rectangle is a value type, so offsetting the parameter moves the display-relative work
        // area into screen coordinates without changing the caller's copy.
        displayWorkArea.Offset(displayOrigin);
        return displayWorkArea;
    }

    public static Size FitClientSize(
        Size workArea, Size frame, double scale, double width, double height) =>
        new(Fit(width, scale, workArea.Width, frame.Width),
            Fit(height, scale, workArea.Height, frame.Height));

    public static Point Position(
        Rectangle workArea, Size window, double horizontal = 0.5, double vertical = 0.5) =>
        new(workArea.X + Offset(workArea.Width, window.Width, horizontal),
            workArea.Y + Offset(workArea.Height, window.Height, vertical));

    /// <summary>
    /// A window larger than the space gets offset 0, which pins it to the work area's left or top
    /// edge.
    /// </summary>
    private static int Offset(int available, int size, double fraction) =>
        (int)Math.Round(Math.Max(0, available - size) * fraction);

    /// <summary>
    /// For example, 800 logical units at scale 1.5 become 1200 pixels, which are clamped to 984
    /// when 1000 are available and the frame takes 16. The result is at least 1 even when the frame
    /// fills the space.
    /// </summary>
    private static int Fit(double logicalSize, double scale, int available, int frame) =>
        (int)Math.Clamp(Math.Round(logicalSize * scale), 1, Math.Max(1, available - Math.Max(0, frame)));
}
