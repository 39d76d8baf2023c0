/*
 * Cuts the person out of a camera frame by shrinking the frame into a square render target,
 * running it through the segmentation model, and wrapping the resulting small mask in a
 * PersonFrame that stretches it back over the frame as alpha. The thumbnail target and the
 * segmenter are created on first use, kept for later calls, and released by Dispose. Each returned
 * PersonFrame owns its mask and must be disposed by the caller.
 */
using System;
using System.Numerics;
using Windows.Foundation;
using Windows.Graphics.DirectX;
using Windows.Graphics.Effects;
using Windows.Media.Effects;
using Windows.UI;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Effects;

namespace ValteVik.Windows.VideoCompositing;

internal sealed class CameraPersonMaskFilter : IDisposable
{
    public CameraPersonMaskFilter(CanvasDevice device) => _device = device;

    public PersonFrame Apply(CanvasBitmap frame, double strength)
    {
        _thumbnail ??= new CanvasRenderTarget(_device, CameraPersonSegmenter.InputSize,
            CameraPersonSegmenter.InputSize, 96);
        using (var session = _thumbnail.CreateDrawingSession())
        {
            // Clearing to opaque black first means any transparent part of the frame reaches the
            // model as black, not as pixels left from the previous call.
            session.Clear(Color.FromArgb(255, 0, 0, 0));
            // The whole frame is stretched into the square, so aspect ratio is not kept;
            // PersonFrame reverses the same stretch per axis.
            session.DrawImage(frame, new Rect(0, 0,
                CameraPersonSegmenter.InputSize, CameraPersonSegmenter.InputSize), frame.Bounds);
        }

        _segmenter ??= new CameraPersonSegmenter();
        var pixels = _segmenter.Predict(_thumbnail.GetPixelBytes(), strength);
        var smallMask = CanvasBitmap.CreateFromBytes(_device, pixels, CameraPersonSegmenter.InputSize,
            CameraPersonSegmenter.InputSize, DirectXPixelFormat.B8G8R8A8UIntNormalized, 96,
            CanvasAlphaMode.Premultiplied);
        try
        {
            return new PersonFrame(frame, smallMask);
        }
        catch
        {
            // If the wrapper cannot be built, nothing else holds the mask, so it is released here
            // before rethrowing.
            smallMask.Dispose();
            throw;
        }
    }

    public void Dispose()
    {
        _thumbnail?.Dispose();
        _segmenter?.Dispose();
    }

    internal sealed class PersonFrame : IDisposable
    {
        private readonly CanvasBitmap _mask;
        private readonly Transform2DEffect _scaled;

        internal PersonFrame(CanvasBitmap frame, CanvasBitmap mask)
        {
            _mask = mask;
            // Example: a 1280 by 720 frame over a 192 by 192 mask gives scale factors of about
            // 6.67 and 3.75, covering the frame exactly.
            _scaled = new Transform2DEffect
            {
                Source = mask,
                TransformMatrix = Matrix3x2.CreateScale(
                    (float)(frame.Bounds.Width / mask.Bounds.Width),
                    (float)(frame.Bounds.Height / mask.Bounds.Height))
            };
            try
            {
                Image = new AlphaMaskEffect { Source = frame, AlphaMask = _scaled };
            }
            catch
            {
                _scaled.Dispose();
                throw;
            }
        }

        public AlphaMaskEffect Image { get; }

        public void Dispose()
        {
            Image.Dispose();
            _scaled.Dispose();
            _mask.Dispose();
        }
    }

    private readonly CanvasDevice _device;
    private CanvasRenderTarget? _thumbnail;
    private CameraPersonSegmenter? _segmenter;
}
