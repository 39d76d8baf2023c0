/*
 * Works out where the screen capture and the camera feed sit on a recording canvas, checks custom
 * canvas sizes, and maps pointer positions to normalized screen coordinates. Place rejects empty
 * bounds or camera sizes. Otherwise it asks ForLayout for one layout, or for both ends of a
 * transition, and blends every field linearly by progress. RecordingCanvasLayout hit-tests points
 * against the visible card and its rounded corners before normalizing them against the screen
 * rect.
 */
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

public readonly record struct RecordingCameraPlacement(
    LogicalRect Screen,
    LogicalRect Camera,
    double Radius,
    double Opacity,
    double Cutout = 0)
{
    /// Screen area and bubble for this moment, or both if its camera layout is mid-transition.
    public static RecordingCameraPlacement? Place(
        LogicalRect bounds,
        uint cameraWidth,
        uint cameraHeight,
        RecordingCameraLayout layout,
        RecordingCameraTransition? transition = null)
    {
        if (bounds.Width <= 0 || bounds.Height <= 0 || cameraWidth == 0 || cameraHeight == 0)
        {
            return null;
        }

        if (transition is not { } blend)
        {
            return ForLayout(bounds, cameraWidth, cameraHeight, layout);
        }

        // Each end is told the other layout, so a ScreenOnly end takes the cutout style of the
        // layout it blends with and the bubble keeps its shape while fading.
        var from = ForLayout(bounds, cameraWidth, cameraHeight, blend.From, blend.To);
        var to = ForLayout(bounds, cameraWidth, cameraHeight, blend.To, blend.From);
        return new RecordingCameraPlacement(
            MixRect(from.Screen, to.Screen),
            MixRect(from.Camera, to.Camera),
            Mix(from.Radius, to.Radius),
            Mix(from.Opacity, to.Opacity),
            Mix(from.Cutout, to.Cutout));

        // Progress 0 yields From and 1 yields To; for example, a radius going from 8 to 0 at
        // progress 0.25 gives 6.
        double Mix(double a, double b) => a + (b - a) * blend.Progress;
        LogicalRect MixRect(LogicalRect a, LogicalRect b) => new(Mix(a.X, b.X), Mix(a.Y, b.Y), Mix(a.Width, b.Width), Mix(a.Height, b.Height));
    }

    /// Equal halves with a small middle gap, full screen height each.
    public static RecordingCameraPlacement SplitScreen(LogicalRect bounds)
    {
        // The gap is 1.8% of the shorter side: 1920x1080 gives a gap of 19.44 and halves of
        // 950.28, with the screen on the left and the camera right-aligned.
        var gap = Math.Min(bounds.Width, bounds.Height) * 0.018;
        var half = (bounds.Width - gap) / 2;
        return new RecordingCameraPlacement(
            bounds with { Width = half },
            new LogicalRect(bounds.X + bounds.Width - half, bounds.Y, half, bounds.Height),
            0,
            1);
    }

    private static RecordingCameraPlacement ForLayout(
        LogicalRect bounds,
        uint cameraWidth,
        uint cameraHeight,
        RecordingCameraLayout layout,
        RecordingCameraLayout? adjacent = null)
    {
        if (layout == RecordingCameraLayout.CameraOnly)
        {
            // The screen is parked one full width left of the canvas, so a transition to or from
            // CameraOnly slides it horizontally.
            return new RecordingCameraPlacement(bounds with { X = bounds.X - bounds.Width }, bounds, 0, 1);
        }
        if (layout == RecordingCameraLayout.SplitScreen)
        {
            return SplitScreen(bounds);
        }
        var screenOnly = layout == RecordingCameraLayout.ScreenOnly;
        var cutout = (screenOnly ? adjacent : layout) == RecordingCameraLayout.CameraCutout;
        var camera = RecordingCameraPreview.OverlayBounds(bounds, cameraWidth, cameraHeight, cutout)!.Value;
        // Bubble corners are 8% of the smaller camera side; cutout placements have square corners.
        var radius = cutout ? 0 : Math.Min(camera.Width, camera.Height) * 0.08;
        if (screenOnly)
        {
            // The hidden bubble sits lower by 5% of the shorter side, with opacity 0 below, so
            // leaving ScreenOnly lifts it up as it fades in.
            camera = camera with { Y = camera.Y + Math.Min(bounds.Width, bounds.Height) * 0.05 };
        }
        return new RecordingCameraPlacement(bounds, camera, radius, screenOnly ? 0 : 1, cutout ? 1 : 0);
    }
}

public readonly record struct RecordingCanvasSize(uint Width, uint Height)
{
    public const int Minimum = 64, Maximum = 4096;
    /// <summary>
    /// Positivity is checked before the uint cast so negative values can't wrap into a valid range.
    /// </summary>
    public static bool IsSupported(int width, int height) =>
        width > 0 && height > 0 && new RecordingCanvasSize((uint)width, (uint)height).IsCustomSize;
    public static RecordingCanvasSize Make(int width, int height) => IsSupported(width, height)
        ? new((uint)width, (uint)height) : throw new ArgumentOutOfRangeException(nameof(width));
    /// <summary>
    /// Both sides must be even and within 64 to 4096, and the area must not exceed 8847360:
    /// 4096x2160 passes, 4096x2162 fails.
    /// </summary>
    public bool IsCustomSize =>
        Width is >= Minimum and <= Maximum
        && Height is >= Minimum and <= Maximum
        && Width % 2 == 0
        && Height % 2 == 0
        && Width * Height <= 8847360u;
}

public readonly record struct RecordingCanvasShadow(LogicalRect Shape, LogicalRect Clip, double Radius, double Blur, double Opacity);

public readonly record struct RecordingCanvasLayout(
    LogicalRect Card,
    LogicalRect VisibleCard,
    LogicalRect SourceCrop,
    LogicalRect Screen,
    double CornerRadius,
    RecordingCanvasShadow? Shadow)
{
    public LogicalPoint? FocusPointAt(LogicalPoint location)
    {
        var x = location.X - VisibleCard.X;
        var y = location.Y - VisibleCard.Y;
        // Points outside the visible card are rejected first.
        if (!(x >= 0 && x < VisibleCard.Width && y >= 0 && y < VisibleCard.Height))
        {
            return null;
        }
        var radius = CornerRadius;
        // The offset from the card shrunk by the radius is non-zero only in a corner zone; beyond
        // the radius the point lies outside the rounded corner.
        var (dx, dy) = (location.X - Math.Clamp(location.X, Card.X + radius, Card.X + Card.Width - radius),
            location.Y - Math.Clamp(location.Y, Card.Y + radius, Card.Y + Card.Height - radius));
        return dx * dx + dy * dy > radius * radius
            ? null
            : new LogicalPoint(
                Math.Clamp((location.X - Screen.X) / Screen.Width, 0, 1),
                Math.Clamp((location.Y - Screen.Y) / Screen.Height, 0, 1));
    }

    public LogicalRect NormalizedSourceCrop(uint width, uint height)
    {
        // The pixel crop is divided by the frame size, and width and height are capped so the crop
        // ends at 1 or before.
        var x = Math.Clamp(SourceCrop.X / width, 0.0, 1);
        var y = Math.Clamp(SourceCrop.Y / height, 0.0, 1);
        return new LogicalRect(x, y, Math.Clamp(SourceCrop.Width / width, 0.0, 1 - x), Math.Clamp(SourceCrop.Height / height, 0.0, 1 - y));
    }
}
