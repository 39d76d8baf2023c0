// Stand-in for Win2D's CanvasBitmap (Win2D is not served here): a premultiplied BGRA8 pixel buffer in memory.
using System.Numerics;
using Windows.Foundation;
using Windows.Graphics.DirectX;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Graphics.Imaging;

namespace Microsoft.Graphics.Canvas;

public class CanvasBitmap : ICanvasImage, IDirect3DSurface
{
    private protected readonly byte[] Pixels;
    private readonly int _width, _height;
    private readonly float _dpi;

    private protected CanvasBitmap(byte[] pixels, int width, int height, float dpi)
    {
        if (width <= 0 || height <= 0 || dpi <= 0 || pixels.Length < width * height * 4)
            throw new ArgumentException("The bitmap size, DPI or pixel buffer is invalid.");
        (Pixels, _width, _height, _dpi) = (pixels, width, height, dpi);
    }

    public static CanvasBitmap CreateFromBytes(CanvasDevice device, byte[] bytes, int widthInPixels, int heightInPixels,
        DirectXPixelFormat format, float dpi, CanvasAlphaMode alpha)
    {
        // This stub throws for any other pixel format, unlike Win2D, which accepts other formats
        // too. The device and alpha mode arguments are ignored here.
        if (format != DirectXPixelFormat.B8G8R8A8UIntNormalized)
            throw new ArgumentException("Only B8G8R8A8UIntNormalized pixels are supported.");
        return new CanvasBitmap((byte[])bytes.Clone(), widthInPixels, heightInPixels, dpi);
    }

    public Rect Bounds => new(0, 0, _width * 96d / _dpi, _height * 96d / _dpi);

    public BitmapSize SizeInPixels => new() { Width = (uint)_width, Height = (uint)_height };

    internal float Dpi => _dpi;

    public byte[] GetPixelBytes() => (byte[])Pixels.Clone();

    /// <summary>Bilinear sample between pixel centres, edges clamped.</summary>
    Vector4 ICanvasImage.Sample(double x, double y)
    {
        double px = x * _dpi / 96d, py = y * _dpi / 96d;
        if (px < 0 || py < 0 || px >= _width || py >= _height) return Vector4.Zero;
        px = Math.Clamp(px - 0.5, 0, _width - 1);
        py = Math.Clamp(py - 0.5, 0, _height - 1);
        int x0 = (int)px, y0 = (int)py, x1 = Math.Min(x0 + 1, _width - 1), y1 = Math.Min(y0 + 1, _height - 1);
        float fx = (float)(px - x0), fy = (float)(py - y0);
        return Vector4.Lerp(Vector4.Lerp(At(x0, y0), At(x1, y0), fx), Vector4.Lerp(At(x0, y1), At(x1, y1), fx), fy);
    }

    private Vector4 At(int x, int y)
    {
        int i = (y * _width + x) * 4;
        return new Vector4(Pixels[i], Pixels[i + 1], Pixels[i + 2], Pixels[i + 3]);
    }

    /// <summary>No Direct3D texture stands behind this bitmap: a GPU copy into it has nothing to reach.</summary>
    Direct3DSurfaceDescription IDirect3DSurface.Description => new()
    {
        Format = DirectXPixelFormat.B8G8R8A8UIntNormalized, Width = _width, Height = _height,
        MultisampleDescription = new() { Count = 1, Quality = 0 }
    };

    public void Dispose() { }
}
