/*
 * Drives the project video's focus zoom, focus-clip resizing on the timeline, frame-step editing
 * and full-screen setup for the main window. UpdateVideoFocusPreview works out the focus layout
 * for a playback time and passes the resulting normalized crop to ApplyVideoPlaybackCrop, which
 * writes it to the playback session only when it changed. A focus-clip resize is a pointer drag:
 * the press handler stores a snapshot in _videoFocusResize, moves redraw preview tiles, and
 * release resolves the new clips and saves them. CancelVideoFocusResize ends the drag and puts the
 * handles back. Merging steps keeps the step id and a cancellation source in _recordingStepEdit,
 * so a change of list selection can cancel it.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using ValteVik.Contracts;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Project;
using ValteVik.Windows.RegionPicker;
using ValteVik.Windows.Services;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Storage;
using ValteVik.Windows.Update;
using ValteVik.Windows.VideoCompositing;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.IO;
using System.Net.Http;
using System.Net.Mail;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;
using Windows.Foundation;
using Windows.Graphics;
using Windows.Media.Playback;
using Windows.System;
using Windows.UI;
using Windows.ApplicationModel.Resources;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// When a time is given and no focus pick is open, the stored focus clips place the layout at
    /// that time. Otherwise the plain canvas layout is used, so a pick always shows the whole
    /// frame.
    /// </summary>
    private void UpdateVideoFocusPreview(TimeSpan? time)
    {
        var editing = _videoFocusPick is not null;
        // Cleared before any early return so an earlier focus picture is not kept.
        _focusedVideoPicture = null;
        // A normalized rectangle of (0,0,1,1) covers the whole source, so it means no crop.
        var noFocus = new LogicalRect(0, 0, 1, 1);
        // Without a layout or known video dimensions, the pick layer is hidden and the full frame
        // is restored.
        if (!ShowingProjectVideo || _videoCanvasLayout is not { } layout ||
            _playbackSession is not { NaturalVideoWidth: > 0, NaturalVideoHeight: > 0 } source)
        {
            VideoFocusPickLayer.Visibility = Visibility.Collapsed;
            ApplyVideoPlaybackCrop(noFocus);
            return;
        }
        var displayCard = layout.VisibleCard;
        if (editing)
        {
            // The pick layer is laid exactly over the visible card, so its pointer positions are
            // relative to the card.
            VideoFocusPickLayer.Width = displayCard.Width;
            VideoFocusPickLayer.Height = displayCard.Height;
            VideoFocusPickLayer.Margin = new Thickness(displayCard.X, displayCard.Y, 0, 0);
        }
        VideoFocusPickLayer.Visibility = editing ? Visibility.Visible : Visibility.Collapsed;
        // Falls back to the unfocused layout when there is no trim state, no focus clips, or
        // PlaceAt returns null.
        var effective = !editing && time is { } playbackTime
            ? _videoTrimState?.Focus?.PlaceAt(layout, source.NaturalVideoWidth, source.NaturalVideoHeight, playbackTime,
                _playbackCursor) ?? layout
            : layout;
        // A focus picture is recorded only when focus actually moved the screen away from the base
        // layout.
        if (effective.Screen != layout.Screen) _focusedVideoPicture = effective.Screen;
        ApplyVideoPlaybackCrop(effective.NormalizedSourceCrop(source.NaturalVideoWidth, source.NaturalVideoHeight));
    }

    /// <summary>
    /// Caches the last crop together with the session it was set on. A new session gets the crop
    /// again even when the rectangle is equal, for example (0.25,0.25,0.5,0.5), which shows the
    /// middle half of the width and height.
    /// </summary>
    private void ApplyVideoPlaybackCrop(LogicalRect crop)
    {
        var session = _playbackSession;
        // With unknown dimensions nothing is applied and the cache stays as it was.
        if (session is null || session.NaturalVideoWidth <= 0 || session.NaturalVideoHeight <= 0) return;
        if (_videoPlaybackCrop is { } applied && ReferenceEquals(applied.Session, session) &&
            applied.Source == crop) return;
        session.NormalizedSourceRect = new Rect(crop.X, crop.Y, crop.Width, crop.Height);
        _videoPlaybackCrop = (session, crop);
    }

    /// <summary>
    /// While a resize drag is active the handles stay where they are; CancelVideoFocusResize calls
    /// this again once the drag ends.
    /// </summary>
    private void PositionVideoFocusHandles()
    {
        if (_videoFocusResize is not null) return;
        if (!CanUseVideoFocus || !CanEditVideo() || VideoPlaybackTransitionPending || _videoFocusPick is not null ||
            SelectedVideoFocus is not { } clip || FocusTrackBounds(clip, BrowserPlaybackTimeline) is not { } bounds)
        {
            VideoFocusResizeOverlay.Visibility = Visibility.Collapsed;
            return;
        }
        // Maps the clip's first and last track times to pixel positions in the timeline viewport.
        var leadingX = _videoTimelineViewport.XAt(bounds.Start);
        var trailingX = _videoTimelineViewport.XAt(bounds.End);
        // Handle width is capped at 48% of the clip span so the two handles do not overlap. With a
        // handle width of 10 and a span of 22 px, 0.48×22 = 10.56, so the width stays 10.
        var width = Math.Min(VideoFocusHandleWidth, (trailingX - leadingX) * 0.48);
        void Position(Border handle, double x)
        {
            handle.Width = width;
            Canvas.SetTop(handle, VideoFocusTrackTop);
            // Each handle is centred on its edge.
            Canvas.SetLeft(handle, x - width / 2);
        }
        // A clip narrower than two handles plus 2 px gets no handles at all.
        if (trailingX - leadingX < VideoFocusHandleWidth * 2 + 2)
        {
            VideoFocusResizeOverlay.Visibility = Visibility.Collapsed;
            return;
        }
        Position(VideoFocusLeadingHandle, leadingX);
        Position(VideoFocusTrailingHandle, trailingX);
        VideoFocusResizeOverlay.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Starts a resize only for a primary left-button press whose pointer capture succeeds. It
    /// pauses playback and trim playback, then stores the project, trim state, viewport, time map
    /// and captured input. Later events can then detect that any of these changed since the press.
    /// </summary>
    private void VideoFocusHandle_PointerPressed(object sender, PointerRoutedEventArgs args)
    {
        var map = BrowserPlaybackTimeline;
        if (!CanUseVideoFocus || !CanEditVideo() || VideoPlaybackTransitionPending || _videoFocusResize is not null ||
            _videoFocusPick is not null || _openedProject is not { RecordingPath: { } recordingPath } project ||
            _videoTrimState is not { Focus: not null } state || SelectedVideoFocus is not { } clip ||
            sender is not Border { } handle || _videoTimelineViewport.Scale <= 0 ||
            FocusTrackBounds(clip, map) is not { } bounds) return;
        var point = args.GetCurrentPoint(VideoTimelineContent);
        if (!point.Properties.IsPrimary || !point.Properties.IsLeftButtonPressed ||
            CaptureVideoFocusInput(recordingPath) is not { } input) return;
        if (!handle.CapturePointer(args.Pointer)) return;
        args.Handled = true;
        ProjectPlayer.MediaPlayer?.Pause();
        CancelVideoTrimPlayback();
        // The leading handle drags the clip's start and the trailing handle its end; the matching
        // edge is stored as DisplayedEdge.
        var leading = handle == VideoFocusLeadingHandle;
        _videoFocusResize = new(project, state, clip.Id, leading, handle, args.Pointer.PointerId, point.Position.X,
            leading ? bounds.Start : bounds.End, _videoTimelineViewport, map, input);
    }

    private void VideoFocusHandle_PointerMoved(object sender, PointerRoutedEventArgs args)
    {
        // Events from any pointer other than the one that started the drag are ignored.
        if (_videoFocusResize is not { } drag || drag.PointerId != args.Pointer.PointerId) return;
        args.Handled = true;
        // Cleared first so the preview disappears when the drag no longer resolves to a valid
        // result.
        VideoFocusResizePreview.Children.Clear();
        var candidate = ResolveVideoFocusResize(drag, args)?.Find(drag.ClipId);
        if (candidate is not { } preview) return;
        var previewBrush = App.AccentTextBrush;
        // Draws one outline tile for each span the resized clip covers in the picture segments of
        // the stored time map.
        foreach (var span in preview.TrackSpans(drag.Map?.PictureSegments().ToArray()))
        {
            var x = drag.Viewport.XAt(span.Start);
            var trailing = drag.Viewport.XAt(span.End);
            var tile = new Border
            {
                Width = Math.Max(1, trailing - x),
                Height = VideoFocusTileHeight,
                CornerRadius = new CornerRadius(3),
                BorderThickness = new Thickness(1),
                BorderBrush = previewBrush
            };
            Canvas.SetTop(tile, VideoFocusTrackTop);
            Canvas.SetLeft(tile, x);
            VideoFocusResizePreview.Children.Add(tile);
        }
    }

    private async void VideoFocusHandle_PointerReleased(object sender, PointerRoutedEventArgs args)
    {
        // The result is resolved from the release position before the drag is cleared. The save
        // then uses the project, state and input captured at press time.
        if (_videoFocusResize is not { } drag || drag.PointerId != args.Pointer.PointerId) return;
        args.Handled = true;
        var candidate = ResolveVideoFocusResize(drag, args);
        CancelVideoFocusResize();
        if (candidate is not null)
            await SaveVideoFocusAsync(drag.Project, drag.State, candidate, drag.Input);
    }

    /// <summary>
    /// A cancelled pointer ends the drag without saving.
    /// </summary>
    private void VideoFocusHandle_PointerCanceled(object sender, PointerRoutedEventArgs args)
    {
        if (_videoFocusResize?.PointerId == args.Pointer.PointerId)
        {
            args.Handled = true;
            CancelVideoFocusResize();
        }
    }

    /// <summary>
    /// Returns whether a drag was active. The field is cleared first so the move and release
    /// handlers, which check it, ignore any later events.
    /// </summary>
    private bool CancelVideoFocusResize()
    {
        if (_videoFocusResize is not { } drag) return false;
        _videoFocusResize = null;
        drag.Handle.ReleasePointerCaptures();
        VideoFocusResizePreview.Children.Clear();
        if (!_windowClosed) PositionVideoFocusHandles();
        return true;
    }

    /// <summary>
    /// Returns null if the trim state object, the viewport or the time map differs from the press,
    /// or if editing is no longer allowed. The pixel delta is divided by the viewport scale, which
    /// was checked to be positive at press. For example, 30 px at a scale of 60 px per unit gives
    /// 0.5.
    /// </summary>
    private RecordingFocusClips? ResolveVideoFocusResize(VideoFocusResize drag, PointerRoutedEventArgs args)
    {
        if (!ReferenceEquals(_videoTrimState, drag.State) || !CanUseVideoFocus || !CanEditVideo() ||
            VideoPlaybackTransitionPending || drag.State.Focus is not { } focus ||
            drag.Viewport != _videoTimelineViewport || !ReferenceEquals(drag.Map, BrowserPlaybackTimeline)) return null;
        var movingX = args.GetCurrentPoint(VideoTimelineContent).Position.X;
        var timelineDelta = (movingX - drag.OriginX) / drag.Viewport.Scale;
        return focus.ResizeFromTrack(drag.ClipId, drag.Leading, drag.DisplayedEdge, timelineDelta,
            OriginalVideoDuration(), drag.Map);
    }

    /// <summary>
    /// Spans from the first span's start to the last span's end, so gaps between spans count as
    /// inside. Spans [2,4] and [6,9] give [2,9]. Returns null when there are no spans.
    /// </summary>
    private static RecordingTimeRange? FocusTrackBounds(RecordingFocusClip clip, RecordingVideoTimeMap? map)
    {
        var spans = clip.TrackSpans(map == null ? null : [.. map.PictureSegments()]).ToArray();
        return spans.Length == 0 ? null : new RecordingTimeRange(spans[0].Start, spans[^1].End);
    }

    /// <summary>
    /// Button and empty-state texts come from the localized resource keys.
    /// </summary>
    private void InitializeVideoFrameSteps()
    {
        AddVideoFrameStepButton.Content = LicenseText("RecordingFrameStepAdd");
        ReplaceVideoFrameStepButton.Content = LicenseText("RecordingFrameStepReplace");
        SplitVideoFrameStepButton.Content = LicenseText("RecordingFrameStepSplit");
        MergeVideoStepWithNextButton.Content = LicenseText("RecordingFrameStepMerge");
        VideoFrameStepEmptyText.Text = LicenseText("RecordingFrameStepEmpty");
    }

    /// <summary>
    /// Frame steps can be edited only on a finished recording with a playable, non-zero duration.
    /// No pending document text, focus pick, presenter transition or changed preview source may be
    /// in the way.
    /// </summary>
    private bool CanEditVideoFrameStep() =>
        CanEditProjectSteps() && !HasPendingDocumentText && _videoFocusPick is null && ShowingProjectVideo &&
        ProjectPanel.Visibility == Visibility.Visible && _openedProject?.RecordingPath is not null &&
        _openedProject.Manifest is { IsFinished: true } && _playbackSession is { } playback &&
        playback.NaturalDuration.Ticks > 0 && OriginalVideoDuration() > 0 && !VideoPlaybackTransitionPending &&
        !_recordingPreviewSourceChanged;

    /// <summary>
    /// Returns the selected step's id only if the manifest holds a captured step with that id.
    /// </summary>
    private Guid? SelectedRecordingActionStepId()
    {
        if (ProjectStepList.SelectedItem is not ProjectStepItem selection || _openedProject is not { } project ||
            !project.Manifest.Steps.Any(step => step.Id == selection.Id &&
                RecordingStepUpdate.IsCapturedStep(step))) return null;
        return selection.Id;
    }

    private void RecordingFrameStepSelectionChanged()
    {
        if (!_windowClosed) UpdateVideoFrameStepControls();
        // Only an edit tied to a specific step id can be cancelled by a change of selection.
        if (_recordingStepEdit is not { StepID: { } stepId } pending) return;
        if (SelectedRecordingActionStepId() != stepId)
            _ = DispatcherQueue.TryEnqueue(() => { if (_recordingStepEdit == pending && SelectedRecordingActionStepId() != stepId) pending.Save.Cancel(); });
    }

    /// <summary>
    /// Only signals cancellation; the editing method clears the field in its finally block.
    /// </summary>
    private void CancelRecordingStepEdit()
    {
        _recordingStepEdit?.Save.Cancel();
    }

    /// <summary>
    /// True only when the same project and recording, compared case-insensitively, is still shown
    /// in the video view and no navigation happened since the operation began.
    /// </summary>
    private bool TryGetRecordingStepView(OpenedProject project, long navigation, [NotNullWhen(true)] out OpenedProject? current) =>
        TryGetCurrentProject(project, out current) && !_windowClosed && _projectNavigationRevision == navigation &&
        ShowingProjectVideo && ProjectPanel.Visibility == Visibility.Visible &&
        string.Equals(current.RecordingPath, project.RecordingPath, StringComparison.OrdinalIgnoreCase);

    private bool VideoStepPanelHasFocus()
    {
        // Walks from the focused element up through its visual parents, looking for the video
        // steps host.
        for (var focused = FocusManager.GetFocusedElement(RootLayout.XamlRoot) as DependencyObject; focused is not null;
            focused = VisualTreeHelper.GetParent(focused))
            if (ReferenceEquals(focused, ProjectVideoStepsHost)) return true;
        return false;
    }

    /// <summary>
    /// Add, replace and split share the extraction path and differ only in the action passed.
    /// </summary>
    private async void AddVideoFrameStepButton_Click(object sender, RoutedEventArgs e) =>
        await ExtractRecordingFrameStepAsync(RecordingFrameStepAction.Add);

    private async void ReplaceVideoFrameStepButton_Click(object sender, RoutedEventArgs e) =>
        await ExtractRecordingFrameStepAsync(RecordingFrameStepAction.Replace);

    private async void SplitVideoFrameStepButton_Click(object sender, RoutedEventArgs e) =>
        await ExtractRecordingFrameStepAsync(RecordingFrameStepAction.Split);

    private async void MergeVideoStepWithNextButton_Click(object sender, RoutedEventArgs e)
    {
        // Requires a next step to merge into.
        if (!CanEditVideoFrameStep() || _openedProject is not { } project ||
            SelectedRecordingActionStepId() is not { } selectedStep ||
            RecordingStepMerge.NextStepId(project.Manifest.Steps, selectedStep) is null) return;
        ProjectPlayer.MediaPlayer?.Pause();
        // The navigation revision taken here lets results be dropped if the user navigates away
        // during the await.
        var navigation = _projectNavigationRevision;
        // Linked to the window lifetime token, so closing the window also cancels the merge.
        using var operation = CancellationTokenSource.CreateLinkedTokenSource(_lifetimeCancellation.Token);
        _recordingStepEdit = (selectedStep, operation);
        var token = operation.Token;
        try
        {
            UpdateVideoFrameStepControls();
            var merged = await ProjectManifestStore.MergeRecordingStepWithNextAsync(project, selectedStep, token);
            if (!TryGetRecordingStepView(project, navigation, out var current)) return;
            // A null result means the steps no longer allowed the merge; it is reported as a
            // change.
            if (merged is null)
            {
                StatusText.Text = LicenseText("RecordingFrameStepFailed",
                    LicenseText("RecordingFrameStepChanged"));
                return;
            }
            // Drops the step id but keeps the operation. Redisplaying changes the selection, and
            // with an id set that would cancel a merge that already succeeded.
            _recordingStepEdit = (null, operation);
            // Screenshot and evidence entries of the removed step are dropped from the displayed
            // project.
            var updated = current with
            {
                Manifest = merged.Saved,
                ScreenshotPaths = current.ScreenshotPaths.Where(entry => entry.Key != merged.RemovedStepId)
                    .ToDictionary(entry => entry.Key, entry => entry.Value),
                EvidencePaths = current.EvidencePaths.Where(entry => entry.Key != merged.RemovedStepId)
                    .ToDictionary(entry => entry.Key, entry => entry.Value)
            };
            // Keeps the user's current selection unless it is the removed step.
            var focusStep = (ProjectStepList.SelectedItem as ProjectStepItem)?.Id is
                { } selected && selected != merged.RemovedStepId ? selected : selectedStep;
            PresentRecordingStepChange(updated, merged.Previous, merged.Screenshots, focusStep,
                "RecordingFrameStepMerged");
            await RefreshProjectLibraryAsync();
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
        catch (Exception failure) when (failure is IOException or InvalidDataException or UnauthorizedAccessException
            or JsonException)
        {
            if (TryGetRecordingStepView(project, navigation, out _))
                StatusText.Text = LicenseText("RecordingFrameStepFailed", failure.Message);
        }
        finally
        {
            _recordingStepEdit = null;
            if (!_windowClosed) UpdateVideoFrameStepControls();
        }
    }

    private void PresentRecordingStepChange(OpenedProject project, SessionManifest previous,
        IReadOnlyDictionary<string, ProjectFileFingerprint> screenshots, Guid selectedStep, string status)
    {
        // Tag text is compared before redisplay and put back afterwards, so an unsaved tag edit
        // survives the refresh.
        var tags = ProjectTagsEditor.Text;
        var hasTagEdit = _openedProject is { } current &&
            tags != string.Join(", ", current.Manifest.Tags);
        // The history entry holds both the new and the previous manifest, plus the screenshot
        // fingerprints.
        RecordProjectEdit(new ProjectHistoryEntry(RecordingSteps: new(project.Manifest, previous, screenshots)));
        DisplayProject(project, selectedStep);
        if (hasTagEdit) ProjectTagsEditor.Text = tags;
        if (ProjectStepList.SelectedItem is { } selected && ShowingProjectVideo)
        {
            ProjectStepList.ScrollIntoView(selected);
            _ = ProjectStepList.Focus(FocusState.Programmatic);
        }
        StatusText.Text = LicenseText(status);
    }

    /// <summary>
    /// Full screen is tracked by the presence of a saved windowed presenter.
    /// </summary>
    private bool VideoIsFullScreen => _videoWindowedPresenter is not null;

    /// <summary>
    /// Entering full screen needs the project video with known dimensions and no dialog, editor,
    /// preview or settings view open.
    /// </summary>
    private bool CanEnterVideoFullScreen =>
        !_windowClosed && !_applicationExitInProgress && !_showingFirstRun && !_savingVideoEdit &&
        !_editingVideoCanvas && !_videoQuickScaleOpen && !_licenseDialogOpen && !_videoMediaPreviewOpen &&
        !_cameraExamplesOpen && !SettingsViewIsOpen && ShowingProjectVideo &&
        ProjectPanel.Visibility == Visibility.Visible && _playbackSession is
        { NaturalVideoWidth: > 0, NaturalVideoHeight: > 0 };

    private void InitializeVideoFullScreen()
    {
        SetAccessibleLabel(VideoFullScreenButton, "VideoFullScreenEnter");
        // The check on _changingVideoPresenter keeps the window's own presenter switches from
        // triggering an exit.
        AppWindow.Changed += (_, args) =>
        {
            if (!args.DidPresenterChange || _windowClosed || _changingVideoPresenter || !VideoIsFullScreen ||
                AppWindow.Presenter.Kind == AppWindowPresenterKind.FullScreen) return;
            // Restore Windows placement as soon as the platform leaves true full screen.
            ExitVideoFullScreen(true);
        };
    }

    private void VideoFullScreenButton_Click(object sender, RoutedEventArgs args) => ToggleVideoFullScreen();
}
