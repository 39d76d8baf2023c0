// Stand-in for Win2D's ICanvasImage (Win2D is not served here): an image the CPU drawing session can sample.
using System.Numerics;
using Windows.Graphics.Effects;

namespace Microsoft.Graphics.Canvas;

public interface ICanvasImage : IGraphicsEffectSource, IDisposable
{
    /// <summary>Premultiplied B, G, R, A (0..255) at a point in device-independent pixels; transparent outside.</summary>
    internal Vector4 Sample(double x, double y);

    internal static Vector4 SampleOf(IGraphicsEffectSource? source, double x, double y) =>
        source is ICanvasImage image ? image.Sample(x, y) : Vector4.Zero;
}
