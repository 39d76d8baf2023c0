/*
 * One numbered capture step, pairing screenshot and UI element metadata with an optional
 * description.
 */
namespace ValteVik.Core.Models;

public sealed record CapturedStep(
    Guid Id,
    int Number,
    string? Description,
    ScreenshotMetadata Screenshot,
    UiElementMetadata UiElement);
