/*
 * Handles live previews for the screenshot reply editor. It draws the selection outline, resize
 * handles and spotlight preview over the artwork canvas while a gesture runs, and renders a draft
 * of an in-progress annotation gesture off the UI thread. It also runs a background-style panel
 * that needs pro access and has its own draft render. Each render path keeps a single queued
 * request plus a "rendering" flag, so only one loop runs per path and newer requests overwrite the
 * slot. Cancelling bumps a revision counter captured by each request, which lets results that
 * finish late be recognised and dropped.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ValteVik.Contracts;
using ValteVik.Windows.Export;
using ValteVik.Windows.Project;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using WIPoint = Windows.Foundation.Point;
using Path = System.IO.Path;
using Enum = System.Enum;

namespace ValteVik.Windows;

internal sealed partial class ScreenshotReplyWindow : Window
{
    /// <summary>
    /// Drops any active gesture, puts back the committed image and releases pointer capture. The
    /// outline is redrawn either way so it falls back to the selected mark.
    /// </summary>
    private void CancelArtworkGesture()
    {
        if (_artworkGesture is not null)
        {
            _artworkGesture = null;
            RestoreArtworkGesturePreview();
            _artworkCanvas.ReleasePointerCaptures();
        }
        DrawArtworkOutline();
    }

    /// <summary>
    /// Until the canvas has been laid out its actual size is 0, so mapping points between source
    /// and view would give meaningless positions; drawing code checks this first.
    /// </summary>
    private bool ArtworkSized() =>
        _artworkCanvas.ActualWidth > 0 && _artworkCanvas.ActualHeight > 0;

    /// <summary>
    /// Maps source coordinates to canvas pixels, using the artwork's composition bounds when
    /// artwork is loaded and the given bounds otherwise.
    /// </summary>
    private LogicalPoint ViewPoint(LogicalPoint point, LogicalRect bounds) =>
        AnnotationCanvasEditing.SourceToView(
            point,
            _artwork?.CompositionBounds ?? bounds,
            _artworkCanvas.ActualWidth,
            _artworkCanvas.ActualHeight);

    /// <summary>
    /// Inverse of ViewPoint, then clamped into bounds so a pointer dragged past the image edge
    /// lands on the edge. For example, with bounds X=0 and Width=800, a source X of 850 becomes
    /// 800.
    /// </summary>
    private LogicalPoint ArtworkSourcePoint(LogicalPoint point, LogicalRect bounds)
    {
        var source = AnnotationCanvasEditing.ViewToSource(
            point,
            _artwork?.CompositionBounds ?? bounds,
            _artworkCanvas.ActualWidth,
            _artworkCanvas.ActualHeight);
        return new(
            Math.Clamp(source.X, bounds.X, bounds.X + bounds.Width),
            Math.Clamp(source.Y, bounds.Y, bounds.Y + bounds.Height));
    }

    /// <summary>
    /// Passes the source image width when artwork is loaded and null otherwise.
    /// </summary>
    private StepAnnotation ApplyGesture(StepAnnotation mark, ArtworkGesture gesture, LogicalRect bounds) =>
        AnnotationCanvasEditing.Apply(
            mark,
            gesture.Operation,
            gesture.Start,
            gesture.Current,
            bounds,
            _artwork?.SourceBounds.Width);

    private void DrawArtworkOutline()
    {
        // Everything is hidden first so that each early return below leaves no stale outline,
        // handles or spotlight preview.
        _artworkOutline.Visibility = Visibility.Collapsed;
        foreach (var handle in _replyHandles) handle.Visibility = Visibility.Collapsed;
        _spotlightPreview.Hide();
        if (_artwork is not { } artwork || !ArtworkSized()) return;
        var bounds = artwork.VisibleBounds;
        // While a new spotlight is being dragged, only the spotlight preview is shown and the
        // method returns before any outline is drawn. The stroke width is scaled from source to
        // view: a _newMarkWidth of 4 over a region 200 units wide shown as 100 pixels gives 2. The
        // last argument is true only when the step has no spotlight yet.
        if (_artworkGesture is { Mark: null, Tool: ScreenshotTool.Spotlight } spotlight)
        {
            if (AnnotationCanvasEditing.RectangularRegion(spotlight.Start, spotlight.Current) is { } region)
            {
                var source = _artwork!.CompositionBounds;
                var width = _artworkCanvas.ActualWidth;
                var height = _artworkCanvas.ActualHeight;
                var hole = AnnotationCanvasEditing.SourceRectToView(bounds, source, width, height);
                var visibleRegion = AnnotationCanvasEditing.SourceRectToView(region, source, width, height);
                _spotlightPreview.Show(
                    hole,
                    visibleRegion,
                    _newMarkWidth * visibleRegion.Width / region.Width,
                    !spotlight.Step.Annotations.Any(mark => mark.Kind == Contracts.AnnotationKind.Spotlight));
            }
            return;
        }
        // A mark being dragged is outlined in its gesture-applied form; with no gesture, the
        // selected mark found by _markId is outlined.
        var draggedMark = _artworkGesture?.Mark;
        var mark = draggedMark is not null
            ? ApplyGesture(draggedMark, _artworkGesture!, bounds)
            : Selected?.Annotations.FirstOrDefault(item => item.Id == _markId);
        if (_artworkGesture is null && mark is null) return;
        // When a new mark is being created (Mark is null), the outline spans from the gesture
        // start to the current pointer.
        var start = ViewPoint(_artworkGesture is { Mark: null } ? _artworkGesture.Start : mark!.Start, bounds);
        var end = ViewPoint(_artworkGesture is { Mark: null } ? _artworkGesture.Current : mark!.End, bounds);
        // These kinds are outlined by their computed frame rather than by their raw start and end
        // points.
        if (mark?.Kind is AnnotationKind.Text or AnnotationKind.Counter or AnnotationKind.Spotlight or AnnotationKind.MousePointer)
        {
            var frame = mark.Kind == AnnotationKind.MousePointer
                ? MousePointerAnnotation.Bounds(mark)
                : ReplyPointMarkBounds(mark);
            start = ViewPoint(new LogicalPoint(frame.X, frame.Y), bounds);
            end = ViewPoint(new LogicalPoint(frame.X + frame.Width, frame.Y + frame.Height), bounds);
        }
        // Handles appear only with the Select tool. _replyHandles needs at least as many entries
        // as ReplyResizeHandles yields for any mark, since slot indexes it directly.
        if (mark is not null && _tool == ScreenshotTool.Select)
        {
            var slot = 0;
            foreach (var (_, location) in AnnotationCanvasEditing.ReplyResizeHandles(mark))
            {
                var handle = _replyHandles[slot++];
                var point = ViewPoint(location, bounds);
                Canvas.SetLeft(handle, point.X - handle.Width / 2);
                Canvas.SetTop(handle, point.Y - handle.Height / 2);
                handle.Visibility = Visibility.Visible;
            }
        }
        // A mark still being drawn gets a solid, accent-filled outline; an existing mark gets a
        // dashed outline with no fill. The outline is padded by 2 pixels on each side, hence the
        // +4 on each size.
        _artworkOutline.StrokeDashArray = mark is null ? _solidReplyOutline : _dashedReplyOutline;
        _artworkOutline.Fill = mark is null ? App.AccentTintBrush : null;
        Canvas.SetLeft(_artworkOutline, Math.Min(start.X, end.X) - 2);
        Canvas.SetTop(_artworkOutline, Math.Min(start.Y, end.Y) - 2);
        _artworkOutline.Width = Math.Abs(end.X - start.X) + 4;
        _artworkOutline.Height = Math.Abs(end.Y - start.Y) + 4;
        _artworkOutline.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Builds a draft step reflecting the gesture and queues it for rendering; Crop and Text
    /// gestures get no preview. An edited mark is drafted only when the gesture actually changed
    /// it. A new mark's kind comes from parsing the tool name as an AnnotationKind, so such tools
    /// need a matching enum member name or Enum.Parse throws.
    /// </summary>
    private void QueueArtworkGesturePreview(ArtworkGesture gesture)
    {
        var path = Screenshot;
        if (_artwork is null || path is null || gesture.Tool is ScreenshotTool.Crop or ScreenshotTool.Text) return;
        var step = gesture.Step;
        CaptureStep? draft = null;
        if (gesture.Mark is { } existing)
        {
            var change = ApplyGesture(existing, gesture, _artwork.VisibleBounds);
            if (change != existing) draft = ProjectAnnotations.Update(step, change);
        }
        else if (gesture.Tool != ScreenshotTool.Select)
        {
            var created = CreateReplyGestureMark(Enum.Parse<AnnotationKind>(gesture.Tool.ToString()),
                gesture, _artwork);
            if (created is not null) draft = step with { Annotations = [.. step.Annotations, created] };
        }
        // When nothing would change, any earlier preview is undone instead of rendering.
        if (draft is null)
        {
            RestoreArtworkGesturePreview();
            return;
        }
        // ??= keeps the first committed image across successive previews, so a restore returns to
        // the real image rather than an earlier preview.
        _committedGestureImage ??= _image.Source;
        _queuedGesturePreview = new(
            draft,
            path,
            gesture.Fingerprint,
            _artworkBackground,
            _artwork.CompositionBounds,
            _project.ScreenshotStyle(step.Id),
            _project.ProjectDirectory,
            _gesturePreviewRevision);
        // Fire-and-forget; if a loop is already running it picks up the overwritten slot on its
        // next pass.
        if (!_renderingGesturePreview) _ = RenderArtworkGesturePreviewAsync();
    }

    /// <summary>
    /// Renders the latest queued gesture draft until none is left. The slot is cleared before
    /// awaiting, so requests made during a render queue another pass, while requests overwritten in
    /// between are never rendered.
    /// </summary>
    private async Task RenderArtworkGesturePreviewAsync()
    {
        _renderingGesturePreview = true;
        try
        {
            while (_queuedGesturePreview is { } queued)
            {
                _queuedGesturePreview = null;
                var token = _lifetime.Token;
                try
                {
                    // The source file is opened only if it matches the captured fingerprint.
                    // Rendering runs on the thread pool with the window's lifetime token.
                    await using var verified = await queued.Fingerprint.OpenVerifiedAsync(queued.Source, token);
                    var rendered = await Task.Run(() =>
                        ScreenshotPngExporter.RenderEditorArtworkAsync(verified, queued.Step, queued.Style, queued.Directory, token), token);
                    if (!IsCurrentArtworkGesturePreview(queued)) continue;
                    // A render made against a different background than the one captured means the
                    // preview no longer fits the shown artwork, so it is abandoned.
                    if (rendered.Fingerprint != queued.Background)
                    {
                        RestoreArtworkGesturePreview();
                        continue;
                    }
                    var bitmap = await ScreenshotPreviewImages.DecodeAsync(rendered.Artwork.Bytes);
                    // The bitmap is applied only if the request is still current, the composition
                    // bounds are unchanged and the file's media version still matches the
                    // fingerprint.
                    if (IsCurrentArtworkGesturePreview(queued) &&
                        rendered.Artwork.CompositionBounds == queued.Composition &&
                        ProjectMediaVersion.Read(queued.Source) == queued.Fingerprint.Version) _image.Source = bitmap;
                }
                catch (OperationCanceledException) when (token.IsCancellationRequested) { }
                catch (Exception error) when (error is IOException or InvalidDataException or UnauthorizedAccessException or InvalidOperationException or System.Runtime.InteropServices.ExternalException)
                {
                    // Only the listed I/O, data and interop failures are handled here, and they
                    // undo the preview only if it is still the current request.
                    if (IsCurrentArtworkGesturePreview(queued)) RestoreArtworkGesturePreview();
                }
            }
        }
        finally
        {
            _renderingGesturePreview = false;
        }
    }

    /// <summary>
    /// Clears any pending request and bumps the revision that queued requests capture, so in-flight
    /// renders can be recognised as stale.
    /// </summary>
    private void RestoreArtworkGesturePreview()
    {
        _queuedGesturePreview = null;
        _gesturePreviewRevision++;
        if (_committedGestureImage is { } original) _image.Source = original;
        _committedGestureImage = null;
    }

    private bool CanEditBackground() => HasScreenshotProAccess();

    private Task<bool> RequireBackgroundAccessAsync()
    {
        // The panel is closed before prompting when access is missing, so it is not left open
        // without permission.
        if (!CanEditBackground()) SetBackgroundPanelVisible(false);
        return RequireScreenshotProAsync(Text("ScreenshotBackground"));
    }

    /// <summary>
    /// Returns true at once when access is held. Otherwise it shows a notice, opens the license
    /// flow and checks access again afterwards. It returns false if the window closed while
    /// waiting.
    /// </summary>
    private async Task<bool> RequireScreenshotProAsync(string feature)
    {
        if (HasScreenshotProAccess()) return true;
        var notice = Text("ScreenshotProFeature", feature);
        _status.Text = notice;
        try { await _openLicense(notice, null); }
        catch (OperationCanceledException) { }
        catch (Exception error) when (error is IOException or InvalidOperationException or UnauthorizedAccessException or System.Runtime.InteropServices.COMException)
        {
            if (!_closed) _status.Text = notice;
        }
        return !_closed && HasScreenshotProAccess();
    }

    private void InitializeBackgroundEditor(Panel toolbar, Grid layout)
    {
        _backgroundToggle.Click += async (_, _) =>
        {
            // The click has already flipped IsChecked. It is reverted so the panel state changes
            // only after pending reply text is finished and access is confirmed.
            var open = _backgroundToggle.IsChecked == true;
            _backgroundToggle.IsChecked = !open;
            if (!await FinishReplyTextAsync()) return;
            SetBackgroundPanelVisible(open && await RequireBackgroundAccessAsync());
        };
        toolbar.Children.Add(_backgroundToggle);
        // Refreshing on activation picks up access changes made while the window was in the
        // background.
        Activated += (_, _) => RefreshBackgroundEditor();
        _backgroundScroll.Content = _backgroundPanel;
        _backgroundScroll.Background = new SolidColorBrush(ScreenshotBackgroundControls.Color(0xF6F4F1u));
        Grid.SetRow(_backgroundScroll, 1);
        layout.Children.Add(_backgroundScroll);
    }

    /// <summary>
    /// Closing discards any preview (restoring the artwork) and clears the shown style and
    /// controls, so reopening rebuilds the panel. The left column widens from 180 to 260 while the
    /// panel is open.
    /// </summary>
    private void SetBackgroundPanelVisible(bool open)
    {
        _backgroundToggle.IsChecked = open;
        if (!open)
        {
            CancelBackgroundPreview(true);
            _shownBackground = null;
            _backgroundPanel.Children.Clear();
        }
        _backgroundScroll.Visibility = open ? Visibility.Visible : Visibility.Collapsed;
        _stepListHost.Visibility = open ? Visibility.Collapsed : Visibility.Visible;
        _leftReplyColumn.Width = new(open ? 260 : 180);
        RefreshBackgroundEditor();
    }

    internal void RefreshBackgroundAccess()
    {
        if (!_closed) RefreshBackgroundEditor();
    }

    /// <summary>
    /// Updates the toggle's label, icon, enabled state and accessibility name for the current
    /// access. If the panel is open, it closes it when access is lost or no screenshot is selected,
    /// and otherwise rebuilds the controls for the selected step.
    /// </summary>
    private void RefreshBackgroundEditor()
    {
        var editable = CanEditBackground();
        var surfaceLabel = Text("ScreenshotBackground");
        var accessLabel = editable ? surfaceLabel : Text("ScreenshotProFeature", surfaceLabel);
        _backgroundToggle.Content = editable ? surfaceLabel :
            new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, Children =
            { new TextBlock { Text = surfaceLabel }, new FontIcon { Glyph = "\uE72E", FontSize = 12 } } };
        _backgroundToggle.IsEnabled = !_busy && !_committingReplyText && Selected != null;
        Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(_backgroundToggle, accessLabel);
        Microsoft.UI.Xaml.Controls.ToolTipService.SetToolTip(_backgroundToggle, accessLabel);
        if (_backgroundToggle.IsChecked != true) return;
        if (!editable || Selected is not { ScreenshotFile: { } screenshotFile } selected)
        {
            SetBackgroundPanelVisible(false);
            return;
        }
        _backgroundScroll.IsEnabled = !_busy;
        var style = _project.ScreenshotStyle(selected.Id);
        // The controls are rebuilt only when the step, the file or the stored style changed, which
        // keeps the existing controls in place across repeated refreshes.
        if (_backgroundStep == selected.Id && _backgroundImage == screenshotFile && _shownBackground == style) return;
        _backgroundStep = selected.Id;
        _backgroundImage = screenshotFile;
        _shownBackground = style;
        // Each callback captures the style as of population. It is later passed as the expected
        // style, so edits are refused once the saved style has moved on.
        ScreenshotBackgroundControls.Populate(
            _backgroundPanel, style, key => Text(key), async updated =>
                await ApplyBackgroundAsync(selected.Id, screenshotFile, style, updated),
            () => ImportBackgroundAsync(selected.Id, screenshotFile, style),
            updated => QueueBackgroundPreview(selected.Id, screenshotFile, style, updated),
            () => CancelBackgroundPreview(true));
    }

    /// <summary>
    /// True only while the panel is open, the window is not closed and the same step, file and
    /// saved style are still selected.
    /// </summary>
    private bool IsBackgroundTarget(Guid step, string screenshotFile, ScreenshotReplyStyle expected) =>
        !_closed && _backgroundToggle.IsChecked == true && Selected is { } selected &&
        selected.Id == step && selected.ScreenshotFile == screenshotFile &&
        _project.ScreenshotStyle(step) == expected;

    private void QueueBackgroundPreview(Guid step, string screenshotFile, ScreenshotReplyStyle expected, ScreenshotReplyStyle draft)
    {
        if (_busy || _resolvingCaptionSave || !IsBackgroundTarget(step, screenshotFile, expected) || Screenshot is not { } path ||
            _artworkFingerprint is not { } source) return;
        if (!CanEditBackground())
        {
            RefreshBackgroundEditor();
            return;
        }
        // The request fills both the current and the queued slot, and ++_artworkRevision marks
        // older renders stale. Gestures, text highlights and controls are reset because the
        // artwork is about to be replaced.
        _backgroundPreview = _queuedBackgroundPreview = new(
            step, screenshotFile, path, source, _artworkBackground!, expected, draft, ++_artworkRevision);
        CancelArtworkGesture();
        CancelReplyTextHighlight();
        RefreshArtworkControls();
        RefreshReplyHistoryControls();
        if (!_renderingBackgroundPreview) _ = RenderQueuedBackgroundPreviewAsync();
    }

    /// <summary>
    /// Works like the gesture loop, but it stops outright (leaving the slot empty) when the window
    /// closes or nothing is selected.
    /// </summary>
    private async Task RenderQueuedBackgroundPreviewAsync()
    {
        _renderingBackgroundPreview = true;
        try
        {
            while (_queuedBackgroundPreview is { } preview)
            {
                _queuedBackgroundPreview = null;
                if (_closed || Selected is not { } step) return;
                var directory = _project.ProjectDirectory;
                var token = _lifetime.Token;
                try
                {
                    await using var verified = await preview.Fingerprint.OpenVerifiedAsync(preview.Path, token);
                    var rendered = await Task.Run(() =>
                        ScreenshotPngExporter.RenderEditorArtworkAsync(verified, step, preview.Draft, directory, token), token);
                    var bitmap = await ScreenshotPreviewImages.DecodeAsync(rendered.Artwork.Bytes);
                    // A revision mismatch means a newer preview or a cancel happened during the
                    // render.
                    if (_closed || preview.Revision != _artworkRevision) continue;
                    // If access was lost, the target changed, the file changed on disk or the
                    // background differs, the preview is dropped, the artwork is restored and the
                    // panel is rebuilt.
                    if (!CanEditBackground() || !IsBackgroundTarget(preview.Step, preview.File, preview.Saved) ||
                        ProjectMediaVersion.Read(preview.Path) != preview.Fingerprint.Version ||
                        rendered.Fingerprint != preview.Background)
                    {
                        CancelBackgroundPreview(true);
                        RefreshBackgroundEditor();
                        continue;
                    }
                    // The preview replaces _artwork so that coordinate mapping and the outline use
                    // the preview's composition bounds.
                    _artwork = rendered.Artwork;
                    _image.Source = bitmap;
                    LayoutArtworkViewport();
                    DrawArtworkOutline();
                }
                catch (OperationCanceledException) when (token.IsCancellationRequested) { }
                catch (Exception error) when (error is IOException or InvalidDataException or UnauthorizedAccessException or InvalidOperationException or System.Runtime.InteropServices.ExternalException)
                {
                    // A failure is reported only if this preview is still the current one.
                    if (!_closed && preview.Revision == _artworkRevision)
                    {
                        CancelBackgroundPreview(true);
                        _status.Text = Text("ScreenshotArchiveFailed");
                    }
                }
            }
        }
        finally
        {
            _renderingBackgroundPreview = false;
        }
    }

    /// <summary>
    /// Does nothing when no preview is active. Bumping the revision makes any in-flight render
    /// discard itself. With restore, the saved artwork is reloaded and, since _shownBackground is
    /// cleared, the panel controls are rebuilt.
    /// </summary>
    private void CancelBackgroundPreview(bool restore = false)
    {
        if (_backgroundPreview is null) return;
        _backgroundPreview = null;
        _queuedBackgroundPreview = null;
        _shownBackground = null;
        _artworkRevision++;
        if (!_closed) RefreshReplyHistoryControls();
        if (restore && !_closed)
        {
            _ = ShowArtworkAsync();
            RefreshBackgroundEditor();
        }
    }
}
