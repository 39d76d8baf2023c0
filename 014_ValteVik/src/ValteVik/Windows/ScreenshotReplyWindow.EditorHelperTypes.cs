/*
 * Helper types for the screenshot reply editor, each standing on its own with no shared state. A
 * generic record carries a prepared preview value, the delivery it came from and a cancellation
 * lifetime, and can confirm that both are still current. Text-highlight recognition runs on the
 * thread pool and turns recognized line bounds into annotations. A search-field helper tracks IME
 * composition with a revision counter, and a spotlight preview draws a shaded, outlined opening on
 * a canvas.
 */
using System.Runtime.ExceptionServices;
using ValteVik.Contracts;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;
using ValteVik.Windows.Services;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Graphics;
using LogicalPoint = Windows.Foundation.Point;
using FoundationRect = Windows.Foundation.Rect;
using LogicalSize = Windows.Foundation.Size;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.UI;
using WinRT.Interop;
using UiPath = Microsoft.UI.Xaml.Shapes.Path;

namespace ValteVik.Windows;

internal sealed record PreparedScreenshotPreview<T>(
    T Value,
    ScreenshotReplyDelivery Source,
    CancellationToken Lifetime)
{
    /// <summary>
    /// Checks the cancellation token before the delivery sources, so a cancelled lifetime raises
    /// OperationCanceledException even when the sources are also out of date.
    /// </summary>
    public void RequireCurrent()
    {
        Lifetime.ThrowIfCancellationRequested();
        Source.RequireCurrentSources();
    }
}

/// <summary>Picks text from the recognized lines, not every pixel behind a broad selection.</summary>
internal static class ScreenshotTextHighlight
{
    /// <summary>
    /// Task.Run takes the token, so a token that is already cancelled stops the work from starting.
    /// The result is null when the scanner cannot recognize text for the given language.
    /// </summary>
    public static Task<IReadOnlyList<StepAnnotation>?> RecognizeAsync(
        string? language, string path, LogicalRect selection, LogicalRect sourceBounds, CancellationToken token)
        => Task.Run(async () =>
        {
            var scanner = new WindowsSensitiveContentScanner(language);
            return scanner.CanRecognizeText
                ? TextHighlightAnnotation.ForLines(
                    await scanner.RecognizeTextLineBoundsAsync(path, token).ConfigureAwait(false),
                    selection,
                    sourceBounds)
                : null;
        }, token);
}

/// <summary>
/// Delays toolbar commits until a search field finishes IME composition. Japanese and Chinese
/// keyboards report most edits during composition; enqueueing after completion lets WinUI expose
/// the accepted text before search or replacement reads it.
/// </summary>
internal sealed class SearchTextComposition
{
    /// <summary>
    /// Each composition start, composition end and Reset increments this counter, so a queued
    /// commit can tell whether anything happened after it was scheduled.
    /// </summary>
    private int _revision;
    public bool IsActive { get; private set; }

    public SearchTextComposition(TextBox search, Action? onCommitted = null)
    {
        search.TextCompositionStarted += (_, _) =>
        {
            ++_revision;
            IsActive = true;
        };
        search.TextCompositionEnded += (_, _) =>
        {
            // The end handler captures the new revision and queues the commit at low priority. If
            // a new composition starts first, the revision moves from, say, 3 to 4. The queued
            // callback then sees 3 != 4, leaves IsActive true and does not call onCommitted.
            var revision = ++_revision;
            search.DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
            {
                if (revision != _revision) return;
                IsActive = false;
                onCommitted?.Invoke();
            });
        };
    }

    /// <summary>
    /// Incrementing the revision also cancels any commit still in the queue, so onCommitted is not
    /// called for it.
    /// </summary>
    public void Reset()
    {
        ++_revision;
        IsActive = false;
    }
}

/// <summary>
/// Editor-only preview of a spotlight gesture: an outlined opening, optionally with the
/// surroundings shaded.
/// </summary>
internal sealed class SpotlightGesturePreview
{
    private readonly UiPath _shade;
    private readonly Rectangle _outline;

    /// <summary>
    /// Both shapes start collapsed and are not hit-test visible, so pointer input passes through
    /// them to the canvas. The shade is translucent black (alpha 64) and the outline is nearly
    /// opaque white.
    /// </summary>
    public SpotlightGesturePreview()
    {
        _shade = new UiPath
        {
            Fill = new SolidColorBrush(ColorHelper.FromArgb(64, 0, 0, 0)),
            IsHitTestVisible = false,
            Visibility = Visibility.Collapsed
        };
        _outline = new Rectangle
        {
            Stroke = new SolidColorBrush(ColorHelper.FromArgb(230, 255, 255, 255)),
            IsHitTestVisible = false,
            Visibility = Visibility.Collapsed
        };
    }

    /// <summary>Inserted below the canvas's other layers.</summary>
    public void Attach(Canvas canvas)
    {
        // Both shapes are inserted at index 0, the outline first and then the shade. The shade
        // ends up beneath the outline, and both sit under every child the canvas already had.
        canvas.Children.Insert(0, _outline);
        canvas.Children.Insert(0, _shade);
    }

    public void Show(LogicalRect image, LogicalRect opening, double strokeWidth, bool shadeSurroundings)
    {
        var cornerRadius = SpotlightAnnotation.CornerRadius(opening.Width, opening.Height);
        if (shadeSurroundings)
        {
            // With the EvenOdd rule, the area covered by both the image rectangle and the opening
            // is filled an even number of times. That leaves the opening unshaded inside a shaded
            // frame.
            var geometry = new GeometryGroup { FillRule = FillRule.EvenOdd };
            geometry.Children.Add(new RectangleGeometry
            {
                Rect = new FoundationRect(image.X, image.Y, image.Width, image.Height)
            });
            var hole = new PathGeometry();
            hole.Figures.Add(RoundedOpening(opening, cornerRadius));
            geometry.Children.Add(hole);
            _shade.Data = geometry;
        }
        // When shading is off, the previous geometry is kept but hidden.
        _shade.Visibility = shadeSurroundings ? Visibility.Visible : Visibility.Collapsed;

        Canvas.SetLeft(_outline, opening.X);
        Canvas.SetTop(_outline, opening.Y);
        _outline.Width = opening.Width;
        _outline.Height = opening.Height;
        _outline.RadiusX = cornerRadius;
        _outline.RadiusY = cornerRadius;
        _outline.StrokeThickness = strokeWidth;
        _outline.Visibility = Visibility.Visible;
    }

    public void Hide()
    {
        _shade.Visibility = Visibility.Collapsed;
        _outline.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Traces the rectangle clockwise, with a straight edge between each pair of corner arcs. For
    /// example, opening (0,0,100,50) with radius 10 starts at (10,0), draws a line to (90,0), then
    /// an arc to (100,10), and so on until it closes back at (10,0).
    /// </summary>
    private static PathFigure RoundedOpening(LogicalRect opening, double radius)
    {
        var left = opening.X;
        var top = opening.Y;
        var right = left + opening.Width;
        var bottom = top + opening.Height;
        var figure = new PathFigure { StartPoint = new LogicalPoint(left + radius, top), IsClosed = true };
        void AddCorner(double x, double y) => figure.Segments.Add(new ArcSegment
        {
            Point = new LogicalPoint(x, y),
            Size = new LogicalSize(radius, radius),
            SweepDirection = SweepDirection.Clockwise
        });
        figure.Segments.Add(new LineSegment { Point = new LogicalPoint(right - radius, top) });
        AddCorner(right, top + radius);
        figure.Segments.Add(new LineSegment { Point = new LogicalPoint(right, bottom - radius) });
        AddCorner(right - radius, bottom);
        figure.Segments.Add(new LineSegment { Point = new LogicalPoint(left + radius, bottom) });
        AddCorner(left, bottom - radius);
        figure.Segments.Add(new LineSegment { Point = new LogicalPoint(left, top + radius) });
        AddCorner(left + radius, top);
        return figure;
    }
}

internal sealed partial class ScreenshotReplyWindow : Window
{
    /// <summary>
    /// These members have no explicit values, so they are numbered from zero in declaration order.
    /// Inserting a new member shifts the number of every member after it.
    /// </summary>
    private enum ScreenshotTool
        {
            Select,
            Crop,
            Arrow,
            Text,
            Rectangle,
            Ellipse,
            Redaction,
            Highlight,
            Badge,
            Line,
            MousePointer,
            Spotlight,
            TextHighlight
        }
        private enum ScreenshotShareAction { Copy, Export, System }
}
