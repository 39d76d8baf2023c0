// Stand-in for Win2D's AlphaMaskEffect (Win2D is not served here): scales the source's premultiplied pixels by the mask's alpha on the CPU.
using System.Numerics;
using Windows.Graphics.Effects;

namespace Microsoft.Graphics.Canvas.Effects;

public sealed class AlphaMaskEffect : ICanvasImage
{
    public IGraphicsEffectSource? Source { get; set; }

    public IGraphicsEffectSource? AlphaMask { get; set; }

    Vector4 ICanvasImage.Sample(double x, double y) =>
        ICanvasImage.SampleOf(Source, x, y) * (ICanvasImage.SampleOf(AlphaMask, x, y).W / 255f);

    public void Dispose() { }
}
