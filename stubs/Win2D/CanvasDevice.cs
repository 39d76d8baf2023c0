// Stand-in for Win2D's CanvasDevice (Win2D is not served here): no GPU, drawing happens on CPU pixel buffers.
namespace Microsoft.Graphics.Canvas;

public sealed class CanvasDevice : IDisposable
{
    public void Dispose() { }
}

public enum CanvasAlphaMode { Premultiplied = 0 }

public enum CanvasImageInterpolation { Linear = 1 }
