/*
 * Runs an AI pass that rewrites the open project's document steps, either with a local planner or
 * a cloud planner, and lets the user review, apply and undo the proposed changes. It also draws a
 * timeline of step markers over the project's recording. While a run is in progress, the click
 * handler keeps a linked cancellation source in _documentOptimization; this disables the button
 * and lets CancelDocumentOptimization stop the run. After each await, the handler checks
 * TryReadOptimizationProject and stops quietly if that check fails. Applied changes become a
 * history entry whose reversed change set RestoreProjectReviewAsync uses for undo and redo.
 */
using System.IO;
using System.Text.Json;
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.UI;
using Microsoft.UI.Content;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Shapes;
using ValteVik.Windows.Capture;
using Microsoft.Web.WebView2.Core;
using global::Windows.Foundation;
using global::Windows.Graphics.DirectX;
using global::Windows.Graphics;
using global::Windows.Graphics.Imaging;
using global::Windows.Media.Playback;
using global::Windows.Storage;
using global::Windows.Storage.Pickers;
using global::Windows.UI;
using ValteVik.Contracts;
using ValteVik.Windows.Project;
using ValteVik.Windows.Export;
using ValteVik.Windows.RegionPicker;
using ValteVik.Windows.Services;
using ValteVik.Windows.Settings;
using ValteVik.Windows.VideoCompositing;
using ValteVik.Intelligence;
using WinRT.Interop;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    private void RefreshDocumentOptimizationButton()
    {
        // Cloud labels need all three conditions: planning enabled, a stored key and a non-blank
        // model name. A status key set during a run overrides the idle label.
        bool cloudReady = _preferences.CloudPlanningEnabled && _hasStoredApiKey && !string.IsNullOrWhiteSpace(_preferences.CloudModel);
        DocumentOptimizationLabel.Text = LicenseText(_documentOptimizationStatusKey
            ?? (cloudReady ? "DocumentAICloud" : "DocumentAILocal"));
        // The accessible name follows the visible label, so screen readers hear the current run
        // status too.
        AutomationProperties.SetName(OptimizeProjectButton, DocumentOptimizationLabel.Text);
        ToolTipService.SetToolTip(OptimizeProjectButton, LicenseText(cloudReady
            ? "DocumentAICloudHelp"
            : "DocumentAILocalHelp"));
        // The button stays disabled while a run holds _documentOptimization; the handler's finally
        // clears that field and calls this method again.
        OptimizeProjectButton.IsEnabled = _documentOptimization is null;
    }

    /// <summary>
    /// Cancels the run's linked token; it does nothing when no run is active.
    /// </summary>
    private void CancelDocumentOptimization() => _documentOptimization?.Cancel();

    private async void OptimizeProjectButton_Click(object sender, RoutedEventArgs e)
    {
        // Declines to start while another run is active, while steps can't be edited, while the
        // video is shown, or when there is no project or XAML root.
        if (_documentOptimization is not null || !CanEditProjectSteps()
            || ShowingProjectVideo || _openedProject is not { } initial || RootLayout.XamlRoot is not { } root)
        {
            return;
        }

        // The source is linked to the window lifetime token, so closing the window also cancels
        // the run. The using disposes it only after the finally below has released the field.
        using var operation = CancellationTokenSource.CreateLinkedTokenSource(_lifetimeCancellation.Token);
        _documentOptimization = operation;
        var token = operation.Token;
        RefreshDocumentOptimizationButton();
        try
        {
            // Unsaved step text is saved first so the planner works on it; if that save fails, the
            // run stops.
            if (HasPendingDocumentText && !await SaveSelectedStepAsync())
            {
                return;
            }
            if (!TryReadOptimizationProject(initial, out var project))
            {
                return;
            }
            var cloud = ReadRecordingCloudPlanningOptions();
            // Preferences chosen earlier in this window win over the cloud defaults. The local
            // path never uses them, so null is acceptable there.
            var preferences = _documentGenerationPreferences ?? cloud?.Preferences;
            if (cloud is not null)
            {
                // Only cloud runs ask the user for preferences. A null result means the prompt was
                // dismissed, which ends the run; otherwise the choice is kept for the next run.
                preferences = await PromptDocumentationPreferencesAsync(preferences, root);
                if (preferences is null)
                {
                    return;
                }
                _documentGenerationPreferences = preferences;
            }
            token.ThrowIfCancellationRequested();

            var localLanguage = ReadLocalizedTemplate("CaptureStepLanguage");
            _documentOptimizationStatusKey = "DocumentAIPlanning";
            RefreshDocumentOptimizationButton();
            StatusText.Text = DocumentOptimizationLabel.Text;
            // Planning runs off the UI thread. The local result is wrapped with LocalFallback
            // status so both paths feed the same review code. The token passed to Task.Run only
            // stops a run that hasn't started yet; the cloud call gets the token itself.
            var result = await Task.Run(async () => cloud is null
                ? new CloudPlanningResult(new LocalDocumentPlanner().Regenerate(
                    project.Manifest, presentationLanguage: localLanguage).Session,
                    CloudPlanningStatus.LocalFallback)
                : await _cloudPlanner.RegenerateAsync(project.Manifest,
                    cloud.ConfigurationForProject(project.ProjectDirectory), preferences!,
                    cancellationToken: token, correctionLanguage: localLanguage), token);
            token.ThrowIfCancellationRequested();

            // The user may have edited the project while planning ran, so the project is checked
            // again and edits are saved again before the review is built.
            if (!TryReadOptimizationProject(initial, out var current))
            {
                return;
            }
            if (HasPendingDocumentText && !await SaveSelectedStepAsync())
            {
                return;
            }
            var visualChecks = result.VisualSourceChecks;
            // Stale visual sources are computed off the UI thread. Because that is another await,
            // the project is checked a third time before it is used.
            var staleVisualSources = await Task.Run(() => CloudPlanningResult.StaleVisualSources(visualChecks), token);
            if (!TryReadOptimizationProject(initial, out current))
            {
                return;
            }
            // The diff runs from the manifest the planner saw to its session. ReviewableChanges
            // then filters it against the current manifest and the stale sources, and the number
            // of changes the filter dropped goes to the dialog.
            var changes = new DocumentChangeSet(project.Manifest, result.Session, true, visualChecks.Keys);
            var changed = changes.ReviewableChanges(current.Manifest, staleVisualSources);
            // Fallback counts only when a cloud run was asked for and the planner still returned a
            // local result.
            var usedFallback = cloud is not null && result.Status == CloudPlanningStatus.LocalFallback;
            _documentOptimizationStatusKey = usedFallback || cloud is null ? "DocumentAICompletedLocal" : "DocumentAICompletedCloud";
            RefreshDocumentOptimizationButton();
            StatusText.Text = usedFallback ? LicenseText("DocumentAIFallback") : DocumentOptimizationLabel.Text;
            ProjectHistoryEntry? reviewHistory = null;
            var template = (DataTemplate)RootLayout.Resources["ProjectReviewCardTemplate"];
            var review = new DocumentIntelligenceReviewDialog(
                root,
                template,
                changed,
                usedFallback,
                changes.Changes.Count - changed.Count,
                LicenseText,
                async accepted =>
                {
                    // The dialog stays open while the user works, so saving and checking happen
                    // again before each apply. Returning 0 reports that nothing was applied.
                    if (HasPendingDocumentText && !await SaveSelectedStepAsync())
                    {
                        return 0;
                    }
                    if (!TryReadOptimizationProject(initial, out var current) || !CanEditProjectSteps())
                    {
                        return 0;
                    }
                    SavedProjectStepEdit? edit;
                    try
                    {
                        // _savingDocumentStep is true for the whole save and is always reset in
                        // the finally.
                        _savingDocumentStep = true;
                        edit = await ProjectManifestStore.ApplyReviewedDocumentChangesAsync(
                            current, changes, accepted, token, visualChecks);
                        // A null edit means the store saved nothing, which is reported as zero
                        // applied.
                        if (edit is null)
                        {
                            return 0;
                        }
                        // The applied count and the guards come from what was actually saved,
                        // which can differ from the accepted set.
                        var actual = new DocumentChangeSet(edit.Previous, edit.Saved, true);
                        // A change with no StepID touches the whole document, so every visual
                        // check is kept as a guard. Otherwise only checks keyed by a changed step
                        // are kept.
                        var affectsWholeDocument = actual.Changes.Any(change => change.StepID is null);
                        var visualGuards = visualChecks
                            .Where(check => affectsWholeDocument
                                || actual.Changes.Any(change => change.StepID == check.Key))
                            .ToDictionary(check => check.Key, check => check.Value);
                        var visualGuard = visualGuards.Count == 0
                            ? null
                            : new DocumentChangeSet(edit.Previous, edit.Saved, true, visualGuards.Keys);
                        // The restore set is built from Saved to Previous, so applying it undoes
                        // this edit.
                        var history = new ProjectHistoryEntry(null, null, new ProjectReviewEdit(
                            new DocumentChangeSet(edit.Saved, edit.Previous, true),
                            visualGuard, visualGuards), null, null);
                        // reviewHistory is set only after the edit is presented, so the undo
                        // callback below can tell whether this dialog's apply succeeded.
                        if (!PresentProjectDocumentEdit(current, edit, history))
                        {
                            return 0;
                        }
                        reviewHistory = history;
                        var applied = actual.Changes.Count;
                        StatusText.Text = LicenseText("DocumentAIReviewApplied", applied);
                        return applied;
                    }
                    finally
                    {
                        _savingDocumentStep = false;
                    }
                },
                async () => TryReadOptimizationProject(initial, out var current)
                    && reviewHistory is not null
                    && ReferenceEquals(_projectUndoHistory.LastOrDefault(), reviewHistory)
                    && await RestoreProjectReviewAsync(current, reviewHistory.Review,
                        _projectUndoHistory, _projectRedoHistory,
                        "DocumentAIReviewUndoDone", token),
                token);
            // The flag marks a review as open for exactly the time the dialog is shown, even if
            // ShowAsync throws.
            _documentReviewOpen = true;
            try
            {
                await review.ShowAsync();
            }
            finally
            {
                _documentReviewOpen = false;
            }
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
        }
        catch (Exception)
        {
            // A failure is reported only if the window is still open and the project still passes
            // the check.
            if (!_windowClosed && TryReadOptimizationProject(initial, out _))
            {
                StatusText.Text = LicenseText("DocumentAIFailed");
            }
        }
        finally
        {
            // The field is cleared only if it still holds this run's source.
            if (ReferenceEquals(_documentOptimization, operation))
            {
                _documentOptimization = null;
            }
            _documentOptimizationStatusKey = null;
            if (!_windowClosed)
            {
                RefreshDocumentOptimizationButton();
            }
        }
    }

    /// <summary>
    /// Handles both undo and redo; the direction follows from which stack is the source. It refuses
    /// while step text is unsaved.
    /// </summary>
    private async Task<bool> RestoreProjectReviewAsync(
        OpenedProject project, ProjectReviewEdit edit, List<ProjectHistoryEntry> source,
        List<ProjectHistoryEntry> destination, string completedKey, CancellationToken token = default)
    {
        if (!CanEditProjectSteps() || HasPendingDocumentText)
        {
            return false;
        }
        var redoing = ReferenceEquals(source, _projectRedoHistory);
        try
        {
            _savingDocumentStep = true;
            var restored = await ProjectManifestStore.RestoreReviewedDocumentChangesAsync(
                project, edit.Restore, token,
                redoing ? edit.VisualRedoGuard : null, redoing ? edit.VisualSourceChecks : null);
            if (_windowClosed || !TryGetCurrentProject(project, out var current))
            {
                return false;
            }
            if (restored is null)
            {
                StatusText.Text = redoing
                    ? LicenseText("ProjectRedoFailed", LicenseText("DocumentAIReviewStale"))
                    : LicenseText("DocumentAIReviewUndoFailed");
                return false;
            }
            // The top entry of the source stack is the one being restored. It moves to the other
            // stack with its restore set reversed again: restored.Previous is the state before
            // this restore, so the next step in the other direction brings it back.
            source.RemoveAt(source.Count - 1);
            PushProjectHistory(destination, new ProjectHistoryEntry(null, null, edit with
            {
                Restore = new DocumentChangeSet(restored.Saved, restored.Previous, true)
            }, null, null));
            // The newer manifest by UpdatedAt is kept, so a current manifest changed after the
            // restore is not replaced by an older saved copy.
            var manifest = current.Manifest.UpdatedAt > restored.Saved.UpdatedAt
                ? current.Manifest : restored.Saved;
            DisplayProject(current with { Manifest = manifest }, PrimaryProjectStepRow()?.Id, true);
            StatusText.Text = LicenseText(completedKey);
            return true;
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
            return false;
        }
        catch (Exception error) when (error is IOException or InvalidDataException or UnauthorizedAccessException or JsonException)
        {
            if (!_windowClosed)
            {
                StatusText.Text = redoing
                    ? LicenseText("ProjectRedoFailed", error.Message)
                    : LicenseText("DocumentAIReviewUndoFailed");
            }
            return false;
        }
        finally
        {
            _savingDocumentStep = false;
            if (!_windowClosed)
            {
                UpdateProjectHistoryButtons();
            }
        }
    }

    /// <summary>
    /// True only while the project passes TryGetCurrentProject against the starting project, the
    /// window is open, the project panel is visible and the video is not shown.
    /// </summary>
    private bool TryReadOptimizationProject(OpenedProject initial, out OpenedProject project)
        => TryGetCurrentProject(initial, out project)
        && !_windowClosed
        && ProjectPanel.Visibility == Visibility.Visible
        && !ShowingProjectVideo;

    #region Document recording timeline

    private void InitializeDocumentRecordingTimeline()
    {
        ProjectDocumentTimelineTitle.Text = LicenseText("ProjectDocumentTimelineTitle");
        SetAccessibleLabel(OpenVideoFromDocumentButton, "VideoWorkspacePlay");
    }

    /// <summary>
    /// The timeline needs a project with a recording path, shown in the document view rather than
    /// the video view.
    /// </summary>
    private bool ShowingDocumentRecordingTimeline =>
        !_windowClosed
        && !ShowingProjectVideo
        && ProjectPanel.Visibility == Visibility.Visible
        && _openedProject is { RecordingPath: not null };

    private void UpdateDocumentRecordingTimeline()
    {
        var visible = ShowingDocumentRecordingTimeline;
        ProjectDocumentRecordingTimeline.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        // The player session's duration is observed only while the timeline is visible; hiding it
        // also ends any scrub in progress.
        ObserveDocumentTimelineDuration(visible ? ProjectPlayer.MediaPlayer?.PlaybackSession : null);
        if (!visible)
        {
            CancelDocumentTimelineScrub();
            return;
        }
        // Duration comes from the active preview's source duration if there is one; otherwise
        // RecordingTimeline.PlaybackDuration picks from the verified duration, the session's
        // natural duration and the document duration.
        var duration = _activeRecordingPreview?.SourceDuration
            ?? RecordingTimeline.PlaybackDuration(
                _openedProject?.VerifiedRecordingDuration, _documentTimelineMediaSession?.NaturalDuration.TotalSeconds,
                _recordingTimeline.DocumentDuration);
        var viewport = new DocumentRecordingTimelineViewport(
            duration, ProjectDocumentTimelineTrack.ActualWidth);
        // Markers are redrawn only when the timeline model object or the viewport's duration or
        // width changes; selection styling is updated on every call.
        if (!ReferenceEquals(_drawnDocumentRecordingTimeline, _recordingTimeline)
            || viewport != _documentTimelineViewport)
        {
            _drawnDocumentRecordingTimeline = _recordingTimeline;
            _documentTimelineViewport = viewport;
            DrawDocumentRecordingTimeline();
        }
        UpdateDocumentTimelineSelection();
    }

    /// <summary>
    /// At most one session has the handler attached: the old subscription is removed before the new
    /// one is added.
    /// </summary>
    private void ObserveDocumentTimelineDuration(MediaPlaybackSession? session)
    {
        if (ReferenceEquals(session, _documentTimelineMediaSession))
        {
            return;
        }
        if (_documentTimelineMediaSession is not null)
        {
            _documentTimelineMediaSession.NaturalDurationChanged -= DocumentTimelineDurationChanged;
        }
        _documentTimelineMediaSession = session;
        if (session is not null)
        {
            session.NaturalDurationChanged += DocumentTimelineDurationChanged;
        }
    }

    /// <summary>
    /// The event is marshalled to the UI thread, and it is ignored if a different session has been
    /// observed since it was raised.
    /// </summary>
    private void DocumentTimelineDurationChanged(MediaPlaybackSession sender, object args) =>
        DispatcherQueue.TryEnqueue(() =>
        {
            if (ReferenceEquals(sender, _documentTimelineMediaSession) && ShowingDocumentRecordingTimeline)
            {
                UpdateDocumentRecordingTimeline();
            }
        });

    private void ProjectDocumentTimelineTrack_SizeChanged(object sender, SizeChangedEventArgs e) =>
        UpdateDocumentRecordingTimeline();

    private void DrawDocumentRecordingTimeline()
    {
        var viewport = _documentTimelineViewport;
        ProjectDocumentTimelineStart.Text = DocumentRecordingTimelineViewport.TimeLabel(0);
        ProjectDocumentTimelineMiddle.Text = DocumentRecordingTimelineViewport.TimeLabel(viewport.Duration / 2);
        ProjectDocumentTimelineEnd.Text = DocumentRecordingTimelineViewport.TimeLabel(viewport.Duration);
        ProjectDocumentTimelineMiddle.Visibility = ProjectDocumentTimelineEnd.Visibility =
            viewport.Duration > 0 ? Visibility.Visible : Visibility.Collapsed;
        ProjectDocumentTimelineScrubSurface.IsHitTestVisible = viewport.Duration > 0;
        // Markers and ticks are rebuilt from scratch. Nothing is drawn with zero width, zero
        // duration or no model, and the scrub surface stops taking hits when the duration is zero.
        ProjectDocumentTimelineMarkers.Children.Clear();
        _documentTimelineTicks.Clear();
        if (viewport.Width <= 0 || viewport.Duration <= 0 || _drawnDocumentRecordingTimeline is not { } model)
        {
            return;
        }
        foreach (var marker in model.DocumentMarkers)
        {
            // Markers past the viewport duration would sit off the track, so they are skipped.
            if (marker.Position.TotalSeconds > viewport.Duration)
            {
                continue;
            }
            var tick = new Rectangle { IsHitTestVisible = false };
            // A 16 by 30 transparent button gives the thin tick a larger click target.
            var hitArea = new Button
            {
                Width = 16, Height = 30, Padding = new Thickness(0), MinWidth = 0, MinHeight = 0,
                BorderThickness = new Thickness(0), Background = new SolidColorBrush(Colors.Transparent),
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center, Content = tick
            };
            AutomationProperties.SetName(hitArea, LicenseText(
                "ProjectDocumentTimelineMarkerLabel", marker.Ordinal, marker.Title));
            ToolTipService.SetToolTip(hitArea, LicenseText(
                "ProjectDocumentTimelineMarkerHelp", marker.Ordinal, marker.Title,
                DocumentRecordingTimelineViewport.TimeLabel(marker.Position.TotalSeconds)));
            hitArea.Click += async (_, _) =>
            {
                // A click is ignored if the timeline model has been replaced since these markers
                // were drawn.
                if (ReferenceEquals(model, _recordingTimeline))
                {
                    await SelectDocumentTimelineStepAsync(marker);
                }
            };
            // Centres the button on the marker: a marker at x = 100 gets Left = 100 - 8 = 92.
            Microsoft.UI.Xaml.Controls.Canvas.SetLeft(hitArea, viewport.XAt(marker.Position) - hitArea.Width / 2);
            ProjectDocumentTimelineMarkers.Children.Add(hitArea);
            _documentTimelineTicks.Add((marker, tick));
        }
    }

    private void UpdateDocumentTimelineSelection()
    {
        if (!ShowingDocumentRecordingTimeline)
        {
            return;
        }
        var selected = PrimaryProjectStepRow()?.Id;
        var selectedBrush = App.AccentTextBrush;
        // The selected step's tick is 3 by 20 with the accent brush; other ticks are 2 by 14 and
        // inactive. Skipped steps are drawn at 0.45 opacity.
        foreach (var (marker, tick) in _documentTimelineTicks)
        {
            var isSelected = marker.StepId == selected;
            tick.Width = isSelected ? 3 : 2;
            tick.Height = isSelected ? 20 : 14;
            tick.Fill = isSelected ? selectedBrush : _documentTimelineInactive;
            tick.Opacity = marker.IsSkipped ? 0.45 : 1;
        }
    }

    private async Task SelectDocumentTimelineStepAsync(DocumentRecordingMarker marker)
    {
        // The draft is saved before the step is looked up in the current manifest; if the save
        // fails or the step is gone, nothing is selected.
        if (!ShowingDocumentRecordingTimeline || _openedProject is not { } project
            || !await SaveDocumentTimelineDraftAsync(project)
            || !TryGetCurrentProject(project, out var current)
            || current.Manifest.Steps.FirstOrDefault(step => step.Id == marker.StepId) is not { } step)
        {
            return;
        }
        FinishProjectStepEditing();
        // A skipped step has no row while skipped steps are hidden, so the list is rebound to show
        // them before the row is looked up.
        if (step.IsSkipped && !_showSkippedProjectSteps)
        {
            _showSkippedProjectSteps = true;
            BindProjectStepItems(current, preserveSelection: true);
        }
        if (_visibleProjectStepItems.FirstOrDefault(row => row.Id == marker.StepId) is not { } row)
        {
            return;
        }
        // Reselecting also collapses a multi-selection down to this single row.
        if (PrimaryProjectStepRow()?.Id != row.Id || HasMultipleProjectSteps)
        {
            SelectProjectStep(row);
        }
        ProjectStepList.ScrollIntoView(row);
    }

    private async void OpenVideoFromDocumentButton_Click(object sender, RoutedEventArgs e)
    {
        var selectedStepId = PrimaryProjectStepRow()?.Id;
        var position = _recordingTimeline.DocumentMarkers
            .FirstOrDefault(marker => marker.StepId == selectedStepId).Position;
        // A marker position past the viewport duration opens the video at the start instead.
        if (position.TotalSeconds > _documentTimelineViewport.Duration)
        {
            position = TimeSpan.Zero;
        }
        await OpenDocumentTimelineVideoAsync(position, playbackRequested: false);
    }

    private void ProjectDocumentTimelineScrub_PointerPressed(object sender, PointerRoutedEventArgs e)
    {
        // Only one scrub runs at a time, and only while the timeline has a positive duration.
        if (!ShowingDocumentRecordingTimeline || _documentTimelineViewport.Duration <= 0
            || _documentTimelineScrubPointer is not null)
        {
            return;
        }
        var point = e.GetCurrentPoint(ProjectDocumentTimelineScrubSurface);
        // A scrub starts only with the primary pointer, the left button pressed and a successful
        // capture. The stored pointer id marks the scrub as active.
        if (!point.Properties.IsPrimary || !point.Properties.IsLeftButtonPressed
            || !ProjectDocumentTimelineScrubSurface.CapturePointer(e.Pointer))
        {
            return;
        }
        _documentTimelineScrubPointer = e.Pointer.PointerId;
        e.Handled = true;
    }

    #endregion
}
