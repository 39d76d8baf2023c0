// Stand-in for Win2D's CanvasDrawingSession (Win2D is not served here): draws on the render target's CPU pixels.
using System.Numerics;
using Windows.Foundation;
using Windows.UI;

namespace Microsoft.Graphics.Canvas;

public sealed class CanvasDrawingSession : IDisposable
{
    private readonly CanvasRenderTarget _target;
    private readonly byte[] _pixels;

    internal CanvasDrawingSession(CanvasRenderTarget target, byte[] pixels) => (_target, _pixels) = (target, pixels);

    /// <summary>Sets every pixel to the colour, premultiplied.</summary>
    public void Clear(Color color)
    {
        float a = color.A / 255f;
        byte[] bgra = [(byte)Math.Round(color.B * a), (byte)Math.Round(color.G * a), (byte)Math.Round(color.R * a), color.A];
        for (int i = 0; i < _pixels.Length; i += 4) bgra.CopyTo(_pixels, i);
    }

    public void DrawImage(ICanvasImage image, Rect destinationRectangle, Rect sourceRectangle) =>
        DrawImage(image, destinationRectangle, sourceRectangle, 1, CanvasImageInterpolation.Linear);

    /// <summary>Maps the source rectangle onto the destination and blends source-over (premultiplied).</summary>
    public void DrawImage(ICanvasImage image, Rect destinationRectangle, Rect sourceRectangle, float opacity,
        CanvasImageInterpolation interpolation)
    {
        // This stub ignores the interpolation argument and always samples bilinearly, unlike
        // Win2D, which uses the mode asked for.
        if (destinationRectangle.Width <= 0 || destinationRectangle.Height <= 0) return;
        int width = (int)_target.SizeInPixels.Width, height = (int)_target.SizeInPixels.Height;
        double scale = 96d / _target.Dpi;
        double sx = sourceRectangle.Width / destinationRectangle.Width, sy = sourceRectangle.Height / destinationRectangle.Height;
        for (int y = 0; y < height; y++)
        {
            double dy = (y + 0.5) * scale;
            if (dy < destinationRectangle.Top || dy >= destinationRectangle.Bottom) continue;
            for (int x = 0; x < width; x++)
            {
                double dx = (x + 0.5) * scale;
                if (dx < destinationRectangle.Left || dx >= destinationRectangle.Right) continue;
                Vector4 source = image.Sample(sourceRectangle.X + (dx - destinationRectangle.X) * sx,
                    sourceRectangle.Y + (dy - destinationRectangle.Y) * sy) * Math.Clamp(opacity, 0, 1);
                int i = (y * width + x) * 4;
                float keep = 1 - source.W / 255f;
                for (int c = 0; c < 4; c++)
                    _pixels[i + c] = (byte)Math.Clamp(Math.Round(source[c] + _pixels[i + c] * keep), 0, 255);
            }
        }
    }

    public void Dispose() { }
}
