using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ValteVik.Contracts;
using ValteVik.Windows.Services;

namespace ValteVik.Windows.Capture;

// The capture route of a window chosen in capture setup: the window itself, the desktop bounded by
// its frame when the window hides itself from capture, or blocked when neither can be recorded.
public enum RecordingCaptureAuthority { Direct, StandardFallback, Blocked }
public enum GameToolsorityConsentSource { Settings }
public enum GameToolsoritySourceDecision { Direct, BlockUntilConsent, Unavailable }

public static class GameToolsorityImage
{
    public enum Image { None, Protected }

    /// <summary>A window with a display affinity set shows nothing in a direct window capture.</summary>
    public static Image Identify(nint window) =>
        GetWindowDisplayAffinity(window, out var affinity) && affinity != 0 ? Image.Protected : Image.None;

    [DllImport("user32.dll")] private static extern bool GetWindowDisplayAffinity(nint window, out uint affinity);
}

public sealed record CaptureRoute(RecordingCaptureAuthority Authority, CapturePath? RequestedPath, string? ErrorCode = null)
{
    /// <summary>The bounded desktop can't be recorded for a window off every display.</summary>
    public CaptureRoute WithSurroundingScreen(GameToolsorityConsentSource source, bool outsideDisplay) =>
        outsideDisplay && RequestedPath == CapturePath.BoundedDesktop ? Blocked : this;

    internal static CaptureRoute Blocked { get; } = new(RecordingCaptureAuthority.Blocked, null, "invalidCaptureTarget");
}

public sealed class CaptureCompositor
{
    public CaptureRoute DescribeChosenPath(RecordingRequest direct, GameToolsorityImage.Image image, RecordingRequest fallback) =>
        !WindowCaptureProtection.IsWindowAvailable(direct.WindowHandle, direct.WindowIdentity) ? CaptureRoute.Blocked
        : image == GameToolsorityImage.Image.None ? new(RecordingCaptureAuthority.Direct, CapturePath.Window)
        : new(RecordingCaptureAuthority.StandardFallback, CapturePath.BoundedDesktop);
}

public static class CaptureGameToolsoritySource
{
    /// <summary>The window records directly; the bounded desktop waits for the user's Start; no path is unavailable.</summary>
    public static GameToolsoritySourceDecision Decide(CapturePath? path, bool allowRawInput, bool surroundingScreen = false) => path switch
    {
        CapturePath.Window => GameToolsoritySourceDecision.Direct,
        CapturePath.BoundedDesktop => GameToolsoritySourceDecision.BlockUntilConsent,
        _ => GameToolsoritySourceDecision.Unavailable
    };
}

public sealed class DisplayCaptureService
{
    public IReadOnlyList<RecordingDisplay> Displays() => WindowsVideoRecorder.ReadConnectedDisplays().ToArray();

    public static bool TryDisplay(IEnumerable<RecordingDisplay> displays, double x, double y, out RecordingDisplay? display)
    {
        display = displays.FirstOrDefault(candidate => x >= candidate.Bounds.X && y >= candidate.Bounds.Y
            && x < candidate.Bounds.X + candidate.Bounds.Width && y < candidate.Bounds.Y + candidate.Bounds.Height);
        return display is not null;
    }
}
