/*
 * Mutable tuning values for capture timing and queue size; each property starts at a default that
 * callers may overwrite.
 */
namespace ValteVik.Core.Models;

public sealed class CaptureSettings
{
    public TimeSpan ScreenshotDelay { get; set; } = TimeSpan.FromMilliseconds(250);
    public TimeSpan DebounceInterval { get; set; } = TimeSpan.FromMilliseconds(325);
    public TimeSpan UiAutomationTimeout { get; set; } = TimeSpan.FromMilliseconds(800);
    public int QueueCapacity { get; set; } = 128;
}
