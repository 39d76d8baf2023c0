/*
 * Declares screenshot capture of the full screen, the active monitor, the active window, a window
 * by handle, or a screen region, each shaped by a ScreenshotConfig. One overload takes the region
 * from a supplied bitmap instead of the screen.
 */
using System.Windows;
using System.Windows.Media.Imaging;

namespace SOLVARIO.Capturing
{
    public interface IScreenshotProvider
    {
        Screenshot CaptureFullscreen(ScreenshotConfig config);

        Screenshot CaptureActiveMonitor(ScreenshotConfig config);

        Screenshot CaptureActiveWindow(ScreenshotConfig config);

        Screenshot CaptureWindow(System.IntPtr windowHandle, ScreenshotConfig config);

        Screenshot CaptureRegion(Rect rect, ScreenshotConfig config);

        Screenshot CaptureRegion(BitmapSource source, Rect rect, ScreenshotConfig config);
    }
}
