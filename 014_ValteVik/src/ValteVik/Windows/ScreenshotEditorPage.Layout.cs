/*
 * Sizes and scrolls a Canvas inside a ScrollViewer for the zoomed screenshot. ReadZoomWheel turns
 * Ctrl+wheel input into whole zoom steps anchored at the pointer. Arrange builds a
 * ScreenshotCanvasViewport from the viewer size, image bounds and zoom, then resizes the Canvas
 * and places the clipped image inside it. It then scrolls so the previously viewed position stays
 * put. VisibleImageArea maps the current scroll offsets through the last arranged viewport. Reset
 * forgets that viewport, so the next Arrange scrolls to the origin.
 */
using global::ValteVik.Contracts;
using global::ValteVik.Windows.Project;
using global::Windows.System;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace ValteVik.Windows;

/// <summary>
/// Places the editing surface inside the editor's ScrollViewer. The Canvas content is sized to
/// the zoomed screenshot, and a zoom change keeps the viewed position in place.
/// </summary>
internal sealed class ScreenshotCanvasScrollLayout(ScrollViewer viewer, Canvas surface, FrameworkElement imageAndOverlay)
{
    private ScrollViewer scrollViewer = viewer;
    private Canvas contentSurface = surface;
    private FrameworkElement imageContent = imageAndOverlay;
    /// <summary>
    /// Null until the first successful Arrange or after Reset; it is the reference for keeping
    /// position and for VisibleImageArea.
    /// </summary>
    private ScreenshotCanvasViewport? _viewport;
    private LogicalPoint _viewportCenter;
    /// <summary>
    /// Makes a nested Arrange, for instance one reached during UpdateLayout or ChangeView, return
    /// false instead of re-entering.
    /// </summary>
    private bool _arranging;
    /// <summary>
    /// Wheel delta left below one 120-unit notch, carried over to the next event.
    /// </summary>
    private int _wheelDelta;
    public void Reset() { _viewport = null; _wheelDelta = 0; }

    public (int Steps, LogicalPoint Anchor)? ReadZoomWheel(PointerRoutedEventArgs args, bool canZoom)
    {
        // Without Ctrl, or when zoom is off, the leftover is dropped and the event stays unhandled
        // so normal scrolling happens.
        if (!canZoom || (args.KeyModifiers & VirtualKeyModifiers.Control) == 0) { _wheelDelta = 0; return null; }
        PointerPoint pointer = args.GetCurrentPoint(scrollViewer);
        if (pointer.Properties.IsHorizontalMouseWheel) return null;
        args.Handled = true;
        int delta = pointer.Properties.MouseWheelDelta;
        // A change of direction discards the leftover. Example: leftover 40 plus delta 100 gives
        // 140, which is 1 step with 20 left; -150 gives -1 step with -30 left.
        if (Math.Sign(_wheelDelta) != Math.Sign(delta)) _wheelDelta = 0;
        _wheelDelta += delta;
        int steps = _wheelDelta / 120;
        _wheelDelta %= 120;
        return steps == 0 ? null : (steps, new LogicalPoint(pointer.Position.X, pointer.Position.Y));
    }

    public LogicalRect? VisibleImageArea()
    {
        if (_viewport is not { } viewport) return null;
        // Viewport sizes are zero before layout, so the actual size is used in their place.
        return viewport.VisibleImageArea(
            new LogicalPoint(scrollViewer.HorizontalOffset, scrollViewer.VerticalOffset),
            scrollViewer.ViewportWidth > 0 ? scrollViewer.ViewportWidth : scrollViewer.ActualWidth,
            scrollViewer.ViewportHeight > 0 ? scrollViewer.ViewportHeight : scrollViewer.ActualHeight);
    }

    public bool Arrange(LogicalRect bounds, int zoom, LogicalPoint? anchor = null)
    {
        double viewportWidth = scrollViewer.ActualWidth;
        double viewportHeight = scrollViewer.ActualHeight;
        // Returns false and changes nothing when the viewer is unmeasured or the bounds are empty.
        if (_arranging || viewportWidth <= 0 || viewportHeight <= 0 || bounds.Width <= 0 || bounds.Height <= 0) return false;
        ScreenshotCanvasViewport next = new(viewportWidth, viewportHeight, bounds, zoom);
        LogicalPoint nextCenter = new(viewportWidth / 2, viewportHeight / 2);
        if (_viewport == next && nextCenter == _viewportCenter) return false;
        // The offset is computed before the content is resized, while the scroll offsets still
        // match the old layout. The anchor defaults to the viewer's centre; with no previous
        // viewport the offset is (0,0).
        LogicalPoint offset = _viewport is { } previous
            ? next.OffsetKeepingPosition(
                previous,
                new(scrollViewer.HorizontalOffset, scrollViewer.VerticalOffset),
                _viewportCenter,
                viewportWidth,
                viewportHeight,
                anchor ?? nextCenter)
            : default;
        _arranging = true;
        try
        {
        LogicalRect composition = next.Composition;
        contentSurface.Width = next.ContentWidth;
        contentSurface.Height = next.ContentHeight;
        imageContent.Width = composition.Width;
        imageContent.Height = composition.Height;
        imageContent.Clip = new RectangleGeometry { Rect = new(0, 0, composition.Width, composition.Height) };
        Canvas.SetLeft(imageContent, composition.X);
        Canvas.SetTop(imageContent, composition.Y);
        _viewport = next;
        _viewportCenter = nextCenter;
        // UpdateLayout refreshes ScrollableWidth/Height to the new content size before the offset
        // is clamped to them below.
        scrollViewer.UpdateLayout();
        scrollViewer.ChangeView(
            Math.Min(offset.X, scrollViewer.ScrollableWidth),
            Math.Min(offset.Y, scrollViewer.ScrollableHeight),
            null,
            disableAnimation: true);
        }
        finally { _arranging = false; }
        return true;
    }
}
