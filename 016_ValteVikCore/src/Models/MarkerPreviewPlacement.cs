namespace ValteVik.Core.Models;

/// <summary>
/// The displayed placement in a "Stretch=Uniform" image preview that produces the
/// same static RenderTargetBitmap as the render, anchored on the click point.
/// </summary>
public readonly record struct MarkerPreviewPlacement(double X, double Y, double ImageScale);
