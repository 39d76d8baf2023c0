/*
 * Keeps the project video's on-screen canvas matched to its saved canvas settings: the rounded
 * clip on the video card and cursor overlay, a solid, gradient or image background, and a
 * downscaled rendered backdrop for layouts with a shadow. Each setter compares its input with a
 * cached last-applied value and returns early when nothing changed, so callers can invoke them on
 * every layout pass. Image decoding and backdrop rendering run off the UI thread, and their
 * results are applied only if the image key or cancellation source they started with is still
 * current, so a slow stale load cannot overwrite a newer one. Canvas changes go through
 * EditVideoCanvasAsync, which re-checks its guards after each await, holds _editingVideoCanvas
 * during the edit and saves through SaveVideoEditAsync.
 */
using Microsoft.UI.Composition;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Hosting;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using ValteVik.Contracts;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Media.Playback;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// The handler moves onto the dispatcher queue before touching UI, and drops events from a
    /// closed window or from a session that has since been replaced.
    /// </summary>
    private void PlaybackSession_VideoSizeChanged(MediaPlaybackSession sender, object args)
        => DispatcherQueue.TryEnqueue(() =>
        {
            if (!_windowClosed && ReferenceEquals(sender, _playbackSession))
            {
                UpdateVideoCanvasLayout();
                RefreshVideoFullScreenControls();
            }
        });

    private void SetVideoClip(RecordingCanvasLayout? layout)
    {
        // A null layout becomes (null, null, 0), so clearing an already cleared clip returns
        // early.
        var value = (Card: layout?.Card, VisibleCard: layout?.VisibleCard, CornerRadius: layout?.CornerRadius ?? 0);
        if (_videoCanvasClip.Card == value.Card
            && _videoCanvasClip.VisibleCard == value.VisibleCard
            && _videoCanvasClip.CornerRadius == value.CornerRadius)
        {
            return;
        }

        _videoCanvasClip = value;
        var projectVisual = ElementCompositionPreview.GetElementVisual(ProjectVideoCard);
        var cursorVisual = ElementCompositionPreview.GetElementVisual(PlaybackCursorOverlay);
        if (layout is not { } project)
        {
            projectVisual.Clip = null;
            cursorVisual.Clip = null;
            return;
        }

        // The clip offset is the card's position relative to the visible card: a card at X 40
        // inside a visible card at X 10 puts the clip 30 units in.
        var geometry = projectVisual.Compositor.CreateRoundedRectangleGeometry();
        geometry.Size = new Vector2((float)project.Card.Width, (float)project.Card.Height);
        geometry.CornerRadius = new Vector2((float)project.CornerRadius);
        geometry.Offset = new Vector2(
            (float)(project.Card.X - project.VisibleCard.X),
            (float)(project.Card.Y - project.VisibleCard.Y));
        projectVisual.Clip = projectVisual.Compositor.CreateGeometricClip(geometry);

        var cursorGeometry = cursorVisual.Compositor.CreateRoundedRectangleGeometry();
        cursorGeometry.Size = geometry.Size;
        cursorGeometry.CornerRadius = geometry.CornerRadius;
        // The overlay clip reuses the same size and radius but is offset by the card's own
        // position, not relative to the visible card.
        cursorGeometry.Offset = new Vector2((float)project.Card.X, (float)project.Card.Y);
        cursorVisual.Clip = cursorVisual.Compositor.CreateGeometricClip(cursorGeometry);
    }

    /// <summary>
    /// An image background wins whenever bounds are present, and it is cached by its base64 string;
    /// otherwise a solid or gradient brush is cached by colors and size.
    /// </summary>
    private void SetVideoBackdrop(RecordingCanvas canvas, LogicalRect? bounds)
    {
        if (bounds is { } backdropBounds
            && canvas.BackgroundImage is { } backgroundImage)
        {
            if (_videoBackgroundImageKey == backgroundImage)
            {
                return;
            }
            _videoBackgroundImageKey = backgroundImage;
            // Clearing the color cache makes a later switch back to colors rebuild the brush
            // instead of matching a stale tuple; black shows until the image loads.
            _videoBackdrop = null;
            ProjectVideoCanvas.Background = new SolidColorBrush(CanvasColor(0xFF000000u));
            _ = LoadVideoBackgroundAsync(backgroundImage);
            return;
        }
        // Dropping the key when leaving image mode makes any image load still in flight discard
        // its result.
        if (_videoBackgroundImageKey is not null)
        {
            _videoBackgroundImageKey = null;
            ProjectVideoCanvas.Background = null;
        }

        var colors = canvas.BackgroundColors;
        // Null when there are no bounds, so two unbounded calls in a row compare equal and return
        // early.
        var value = bounds is { } size ? (colors.Start, colors.End, size.Width, size.Height) : ((uint, uint, double, double)?)null;
        if (_videoBackdrop == value)
        {
            return;
        }

        _videoBackdrop = value;
        if (bounds is not { } gradientBounds)
        {
            ProjectVideoCanvas.Background = null;
        }
        else if (colors.Start == colors.End)
        {
            ProjectVideoCanvas.Background = new SolidColorBrush(CanvasColor(colors.Start));
        }
        else
        {
            // Absolute mapping from (0,0) to (width, height) runs the gradient along the diagonal
            // of the bounds, for example corner to corner of 1920x1080, blended in linear scRGB.
            var brush = new LinearGradientBrush
            {
                MappingMode = BrushMappingMode.Absolute,
                ColorInterpolationMode = ColorInterpolationMode.ScRgbLinearInterpolation,
                StartPoint = new Point(0, 0),
                EndPoint = new Point(gradientBounds.Width, gradientBounds.Height),
            };
            brush.GradientStops.Add(new GradientStop { Color = CanvasColor(colors.Start), Offset = 0 });
            brush.GradientStops.Add(new GradientStop { Color = CanvasColor(colors.End), Offset = 1 });
            ProjectVideoCanvas.Background = brush;
        }
    }

    private async Task LoadVideoBackgroundAsync(string image)
    {
        var token = _lifetimeCancellation.Token;
        try
        {
            // Base64 decoding and validation run on the thread pool; a bad string or image throws
            // and lands in the error handler below.
            var bytes = await Task.Run(() =>
            {
                var value = Convert.FromBase64String(image);
                VideoCanvasBackdrop.ValidateImage(value);
                return value;
            }, token);
            // The key is re-checked after each await because the background may have been changed
            // or removed meanwhile.
            if (_windowClosed || _videoBackgroundImageKey != image)
            {
                return;
            }

            var bitmap = await CreateCanvasBitmapAsync(bytes, token);
            if (!_windowClosed && _videoBackgroundImageKey == image)
            {
                ProjectVideoCanvas.Background = new ImageBrush
                {
                    ImageSource = bitmap,
                    Stretch = Stretch.UniformToFill,
                    AlignmentX = AlignmentX.Center,
                    AlignmentY = AlignmentY.Center,
                };
            }
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
        catch (Exception error) when (IsVideoEditError(error))
        {
            // The failure is reported only while this image is still the selected background.
            if (!_windowClosed && _videoBackgroundImageKey == image)
            {
                StatusText.Text = LicenseText("VideoCanvasImageFailed");
            }
        }
    }

    private void SetStyledVideoBackdrop(RecordingCanvas canvas, LogicalRect? bounds, uint sourceWidth, uint sourceHeight)
    {
        (RecordingCanvas Canvas, RecordingCanvasSize Size, RecordingCanvasLayout Layout)? value = null;
        // A backdrop is rendered only when the current layout has a shadow and bounds exist;
        // otherwise value stays null and any shown backdrop is cleared.
        if (_videoCanvasLayout?.Shadow is { } shadow && bounds is { } card)
        {
            // The longer side is capped at 768: a 1920x1080 card gives scale 0.4 and size 768x432,
            // while a card already under 768 keeps scale 1, and each side is at least 1.
            var scale = Math.Min(1, 768d / Math.Max(card.Width, card.Height));
            var size = new RecordingCanvasSize(
                (uint)Math.Max(1, Math.Round(card.Width * scale)),
                (uint)Math.Max(1, Math.Round(card.Height * scale)));
            // The canvas is placed again at the reduced size, and the result is kept only if that
            // placement still has a shadow.
            if (canvas.Place(size.Width, size.Height, sourceWidth, sourceHeight) is { Shadow: not null } placed)
            {
                value = (canvas, size, placed);
            }
        }
        if (_styledBackdrop == value)
        {
            return;
        }

        _styledBackdrop = value;
        // Any render in progress is cancelled and the old image is cleared before a new one
        // starts; the linked source also cancels when the window's lifetime token does.
        _styledBackdropLoad?.Cancel();
        _styledBackdropLoad = null;
        ProjectVideoStyledBackdrop.Source = null;
        if (value is not { } styled)
        {
            return;
        }
        var cancellation = CancellationTokenSource.CreateLinkedTokenSource(_lifetimeCancellation.Token);
        _styledBackdropLoad = cancellation;
        _ = LoadStyledVideoBackdropAsync(styled.Canvas, styled.Size, styled.Layout, cancellation);
    }

    private async Task LoadStyledVideoBackdropAsync(
        RecordingCanvas canvas,
        RecordingCanvasSize size,
        RecordingCanvasLayout layout,
        CancellationTokenSource cancellation)
    {
        var token = cancellation.Token;
        try
        {
            // The 80 ms delay lets a quick run of changes cancel earlier loads before they start
            // rendering.
            await Task.Delay(80, token);
            var bytes = await Task.Run(() => VideoCanvasBackdrop.Render(canvas, size, layout), token);
            token.ThrowIfCancellationRequested();
            var bitmap = await CreateCanvasBitmapAsync(bytes, token);
            // Only the load whose source is still stored in _styledBackdropLoad may set the image.
            if (!_windowClosed && ReferenceEquals(_styledBackdropLoad, cancellation))
            {
                ProjectVideoStyledBackdrop.Source = bitmap;
            }
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
        catch (Exception error) when (IsVideoEditError(error))
        {
            if (!_windowClosed && ReferenceEquals(_styledBackdropLoad, cancellation))
            {
                ProjectVideoStyledBackdrop.Source = null;
            }
        }
        finally
        {
            // The field is cleared only if it still refers to this load, because a newer load may
            // have replaced it; each load disposes its own source.
            if (ReferenceEquals(_styledBackdropLoad, cancellation))
            {
                _styledBackdropLoad = null;
            }
            cancellation.Dispose();
        }
    }

    private static async Task<BitmapImage> CreateCanvasBitmapAsync(byte[] bytes, CancellationToken token)
    {
        using var stream = new InMemoryRandomAccessStream();
        // The writer is detached before disposal so that disposing it leaves the stream open, and
        // the stream is rewound to 0 before decoding.
        using (var writer = new global::Windows.Storage.Streams.DataWriter(stream))
        {
            writer.WriteBytes(bytes);
            await writer.StoreAsync().AsTask(token);
            writer.DetachStream();
        }
        stream.Seek(0);
        var bitmap = new BitmapImage();
        await bitmap.SetSourceAsync(stream).AsTask(token);
        return bitmap;
    }

    private Slider CreateCanvasSlider(string key, double value, double maximum, double minimum = 0, double step = 0.1)
    {
        var title = LicenseText(key);
        var header = new TextBlock();
        // The slider works in hundredths: a value of 0.25 sits at 25, and the default step of 0.1
        // is a fraction of 0.001; the header divides by 100 again to show the fraction.
        var slider = new Slider
        {
            Header = header,
            Maximum = maximum * 100,
            Minimum = minimum * 100,
            SmallChange = 1,
            StepFrequency = step,
            Value = value * 100,
        };
        SetAccessibleLabel(slider, key);
        void Show(double fraction) => header.Text = LicenseText("VideoRadiusFormat", title, fraction);
        Show(value);
        slider.ValueChanged += (_, args) => Show(args.NewValue / 100);
        return slider;
    }

    /// <summary>
    /// The packed value is 0xAARRGGBB, so 0xFF000000 is opaque black.
    /// </summary>
    private static global::Windows.UI.Color CanvasColor(uint value)
        => global::Windows.UI.Color.FromArgb(
            (byte)(value >> 24),
            (byte)(value >> 16),
            (byte)(value >> 8),
            (byte)value);

    /// <summary>
    /// Wraps a synchronous edit so it follows the same guarded save path as async edits.
    /// </summary>
    private Task ChangeVideoCanvasAsync(Func<RecordingCanvas, RecordingCanvas> edit)
        => EditVideoCanvasAsync(current => Task.FromResult<RecordingCanvas?>(edit(current)));

    private async Task EditVideoCanvasAsync(
        Func<RecordingCanvas, Task<RecordingCanvas?>> edit,
        Action<string>? reportFailure = null)
    {
        // Several guards are checked again after the awaited access check, because another edit,
        // full screen or a project or trim change may have happened during that await.
        if (_windowClosed || VideoIsFullScreen || !ShowingProjectVideo || _savingVideoEdit
            || _editingVideoCanvas || _videoTrimState is not { } state
            || _openedProject is not { RecordingPath: not null } project
            || !await RequireVideoEditingAccessAsync() || _editingVideoCanvas
            || VideoIsFullScreen || !IsCurrentRecordingExportProject(project)
            || !ReferenceEquals(_videoTrimState, state))
        {
            return;
        }

        // The flag blocks a second edit, and the refreshes let the controls read it.
        _editingVideoCanvas = true;
        RefreshVideoFullScreenControls();
        UpdateVideoCanvasControls();
        try
        {
            var replacement = await edit(state.Canvas);
            // Nothing is saved if the edit returned null, returned a canvas equal to the current
            // one, or the project or trim state changed while it ran.
            if (replacement is not { } canvas
                || canvas == state.Canvas
                || _savingVideoEdit
                || !IsCurrentRecordingExportProject(project)
                || _videoTrimState != state)
            {
                return;
            }

            await SaveVideoEditAsync(
                project,
                state with { Canvas = canvas },
                "VideoCanvasSaveFailed",
                true,
                true,
                reportFailure);
        }
        catch (OperationCanceledException) when (_lifetimeCancellation.IsCancellationRequested) { }
        catch (Exception error) when (IsVideoEditError(error))
        {
            // An error is reported only while the same project is still shown.
            if (IsCurrentRecordingExportProject(project))
            {
                StatusText.Text = LicenseText("VideoCanvasSaveFailed", error.Message);
                reportFailure?.Invoke(error.Message);
            }
        }
        finally
        {
            // Runs on every exit path, including the early return, so the flag never stays set.
            _editingVideoCanvas = false;
            RefreshVideoFullScreenControls();
            UpdateVideoCanvasControls();
        }
    }

    /// <summary>
    /// Any value not listed falls back to the black label key.
    /// </summary>
    private static string CanvasBackgroundKey(RecordingCanvasBackground background) => background switch
    {
        RecordingCanvasBackground.Graphite => "VideoCanvasGraphite",
        RecordingCanvasBackground.Indigo => "VideoCanvasIndigo",
        RecordingCanvasBackground.Sand => "VideoCanvasSand",
        RecordingCanvasBackground.Image => "VideoCanvasImage",
        _ => "VideoCanvasBlack",
    };

    /// <summary>The aspects the edit sidecar stores, in menu order.</summary>
    private static readonly RecordingAspect[] CanvasAspects =
        [RecordingAspect.Original, RecordingAspect.Wide16x9, RecordingAspect.Square1x1, RecordingAspect.Vertical9x16];

    /// <summary>
    /// Any aspect not listed falls back to the original label key.
    /// </summary>
    private static string CanvasAspectKey(RecordingAspect aspect) => aspect switch
    {
        RecordingAspect.Wide16x9 => "VideoCanvasWide",
        RecordingAspect.Square1x1 => "VideoCanvasSquare",
        RecordingAspect.Vertical9x16 => "VideoCanvasVertical",
        _ => "VideoCanvasOriginal",
    };
}
