using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

/// <summary>
/// A transparent safe-area guide for a recording already saved in a 9:16 phone-reel format. The rectangles are
/// in the canvas' logical coordinates, use the same 1 px inset as the Preview export frame, and are never folded
/// into the pixels or undo history.
/// </summary>
public readonly record struct RecordingReelGuideLayout(LogicalRect Frame, LogicalRect SafeArea)
{
    /// <summary>
    /// Returns null for non-finite sizes, sizes of 2 or less (nothing left inside the 1 px inset),
    /// or other guides. Example: Instagram at 1080×1920 gives frame (1, 1, 1078, 1918) and safe
    /// area (1, 269.52, 905.52, 1208.34).
    /// </summary>
    public static RecordingReelGuideLayout? Place(RecordingReelGuide guide, double width, double height)
    {
        if (!double.IsFinite(width) || !double.IsFinite(height) || width <= 2 || height <= 2
            || guide is not (RecordingReelGuide.Instagram or RecordingReelGuide.YouTubeShorts))
        {
            return null;
        }

        var frame = new LogicalRect(1, 1, width - 2, height - 2);
        var insets = guide switch
        {
            RecordingReelGuide.Instagram => (Top: 0.14, Bottom: 0.23, Right: 0.16),
            _ => (Top: 0.13, Bottom: 0.27, Right: 0.17)
        };
        return new RecordingReelGuideLayout(frame, new LogicalRect(
            frame.X,
            frame.Y + frame.Height * insets.Top,
            frame.Width * (1 - insets.Right),
            frame.Height * (1 - insets.Top - insets.Bottom)));
    }
}
