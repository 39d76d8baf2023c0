/*
 * Draws a portrait reel guide over the video preview. RecordingReelGuideLayout.Place turns the
 * chosen guide and the viewport size into an app frame and a safe area, and the bands between them
 * are laid out as canvas rectangles. Resetting clears the choice and hides the overlay, and
 * updating hides it again whenever the preview or canvas rules the guide out.
 */
using ValteVik.Windows.Project;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Input;
using Windows.Foundation;
using ValteVik.Contracts;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Settings;
using ValteVik.Windows.RegionPicker;
using Windows.Graphics;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.Media.Editing;
using Microsoft.UI.Dispatching;
using Windows.UI;
using Windows.Storage;
using Windows.Storage.Pickers;
using Microsoft.Web.WebView2.Core;
using ValteVik.Intelligence;
using VirtualKey = global::Windows.System.VirtualKey;
using VirtualKeyModifiers = global::Windows.System.VirtualKeyModifiers;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    void ResetVideoReelGuide()
    {
        // The enum value, the picker index and the overlay visibility are all reset together, so
        // the picker and the drawn guide show the same state.
        _videoReelGuide = RecordingReelGuide.None;
        VideoReelGuidePicker.SelectedIndex = 0;
        VideoReelGuideOverlay.Visibility = Visibility.Collapsed;
    }

    void UpdateVideoReelGuide(RecordingCanvas canvas, LogicalRect? viewport)
    {
        // The overlay stays hidden unless the project video is showing, the canvas is portrait, a
        // viewport exists and Place yields an app frame with a safe area for the current guide.
        if (!ShowingProjectVideo || !canvas.IsPortrait || viewport is not { } area
            || RecordingReelGuideLayout.Place(_videoReelGuide, area.Width, area.Height) is not (var appFrame, var safeArea))
        {
            VideoReelGuideOverlay.Visibility = Visibility.Collapsed;
            return;
        }

        var contentRight = safeArea.X + safeArea.Width;
        var contentBottom = safeArea.Y + safeArea.Height;
        // The top, bottom and right bands fill the gaps between the frame and the safe area; no
        // left band is drawn. With frame (0,0,100,200) and safe area (0,20,80,160), the top band
        // is 20 high, the bottom band starts at y 180 and is 20 high, and the right band starts at
        // x 80 and is 20 wide and 160 high.
        PlaceGuideRectangle(VideoReelGuideTop,
            new LogicalRect(appFrame.X, appFrame.Y, appFrame.Width, safeArea.Y - appFrame.Y));
        PlaceGuideRectangle(VideoReelGuideBottom,
            new LogicalRect(appFrame.X, contentBottom, appFrame.Width,
                appFrame.Y + appFrame.Height - contentBottom));
        PlaceGuideRectangle(VideoReelGuideRight,
            new LogicalRect(contentRight, safeArea.Y,
                appFrame.X + appFrame.Width - contentRight, safeArea.Height));
        PlaceGuideRectangle(VideoReelGuideSafeArea, safeArea);
        VideoReelGuideOverlay.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// The position is set through Canvas attached properties, so it only takes effect while the
    /// shape sits inside a Canvas.
    /// </summary>
    static void PlaceGuideRectangle(Rectangle shape, LogicalRect bounds)
    {
        Canvas.SetLeft(shape, bounds.X);
        Canvas.SetTop(shape, bounds.Y);
        shape.Width = bounds.Width;
        shape.Height = bounds.Height;
    }
}
