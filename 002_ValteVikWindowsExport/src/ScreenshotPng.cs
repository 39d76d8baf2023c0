/*
 * Pairs image bytes with source and visible logical rectangles.
 */
using ValteVik.Contracts;

namespace ValteVik.Windows.Export;

public sealed record ScreenshotPng(
    byte[] Bytes,
    LogicalRect SourceBounds,
    LogicalRect VisibleBounds)
{
    /// <summary>
    /// Defaults to VisibleBounds unless an initializer sets it.
    /// </summary>
    public LogicalRect CompositionBounds { get; init; } = VisibleBounds;
}
