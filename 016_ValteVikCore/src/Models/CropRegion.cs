/*
 * Record of a crop rectangle, with clamping into bounds and a check for the whole image.
 */
namespace ValteVik.Core.Models;

/// <summary>
/// Normalized crop region (values 0-1 relative to the captured image).
/// </summary>
public sealed record CropRegion(double X, double Y, double Width, double Height)
{
    public static CropRegion Full { get; } = new(0, 0, 1, 1);

    public CropRegion Normalize()
    {
        var x = Math.Clamp(X, 0, 0.99);
        var y = Math.Clamp(Y, 0, 0.99);
        // Caps the width at 1 - x, so X=0.7 with Width=0.5 yields 0.3.
        var w = Math.Clamp(Width, 0.01, 1.0 - x);
        var h = Math.Clamp(Height, 0.01, 1.0 - y);
        return new CropRegion(x, y, w, h);
    }

    /// <summary>
    /// Allows for tiny floating-point drift from the exact 0,0,1,1 bounds.
    /// </summary>
    public bool IsFull => X <= 0.0001 && Y <= 0.0001 && Width >= 0.9999 && Height >= 0.9999;
}
