/*
 * Switches the main window between the project library and a project editor, and keeps the
 * editor's step selection in sync with the panels that depend on it. OpenLibraryProjectAsync opens
 * a library item, records a bookmark for the way back and hands the result to ShowProjectAsync.
 * DisplayProject binds an opened project into the editor and its playback. ReturnToProjectLibrary
 * tears the editor state down, and BackToLibraryButton_Click then refreshes the list and restores
 * the bookmarked row. Counters such as _libraryRefreshVersion, _projectNavigationRevision and
 * _stepPreviewVersion let async work detect that a newer request has replaced it.
 */
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using WinRT.Interop;
using ValteVik.Contracts;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Project;
using ValteVik.Windows.RegionPicker;
using System.Text.Json.Serialization;
using Windows.Storage;
using Windows.UI;
using Windows.Media.Playback;
using ValteVik.Windows.Storage;
using ValteVik.Windows.Update;
using Windows.Graphics.Capture;
using PointerPoint = Microsoft.UI.Input.PointerPoint;

namespace ValteVik.Windows;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Compares the incoming project with the one already open to decide what to reset. A new
    /// manifest id resets per-project document settings. A new id, a new recording path (compared
    /// case-insensitively) or reloadRecording resets the recording preview, overlays and trim.
    /// Reopening the same project with the same path and reloadRecording false keeps the player
    /// source and trim.
    /// </summary>
    private void DisplayProject(OpenedProject project, Guid? selectedStepID = null,
        bool preserveStepSelection = false, bool reloadRecording = false,
        EditorRecordingPlayback? verifiedRecording = null)
    {
        ConfigureProjectStepSelectionMode();
        // While steps are being edited, the current selection is always kept instead of jumping to
        // a requested or first step.
        preserveStepSelection |= _editingProjectSteps;
        // Playback is paused and the session detached before any state is swapped, so the old
        // session cannot act on the new project.
        ProjectPlayer.MediaPlayer?.Pause();
        DetachPlaybackSession();
        // When no project is open, the id comparison is already true and the || short-circuits, so
        // _openedProject is dereferenced only when it is non-null.
        var changedProjectOrRecording = _openedProject?.Manifest.Id != project.Manifest.Id ||
            !string.Equals(_openedProject.RecordingPath, project.RecordingPath, StringComparison.OrdinalIgnoreCase);
        // Full-screen video is left when the recording changes or when the video is not the
        // visible view.
        if (changedProjectOrRecording || !ShowingProjectVideo)
        {
            if (VideoIsFullScreen) ExitVideoFullScreen(restoreFocus: false);
        }
        // A document belongs to one project at a time. Opening another
        // project starts from that project's saved state.
        if (_openedProject?.Manifest.Id != project.Manifest.Id)
        {
            _documentGenerationPreferences = null;
            _newCanvasTextSize = null;
            // Restores the new-canvas text color to its fixed starting value for the newly opened
            // project.
            _newCanvasTextColor = 0x00EC3013;
            _showProjectObjectInspector = false;
            _projectCanvasHadSelectedObject = false;
            _projectBackgroundRequestVersion++;
            ProjectScreenshotBackgroundButton.IsChecked = false;
        }
        if (changedProjectOrRecording || reloadRecording)
        {
            StopVideoFilmstrip();
            ResetRecordingPreview();
            SetPlaybackOverlaySource(null);
            SetPlaybackCameraSource(null);
        }
        // Assigned only after the comparisons above have read the previous project; everything
        // below reads the new one.
        _openedProject = project;
        if (changedProjectOrRecording || reloadRecording)
            LoadVideoTrim(project, verifiedRecording);
        UpdateProjectHistoryButtons();

        LibraryPanel.Visibility = Visibility.Collapsed;
        ProjectPanel.Visibility = Visibility.Visible;
        ProjectNameText.Text = project.Manifest.Name;
        ToolTipService.SetToolTip(ProjectNameText, project.Manifest.Name);
        if (Title != project.Manifest.Name) SetMainWindowTitle(project.Manifest.Name);
        // MacOS is shown with the spelling "macOS"; every other platform uses its enum name.
        var origin = project.Manifest.OriginPlatform == CapturePlatform.MacOS
            ? "macOS" : project.Manifest.OriginPlatform.ToString();
        ProjectMetadataText.Text =
            LicenseText("ProjectOriginAndStepCount", origin, project.Manifest.Steps.Count) +
            (project.WasImported ? LicenseText("ProjectImportedToLibrarySuffix") : string.Empty);
        ProjectTagsEditor.Text = string.Join(", ", project.Manifest.Tags);
        // The timeline is rebuilt on every call from the manifest, whether a recording exists and
        // the verified duration.
        _recordingTimeline = RecordingTimeline.Create(
            project.Manifest,
            project.RecordingPath is not null,
            project.VerifiedRecordingDuration);
        var steps = BindProjectStepItems(project, preserveStepSelection);
        // The fingerprint moves only when the recording itself was replaced or reloaded, matching
        // the resets above.
        if (changedProjectOrRecording || reloadRecording) _lastVideoFingerprint = project.RecordingReceipt;

        if (project.RecordingPath is not null)
        {
            // The player source is replaced only when no preview source swap is pending, no
            // preview is active, an editor recording exists, and either the recording changed or
            // the player has no source. This avoids restarting an unchanged player.
            if (!_recordingPreviewSourceChanged && _activeRecordingPreview is null &&
                _editorRecording is { } editorRecording &&
                (changedProjectOrRecording || reloadRecording || ProjectPlayer.Source is null))
            {
                ProjectPlayer.Source = editorRecording.Item;
            }
            ProjectPlayer.Visibility = Visibility.Visible;
            NoRecordingText.Visibility = Visibility.Collapsed;
            _lastVideoPath = project.RecordingPath;
            OpenRecordingButton.IsEnabled = true;
        }
        else
        {
            ProjectPlayer.Source = null;
            ProjectPlayer.Visibility = Visibility.Collapsed;
            NoRecordingText.Visibility = Visibility.Visible;
            _lastVideoPath = null;
            OpenRecordingButton.IsEnabled = false;
        }
        // Overlay and camera follow the recording path unless the preview source was changed, in
        // which case both are cleared.
        var overlayPath = _recordingPreviewSourceChanged ? null : project.RecordingPath;
        SetPlaybackOverlaySource(overlayPath);
        SetPlaybackCameraSource(overlayPath);
        ApplyProjectRecordingVisibility();

        // Sets the playback-sync flag while selecting a step so RefreshProjectStepSelection does
        // not seek the video. The finally block restores the previous value so an outer caller's
        // flag survives.
        var oldSuppress = _syncingStepFromPlayback;
        _syncingStepFromPlayback = true;
        // Without preservation, the step matching selectedStepID is chosen, then the first step;
        // with no steps, null is passed.
        try
        {
            // Preserve a batch selection (video surgery) even while nothing
            // is currently selected for editing; only reset to the main
            // step when this isn't such a restore.
            if (_editingProjectSteps || (preserveStepSelection && PrimaryProjectStepRow() is not null))
                RefreshProjectStepSelection();
            else
                SelectProjectStep(steps.FirstOrDefault(item => item.Id == selectedStepID) ?? steps.FirstOrDefault());
        }
        finally { _syncingStepFromPlayback = oldSuppress; }
    }

    /// <summary>
    /// Bumping _stepPreviewVersion first marks any preview started by ShowProjectStepPreview as
    /// outdated. The editors are then emptied and disabled so no step can be edited.
    /// </summary>
    private void ClearProjectStepSelection()
    {
        _stepPreviewVersion++;
        UpdateProjectCanvasPlaceholder(null, false);
        ShowDocumentStepText(null);
        SelectedStepTitleEditor.IsEnabled = false;
        SelectedStepCaptionEditor.IsEnabled = false;
        SaveStepButton.IsEnabled = false;
        ShowProjectTextBlockHint(null);
        PopulateDocumentStepInspector(null);
        PopulateStepFraming(null, false);
        SelectedStepImage.Source = null;
        SetProjectCanvasVisibility(false);
        InvalidateProjectCanvasGeometry();
        AnnotationList.ItemsSource = Array.Empty<AnnotationEditorItem>();
        CancelAnnotationCanvasDrag();
        AnnotationSummaryText.Text = LicenseText("ProjectNoEditableSteps");
        SetAnnotationControlsEnabled(false);
        SetClickHighlightControlsEnabled(false);
        ClickHighlightVisibilityToggle.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// The empty-state button reuses NewCaptureButtonText's text, and the search box's automation
    /// name copies its placeholder, so both must follow the assignments they read.
    /// </summary>
    private void InitializeLibraryPresentation()
    {
        InitializeLibrarySidebar();
        LibraryTitleText.Text = LicenseText("LibraryAllProjects");
        LibrarySummaryText.Text = LicenseText("LibraryLoading");
        ProjectSearchBox.PlaceholderText = LicenseText("LibrarySearchPlaceholder");
        OpenExampleProjectButton.Content = LicenseText("LibraryOpenExample");
        NewCaptureButtonText.Text = LicenseText("LibraryNewCapture");
        EmptyNewCaptureButton.Content = NewCaptureButtonText.Text;
        OpenSavedCaptureButton.Content = LicenseText("CaptureOpenSavedProject");
        StatusText.Text = LicenseText("CaptureReady");
        ApplyCapturePausePresentation(false);
        var finishCapture = LicenseText("CaptureFinishAction");
        ToolTipService.SetToolTip(StopButton, finishCapture);
        AutomationProperties.SetName(StopButton, finishCapture);
        AutomationProperties.SetName(ProjectSearchBox, ProjectSearchBox.PlaceholderText);
        ToolTipService.SetToolTip(RefreshLibraryButton, LicenseText("LibraryRefresh"));
        AutomationProperties.SetName(RefreshLibraryButton, LicenseText("LibraryRefresh"));
    }

    /// <summary>
    /// Each call takes a new version number. The snapshot, error text and button state are applied
    /// only by the latest call and only while the window is open. If refresh 1 finishes after
    /// refresh 2 started, 1 != 2 and its result is dropped; the button is re-enabled only by
    /// refresh 2.
    /// </summary>
    private async Task RefreshProjectLibraryAsync()
    {
        var version = ++_libraryRefreshVersion;
        try
        {
            RefreshLibraryButton.IsEnabled = false;
            var snapshot = await _projectLibrary.ListAsync(_lifetimeCancellation.Token);
            if (!_windowClosed && version == _libraryRefreshVersion)
            {
                _librarySnapshot = snapshot;
                RefreshCaptureScopeCounts();
                RefreshLibraryTagScopes();
                // Selection is carried over only for the project list; RetainSelection maps the
                // captured rows onto the new snapshot's projects.
                var retainedSelection = ShowingScreenshotLibrary ? null : CaptureSelectedLibraryProjects();
                ApplyLibraryFilter(retainedSelection is null ? null :
                    ProjectLibraryQuery.RetainSelection(snapshot.Projects, retainedSelection),
                    preservePosition: true);
            }
        }
        catch (OperationCanceledException) when (_lifetimeCancellation.IsCancellationRequested) { }
        catch (Exception exception)
        {
            // Cancellation is swallowed only when the window's lifetime token was cancelled; any
            // other failure, including other cancellations, lands here.
            if (!_windowClosed && version == _libraryRefreshVersion)
            {
                LibrarySummaryText.Text = LicenseText("LibraryReadFailed", exception.Message);
            }
        }
        finally
        {
            if (!_windowClosed && version == _libraryRefreshVersion)
            {
                RefreshLibraryButton.IsEnabled = true;
            }
        }
    }

    /// <summary>
    /// Ignored while tag scopes are being rebuilt. A scope's Tag is a string tag, a CaptureMode or
    /// a LibraryFixedScope; a fixed scope leaves both the tag and mode filters null.
    /// </summary>
    private async void LibraryScopeList_SelectionChanged(
        object sender, SelectionChangedEventArgs e)
    {
        if (_rebuildingLibraryTagScopes) return;
        if (LibraryScopeList.SelectedItem is not ListViewItem { Tag: { } selectedScope }) return;
        ExitLibraryEditing();
        LibraryResultsView.SelectedItem = null;
        _libraryTagFilter = selectedScope as string;
        _libraryModeFilter = selectedScope is CaptureMode mode ? mode : null;
        // CaptureMode and LibraryFixedScope cases come before the string pattern, and anything
        // unmatched falls back to the all-projects title.
        LibraryTitleText.Text = selectedScope switch
        {
            CaptureMode.ActionDriven => LicenseText("LibraryActionDrivenTitle"),
            CaptureMode.ScreenRecording => LicenseText("LibraryScreenRecordingTitle"),
            CaptureMode.Browser => LicenseText("LibraryBrowser"),
            LibraryFixedScope.VideoEditor => LicenseText("LibraryVideoEditor"),
            LibraryFixedScope.History => LicenseText("LibraryHistory"),
            LibraryFixedScope.Screenshots => LicenseText("ScreenshotLibrary"),
            string tag => tag,
            _ => LicenseText("LibraryAllProjects")
        };
        ApplyLibraryFilter();
        // The screenshot library is loaded separately, after the project filter has been applied.
        if (ShowingScreenshotLibrary) await RefreshScreenshotLibraryAsync();
    }

    private void ProjectSearchBox_TextChanged(
        object sender, TextChangedEventArgs e) => ApplyLibraryFilter();

    private async void ProjectLibraryRow_DoubleTapped(
        object sender, DoubleTappedRoutedEventArgs e)
    {
        // A double tap that started on a row button is left to that button, so one gesture cannot
        // both act and open.
        if (e.OriginalSource is DependencyObject source && OriginatesFromRowButton(source)) return;
        if (sender is not FrameworkElement { DataContext: ProjectLibraryRow row }) return;
        e.Handled = true;
        await OpenVisibleLibraryProjectAsync(row);
    }

    private async void ProjectLibraryView_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Escape leaves library editing whatever the sender, and keeps the scroll position while
        // refiltering.
        if (_editingLibrary && e.Key == global::Windows.System.VirtualKey.Escape)
        {
            e.Handled = true;
            ExitLibraryEditing();
            ApplyLibraryFilter(preservePosition: true);
            return;
        }
        if (sender == ScreenshotCards)
        {
            // Screenshot cards open on Enter or Space outside editing mode. The && binds tighter
            // than the key pattern's "or", so both keys need a card container.
            if (!_editingLibrary && e.Key is global::Windows.System.VirtualKey.Enter or
                global::Windows.System.VirtualKey.Space &&
                LibraryContainerFromSource(ScreenshotCards, e.OriginalSource)?.Content is
                    ScreenshotLibraryCard card)
            {
                e.Handled = true;
                await OpenScreenshotReplyAsync(card.Item);
            }
            return;
        }
        // The project list opens only on Enter. It prefers the row whose container holds focus and
        // falls back to the selected item.
        if (e.Key != global::Windows.System.VirtualKey.Enter || _editingLibrary) return;
        if (e.OriginalSource is DependencyObject source && OriginatesFromRowButton(source)) return;
        if (sender is not ListViewBase view || view != LibraryResultsView) return;
        if ((LibraryContainerFromSource(view, e.OriginalSource)?.Content as ProjectLibraryRow ??
             view.SelectedItem as ProjectLibraryRow) is not { } row)
        {
            return;
        }
        e.Handled = true;
        await OpenVisibleLibraryProjectAsync(row);
    }

    /// <summary>
    /// Nothing happens if the row no longer maps to a visible project. An explicit workspace wins;
    /// otherwise the video-editor library opens the Recording workspace, and other scopes pass
    /// null.
    /// </summary>
    private Task OpenVisibleLibraryProjectAsync(ProjectLibraryRow project,
                                                ProjectEditorWorkspace? workspace = null)
    {
        var currentProject = VisibleLibraryProject(project);
        if (currentProject is null) return Task.CompletedTask;
        // Entering a video editor is an explicit editor choice, never
        // something to restore from a previously selected project tab.
        return OpenLibraryProjectAsync(currentProject.Project,
            workspace ?? (ShowingVideoEditorLibrary ? ProjectEditorWorkspace.Recording : null));
    }

    private async Task OpenLibraryProjectAsync(ProjectLibraryItem project,
                                               ProjectEditorWorkspace? workspace = null,
                                               bool fromInterruptedDraftNotice = false)
    {
        // Returns at once while another library operation runs or the library is hidden, which
        // also stops a second open starting mid-open.
        if (_editingLibrary || _releasedLibraryHold is not null ||
            _openingLibraryProject || _openingProjectFromPicker || _updatingLibraryProject ||
            _deletingLibraryProjects || LibraryPanel.Visibility != Visibility.Visible) return;
        // The bookmark is captured before any await, while the list still shows the row's
        // position.
        var bookmark = new LibraryReturnPosition(CurrentLibraryContext(), project,
                                                 ReadLibraryPosition(LibraryResultsView).FirstVisible);
        // Current() turns false once the window closes or navigation moves on, for example when
        // ReturnToProjectLibrary advances the revision.
        var navigation = _projectNavigationRevision;
        bool Current() => !_windowClosed && navigation == _projectNavigationRevision;
        var previousStatus = StatusText.Text;
        var opening = LicenseText("LibraryOpening");
        var opened = false;
        _openingLibraryProject = true;
        try
        {
            StatusText.Text = opening;
            var opened_project = await _projectLibrary.OpenItemAsync(project,
                                                                     _lifetimeCancellation.Token);
            if (!Current()) return;
            // The bookmark is stored only once the project is opened and the navigation is still
            // current.
            _libraryReturnPosition = bookmark;
            opened = await ShowProjectAsync(opened_project, workspace, Current);
        }
        catch (OperationCanceledException) when (_lifetimeCancellation.IsCancellationRequested) { }
        catch (Exception exception)
        {
            // Errors are reported only while the library is still shown, and the list is refreshed
            // because the item may have changed or vanished.
            if (!_windowClosed && LibraryPanel.Visibility == Visibility.Visible)
            {
                StatusText.Text = exception switch
                {
                    LegacyProjectUpgradeException => LicenseText("LibraryLegacyUpgradeFailed"),
                    ProjectPackageSourceChangedException => LicenseText("ProjectManifestOpenSourceChanged"),
                    _ => LicenseText("LibraryOpenFailed", exception.Message)
                };
                await RefreshProjectLibraryAsync();
            }
        }
        finally
        {
            _openingLibraryProject = false;
            // A failed open removes only its own bookmark, and restores the earlier status only if
            // it still shows the opening message.
            if (!opened && ReferenceEquals(_libraryReturnPosition, bookmark))
                _libraryReturnPosition = null;
            if (!opened && LibraryPanel.Visibility == Visibility.Visible && StatusText.Text == opening)
                StatusText.Text = previousStatus;
        }
    }

    private async void RefreshLibraryButton_Click(object sender, RoutedEventArgs e)
    {
        if (ShowingScreenshotLibrary) await RefreshScreenshotLibraryAsync();
        else await RefreshProjectLibraryAsync();
    }

    private async void BackToLibraryButton_Click(object sender, RoutedEventArgs e)
    {
        // Leaving stops if a modal is open or pending document text is not resolved.
        if (ProjectEditorModalActive || !await ResolveDocumentTextExitAsync(true)) return;
        if (_windowClosed) return;
        var bookmark = _libraryReturnPosition;
        // The bookmark is dropped unless it points at the open project by id, creation time and
        // directory (compared case-insensitively).
        if (bookmark is not null)
        {
            var current = _openedProject;
            if (current is null || current.Manifest.Id != bookmark.Project.Id ||
                current.Manifest.CreatedAt != bookmark.Project.CreatedAt ||
                !string.Equals(current.ProjectDirectory,
                    Path.GetDirectoryName(bookmark.Project.ManifestPath),
                    StringComparison.OrdinalIgnoreCase))
            {
                bookmark = null;
            }
        }
        ReturnToProjectLibrary(LicenseText("CaptureReady"));
        // The revision is read after ReturnToProjectLibrary advanced it, so any later navigation
        // during the refresh cancels the row restore.
        var navigation = _projectNavigationRevision;
        await RefreshProjectLibraryAsync();
        // The row is restored only in the same library context; otherwise scrolling to it would
        // land in an unrelated list.
        if (bookmark is not null && !_windowClosed &&
            LibraryPanel.Visibility == Visibility.Visible &&
            navigation == _projectNavigationRevision &&
            CurrentLibraryContext().Matches(bookmark.Context))
        {
            var list = LibraryResultsView;
            if (FindLibraryProject(list, bookmark.Project) is { } row)
                list.SelectedItem = row;
            RestoreLibraryPosition(list, new LibraryPosition(bookmark.FirstVisible,
                                                             bookmark.Project));
        }
    }

    private void ReturnToProjectLibrary(string status, bool afterCapture = false)
    {
        // If full-screen video cannot be left, the editor stays open and nothing is torn down.
        if (VideoIsFullScreen && !ExitVideoFullScreen(restoreFocus: false)) return;
        _libraryReturnPosition = null;
        // Cancel before advancing the lifecycle token: playback suppression
        // belongs to the old editor lifecycle and must not survive into and
        // silently capture a newly opened project with the same window.
        CancelRecordingStepEdit();
        // Advancing the revision makes pending Current() checks from OpenLibraryProjectAsync, and
        // the check in BackToLibraryButton_Click, fail.
        _projectNavigationRevision++;
        ClearProjectStepDrag();
        CancelDocumentOptimization();
        ProjectPlayer.MediaPlayer?.Pause();
        DetachPlaybackSession();
        ResetRecordingPreview();
        ClearEditorRecording();
        ProjectPlayer.Source = null;
        ResetVideoTimeline();
        _recordingTimeline = RecordingTimeline.Empty;
        SetPlaybackOverlaySource(null);
        SetPlaybackCameraSource(null);
        CancelProjectAnnotationText();
        CancelProjectTextHighlight();
        CancelAnnotationCanvasDrag();
        ProjectPanel.Visibility = Visibility.Collapsed;
        ApplyProjectEditorShell();
        UpdateDocumentRecordingTimeline();
        FinishProjectStepEditing();
        // The editor panel is hidden and step editing finished before the library is shown.
        LibraryPanel.Visibility = Visibility.Visible;
        if (afterCapture)
        {
            // A fresh capture must appear no matter where the user was in
            // the library (including the legacy Draft filter), and its
            // search belongs to the empty pre-capture library.
            LibraryScopeList.SelectedItem = _allProjectsScope;
            ProjectSearchBox.Text = string.Empty;
        }
        // With no open project, the next DisplayProject treats any project as changed and resets
        // everything.
        _openedProject = null;
        UpdateVideoExportResult();
        SetMainWindowTitle(InstalledAppBuild.Current.Name);
        RestoreLibraryWindowPlacement();
        SetProjectCanvasTarget(null);
        ResetProjectEditHistory();
        StatusText.Text = status;
    }

    /// <summary>
    /// Any phase not listed, including Idle, maps to the idle text.
    /// </summary>
    private string IncidentPhaseName(LaunchPhase phase) => phase switch
    {
        LaunchPhase.Launching => LicenseText("LaunchPhaseLaunching"),
        LaunchPhase.Capturing => LicenseText("LaunchPhaseCapturing"),
        LaunchPhase.Paused => LicenseText("LaunchPhasePaused"),
        LaunchPhase.Finalizing => LicenseText("LaunchPhaseFinalizing"),
        LaunchPhase.Terminating => LicenseText("LaunchPhaseTerminating"),
        _ => LicenseText("LaunchPhaseIdle")
    };

    private void ProjectStepList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Programmatic selection changes set _updatingProjectStepSelection, so the refresh runs
        // only for user changes.
        if (!_updatingProjectStepSelection) RefreshProjectStepSelection();
    }

    /// <summary>
    /// Batch actions or no primary row clear the editors, yet a primary row still gets a
    /// rendered-only preview. A single row fills the title, inspector, highlight, annotation and
    /// framing editors.
    /// </summary>
    private void RefreshProjectStepSelection()
    {
        CancelProjectAnnotationText();
        CancelProjectTextHighlight();
        UpdateProjectStepSelectionBar();
        RecordingFrameStepSelectionChanged();
        var row = PrimaryProjectStepRow();
        SetProjectCanvasTarget(row);
        UpdateDocumentTimelineSelection();
        _clickHighlightCanvasSelected = false;
        RefreshProjectScreenshotBackground();
        if (UsingProjectStepBatchActions || row is null)
        {
            ClearProjectStepSelection();
            FollowProjectCanvasSelection();
            if (row is not null) ShowProjectStepPreview(row, showRenderedOnly: true);
            return;
        }
        SelectedStepTitleEditor.IsEnabled = true; SelectedStepCaptionEditor.IsEnabled = true; SaveStepButton.IsEnabled = true;
        ShowDocumentStepText(row);
        PopulateDocumentStepInspector(row.Id);
        PopulateClickHighlightEditor(row.Id);
        PopulateAnnotationEditor(row.Id); FollowProjectCanvasSelection();
        if (TryGetSelectedProjectStep(out _, out var step))
        {
            ShowProjectTextBlockHint(step.Kind);
            PopulateStepFraming(step, row.ScreenshotPath is not null);
        }
        CancelAnnotationCanvasDrag();
        InvalidateProjectCanvasGeometry();
        ShowProjectStepPreview(row);
        // Seeks only when the selection did not come from playback, the video is shown, the
        // timeline knows the step and a source is loaded. This prevents playback and selection
        // from driving each other in a loop.
        if (!_syncingStepFromPlayback && ShowingProjectVideo &&
            _recordingTimeline.SeekPosition(row.Id) is { } position &&
            ProjectPlayer.Source is not null)
        {
            SeekSourceVideoTimeline(position.TotalSeconds, false, true);
        }
    }

    /// <summary>
    /// Each preview increments _stepPreviewVersion and passes the new value, with the step id, to
    /// RefreshSelectedStepPreviewAsync.
    /// </summary>
    private void ShowProjectStepPreview(ProjectStepItem row, bool showRenderedOnly = false)
    {
        var version = ++_stepPreviewVersion;
        UpdateProjectCanvasPlaceholder(row, row.ScreenshotPath is not null);
        // A deliberate selection shows the full rendered image immediately,
        // including background padding above or left of the frame. The
        // captured base remains a fallback while the rendered document
        // completes; the canvas guide keeps the cropped region visible.
        SelectedStepImage.Stretch = Stretch.Uniform;
        // The captured screenshot is a fallback until the rendered image arrives; it is omitted
        // when showRenderedOnly is set or no screenshot exists.
        SelectedStepImage.Source = showRenderedOnly || row.ScreenshotPath is not { } screenshotPath ? null :
            new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(new Uri(screenshotPath));
        // The canvas is shown only while an image source is set.
        SetProjectCanvasVisibility(SelectedStepImage.Source is not null);
        if (row.ScreenshotPath is { })
            RefreshSelectedStepPreviewAsync(row.Id, version);
    }
}
