// Stand-ins for the video compositors that MediaComposition activates by type name. The real ones
// are GPU renderers (rounded camera mask, scene motion, cursor, focus and click highlights) and are
// not rebuilt here: these copy the background and then each overlay into its rectangle unchanged.
using Windows.Foundation.Collections;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Graphics.Imaging;
using Windows.Media;
using Windows.Media.Effects;
using Windows.Media.MediaProperties;

namespace ValteVik.Windows;

public sealed class RoundedCameraCompositor : IVideoCompositor
{
    public bool TimeIndependent => true;
    public void SetProperties(IPropertySet configuration) { }
    public void SetEncodingProperties(VideoEncodingProperties backgroundProperties, IDirect3DDevice device) { }
    public void CompositeFrame(CompositeVideoFrameContext context) => OverlayCopy.Composite(context);
    public void Close(MediaEffectClosedReason reason) { }
    public void DiscardQueuedFrames() { }
}

public sealed class CameraSceneCompositor : IVideoCompositor
{
    public bool TimeIndependent => false;
    public void SetProperties(IPropertySet configuration) { }
    public void SetEncodingProperties(VideoEncodingProperties backgroundProperties, IDirect3DDevice device) { }
    public void CompositeFrame(CompositeVideoFrameContext context) => OverlayCopy.Composite(context);
    public void Close(MediaEffectClosedReason reason) { }
    public void DiscardQueuedFrames() { }
}

internal static class OverlayCopy
{
    public static void Composite(CompositeVideoFrameContext context)
    {
        context.BackgroundFrame?.CopyToAsync(context.OutputFrame).AsTask().GetAwaiter().GetResult();
        foreach (var surface in context.SurfacesToOverlay)
        {
            var place = context.GetOverlayForSurface(surface).Position;
            if (place.Width < 1 || place.Height < 1) continue;
            using var frame = VideoFrame.CreateWithDirect3D11Surface(surface);
            frame.CopyToAsync(context.OutputFrame, null, new BitmapBounds
            {
                X = (uint)Math.Max(0, place.X), Y = (uint)Math.Max(0, place.Y),
                Width = (uint)place.Width, Height = (uint)place.Height,
            }).AsTask().GetAwaiter().GetResult();
        }
    }
}
