/*
 * Keeps the main window's project view in step with what is shown: it attaches or detaches the
 * video player's playback session and fills the annotation and click-highlight editors for the
 * selected step. Most of the code is pointer handling on the annotation canvas. A press picks one
 * kind of drag: crop, an armed annotation tool gesture, a click-highlight move or resize, or an
 * annotation edit. A move previews that drag in source coordinates, and a release saves it. The
 * drag state is shared through fields such as _annotationPointerID, which a press sets after
 * capturing the pointer and which ResetAnnotationCanvasDrag clears.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Media.Core;
using Windows.Media.Playback;
using ValteVik.Contracts;
using ValteVik.Intelligence;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Project;
using ValteVik.Windows.Settings;
using ValteVik.Windows.RegionPicker;
using ValteVik.Windows.Update;
using UiColor = Windows.UI.Color;

namespace ValteVik.Windows;

public sealed partial class MainWindow : Window
{
    private void ApplyProjectRecordingVisibility()
    {
        ApplyProjectWorkspace();
        // Leaving the video view drops any half-finished trim, clip resize, track move, caption
        // drag or preview load, so none of them can carry on against a hidden player.
        if (!ShowingProjectVideo)
        {
            StopVideoFilmstrip();
            _videoTrimDrag = null;
            CancelVideoClipResize();
            CancelVideoTrackMove();
            CancelVideoCaptionDrag();
            CancelRecordingPreviewLoad();
        }
        UpdateOriginalVideoExport();
        UpdateBrowserTutorialPreviewButton();
        // A session is attached only when video is shown and the player has a source; otherwise
        // playback is paused and the session is detached. The timeline and cut preview are updated
        // last so they see the final attached or detached state.
        if (ShowingProjectVideo && ProjectPlayer.Source is not null)
        {
            AttachPlaybackSession();
        }
        else
        {
            ProjectPlayer.MediaPlayer?.Pause();
            DetachPlaybackSession();
        }
        UpdateVideoTimeline();
        EnsureCutPreview();
    }

    private void AttachPlaybackSession()
    {
        var session = ProjectPlayer.MediaPlayer?.PlaybackSession;
        // Returning when the session is already attached keeps handlers from being subscribed
        // twice to the same session.
        if (session is null || ReferenceEquals(session, _playbackSession))
        {
            return;
        }

        // Unhooking the previous session first stops its handlers from firing alongside those of
        // the new one.
        DetachPlaybackSession();
        _playbackSession = session;
        _playbackSession.PositionChanged += PlaybackSession_PositionChanged;
        _playbackSession.SeekCompleted += PlaybackSession_SeekCompleted;
        _playbackSession.NaturalDurationChanged += PlaybackSession_DurationChanged;
        _playbackSession.NaturalVideoSizeChanged += PlaybackSession_VideoSizeChanged;
        _playbackSession.PlaybackStateChanged += PlaybackSession_StateChanged;
        // These refreshes run after _playbackSession is set, so they read the new session.
        RefreshVideoFullScreenControls();
        RefreshVideoPreviewControls();
        UpdatePlaybackOverlays();
        UpdatePlaybackCamera();
    }

    private void DetachPlaybackSession()
    {
        // This method can be called when nothing is attached; it still ends trim playback, native
        // seeking and the playback crop, and refreshes the controls.
        CancelVideoTrimPlayback();
        ResetNativeVideoSeek();
        _videoPlaybackCrop = null;
        if (_playbackSession is not null)
        {
            // Handlers are removed before the field is cleared, because afterwards there is no
            // reference left to unsubscribe from.
            _playbackSession.PositionChanged -= PlaybackSession_PositionChanged;
            _playbackSession.SeekCompleted -= PlaybackSession_SeekCompleted;
            _playbackSession.NaturalDurationChanged -= PlaybackSession_DurationChanged;
            _playbackSession.NaturalVideoSizeChanged -= PlaybackSession_VideoSizeChanged;
            _playbackSession.PlaybackStateChanged -= PlaybackSession_StateChanged;
        }
        _playbackSession = null;
        RefreshVideoFullScreenControls();
        RefreshVideoPreviewControls();
        UpdateCameraOnlyBackdrop(null);
        UpdatePlaybackOverlays();
        UpdatePlaybackCamera();
    }

    private void PopulateAnnotationEditor(Guid stepID)
    {
        if (_openedProject is null)
        {
            return;
        }

        // Single throws if the id is absent from the manifest or appears more than once.
        var step = _openedProject.Manifest.Steps.Single(item => item.Id == stepID);
        // While this flag is set, AnnotationList_SelectionChanged ignores the selection changes
        // caused by replacing ItemsSource and clearing SelectedItem. The finally block clears it
        // even if building the list throws.
        _refreshingAnnotationEditor = true;
        try
        {
            AnnotationList.ItemsSource = step.Annotations.Select(annotation =>
                    new AnnotationEditorItem(annotation, AnnotationKindName(annotation.Kind), AnnotationDetail(annotation)))
                .ToArray();
            AnnotationList.SelectedItem = null;
            // Without a screenshot the no-screenshot text wins; otherwise zero annotations give
            // the empty text and any other count is formatted in, e.g. 3 annotations give the
            // count message with 3.
            AnnotationSummaryText.Text = step.ScreenshotFile is null
                ? LicenseText("ProjectAnnotationNoScreenshot")
                : step.Annotations.Count == 0
                    ? LicenseText("ProjectAnnotationEmpty")
                    : LicenseText("ProjectAnnotationCount", step.Annotations.Count);
            SetAnnotationControlsEnabled(step.ScreenshotFile is not null);
            // The editor gets a fresh default annotation of the chosen kind, sized from the step's
            // approximate source bounds and keeping the typed text, so it is ready for adding
            // instead of showing a stale selection.
            FillAnnotationEditor(ValteVik.Contracts.StepAnnotation.CreateDefault(
                SelectedAnnotationKind(),
                ApproximateSourceBounds(step),
                AnnotationTextEditor.Text));
        }
        finally
        {
            _refreshingAnnotationEditor = false;
        }
    }

    private void SetClickHighlightControlsEnabled(bool enabled)
    {
        // All click-highlight controls are switched together; SaveClickHighlightEditorAsync turns
        // them off while it works.
        ClickHighlightVisibilityToggle.IsEnabled = enabled;
        ProjectRemoveClickHighlightButton.IsEnabled = enabled;
        ClickHighlightXEditor.IsEnabled = enabled;
        ClickHighlightYEditor.IsEnabled = enabled;
        ClickHighlightRadiusEditor.IsEnabled = enabled;
        ClickHighlightLineWidthEditor.IsEnabled = enabled;
        ClickHighlightColorPicker.IsEnabled = enabled;
        ApplyClickHighlightButton.IsEnabled = enabled;
        ResetClickHighlightPositionButton.IsEnabled = enabled;
    }

    private async void ApplyClickHighlightButton_Click(object sender, RoutedEventArgs e)
        => await SaveClickHighlightEditorAsync(resetPosition: false);

    private async void ResetClickHighlightPositionButton_Click(object sender, RoutedEventArgs e)
        => await SaveClickHighlightEditorAsync(resetPosition: true);

    private async Task SaveClickHighlightEditorAsync(bool resetPosition)
    {
        // With no selected step or no screenshot path for it, the method returns without a
        // message.
        if (!TryGetSelectedProjectStep(out var project, out var step) ||
            !project.ScreenshotPaths.TryGetValue(step.Id, out var screenshotPath))
        {
            return;
        }

        try
        {
            // Disabling the controls keeps a second click from starting an overlapping save.
            SetClickHighlightControlsEnabled(false);
            // Reading the screenshot bounds runs on the thread pool so the UI thread stays
            // responsive.
            var sourceBounds = await Task.Run(() => StepPreviewRenderer.SourceBounds(screenshotPath));
            // A reset passes a null position instead of the X and Y editor values.
            var position = resetPosition
                ? (LogicalPoint?)null
                : new LogicalPoint(NumberValue(ClickHighlightXEditor), NumberValue(ClickHighlightYEditor));
            var color = ClickHighlightColorPicker.Color;
            // The colour is packed as 24-bit RGB and alpha is dropped, e.g. R=0x12, G=0x34, B=0x56
            // gives 0x123456.
            var colorHex = ((uint)color.R << 16) | ((uint)color.G << 8) | color.B;
            var updated = ProjectClickHighlight.Update(
                step,
                step.ShowsClickHighlight,
                position,
                colorHex,
                NumberValue(ClickHighlightRadiusEditor),
                NumberValue(ClickHighlightLineWidthEditor),
                sourceBounds);
            // Update returning the same instance is treated as no change, so nothing is saved.
            if (ReferenceEquals(updated, step))
            {
                StatusText.Text = LicenseText("ProjectClickHighlightUnchanged");
                return;
            }

            await SaveStepEditAsync(
                project,
                updated,
                null,
                successMessage: resetPosition
                    ? LicenseText("ProjectClickHighlightRestored")
                    : LicenseText("ProjectClickHighlightSaved"),
                keepClickHighlightSelected: true);
        }
        catch (Exception exception)
        {
            StatusText.Text = LicenseText("ProjectClickHighlightUpdateFailed", exception.Message);
        }
        finally
        {
            // The editor is repopulated from whichever step is selected now, which after the
            // awaits may not be the one that was edited.
            if (TryGetSelectedProjectStep(out _, out var currentStep))
            {
                PopulateClickHighlightEditor(currentStep.Id);
            }
        }
    }

    private void AnnotationList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Changes caused by PopulateAnnotationEditor rebuilding the list are ignored.
        if (_refreshingAnnotationEditor)
        {
            return;
        }

        var selectedItem = AnnotationList.SelectedItem as AnnotationEditorItem;
        var selectedAnnotation = selectedItem?.Annotation;
        // Inline text editing is cancelled when the selection moves to another annotation or is
        // cleared, so the text cannot end up applied to the wrong annotation.
        if (_projectAnnotationText?.Original is { } editingAnnotation &&
            selectedAnnotation?.Id != editingAnnotation.Id)
        {
            CancelProjectAnnotationText();
        }

        if (selectedItem is not null)
        {
            // Picking an annotation drops the click-highlight selection, so only one canvas object
            // is selected at a time.
            _clickHighlightCanvasSelected = false;
        }

        UpdateAnnotationButton.IsEnabled = selectedItem is not null;
        DeleteAnnotationButton.IsEnabled = selectedItem is not null;
        UpdatePrivacyReviewPresentation(selectedAnnotation);
        UpdateAnnotationLayerButtons();
        // Clearing the selection leaves the editor's current values in place.
        if (selectedItem is not null)
        {
            FillAnnotationEditor(selectedItem.Annotation);
        }
        UpdateCanvasSelection(selectedAnnotation);
        FollowProjectCanvasSelection();
    }

    private void SelectedStepImage_ImageFailed(object sender, ExceptionRoutedEventArgs e)
    {
        // A failed image load cancels every canvas edit in progress, drops the cached raster and
        // geometry, hides the canvas and turns off crop mode, because none of them can work
        // without the picture.
        CancelProjectAnnotationText();
        CancelProjectTextHighlight();
        CancelAnnotationCanvasDrag();
        InvalidateProjectCanvasGeometry();
        _projectCanvasRaster = null;
        SetProjectCanvasVisibility(false);
        CropStepButton.IsEnabled = false;
        CropStepButton.IsChecked = false;
        UpdateCanvasSelection(null);
        UpdateProjectCanvasPlaceholder(PrimaryProjectStepRow(), false);
    }

    private void SelectedStepCanvasContainer_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // The inline text box and the selection adorners are placed in view coordinates, so they
        // are recomputed when the container resizes.
        PositionProjectAnnotationText();
        UpdateCanvasSelection((AnnotationList.SelectedItem as AnnotationEditorItem)?.Annotation);
    }

    private void AnnotationCanvas_PointerPressed(object sender, PointerRoutedEventArgs e)
    {
        // The press is ignored while any save is running, while another pointer drag or inline
        // text edit is active, when visible bounds or a selected step are missing, or when the
        // canvas has no size.
        if (_annotationCanvasSaving || _confirmingPrivacyReview || _savingStepFraming ||
            _savingDocumentStep || _savingProjectStepText ||
            _annotationPointerID is not null || _projectAnnotationText is not null ||
            _selectedStepVisibleBounds is not { } bounds || !TryGetSelectedProjectStep(out var project, out var step) ||
            AnnotationCanvas.ActualWidth <= 0 || AnnotationCanvas.ActualHeight <= 0) return;

        var currentPoint = e.GetCurrentPoint(AnnotationCanvas);
        // Only the primary pointer with the left button starts anything.
        if (!currentPoint.Properties.IsPrimary || !currentPoint.Properties.IsLeftButtonPressed) return;
        var point = new LogicalPoint(currentPoint.Position.X, currentPoint.Position.Y);
        // The composition bounds fall back to the visible bounds when they are not set.
        var composition = _selectedStepCompositionBounds ?? bounds;
        var width = AnnotationCanvas.ActualWidth;
        var height = AnnotationCanvas.ActualHeight;
        if (!AnnotationCanvasEditing.ContainsVisiblePoint(
                point,
                composition,
                bounds,
                width,
                height))
        {
            // A click outside the picture clears the selection only in plain selection mode, so a
            // stray click while cropping or with a tool armed keeps it.
            if (CropStepButton.IsChecked != true && _projectAnnotationTool is null)
            {
                ClearProjectCanvasObjectSelection();
            }
            return;
        }

        if (CropStepButton.IsChecked == true)
        {
            BeginStepCrop(e, point, bounds);
            return;
        }

        // The source-space point is used by drags, while the view-space point is kept for hit
        // tests, which take view coordinates together with the composition bounds.
        var canvasPoint = AnnotationCanvasEditing.ViewToSource(
            point,
            composition,
            width,
            height);
        if (_projectAnnotationTool is { } tool)
        {
            BeginProjectAnnotationGesture(e, project, step, tool, canvasPoint, bounds);
            return;
        }

        var highlight = ProjectClickHighlight.EffectivePoint(step);
        // The default radius is 12 times the scale factor, with the scale kept at least 0.01: a
        // scale of 2 gives 24, and a scale of 0 gives 0.12.
        var highlightRadius = step.ClickHighlightRadius
            ?? 12d * Math.Max(step.ScaleFactor, 0.01);
        var highlightVisible = step.ShowsClickHighlight
                               && ProjectClickHighlight.CanShow(step);
        // The resize handle is checked first, and only when the highlight is already selected and
        // visible, so the handle wins over annotations beneath it.
        if (_clickHighlightCanvasSelected && highlightVisible && highlight is { } highlightCenter &&
            ClickHighlightCanvasEditing.HitsResizeHandle(
                highlightCenter,
                highlightRadius,
                point,
                composition,
                AnnotationCanvas.ActualWidth,
                AnnotationCanvas.ActualHeight))
        {
            BeginClickHighlightCanvasDrag(
                e,
                point,
                composition,
                highlightCenter,
                highlightRadius,
                resizing: true);
            return;
        }

        ValteVik.Windows.Project.AnnotationCanvasOperation operation;
        // The selected annotation gets the first chance; only Resize, MoveStart or MoveEnd on it
        // count, and any other result falls back to searching all annotations.
        AnnotationEditorItem? targetedItem = AnnotationList.SelectedItem as AnnotationEditorItem;
        operation = targetedItem is null
            ? ValteVik.Windows.Project.AnnotationCanvasOperation.None
            : HitTestProjectCanvasAnnotation(
                targetedItem.Annotation,
                point,
                composition,
                AnnotationCanvas.ActualWidth,
                AnnotationCanvas.ActualHeight);
        var targetedAnnotationEditable = operation is ValteVik.Windows.Project.AnnotationCanvasOperation.Resize
            or ValteVik.Windows.Project.AnnotationCanvasOperation.MoveStart
            or ValteVik.Windows.Project.AnnotationCanvasOperation.MoveEnd;
        if (!targetedAnnotationEditable)
        {
            operation = ValteVik.Windows.Project.AnnotationCanvasOperation.None;
            targetedItem = null;
            // Walking the list in reverse makes the last matching annotation win. SelectAnnotation
            // changes the list selection, and the item is read back from it.
            foreach (var annotation in step.Annotations.AsEnumerable().Reverse())
            {
                operation = HitTestProjectCanvasAnnotation(
                    annotation,
                    point,
                    composition,
                    AnnotationCanvas.ActualWidth,
                    AnnotationCanvas.ActualHeight);
                if (operation is ValteVik.Windows.Project.AnnotationCanvasOperation.None) continue;
                SelectAnnotation(annotation.Id);
                targetedItem = AnnotationList.SelectedItem as AnnotationEditorItem;
                break;
            }
        }
        // The highlight body is grabbed only when no annotation was hit.
        if (targetedItem is null && highlightVisible && highlight is { } clickPoint &&
            ClickHighlightCanvasEditing.Contains(
                clickPoint,
                highlightRadius,
                point,
                composition,
                AnnotationCanvas.ActualWidth,
                AnnotationCanvas.ActualHeight))
        {
            BeginClickHighlightCanvasDrag(
                e,
                point,
                composition,
                clickPoint,
                highlightRadius,
                resizing: false);
            return;
        }
        // With nothing hit, a click on an empty part of the picture clears the selection.
        if (targetedItem is null || operation is ValteVik.Windows.Project.AnnotationCanvasOperation.None)
        {
            ClearProjectCanvasObjectSelection();
            return;
        }
        // If capture fails, no drag starts and the state stays as it was.
        if (!CaptureProjectCanvasPointer(e)) return;
        _clickHighlightCanvasSelected = false;
        // Setting the pointer id marks the drag as active; the move and release handlers act only
        // for this id.
        _annotationPointerID = e.Pointer.PointerId;
        _annotationCanvasOperation = operation;
        _annotationCanvasOriginal = targetedItem.Annotation;
        _annotationCanvasCurrent = targetedItem.Annotation;
        _annotationCanvasOrigin = canvasPoint;
        _annotationCanvasViewOrigin = point;
        e.Handled = true;
    }

    private void AnnotationCanvas_PointerMoved(object sender, PointerRoutedEventArgs e)
    {
        // Moves from other pointers, or with no drag active, are ignored.
        if (_annotationPointerID != e.Pointer.PointerId || _selectedStepVisibleBounds is not { } bounds)
        {
            return;
        }

        var viewPoint = e.GetCurrentPoint(AnnotationCanvas).Position;
        var point = AnnotationCanvasEditing.ViewToSource(
            new LogicalPoint(viewPoint.X, viewPoint.Y),
            _selectedStepCompositionBounds ?? bounds,
            AnnotationCanvas.ActualWidth,
            AnnotationCanvas.ActualHeight);
        // The branches follow what the press set up (gesture, crop, highlight or annotation); one
        // drag uses only one of them.
        if (_projectAnnotationGesture is { } gesture)
        {
            PreviewProjectAnnotationGesture(gesture, point);
            e.Handled = true;
            return;
        }
        if (_framingCropStart is { } cropStart)
        {
            UpdateStepCropPreview(cropStart, point, bounds);
            e.Handled = true;
            return;
        }
        if (_clickHighlightCanvasOriginalCenter is { } highlightCenter)
        {
            if (_clickHighlightCanvasResizing)
            {
                // The radius is held between 6 and 60 times the scale, e.g. a scale of 1.5 gives 9
                // to 90; a scale of 1 is used if the step is no longer selected.
                var scale = TryGetSelectedProjectStep(out _, out var highlightStep)
                    ? Math.Max(highlightStep.ScaleFactor, 0.01)
                    : 1;
                _clickHighlightCanvasCurrentRadius = ClickHighlightCanvasEditing.Resize(
                    highlightCenter,
                    point,
                    minimum: 6 * scale,
                    maximum: 60 * scale);
            }
            else
            {
                // The new center comes from the original center, the press origin and the current
                // point, with the visible bounds passed in.
                _clickHighlightCanvasCurrentCenter = ClickHighlightCanvasEditing.Move(
                    highlightCenter,
                    _annotationCanvasOrigin,
                    point,
                    bounds);
            }

            FillClickHighlightCanvasEditor();
            // A null argument is passed because the annotation selection is not shown while the
            // highlight is selected.
            UpdateCanvasSelection(null);
            e.Handled = true;
            return;
        }
        if (_annotationCanvasOriginal is not { } original)
        {
            return;
        }

        // Each move is applied to the original annotation from the press origin, not to the last
        // preview, so small steps cannot build up error. The result is then validated.
        var updated = AnnotationCanvasEditing.Apply(
                original,
                _annotationCanvasOperation,
                _annotationCanvasOrigin,
                point,
                bounds,
                _selectedStepSourceBounds?.Width)
            .Validated();
        // The latest preview is stored because the release handler saves it.
        _annotationCanvasCurrent = updated;
        FillAnnotationEditor(updated);
        UpdateCanvasSelection(updated);
        e.Handled = true;
    }

    private async void AnnotationCanvas_PointerReleased(object sender, PointerRoutedEventArgs e)
    {
        if (_annotationPointerID != e.Pointer.PointerId)
        {
            return;
        }

        // These fields are copied first because ResetAnnotationCanvasDrag clears them before the
        // saves below.
        var operation = _annotationCanvasOperation;
        var original = _annotationCanvasOriginal;
        var updated = _annotationCanvasCurrent;
        var clickHighlightCenter = _clickHighlightCanvasCurrentCenter;
        var clickHighlightRadius = _clickHighlightCanvasCurrentRadius;
        if (_projectAnnotationGesture is { } gesture)
        {
            try
            {
                await FinishProjectAnnotationGestureAsync(gesture, e);
            }
            catch (Exception exception)
            {
                StatusText.Text = LicenseText("ProjectAnnotationUpdateFailed", exception.Message);
            }
            finally
            {
                // Whether the gesture succeeds or throws, the drag state is reset and the pointer
                // capture released, so the canvas accepts new presses.
                ResetAnnotationCanvasDrag();
                ((UIElement)AnnotationCanvas).ReleasePointerCaptures();
            }
            return;
        }
        if (_framingCropStart is { } cropStart)
        {
            await FinishStepCropAsync(cropStart, e);
            ResetAnnotationCanvasDrag();
            return;
        }
        // Resetting and releasing happen before the awaited save, so pointer input is not blocked
        // while it runs.
        ResetAnnotationCanvasDrag();
        ((UIElement)AnnotationCanvas).ReleasePointerCaptures();

        // No annotation with a stored center means a click-highlight drag; it is saved even if the
        // pointer did not move.
        if (original is null && clickHighlightCenter is { } center &&
            TryGetSelectedProjectStep(out var project, out var step))
        {
            await SaveClickHighlightCanvasDragAsync(project, step, center, clickHighlightRadius);
            return;
        }
        // A drag with no target or no operation only refreshes the selection.
        if (original is null || updated is null || operation == ValteVik.Windows.Project.AnnotationCanvasOperation.None)
        {
            UpdateCanvasSelection(null);
            return;
        }

        // The project and screenshot path are read at release time, not captured at the press.
        await SaveAnnotationEditAsync(
            _openedProject,
            _selectedScreenshotPath,
            updated,
            original.Id,
            LicenseText("ProjectAnnotationUpdated"));
    }

    private void AnnotationCanvas_PointerCanceled(object sender, PointerRoutedEventArgs e)
    {
        if (_annotationPointerID == e.Pointer.PointerId)
        {
            CancelAnnotationCanvasDrag();
        }
    }

    /// <summary>
    /// Pointer capture is released only when a drag was active. The editors are then refilled from
    /// the stored selection and step, which throws away the previewed values.
    /// </summary>
    private void CancelAnnotationCanvasDrag()
    {
        var hadDrag = _annotationPointerID is not null;
        ResetAnnotationCanvasDrag();
        if (hadDrag)
        {
            ((UIElement)AnnotationCanvas).ReleasePointerCaptures();
        }
        var item = AnnotationList.SelectedItem as AnnotationEditorItem;
        if (item is not null)
        {
            FillAnnotationEditor(item.Annotation);
        }
        if (TryGetSelectedProjectStep(out _, out var step))
        {
            PopulateClickHighlightEditor(step.Id);
        }
        UpdateCanvasSelection(item?.Annotation);
    }

    private void ResetAnnotationCanvasDrag()
    {
        // Pointer capture is not released here; callers release it where needed.
        _annotationPointerID = null;
        _projectAnnotationGesture = null;
        _framingCropStart = null;
        StepCropPreview.Visibility = Visibility.Collapsed;
        ProjectAnnotationDraftLine.Visibility = Visibility.Collapsed;
        ProjectAnnotationDraftEllipse.Visibility = Visibility.Collapsed;
        _projectSpotlightPreview.Hide();
        _annotationCanvasOperation = ValteVik.Windows.Project.AnnotationCanvasOperation.None;
        _annotationCanvasOriginal = null;
        _annotationCanvasCurrent = null;
        _clickHighlightCanvasResizing = false;
        _clickHighlightCanvasOriginalCenter = null;
        _clickHighlightCanvasCurrentCenter = null;
        _clickHighlightCanvasOriginalRadius = 0;
        _clickHighlightCanvasCurrentRadius = 0;
    }

    private void BeginClickHighlightCanvasDrag(
        PointerRoutedEventArgs e,
        LogicalPoint viewPoint,
        LogicalRect bounds,
        LogicalPoint center,
        double radius,
        bool resizing)
    {
        // Capture comes first so a failed capture leaves the selection untouched.
        if (!CaptureProjectCanvasPointer(e)) return;
        _clickHighlightCanvasSelected = true;
        // Clearing the list selection does not undo the highlight selection, because the selection
        // handler resets that flag only when an item is selected.
        AnnotationList.SelectedItem = null;
        FollowProjectCanvasSelection();
        _clickHighlightCanvasResizing = resizing;
        _clickHighlightCanvasOriginalCenter = center;
        _clickHighlightCanvasCurrentCenter = center;
        _clickHighlightCanvasOriginalRadius = radius;
        _clickHighlightCanvasCurrentRadius = radius;
        _annotationPointerID = e.Pointer.PointerId;
        // The origin is converted with the bounds the caller hit-tested against, so moves and this
        // origin share one coordinate space.
        _annotationCanvasOrigin = AnnotationCanvasEditing.ViewToSource(
            viewPoint,
            bounds,
            AnnotationCanvas.ActualWidth,
            AnnotationCanvas.ActualHeight);
        UpdateCanvasSelection(null);
        e.Handled = true;
    }

    private void FillClickHighlightCanvasEditor()
    {
        // Without a current center there is nothing to show yet.
        if (_clickHighlightCanvasCurrentCenter is not { } point) return;
        ClickHighlightXEditor.Value = point.X;
        ClickHighlightYEditor.Value = point.Y;
        ClickHighlightRadiusEditor.Value = _clickHighlightCanvasCurrentRadius;
        ClickHighlightSummaryText.Text = _clickHighlightCanvasResizing
            ? LicenseText("ProjectClickHighlightResizeHelp")
            : LicenseText("ProjectClickHighlightMoveHelp");
    }

    private async Task SaveClickHighlightCanvasDragAsync(
        OpenedProject project,
        CaptureStep step,
        LogicalPoint center,
        double radius)
    {
        try
        {
            // This flag makes AnnotationCanvas_PointerPressed ignore presses until the save ends,
            // whether it succeeds or fails.
            _annotationCanvasSaving = true;
            var colorHex = step.ClickHighlightColorHex;
            // The default line width is 2.25 times the scale, with the scale kept at least 0.01; a
            // scale of 2 gives 4.5.
            var width = step.ClickHighlightLineWidth
                ?? 2.25 * Math.Max(step.ScaleFactor, 0.01);
            // Missing visible bounds throw into the catch block, which reports the error and
            // refills the editor from the stored step.
            var sourceBounds = _selectedStepVisibleBounds
                               ?? throw new InvalidDataException(
                                   LicenseText("ProjectScreenshotBoundsUnavailable"));
            var updated = ProjectClickHighlight.Update(
                step,
                step.ShowsClickHighlight,
                center,
                colorHex,
                radius,
                width,
                sourceBounds);
            await SaveStepEditAsync(
                project,
                updated,
                null,
                successMessage: LicenseText("ProjectClickHighlightCanvasSaved"),
                keepClickHighlightSelected: true);
        }
        catch (Exception exception)
        {
            StatusText.Text = LicenseText("ProjectClickHighlightCanvasSaveFailed", exception.Message);
            PopulateClickHighlightEditor(step.Id);
        }
        finally
        {
            _annotationCanvasSaving = false;
        }
    }

    private void UpdateCanvasSelection(ValteVik.Contracts.StepAnnotation? annotation)
    {
        RefreshProjectAnnotationTools();
        // While the click highlight is selected, the annotation adorner is cleared whatever
        // annotation is passed in.
        UpdateAnnotationCanvasSelection(_clickHighlightCanvasSelected ? null : annotation);
        UpdateClickHighlightCanvasSelection();
    }
}
