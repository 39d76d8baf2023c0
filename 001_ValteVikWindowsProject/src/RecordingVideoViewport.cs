/*
 * Fit and Cover scale the video uniformly and centre it in the view: Fit keeps the whole video
 * visible, and Cover fills the view. Intersect clips such a rect to what is on screen, and
 * SourceCrop maps the clipped part back into video pixels.
 */
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

/// <summary>
/// Places a video of known pixel size inside a logical view.
/// </summary>
public static class RecordingVideoViewport
{
    public static LogicalRect? Fit(double viewWidth, double viewHeight, uint videoWidth, uint videoHeight)
        => Place(viewWidth, viewHeight, videoWidth, videoHeight, false);

    public static LogicalRect? Cover(double viewWidth, double viewHeight, uint videoWidth, uint videoHeight)
        => Place(viewWidth, viewHeight, videoWidth, videoHeight, true);

    public static LogicalRect? Intersect(LogicalRect first, LogicalRect second)
    {
        var left = Math.Max(first.X, second.X);
        var top = Math.Max(first.Y, second.Y);
        var right = Math.Min(first.X + first.Width, second.X + second.Width);
        var bottom = Math.Min(first.Y + first.Height, second.Y + second.Height);
        // Null when the overlap has no positive area; the negated comparisons also give null for
        // NaN edges.
        return !(right > left) || !(bottom > top) ? null : new(left, top, right - left, bottom - top);
    }

    public static LogicalRect SourceCrop(LogicalRect projected, LogicalRect visible, uint sourceWidth, uint sourceHeight)
    {
        var scaleX = sourceWidth / projected.Width;
        var scaleY = sourceHeight / projected.Height;
        var x = Math.Max(0, (visible.X - projected.X) * scaleX);
        var y = Math.Max(0, (visible.Y - projected.Y) * scaleY);
        // Example: projected (0,-50,200,200), visible (0,0,200,100) and source 100x100 give a
        // scale of 0.5 and a crop of (0,25,100,50). Min keeps the crop inside the source.
        return new(x, y, Math.Min(sourceWidth - x, visible.Width * scaleX), Math.Min(sourceHeight - y, visible.Height * scaleY));
    }

    private static LogicalRect? Place(double viewWidth, double viewHeight, uint videoWidth, uint videoHeight, bool fills)
    {
        if (!double.IsFinite(viewWidth) || !double.IsFinite(viewHeight) || viewWidth <= 0 || viewHeight <= 0 || videoWidth == 0 || videoHeight == 0)
        {
            return null;
        }
        var horizontal = viewWidth / videoWidth;
        var vertical = viewHeight / videoHeight;
        // For a 200x100 view and a 100x100 video, Fit picks scale 1 and places (50,0,100,100),
        // while Cover picks scale 2 and places (0,-50,200,200), overflowing equally above and
        // below.
        var scale = fills ? Math.Max(horizontal, vertical) : Math.Min(horizontal, vertical);
        var width = videoWidth * scale;
        var height = videoHeight * scale;
        return new((viewWidth - width) / 2, (viewHeight - height) / 2, width, height);
    }
}
