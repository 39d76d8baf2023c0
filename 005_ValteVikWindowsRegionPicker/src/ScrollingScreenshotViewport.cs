using System;
using System.Drawing.Imaging;
using SkiaSharp;
using ValteVik.Contracts;
using ValteVik.Windows.Export;

namespace ValteVik.Windows.RegionPicker;

/// <summary>Localized copy for the scrolling screenshot viewport.</summary>
/// <param name="Title">Window title.</param>
/// <param name="Preview">Label above the preview.</param>
/// <param name="Hint">Capture progress and result text.</param>
/// <param name="Overlap">Expected overlap option.</param>
/// <param name="Full">Full-size preview action.</param>
/// <param name="Cancel">Cancel action.</param>
/// <param name="Done">Save action.</param>
/// <param name="Height">Preview height text.</param>
/// <param name="Auto">Automatic scroll action.</param>
/// <param name="Pause">Pause and resume action.</param>
/// <param name="PauseAccessible">Accessible pause description.</param>
/// <param name="AutoRunning">Automatic scroll running text.</param>
/// <param name="AutoStopped">Automatic scroll stopped text.</param>
/// <param name="AutoTargetUnavailable">Missing target text.</param>
/// <param name="DisplayUnavailable">Display-unavailable error text.</param>
/// <param name="SourceUnavailable">Capture-source-unavailable error text.</param>
/// <param name="PreviewInSelection">Visible preview limit text.</param>
/// <param name="CaptureInterrupted">Interrupted capture result text.</param>
public sealed record ScrollingScreenshotLabels(
    string Title,
    string Preview,
    string Hint,
    string Overlap,
    string Full,
    string Cancel,
    string Done,
    Func<int, string> Height,
    string Auto,
    string Pause,
    string PauseAccessible,
    string AutoRunning,
    string AutoStopped,
    string AutoTargetUnavailable,
    string DisplayUnavailable,
    string SourceUnavailable,
    string PreviewInSelection,
    string CaptureInterrupted);

/// <summary>Signals that the selected target changed during capture.</summary>
public sealed class ScrollingScreenshotViewportChangedException : InvalidOperationException
{
    /// <summary>Initializes the exception.</summary>
    public ScrollingScreenshotViewportChangedException()
        : base("The selected scrolling screenshot viewport changed before capture.") { }
}
