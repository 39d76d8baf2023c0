/*
 * Immutable records describing a saved screenshot: file, pixel size, capture bounds, click point,
 * capture time, optional window details and redaction regions.
 */
namespace ValteVik.Core.Models;

public sealed record ScreenshotMetadata(
    string FilePath,
    int PixelWidth,
    int PixelHeight,
    PixelRect CaptureBounds,
    int ClickX,
    int ClickY,
    DateTimeOffset CapturedAt,
    WindowMetadata? Window,
    IReadOnlyList<RedactionRegion> Redactions);

/// <summary>
/// Title and process name may be null; bounds are always present.
/// </summary>
public sealed record WindowMetadata(
    string? Title,
    string? ProcessName,
    PixelRect Bounds);

public sealed record UiElementMetadata(
    string? Name,
    string? AutomationId,
    string? ControlType,
    string? ClassName,
    PixelRect Bounds);
