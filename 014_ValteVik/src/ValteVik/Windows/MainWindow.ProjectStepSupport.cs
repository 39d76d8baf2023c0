using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using ValteVik.Contracts;
using Microsoft.UI.Xaml.Controls.Primitives;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// Entries are removed by continuations on the thread pool, so every access takes a lock on the
    /// set.
    /// </summary>
    private readonly HashSet<Task> _lifecycleTasks = [];

    // Counts nested suppressions; the selection handler reads it as _updatingProjectStepSelection.
    private int _suppressStepSelectionEvent
    {
        // Any value above zero sets the flag, and zero or below clears it. A read gives back only
        // 1 or 0.
        get => _updatingProjectStepSelection ? 1 : 0;
        set => _updatingProjectStepSelection = value > 0;
    }

    /// <summary>
    /// When no visible row has the id, null is passed to the selection and returned.
    /// </summary>
    private ProjectStepItem? SelectOnlyProjectStep(Guid stepId)
    {
        var row = _visibleProjectStepItems.FirstOrDefault(item => item.Id == stepId);
        SetProjectStepRowSelection(row);
        return row;
    }

    /// <summary>
    /// An index out of range skips the scroll, but the selection is still refreshed.
    /// </summary>
    private void AdjustPrimaryProjectStepListPosition(int index)
    {
        if (index >= 0 && index < ProjectStepList.Items.Count)
            ProjectStepList.ScrollIntoView(ProjectStepList.Items[index]);
        RefreshProjectStepSelection();
    }

    /// <summary>
    /// Playback always resumes after the seek. The returned task has already completed.
    /// </summary>
    private Task SeekProjectAsync(TimeSpan offset)
    {
        SeekSourceVideoTimeline(offset.TotalSeconds, play: true);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Merges only when nextStepId really is the step after the primary row. Any other id does
    /// nothing.
    /// </summary>
    private Task MergeProjectStepsAsync(Guid nextStepId)
        => PrimaryProjectStepRow() is { } row
            && RecordingStepMerge.NextStepId(_openedProject.Manifest.Steps, row.Id) == nextStepId
            ? EditProjectStepAsync(row.Id, DocumentStepEdit.MergeNext) : Task.CompletedTask;

    // A status step renders only where the manifest still has an included step to show it with.
    private static bool CanRenderStatusStepPreview(CaptureMode mode, SessionManifest manifest)
        => mode != CaptureMode.Video && manifest.Steps.Any(step => !step.IsSkipped && step.Kind != ActionKind.StepStatus);

    /// <summary>
    /// No status message is returned. The preview is redrawn only when the saved step is the
    /// primary row.
    /// </summary>
    private Task<string?> ApplyDocumentStepResultAsync(DocumentStepSaveResult result)
    {
        UpdateProjectHistoryButtons();
        if (PrimaryProjectStepRow() is { } row && row.Id == result.StepId)
            ShowProjectStepPreview(row);
        return Task.FromResult<string?>(null);
    }

    /// <summary>
    /// The yield moves the rebind past the current call. Window and project are checked again
    /// afterwards because either may have changed.
    /// </summary>
    private async Task ReloadProjectStepListAfterRenderFailureAsync(OpenedProject project, Guid stepId)
    {
        await Task.Yield();
        if (_windowClosed || !TryGetCurrentProject(project, out _)) return;
        BindProjectStepItems(project, preserveSelection: false);
        // The list is rebuilt without its old selection, then the step is selected by id. If the
        // step is gone, null is selected.
        SelectProjectStep(_visibleProjectStepItems.FirstOrDefault(item => item.Id == stepId));
    }

    private void TrackLifecycleTask(Task task)
    {
        lock (_lifecycleTasks) _lifecycleTasks.Add(task);
        // Reading Exception marks a faulted task as observed, so its failure is not raised as an
        // unobserved task exception.
        _ = task.ContinueWith(done =>
        {
            lock (_lifecycleTasks) _lifecycleTasks.Remove(done);
            _ = done.Exception;
        }, TaskScheduler.Default);
    }

    private void RefreshStepCommandStates()
    {
        if (_windowClosed) return;
        UpdateProjectHistoryButtons();
        RefreshProjectStepSelection();
    }

    private IEnumerable<ProjectLibraryRow> _selectedLibraryRows
        => LibraryResultsView.SelectedItems.OfType<ProjectLibraryRow>();

    private bool IsCancellationRequested() => _windowClosed || _lifetimeCancellation.IsCancellationRequested;

    private async Task<bool> ConfirmRecoveredGuideAsync(OpenedProject source, bool export)
    {
        // Shares _licenseDialogOpen with the license dialogs, so while another one is open this
        // returns false without asking.
        if (_windowClosed || _licenseDialogOpen || RootLayout.XamlRoot is not { } root) return false;
        var dialog = new ContentDialog
        {
            XamlRoot = root,
            Title = LicenseText("RecoveredGuideTitle"),
            Content = new TextBlock
            {
                Text = LicenseText(export ? "RecoveredGuideExportDetail" : "RecoveredGuideDetail", source.Manifest.Name),
                TextWrapping = TextWrapping.Wrap
            },
            PrimaryButtonText = LicenseText("RecoveredGuideContinue"),
            CloseButtonText = LicenseText("LibraryCancel"),
            DefaultButton = ContentDialogButton.Close
        };
        _licenseDialogOpen = true;
        // A close of the window while the dialog was showing turns a Continue into false.
        try { return await dialog.ShowAsync() == ContentDialogResult.Primary && !_windowClosed; }
        finally { _licenseDialogOpen = false; }
    }

    private async Task RotateProjectScreenshotAsync(OpenedProject project, Guid stepId, bool left)
    {
        if (!CanEditProjectSteps() || !TryGetCurrentProject(project, out _)
            || !project.ScreenshotPaths.TryGetValue(stepId, out var path)) return;
        try
        {
            // Only a left turn exists, so a right turn is three of them.
            for (var turns = left ? 1 : 3; turns > 0; turns--)
            {
                var rotated = await ValteVik.Windows.Export.ScreenshotPngExporter.RotateLeftAsync(path, _lifetimeCancellation.Token);
                // Each turn is written to a side file and moved over the screenshot, so a failed
                // write leaves the previous image in place. A cancel between turns keeps the turns
                // already moved.
                var temporary = path + ".rotating";
                await File.WriteAllBytesAsync(temporary, rotated.Bytes, _lifetimeCancellation.Token);
                File.Move(temporary, path, overwrite: true);
            }
            if (!_windowClosed && PrimaryProjectStepRow() is { } row && row.Id == stepId) ShowProjectStepPreview(row);
        }
        catch (OperationCanceledException) when (_lifetimeCancellation.IsCancellationRequested) { }
        catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException)
        {
            if (!_windowClosed) StatusText.Text = LicenseText("ProjectStepSaveFailed", ex.Message);
        }
    }

    private GoogleDriveConnectionState? _shownDriveConnection;

    private static ToggleButton SelectionButton(string text, string automationId)
    {
        var button = new ToggleButton
        {
            Content = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap },
            MinHeight = 36,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        Microsoft.UI.Xaml.Automation.AutomationProperties.SetAutomationId(button, automationId);
        return button;
    }

    /// <summary>
    /// Each button gets its own equal star column in argument order. The column index is taken
    /// before its definition is added.
    /// </summary>
    private static Grid RangeGrid(params ToggleButton[] buttons)
    {
        var grid = new Grid { ColumnSpacing = 8 };
        foreach (var button in buttons)
        {
            Grid.SetColumn(button, grid.ColumnDefinitions.Count);
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.Children.Add(button);
        }
        return grid;
    }

    private bool IsCurrentGoogleDriveAuthorization(GoogleDriveAuthorization authorization)
        => !_windowClosed && !authorization.IsCancellationRequested;

    // True once per change of the Drive connection since the last check.
    private bool GoogleDriveMessageChanged()
    {
        // The stored state is updated on every call, so a second call with no change in between
        // returns false.
        var changed = _shownDriveConnection != _driveConnection;
        _shownDriveConnection = _driveConnection;
        return changed;
    }

    private RerecordSession? _rerecord;

    private bool IsCurrentProjectAction(long navigation)
        => !_windowClosed && navigation == _projectNavigationRevision;

    private enum RerecordState { Preparing, Recording, Comparing }

    /// <summary>A tutorial re-recording, from capture setup until its result is compared.</summary>
    private sealed class RerecordSession(OpenedProject original, PendingTutorialRevision pending,
        bool compareAfterBrowserCloses, bool allowDifferentProject)
    {
        public OpenedProject Original { get; } = original;
        public PendingTutorialRevision Pending { get; } = pending;
        public bool CompareAfterBrowserCloses { get; } = compareAfterBrowserCloses;
        public bool AllowDifferentProject { get; } = allowDifferentProject;
        public RerecordState State { get; set; } = RerecordState.Preparing;
    }

    private const double VideoFocusHandleWidth = 12;

    private void UpdateVideoFrameStepControls()
    {
        // While an edit runs, every frame-step button is disabled, Add included.
        var canEdit = _recordingStepEdit is null && CanEditVideoFrameStep();
        var selected = canEdit ? SelectedRecordingActionStepId() : null;
        AddVideoFrameStepButton.IsEnabled = canEdit;
        // Replace and Split need a selected step, and Add does not.
        ReplaceVideoFrameStepButton.IsEnabled = SplitVideoFrameStepButton.IsEnabled = selected is not null;
        MergeVideoStepWithNextButton.IsEnabled = selected is { } stepId && _openedProject is { } project
            && RecordingStepMerge.NextStepId(project.Manifest.Steps, stepId) is not null;
        VideoFrameStepEmptyText.Visibility = selected is null ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>Saves changed focus clips through the access and currency checks of <see cref="EnsureProjectVideoEditingAccessAsync"/>.</summary>
    private Task<bool> SaveVideoFocusAsync(OpenedProject project, RecordingTrimState state,
        RecordingFocusClips focus, RecordingMediaFile? input = null) =>
        EnsureProjectVideoEditingAccessAsync(state, project, focus, input);
}
