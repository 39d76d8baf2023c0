/*
 * Produces a scaled-down person cutout of the media player's current video frame and shows it in
 * an Image. The frame-available handler only increments a counter, and Request compares that
 * counter with the last request before starting at most one background render at a time. Each
 * render copies the frame onto a GPU render target, masks it, reads back BGRA bytes, and hands
 * them to the UI as a SoftwareBitmapSource. A revision number, raised by Invalidate, makes results
 * of older requests be dropped. Graphics objects are created lazily on the worker and released in
 * Dispose, or at the end of a render still running at that time.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Graphics.Canvas;
using Microsoft.ML.OnnxRuntime;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using ValteVik.Windows.VideoCompositing;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Graphics.Imaging;
using Windows.Media.Playback;
using Windows.Storage.Streams;

namespace ValteVik.Windows;

/// <summary>
/// Zeigt das auf dem Arbeitsgerät berechnete Cutout über dem bestehenden Vorschaubild.
/// </summary>
internal sealed class CameraCutoutPreview : IDisposable
{
    /// <summary>
    /// Caps the longer side of the rendered cutout: 1920x1080 gives scale 0.25 and a 480x270
    /// render.
    /// </summary>
    private const int MaximumSide = 480;
    private readonly MediaPlayer _player;
    private readonly Image _view;
    private readonly Action<CameraCutoutPreview> _failed;
    private CanvasDevice? _device;
    private CanvasRenderTarget? _input, _result;
    private CameraPersonMaskFilter? _filter;
    private SoftwareBitmapSource? _image;
    /// <summary>
    /// _requestedFrame starts at -1 so it never equals the counter, which starts at 0 and only
    /// grows.
    /// </summary>
    private long _availableFrame, _requestedFrame = -1;
    /// <summary>
    /// After Invalidate, frames counted up to that moment are skipped, so only a newer frame is
    /// rendered.
    /// </summary>
    private long _minimumFrame;
    private double _requestedStrength;
    private int _revision, _failures;
    private bool _busy, _enabled, _disposed;

    public CameraCutoutPreview(MediaPlayer player, Image view, Action<CameraCutoutPreview> failed)
    {
        _player = player;
        _view = view;
        _failed = failed;
        _player.VideoFrameAvailable += OnFrameAvailable;
    }

    public void SetEnabled(bool enabled)
    {
        if (_enabled == enabled) return;
        _player.IsVideoFrameServerEnabled = enabled;
        _enabled = enabled;
        // Enabling accepts any counted frame again; disabling clears the view and drops any render
        // in flight through the revision bump.
        if (enabled) _minimumFrame = 0; else Invalidate();
    }

    /// <summary>
    /// May be raised off the UI thread, hence the atomic increment.
    /// </summary>
    private void OnFrameAvailable(MediaPlayer? _, object __) => Interlocked.Increment(ref _availableFrame);

    public void Request(uint width, uint height, double strength)
    {
        long frame = Interlocked.Read(in _availableFrame);
        // Skips the call if the same frame was already requested with a strength within 0.001, or
        // if a render is still running.
        if (_disposed || !_enabled || _busy || frame < _minimumFrame || width == 0 || height == 0 || (frame == _requestedFrame && Math.Abs(strength - _requestedStrength) < 0.001)) return;
        _busy = true;
        _requestedFrame = frame;
        _requestedStrength = strength;
        // Never upscales: 320x240 keeps scale 1. The Max(1) below keeps at least one pixel;
        // 10000x1 gives 480x0.048, which rounds to 480x1.
        double scale = Math.Min(1, MaximumSide / (double)Math.Max(width, height));
        // The revision captured here is compared after each await; failures are handled inside
        // PresentAsync.
        _ = PresentAsync((int)Math.Max(1, Math.Round(width * scale)), (int)Math.Max(1, Math.Round(height * scale)), strength, _revision);
    }

    public void Invalidate()
    {
        _revision++;
        _minimumFrame = Interlocked.Read(in _availableFrame) + 1;
        _requestedFrame = -1;
        _image = null;
        _view.Source = null;
    }

    private async Task PresentAsync(int width, int height, double strength, int revision)
    {
        try
        {
            // The GPU copy and mask run on the thread pool; the bitmap is built back on the
            // calling context.
            byte[] bytes = await Task.Run(() => SegmentFrame(width, height, strength));
            if (_disposed || revision != _revision) return;
            using DataWriter writer = new();
            writer.WriteBytes(bytes);
            using SoftwareBitmap bitmap = SoftwareBitmap.CreateCopyFromBuffer(
                writer.DetachBuffer(), BitmapPixelFormat.Bgra8, width, height, BitmapAlphaMode.Premultiplied);
            // One SoftwareBitmapSource is reused until Invalidate or Dispose clears it.
            SoftwareBitmapSource source = _image ??= new();
            await source.SetBitmapAsync(bitmap);
            if (_disposed || revision != _revision) return;
            _view.Source = source;
            _failures = 0;
        }
        catch (Exception error) when (IsPreviewError(error))
        {
            if (!_disposed && revision == _revision)
            {
                // Resetting lets the same frame be requested again.
                _requestedFrame = -1;
                // _failures is reset on each success, so the callback fires on the third failure
                // in a row and on every one after it.
                if (++_failures > 2) _failed(this);
            }
        }
        finally
        {
            _busy = false;
            // Dispose leaves the graphics objects alone while a render runs; they are released
            // here instead.
            if (_disposed) ReleaseGraphics();
        }
    }

    private byte[] SegmentFrame(int width, int height, double strength)
    {
        _device ??= new CanvasDevice();
        // Both targets are rebuilt whenever the requested size changes; at 96 DPI their pixel size
        // equals the width and height passed in.
        if (_input is null || _result is null || _input.SizeInPixels.Width != width || _input.SizeInPixels.Height != height)
        { _input?.Dispose(); _result?.Dispose(); _result = null; _input = new(_device, width, height, 96); _result = new(_device, width, height, 96); }
        _player.CopyFrameToVideoSurface((IDirect3DSurface)_input);
        _filter ??= new(_device);
        using CameraPersonMaskFilter.PersonFrame person = _filter.Apply(_input, strength);
        // Clearing to transparent leaves everything outside the mask at alpha 0, matching the
        // premultiplied Bgra8 bitmap built from these bytes.
        using (CanvasDrawingSession session = _result.CreateDrawingSession())
        { session.Clear(global::Windows.UI.Color.FromArgb(0,0,0,0)); session.DrawImage(person.Image, new global::Windows.Foundation.Rect(0,0,width,height), _input.Bounds, 1, CanvasImageInterpolation.Linear); }
        return _result.GetPixelBytes();
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        // Unhooking the player can fail like any other preview operation; Dispose still finishes.
        try { _player.VideoFrameAvailable -= OnFrameAvailable; if (_enabled) _player.IsVideoFrameServerEnabled = false; }
        catch (Exception error) when (IsPreviewError(error)) { }
        _view.Source = null;
        _image = null;
        if (!_busy) ReleaseGraphics();
    }

    private void ReleaseGraphics()
    {
        // The device is released last, after the filter and render targets created on it.
        _filter?.Dispose();
        _result?.Dispose();
        _input?.Dispose();
        _device?.Dispose();
    }

    /// <summary>
    /// Die Vorschau ist optional: Fehler bei COM, GPU, Modell, Format und I/O beenden oder ändern nur diese Ansicht.
    /// Programmierfehler bleiben sichtbar und werden nicht verschluckt.
    /// </summary>
    internal static bool IsPreviewError(Exception error) =>
        error is COMException or InvalidOperationException or IOException or ArgumentException or
            UnauthorizedAccessException or OnnxRuntimeException or DllNotFoundException or TypeInitializationException or InvalidDataException;
}
