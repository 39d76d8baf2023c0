/*
 * Switches the project editor between its document and video workspaces and draws the video
 * timeline. InitializeProjectWorkspace wires labels and change callbacks, then runs each
 * sub-feature initializer. ChangeProjectWorkspace checks whether a switch is allowed, cancels
 * interactions that belong to the old workspace, bumps a navigation revision and saves the choice.
 * ApplyProjectWorkspace then moves the shared step pane and export button into the hosts for the
 * workspace now shown. UpdateVideoTimeline rebuilds the ruler, track lanes and step markers from a
 * fresh viewport on each call, and the playhead follows either a pending native seek or the
 * playback session.
 */
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Windows.Storage.Pickers;
using System.Text.Json;
using System.Diagnostics;
using Windows.Media.Playback;
using Clipboard = Windows.ApplicationModel.DataTransfer.Clipboard;
using DataPackage = Windows.ApplicationModel.DataTransfer.DataPackage;
using Microsoft.Windows.AppNotifications;
using ValteVik.Windows.Project;
using ValteVik.Windows.Settings;
using ValteVik.Contracts;
using ValteVik.Windows.Licensing;
using ValteVik.Intelligence;
using ValteVik.Windows.Update;
using ValteVik.Windows.RegionPicker;
using ValteVik.Windows.Export;
using ValteVik.Windows.Capture;
using ValteVik.Windows.VideoCompositing;
using ValteVik.Windows.Integrations;
using System.Threading.Channels;
using System.Collections.Concurrent;
using SkiaSharp;
using Windows.Graphics;
using Windows.Graphics.Capture;
using UiColor = Windows.UI.Color;

namespace ValteVik.Windows;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Registers callbacks so the editor feedback area is re-evaluated whenever the status text,
    /// the visibility of the resume or open-saved buttons, or the enabled state of pause and stop
    /// changes, then localizes labels and initializes each editor feature.
    /// </summary>
    private void InitializeProjectWorkspace()
    {
        // Each callback ignores its arguments and recomputes the whole feedback area, not just the
        // property that changed.
        StatusText.RegisterPropertyChangedCallback(TextBlock.TextProperty, (_, _) => UpdateEditorFeedbackVisibility());
        ResumeProjectOpenButton.RegisterPropertyChangedCallback(VisibilityProperty, (_, _) => UpdateEditorFeedbackVisibility());
        OpenSavedCaptureButton.RegisterPropertyChangedCallback(VisibilityProperty, (_, _) => UpdateEditorFeedbackVisibility());
        PauseButton.RegisterPropertyChangedCallback(IsEnabledProperty, (_, _) => UpdateEditorFeedbackVisibility());
        StopButton.RegisterPropertyChangedCallback(IsEnabledProperty, (_, _) => UpdateEditorFeedbackVisibility());
        DocumentWorkspaceLabel.Text = LicenseText("EditorDocumentWorkspace");
        VideoWorkspaceLabel.Text = LicenseText("EditorVideoWorkspace");
        SetAccessibleLabel(ProjectDocumentWorkspaceButton, "EditorDocumentWorkspace");
        SetAccessibleLabel(ProjectVideoWorkspaceButton, "EditorVideoWorkspace");
        ProjectStepsHeading.Text = LicenseText("EditorSteps");
        InitializeProjectDocumentInspector();
        InitializeProjectCanvasZoom();
        InitializeProjectAnnotationTools();
        UpdateProjectExportLabel();
        SetAccessibleLabel(ProjectEditorSettingsButton, "SettingsTitle");
        InitializeDocumentRecordingTimeline();
        SetAccessibleLabel(VideoTimelinePlayButton, "VideoWorkspacePlay");
        SetAccessibleLabel(VideoTimelineZoomOut, "VideoWorkspaceZoomOut");
        SetAccessibleLabel(VideoTimelineZoomIn, "VideoWorkspaceZoomIn");
        SetAccessibleLabel(VideoTimelineZoomFit, "VideoWorkspaceZoomFit");
        SetAccessibleLabel(VideoTimelineZoom, "VideoWorkspaceZoom");
        InitializeVideoTrim();
        InitializeVideoClipControls();
        InitializeVideoHistory();
        InitializeCameraInspector();
        InitializeVideoCaptionInspector();
        InitializeVideoFrameSteps();
        InitializeVideoFocus();
        InitializeVideoMusic();
        InitializeVideoMedia();
        InitializeVideoFullScreen();
        InitializeVideoPreviewControls();
        InitializeDocumentStepEditing();
    }
    /// <summary>
    /// One localized string serves as both the automation name and the tooltip, so screen readers
    /// and hover text always match.
    /// </summary>
    private void SetAccessibleLabel(FrameworkElement control, string key)
    {
        var text = LicenseText(key);
        AutomationProperties.SetName(control, text);
        ToolTipService.SetToolTip(control, text);
    }
    /// <summary>
    /// Brings the visible UI in line with ShowingProjectVideo and can run repeatedly;
    /// ChangeProjectWorkspace calls it when a switch is refused, so toggle buttons the user just
    /// flipped snap back to the workspace actually shown.
    /// </summary>
    private void ApplyProjectWorkspace()
    {
        var project = _openedProject;
        var hasRecording = project?.RecordingPath != null;
        // On the first showing of the video workspace for a project with a recording,
        // _videoWorkspaceOpenedWithEditing is null, so edit permission and trim state are read
        // once; later calls skip this while the field stays non-null.
        if (ShowingProjectVideo
            && _videoWorkspaceOpenedWithEditing == null
            && project is { RecordingPath: not null } currentProject)
        {
            _videoWorkspaceOpenedWithEditing = CanEditVideo();
            _videoTrimState = ReadVideoTrim(currentProject);
        }
        // The switcher only appears when the project has a recording, since the video workspace
        // needs one.
        ProjectWorkspaceSwitcher.Visibility = hasRecording ? Visibility.Visible : Visibility.Collapsed;
        ProjectDocumentWorkspaceButton.IsChecked = !ShowingProjectVideo;
        ProjectVideoWorkspaceButton.IsChecked = ShowingProjectVideo;
        ProjectDocumentWorkspace.Visibility = ShowingProjectVideo ? Visibility.Collapsed : Visibility.Visible;
        // These document-only buttons mirror the document workspace visibility.
        TutorialUpdateButton.Visibility = ProjectDocumentWorkspace.Visibility;
        TutorialPreviewButton.Visibility = ProjectDocumentWorkspace.Visibility;
        OptimizeProjectButton.Visibility = ProjectDocumentWorkspace.Visibility;
        // Runs on every apply while video is shown, so any document optimization is cancelled once
        // the video workspace is active.
        if (ShowingProjectVideo) CancelDocumentOptimization();
        ProjectEditorSettingsButton.Visibility = ProjectDocumentWorkspace.Visibility;
        ApplyProjectEditorShell();
        RefreshProjectCanvasZoomControls();
        UpdateProjectStepSelectionBar();
        ProjectVideoWorkspace.Visibility = ShowingProjectVideo ? Visibility.Visible : Visibility.Collapsed;
        ApplyVideoInspector();
        UpdateVideoFrameStepControls();
        RefreshVideoFullScreenControls();
        // ProjectStepPane is a single element shared by both workspaces; a XAML element can have
        // only one parent, so it is removed from the other host before being added here.
        var destination = ShowingProjectVideo ? ProjectVideoStepsHost : ProjectDocumentStepsHost;
        if (!destination.Children.Contains(ProjectStepPane))
        {
            (ShowingProjectVideo ? ProjectDocumentStepsHost : ProjectVideoStepsHost).Children.Remove(ProjectStepPane);
            destination.Children.Add(ProjectStepPane);
            // The pane has just been re-parented and is not laid out yet, so scrolling to the
            // selected row is deferred to the dispatcher queue.
            if (project is not null && PrimaryProjectStepRow() is { } selectedRow)
                DispatcherQueue.TryEnqueue(() =>
                {
                    // Before the queued callback runs, the window may have closed, another project
                    // may have opened, the pane may have moved again, or the selection may have
                    // changed; each is rechecked, and the Id comparison ensures only the same step
                    // is scrolled to.
                    if (!_windowClosed && TryGetCurrentProject(project, out _) &&
                        destination.Children.Contains(ProjectStepPane) &&
                        PrimaryProjectStepRow() is { } current && current.Id == selectedRow.Id)
                    {
                        // Forcing layout gives the list a real size; if it still has zero height,
                        // ScrollIntoView is skipped.
                        destination.UpdateLayout();
                        if (ProjectStepList.ActualHeight > 0) ProjectStepList.ScrollIntoView(current);
                    }
                });
        }
        UpdateDocumentRecordingTimeline();
        UpdateProjectExportLabel();
        // The export button sits in the toolbar for video and in the inspector for documents,
        // moved under the same single-parent rule; its open flyout is hidden first so it does not
        // stay anchored to a moving element.
        var exportDestination = ShowingProjectVideo ? ProjectToolbarExportHost : ProjectInspectorExportHost;
        if (!exportDestination.Children.Contains(ExportProjectButton))
        {
            ExportProjectButton.Flyout?.Hide();
            (ShowingProjectVideo ? ProjectInspectorExportHost : ProjectToolbarExportHost).Children.Remove(ExportProjectButton);
            exportDestination.Children.Add(ExportProjectButton);
        }
    }
    private void UpdateProjectExportLabel()
    {
        ProjectExportLabel.Text = LicenseText(ShowingProjectVideo ? "VideoExportOptions" : "ProjectInspectorExport");
        // The help tooltip exists only in the document workspace; passing null clears it for
        // video.
        ToolTipService.SetToolTip(ExportProjectButton, ShowingProjectVideo ? null : LicenseText("ProjectInspectorExportHelp"));
    }
    private void ProjectDocumentWorkspaceButton_Click(object sender, RoutedEventArgs e)
        => ChangeProjectWorkspace(ProjectEditorWorkspace.Document);
    /// <summary>
    /// Saves the document timeline draft before switching and gives up if the save fails.
    /// </summary>
    private async void ProjectVideoWorkspaceButton_Click(object sender, RoutedEventArgs e)
    {
        // Snapshot of the navigation revision; any navigation during the awaited save changes it
        // and abandons this switch.
        var navigation = _projectNavigationRevision;
        // When video is already showing, project is null and the click does nothing.
        var project = ShowingProjectVideo ? null : _openedProject;
        if (project is null || !await SaveDocumentTimelineDraftAsync(project)) return;
        if (navigation != _projectNavigationRevision || !TryGetCurrentProject(project, out _)) return;
        // If a document step is selected, its recording position is captured so the video opens at
        // that step; it stays null when no row is selected or the step has no seek position.
        var selectedTime = PrimaryProjectStepRow() is { } documentStep
            ? _recordingTimeline.SeekPosition(documentStep.Id)
            : null;
        if (!ChangeProjectWorkspace(ProjectEditorWorkspace.Video)) return;
        // The seek happens only after the switch succeeded, so a refused switch leaves playback
        // untouched.
        if (selectedTime is TimeSpan time) SeekSourceVideoTimeline(time.TotalSeconds, false, true);
        VideoTimelinePlayButton.Focus(FocusState.Programmatic);
    }
    /// <summary>
    /// Returns false and re-applies the current workspace when switching is not allowed: the window
    /// is closed, a step or framing save is running, a recording step is being edited, or the
    /// project has no recording. It returns true even when the workspace is unchanged.
    /// </summary>
    private bool ChangeProjectWorkspace(ProjectEditorWorkspace workspace)
    {
        if (_windowClosed || _savingDocumentStep || _savingStepFraming || EditingRecordingStep ||
            _openedProject is not { RecordingPath: not null } project)
        {
            ApplyProjectWorkspace();
            return false;
        }
        // Choosing the current workspace again still refreshes recording visibility but skips
        // teardown and saving the preference.
        var changed = _projectWorkspace != workspace;
        if (changed)
        {
            // Bumping the revision invalidates async work that captured the old value, such as the
            // video button handler's pending save.
            _projectNavigationRevision++;
            ClearProjectStepDrag();
            // Drags, picks, text edits and resize gestures belong to the workspace being left, so
            // they are cancelled before its UI is hidden.
            CancelVideoFocusPick(); CancelVideoFocusResize(); CancelProjectAnnotationText(); CancelProjectTextHighlight(); CancelAnnotationCanvasDrag();
            // Going to video finishes step editing and turns crop off; going to documents cancels
            // in-flight media and music imports.
            if (workspace == ProjectEditorWorkspace.Video) { FinishProjectStepEditing(); CropStepButton.IsChecked = false; }
            else { _videoMediaImport?.Cancel(); _videoMusicImport?.Cancel(); }
            // Pending seeks and the scrub pointer are dropped so nothing requested in the old
            // workspace is applied later.
            _pendingVideoSeek = null;
            ResetNativeVideoSeek();
            _videoScrubPointer = null;
            _projectWorkspace = workspace;
            ConfigureProjectStepSelectionMode();
            RememberProjectWorkspace(project);
        }
        ApplyProjectRecordingVisibility();
        if (changed)
        {
            // The flag is raised only for this refresh and restored in finally, so its earlier
            // value survives even if the refresh throws.
            var previousSyncState = _syncingStepFromPlayback;
            _syncingStepFromPlayback = true;
            try { RefreshProjectStepSelection(); }
            finally { _syncingStepFromPlayback = previousSyncState; }
        }
        return true;
    }
    /// <summary>
    /// IO and access errors while persisting only log a warning, and the switch still counts as
    /// done; other exceptions propagate.
    /// </summary>
    private void RememberProjectWorkspace(OpenedProject project)
    {
        try
        {
            _projectWorkspacePreference.Save(project.Manifest.Id, _projectWorkspace);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            Trace.TraceWarning("Could not save the editor workspace: {0}", error.Message);
        }
    }
    /// <summary>
    /// Returns the video timeline to defaults: steps inspector, empty edit history, cancelled drags
    /// and trim playback, zoom index 3 and scroll offset 0.
    /// </summary>
    private void ResetVideoTimeline()
    {
        ResetVideoPreviewScale();
        SetVideoInspector(VideoInspector.Steps);
        ResetVideoReelGuide();
        ResetVideoFocus();
        ResetVideoMusicSelection();
        ResetVideoCaptionInspector();
        CancelVideoTrimPlayback();
        CancelVideoClipResize(); CancelVideoTrackMove(); CancelVideoCaptionDrag();
        _videoEditHistory = new();
        _videoTrimDrag = null;
        StopVideoFilmstrip();
        _pendingVideoSeek = null;
        ResetNativeVideoSeek();
        // The zoom index points into VideoTimelineViewport.ZoomStops, and the slider gets the same
        // index so control and field agree.
        _lastVideoSourcePosition = 0; _videoScrubPointer = null; _videoTimelineZoomIndex = 3;
        VideoTimelineZoom.Value = _videoTimelineZoomIndex;
        _nextVideoTimelineFollow = 0; _videoTimelineUserScrolling = false; _videoTimelineProgrammaticOffset = null; _videoTimelineZoomRequest = null; ScrollVideoTimelineTo(0);
    }
    /// <summary>
    /// A browser playback timeline supplies the output duration when present; otherwise the
    /// original recording duration is used.
    /// </summary>
    private double VideoTimelineDuration() => BrowserPlaybackTimeline?.Duration ?? OriginalVideoDuration();
    private double PlaybackDuration() => PlaybackTimeline?.Duration ?? OriginalVideoDuration();
    private void SeekDisplayedVideoTimeline(double seconds) =>
        SeekSourceVideoTimeline(BrowserPlaybackTimeline?.SourceTimeFor(seconds) ?? seconds, false, false);
    /// <summary>
    /// Passes three candidate durations to RecordingTimeline.PlaybackDuration (verified, from the
    /// playback session, and from the manifest), any of which may be null.
    /// </summary>
    private double OriginalVideoDuration() =>
        RecordingTimeline.PlaybackDuration(_openedProject?.VerifiedRecordingDuration,
            _playbackSession?.NaturalDuration.TotalSeconds, _openedProject?.Manifest.RecordingDuration);
    /// <summary>
    /// Rebuilds the whole timeline on each call; it returns early unless video is shown in a
    /// visible panel whose scroll viewer is at least one pixel wide, since nothing can be laid out
    /// at zero width.
    /// </summary>
    private void UpdateVideoTimeline()
    {
        if (_windowClosed || !ShowingProjectVideo || ProjectPanel.Visibility != Visibility.Visible || VideoTimelineScroll.ActualWidth < 1) return;
        UpdateVideoTrackRows();
        // The viewport is recomputed from duration, visible width and the current zoom stop; its
        // ContentWidth sets the scrollable extent.
        _videoTimelineViewport = new VideoTimelineViewport(VideoTimelineDuration(),
            VideoTimelineScroll.ActualWidth, VideoTimelineViewport.ZoomStops[_videoTimelineZoomIndex]);
        VideoTimelineContent.Width = _videoTimelineViewport.ContentWidth;
        // All three canvases are cleared so the draws below add fresh elements; with zero duration
        // the ruler, lanes and markers are skipped but the later overlays still run.
        VideoTimelineCanvas.Children.Clear(); VideoTimelineTracks.Children.Clear(); VideoTimelineStepMarkers.Children.Clear();
        if (_videoTimelineViewport.Duration > 0)
        {
            DrawVideoTimelineRuler();
            DrawVideoTimelineTracks();
            DrawVideoTimelineStepMarkers();
        }
        VideoTimelinePlayhead.Visibility = _videoTimelineViewport.Duration > 0 ? Visibility.Visible : Visibility.Collapsed;
        UpdateVideoFilmstrip();
        DrawVideoClipMarkers(); DrawCameraSceneTrack(); DrawTimelineCaptions(); DrawVideoFocusTrack(); DrawVideoMusicTrack(); UpdateVideoTrimOverlay(); UpdateVideoTimelineTransport();
        UpdateVideoTimelinePosition(VideoTimelinePlayheadPosition());
    }
    /// <summary>
    /// A major interval spanning at least 125 px is split into 10 minor ticks, otherwise 5; for
    /// example, a 5 s major at 30 px/s spans 150 px and gives 0.5 s ticks, while at 20 px/s it
    /// spans 100 px and gives 1 s ticks.
    /// </summary>
    private void DrawVideoTimelineRuler()
    {
        var major = _videoTimelineViewport.MajorInterval;
        var subdivisions = major * _videoTimelineViewport.Scale >= 125 ? 10 : 5;
        var minor = major / subdivisions;
        // The last tick time excludes 14 px of padding on each side (28 in total) and is capped
        // just below the largest TimeSpan in seconds.
        var maximum = Math.Min(TimeSpan.MaxValue.TotalSeconds - 1,
            (_videoTimelineViewport.ContentWidth - 28) / _videoTimelineViewport.Scale);
        // Each value is index times minor rather than a running sum, which avoids drift, and the
        // tiny epsilon keeps a final tick that lands exactly on the maximum despite rounding.
        for (var index = 0; index * minor <= maximum + 0.000001; index++)
        {
            var value = index * minor;
            // Every subdivisions-th tick is a 12 px labeled major tick; the rest are 5 px.
            var x = 14 + value * _videoTimelineViewport.Scale;
            var labeled = index % subdivisions == 0;
            DrawTimelineRectangle(x, 4, 1, labeled ? 12 : 5, _timelineTick);
            // Labels within 42 px of the right edge are skipped so text does not run past the
            // content width.
            if (!labeled || x + 42 >= _videoTimelineViewport.ContentWidth) continue;
            var label = new TextBlock { Text = FormatTime(value), FontSize = 10, Foreground = _timelineLabel };
            Canvas.SetLeft(label, x + 4); Canvas.SetTop(label, 4);
            VideoTimelineCanvas.Children.Add(label);
        }
    }
    /// <summary>
    /// Draws one 56 px lane per track row, 62 px apart, highlighting the destination lane while a
    /// track move is engaged; row 0 uses FirstLane and any later row uses SecondLane.
    /// </summary>
    private void DrawVideoTimelineTracks()
    {
        VideoTimelineTracks.Children.Clear(); UpdateVideoTrackRows();
        var contentWidth = _videoTimelineViewport.ContentWidth - 28;
        for (var row = 0; row < _videoTrackRows.Count; row++)
        {
            var lane = row == 0 ? _videoTrackRows.FirstLane : _videoTrackRows.SecondLane!.Value;
            DrawTimelineRectangle(14, VideoTimelineTrackTop + row * 62, contentWidth, 56,
                _videoTrackMove is { Engaged: true } move && move.Destination == lane ? VideoTrackDropFill : _timelineLaneFill, VideoTimelineTracks);
        }
        // A separate lane is drawn only when camera scenes exist.
        if (CurrentCameraScenes() is not null) DrawTimelineRectangle(14, CameraSceneTrackTop, contentWidth, 56, _timelineLaneFill, VideoTimelineTracks);
        var timeline = BrowserPlaybackTimeline;
        // Clips come from the browser playback timeline first, with every segment on the top track
        // at its output start; then from visible source clips on their own lanes; otherwise one
        // block spans the whole duration.
        if (timeline is not null)
        {
            foreach (var segment in timeline.Segments)
                DrawVideoTrackSegment(segment.OutputStart, segment.OutputStart + segment.Source.Duration, VideoTimelineTrackTop);
        }
        else if (VisibleSourceClips() is { } visibleClips)
        {
            foreach (var clip in visibleClips.Items)
                DrawVideoTrackSegment(clip.Start, clip.End, VideoTrackTop(clip.Lane, clip.Id));
        }
        else DrawTimelineRectangle(14, VideoTimelineTrackTop,
            _videoTimelineViewport.TimeWidth, 56, _timelineVideoFill, VideoTimelineTracks);
    }
    /// <summary>
    /// The width is one pixel short to leave a visible gap between adjacent segments, for example x
    /// 100 to 150 gives 49; Math.Max stops sub-pixel segments from going negative.
    /// </summary>
    private void DrawVideoTrackSegment(double start, double end, double top)
    {
        var left = _videoTimelineViewport.XAt(start);
        var right = _videoTimelineViewport.XAt(end);
        DrawTimelineRectangle(left, top, Math.Max(0, right - left - 1), 56, _timelineVideoFill, VideoTimelineTracks);
    }
    /// <summary>
    /// Draws on the ruler canvas unless another canvas is given.
    /// </summary>
    private void DrawTimelineRectangle(double x, double y, double width, double height, Microsoft.UI.Xaml.Media.Brush brush, Canvas? canvas = null)
    {
        var rectangle = new Microsoft.UI.Xaml.Shapes.Rectangle { Width = width, Height = height, Fill = brush };
        Canvas.SetLeft(rectangle, x); Canvas.SetTop(rectangle, y);
        (canvas ?? VideoTimelineCanvas).Children.Add(rectangle);
    }
    /// <summary>
    /// Steps are numbered by their 1-based manifest position before clip steps are filtered out, so
    /// numbers match the full step list; only steps with a seek position are kept, sorted by time.
    /// </summary>
    private void DrawVideoTimelineStepMarkers()
    {
        var project = _openedProject;
        if (project is null) return;
        var previousMarkerX = double.NegativeInfinity;
        var timeline = BrowserPlaybackTimeline;
        foreach (var marker in project.Manifest.Steps.Select((step, index) => (Step: step, Number: index + 1))
                     .Where(value => value.Step.CaptureKind != CaptureCaptureKind.Clip)
                     .Select(value => (value.Step, value.Number, Time: _recordingTimeline.SeekPosition(value.Step.Id)))
                     .Where(value => value.Time is not null).OrderBy(value => value.Time))
        {
            var source = marker.Time!.Value.TotalSeconds;
            // Under a cut timeline, markers whose source time was cut away are skipped and the
            // rest are mapped to output time.
            if (timeline is not null && !timeline.ContainsSourceTime(source)) continue;
            var displayed = timeline?.OutputTimeFor(source) ?? source;
            var x = _videoTimelineViewport.XAt(displayed);
            // A marker closer than CaptionTrackHeight px to the last drawn one is dropped to avoid
            // overlap; because the list is time-sorted, the earlier step keeps its marker.
            if (x < previousMarkerX + CaptionTrackHeight) continue;
            previousMarkerX = x;
            var button = new Button
            {
                Content = marker.Number.ToString(System.Globalization.CultureInfo.CurrentCulture), FontSize = 10,
                Height = 20, MinWidth = 20, Padding = new Thickness(3, 0, 3, 0)
            };
            var name = $"{marker.Step.Title} · {FormatTime(displayed)}";
            ToolTipService.SetToolTip(button, name);
            AutomationProperties.SetName(button, name);
            // The click seeks to the marker's source time, clamped to 0 through duration minus
            // 0.05 s; for example, a 61 s marker on a 60 s video seeks to 59.95 s. Nothing happens
            // when the duration is not positive.
            button.Click += (_, _) =>
            {
                if (PlaybackDuration() is > 0 and var duration)
                    SeekSourceVideoTimeline(Math.Min(source, Math.Max(0, duration - .05)));
            };
            // Subtracting 10 centres the 20 px minimum-width button on the marker position.
            Canvas.SetLeft(button, x - 10); Canvas.SetTop(button, 25);
            VideoTimelineStepMarkers.Children.Add(button);
        }
    }
    /// <summary>
    /// The play glyph and label follow requested playback, not the session state; zoom out and zoom
    /// in are disabled at the ends of ZoomStops, and the fit button shows the current factor, such
    /// as "1.5×".
    /// </summary>
    private void UpdateVideoTimelineTransport()
    {
        UpdateVideoFrameStepControls();
        var hasSource = _playbackSession is not null;
        var playbackRequested = VideoPlaybackRequested;
        VideoTimelinePlayButton.IsEnabled = hasSource;
        VideoTimelinePlayGlyph.Glyph = playbackRequested ? "\uE769" : "\uE768";
        SetAccessibleLabel(VideoTimelinePlayButton, playbackRequested ? "VideoWorkspacePause" : "VideoWorkspacePlay");
        var hasTimeline = _videoTimelineViewport.Duration > 0;
        VideoTimelineZoom.IsEnabled = hasTimeline;
        VideoTimelineZoomOut.IsEnabled = hasTimeline && _videoTimelineZoomIndex > 0;
        VideoTimelineZoomIn.IsEnabled = hasTimeline && _videoTimelineZoomIndex < VideoTimelineViewport.ZoomStops.Count - 1;
        VideoTimelineZoomFit.IsEnabled = hasTimeline;
        VideoTimelineZoomFit.Content = VideoTimelineViewport.ZoomStops[_videoTimelineZoomIndex].ToString("0.##", System.Globalization.CultureInfo.CurrentCulture) + "×";
        UpdateVideoTrimControls();
        RefreshVideoFullScreenControls();
        RefreshVideoPreviewControls();
    }
    /// <summary>
    /// Updates the camera inspector and backdrop with the playback position, then converts it to
    /// displayed time to place the playhead and clock.
    /// </summary>
    private void UpdateVideoTimelinePosition(TimeSpan position)
    {
        if (!ShowingProjectVideo || _windowClosed) return;
        UpdateCameraInspector(position);
        UpdateCameraOnlyBackdrop(position);
        var displayed = VideoTimelineTime(position);
        var x = _videoTimelineViewport.XAt(displayed);
        VideoTimelinePlayheadOffset.X = x - 1;
        var clock = FormatTime(displayed) + " / " + FormatTime(_videoTimelineViewport.Duration);
        // The clock text is reassigned only when it changes, which avoids redundant updates on
        // each position tick.
        if (VideoTimelineClock.Text != clock) VideoTimelineClock.Text = clock;
        RefreshVideoPreviewClock(position);
    }
    /// <summary>
    /// An in-flight native seek target wins, so the playhead jumps straight to the requested
    /// position; otherwise the session position is used, or zero without a session.
    /// </summary>
    private TimeSpan VideoTimelinePlayheadPosition()
        => _nativeVideoSeek?.Target ?? _playbackSession?.Position ?? TimeSpan.Zero;
    /// <summary>
    /// In cut preview, the playback position is mapped back to source time; otherwise it is used as
    /// is.
    /// </summary>
    private double VideoTimelineTime(TimeSpan position)
        => ShowingCutPreview ? SourcePositionForPlayback(position).TotalSeconds : position.TotalSeconds;
}
