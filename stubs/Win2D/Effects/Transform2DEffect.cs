// Stand-in for Win2D's Transform2DEffect (Win2D is not served here): samples its source through the inverse matrix on the CPU.
using System.Numerics;
using Windows.Graphics.Effects;

namespace Microsoft.Graphics.Canvas.Effects;

public sealed class Transform2DEffect : ICanvasImage
{
    public IGraphicsEffectSource? Source { get; set; }

    public Matrix3x2 TransformMatrix { get; set; } = Matrix3x2.Identity;

    Vector4 ICanvasImage.Sample(double x, double y)
    {
        if (!Matrix3x2.Invert(TransformMatrix, out var inverse)) return Vector4.Zero;
        var point = Vector2.Transform(new Vector2((float)x, (float)y), inverse);
        return ICanvasImage.SampleOf(Source, point.X, point.Y);
    }

    public void Dispose() { }
}
