namespace ValteVik.Core.Models;

/// <summary>
/// Inputs for rendering one step's display image with the arrow overlay.
/// Produces a NEW rendered image; the raw screenshot on disk is never modified.
/// </summary>
public sealed record MarkerImageRenderRequest(
    string SourcePath,
    double MarkerX,
    double MarkerY,
    bool MarkerVisible,
    CropRegion Crop);
