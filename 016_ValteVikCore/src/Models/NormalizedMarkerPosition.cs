namespace ValteVik.Core.Models;

/// <summary>
/// A click position normalized to [0,1] in x and y, ignoring DPI by working in
/// image-pixel space rather than window/screen pixel space.
/// </summary>
public readonly record struct NormalizedMarkerPosition(double X, double Y);
