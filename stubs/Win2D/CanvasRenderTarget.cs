// Stand-in for Win2D's CanvasRenderTarget (Win2D is not served here): a CPU pixel buffer that a drawing session writes to.
namespace Microsoft.Graphics.Canvas;

public sealed class CanvasRenderTarget : CanvasBitmap
{
    public CanvasRenderTarget(CanvasDevice device, float width, float height, float dpi)
        : base(new byte[Pixel(width, dpi) * Pixel(height, dpi) * 4], Pixel(width, dpi), Pixel(height, dpi), dpi) { }

    private static int Pixel(float dips, float dpi) => (int)Math.Round(dips * dpi / 96f);

    public CanvasDrawingSession CreateDrawingSession() => new(this, Pixels);
}
