/*
 * Drives the artwork's integer zoom level through toolbar buttons and the mouse wheel. Level 3 is
 * what both the fit button and `ResetArtworkZoom` use. Every change goes through `SetArtworkZoom`,
 * which ignores changes while the window is closed or busy, or has no artwork. It then relays out
 * through `ScreenshotCanvasScrollLayout`, whose `Arrange` result decides whether the text overlay,
 * outline and caption text are repositioned. `AdjustZoom` sets the level limits, and the buttons
 * disable when a step would not change the level.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using ValteVik.Contracts;
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

internal sealed partial class ScreenshotReplyWindow
{
    private void InitializeArtworkZoom(Panel toolbar)
    {
        _zoomOut = AddZoomButton("ScreenshotZoomOut", "\uE71F", "ScreenshotZoomOutHelp", () => ChangeArtworkZoom(-1));
        _zoomFit = AddZoomButton("ScreenshotZoomFit", "\uE740", "ScreenshotZoomFit", () => SetArtworkZoom(3));
        _zoomIn = AddZoomButton("ScreenshotZoomIn", "\uE8A3", "ScreenshotZoomInHelp", () => ChangeArtworkZoom(1));
        StackPanel zoom = new() { Orientation = Orientation.Horizontal, Spacing = 2 };
        zoom.Children.Add(_zoomOut);
        zoom.Children.Add(_zoomFit);
        zoom.Children.Add(_zoomIn);
        toolbar.Children.Add(zoom);
        // The canvas sits inside the surface, and the surface becomes the scroll content before
        // the layout helper is built over all three.
        _artworkSurface.Children.Add(_artworkCanvas);
        // `handledEventsToo` lets the zoom handler still run when the scroll viewer has already
        // handled the wheel event.
        _artworkSurface.AddHandler(UIElement.PointerWheelChangedEvent,
            new PointerEventHandler(ArtworkZoomWheelChanged), handledEventsToo: true);
        _artworkScroll.Content = _artworkSurface;
        _artworkViewport = new ScreenshotCanvasScrollLayout(_artworkScroll, _artworkSurface, _artworkCanvas);
        // Resizing the scroll area relays out the artwork at the current level.
        _artworkScroll.SizeChanged += (_, _) => LayoutArtworkViewport();
    }

    private Button AddZoomButton(string title, string glyph, string help, Action change)
    {
        string text = Text(title);
        Button button = new()
        {
            Content = new FontIcon { Glyph = glyph, FontSize = 15 },
            MinWidth = 36,
        };
        AutomationProperties.SetName(button, text);
        ToolTipService.SetToolTip(button, Text(help));
        button.Click += (_, _) => change();
        return button;
    }

    private void RefreshArtworkZoomControls()
    {
        bool enabled = !_busy && _artwork is not null;
        // Each step button is enabled only when `AdjustZoom` would actually move the level, so it
        // greys out at the limit.
        _zoomOut.IsEnabled = enabled
            && ScreenshotCanvasViewport.AdjustZoom(_canvasZoom, -1) != _canvasZoom;
        _zoomIn.IsEnabled = enabled
            && ScreenshotCanvasViewport.AdjustZoom(_canvasZoom, 1) != _canvasZoom;
        _zoomFit.IsEnabled = enabled && _canvasZoom != 3;
    }

    private void ResetArtworkZoom()
    {
        _canvasZoom = 3;
        _artworkViewport.Reset();
    }

    private void ChangeArtworkZoom(int delta, LogicalPoint? anchor = null) =>
        SetArtworkZoom(ScreenshotCanvasViewport.AdjustZoom(_canvasZoom, delta), anchor);

    private void SetArtworkZoom(int zoom, LogicalPoint? anchor = null)
    {
        if (_closed || _busy || _artwork is null || zoom == _canvasZoom)
        {
            return;
        }
        // Any in-progress artwork gesture is cancelled before the level changes, so it does not
        // continue across a new layout.
        CancelArtworkGesture();
        _canvasZoom = zoom;
        LayoutArtworkViewport(anchor);
        RefreshArtworkZoomControls();
    }

    private void ArtworkZoomWheelChanged(object sender, PointerRoutedEventArgs args)
    {
        // The enabled flag tells `ReadZoomWheel` whether zooming is allowed. A zoom happens only
        // when it returns a delta and an anchor, and the anchor is passed through to the layout.
        if (_artworkViewport.ReadZoomWheel(args, !_closed && !_busy && _artwork is not null)
            is (int delta, LogicalPoint anchor))
        {
            ChangeArtworkZoom(delta, anchor);
        }
    }

    private void LayoutArtworkViewport(LogicalPoint? anchor = null)
    {
        if (_closed || _artwork is not { } artwork
            || !_artworkViewport.Arrange(artwork.CompositionBounds, _canvasZoom, anchor))
        {
            return;
        }
        // The text overlay is sized to the newly arranged surface, so the outline and the reply
        // text line up with the artwork.
        _replyTextOverlay.Width = _artworkSurface.Width;
        _replyTextOverlay.Height = _artworkSurface.Height;
        DrawArtworkOutline();
        PositionReplyCanvasText();
    }
}
