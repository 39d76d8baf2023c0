/*
 * Opens project files chosen in the picker, by the import accelerator or through activation of the
 * app, and also handles confirming an annotation's privacy review and the per-step screenshot
 * background editor. Activated files wait in the _activatedProjectFiles queue, which can pause and
 * is drained after each attempt. OpenSelectedProjectAsync is the shared open path. It re-checks
 * the CanOpenSelectedProject gate around every await, captures an open source, resolves pending
 * document text, opens through the library and shows the project, and its result tells callers
 * whether the queue should pause. Background editing keeps a current preview, a queued preview and
 * the _stepPreviewVersion counter in fields that the preview, render, end and apply methods all
 * read and update.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Graphics.Canvas;
using Microsoft.Windows.AppLifecycle;
using Microsoft.Windows.ApplicationModel.Resources;
using Microsoft.Windows.Storage.Pickers;
using ValteVik.Contracts;
using ValteVik.Windows.Export;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Project;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Update;
using ValteVik.Windows.VideoCompositing;
using Windows.ApplicationModel.DataTransfer;
using Windows.ApplicationModel.Resources.Core;
using Windows.Foundation;
using Windows.Graphics.Capture;
using Windows.Graphics.Imaging;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Storage;
using Windows.Storage.Streams;
using FilePicker = Microsoft.Windows.Storage.Pickers.FileOpenPicker;

namespace ValteVik.Windows;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Confirms the privacy review of the selected annotation, saves the step, then moves focus to
    /// the next pending review; re-entry, other saves in progress, a disabled update button or a
    /// missing step or annotation selection end it early.
    /// </summary>
    private async void ConfirmAnnotationPrivacyReviewButton_Click(object sender, RoutedEventArgs e)
    {
        if (_confirmingPrivacyReview ||
            _annotationCanvasSaving ||
            _savingStepFraming ||
            !UpdateAnnotationButton.IsEnabled ||
            !TryGetSelectedProjectStep(out OpenedProject? project, out CaptureStep? step) ||
            AnnotationList.SelectedItem is not AnnotationEditorItem selectedEditorItem)
        {
            return;
        }

        // While the project has pending edits nothing is confirmed; the status shows the
        // PrivacyReviewSaveEdits text instead.
        if (HasPendingProjectEdits(project!))
        {
            StatusText.Text = LicenseText("PrivacyReviewSaveEdits");
            return;
        }

        Guid annotationId = selectedEditorItem.Annotation.Id;
        // Confirm handing back the same step instance means it produced no change, so no save is
        // started.
        CaptureStep confirmed = RedactionReview.Confirm(step!, annotationId);
        if (ReferenceEquals(step, confirmed))
        {
            return;
        }

        try
        {
            // The flag is raised before the await, so a second click and CanOpenSelectedProject
            // both see the confirmation in progress until the finally block clears it.
            _confirmingPrivacyReview = true;
            ConfirmAnnotationPrivacyReviewButton.IsEnabled = false;
            await SaveStepEditAsync(project!, confirmed, annotationId,
                LicenseText("PrivacyReviewConfirmed"), false);
        }
        catch (Exception)
        {
            if (!_windowClosed)
            {
                StatusText.Text = LicenseText("EditorFramingSaveFailed");
            }
            // On failure the method returns here, skipping the advance to the next review; the
            // finally block still clears the flag and refreshes the review presentation.
            return;
        }
        finally
        {
            _confirmingPrivacyReview = false;
            if (!_windowClosed)
            {
                // The selection is read again here because it may have changed while the save was
                // awaited.
                UpdatePrivacyReviewPresentation(
                    (AnnotationList.SelectedItem as AnnotationEditorItem)?.Annotation);
            }
        }

        // Focus moves on only when the window is open, the same project is still current, the same
        // step is still visible and the confirmed annotation is no longer pending in it;
        // FindPending then receives the manifest's steps and this step and annotation as the
        // target.
        if (!_windowClosed &&
            TryGetSelectedProjectStep(out OpenedProject? selectedProject, out CaptureStep? visible) &&
            TryGetCurrentProject(project!, out _) &&
            visible!.Id == step!.Id &&
            visible.Annotations.Any(mark => mark.Id == annotationId &&
                !RedactionReview.IsPending(mark)) &&
            RedactionReview.FindPending(
                selectedProject!.Manifest.Steps,
                new RedactionReviewTarget(step.Id, annotationId)) is {
                    } nextTarget)
        {
            FocusPrivacyReview(selectedProject!, nextTarget);
        }
    }

    /// <summary>
    /// Receives project files from app activation: it shows the window and offers the files to the
    /// queue together with a capture function. The queue is then drained without being awaited.
    /// </summary>
    internal void OpenActivatedProjectFiles(IEnumerable<ProjectFileActivation> files)
    {
        if (_windowClosed)
        {
            return;
        }
        ShowMainWindow();
        if (_activatedProjectFiles.Offer(files,
            path => CaptureActivatedFileAsync(path, _lifetimeCancellation.Token)))
        {
            // Raising the navigation revision stops a picker open that is in progress from
            // restoring its saved focus, because OpenProjectPickerAsync compares its snapshot of
            // this value before refocusing.
            _projectNavigationRevision++;
            _refreshLicenseDialog?.Invoke(_licenseManager.Current);
        }
        ApplyPausedProjectOpenPresentation();
        _ = DrainActivatedProjectFilesAsync();
    }
    /// <summary>
    /// Shows the resume and clear buttons and the paused message only while the queue is paused;
    /// once unpaused, the status is cleared only if it still holds the paused message, so any other
    /// message stays.
    /// </summary>
    private void ApplyPausedProjectOpenPresentation()
    {
        if (_windowClosed)
        {
            return;
        }
        bool paused = _activatedProjectFiles.IsPaused;
        ResumeProjectOpenButton.Visibility = ClearProjectOpenButton.Visibility = paused ?
            Visibility.Visible :
            Visibility.Collapsed;
        string pausedText = LicenseText("ProjectPackageOpenPaused");
        if (paused)
        {
            StatusText.Text = pausedText;
        }
        else if (StatusText.Text == pausedText)
        {
            StatusText.Text = string.Empty;
        }
    }
    private async void ResumeProjectOpenButton_Click(object sender, RoutedEventArgs e)
    {
        // Resuming comes before the presentation update, so the buttons hide when the queue
        // reports that it is no longer paused, and draining then runs.
        _activatedProjectFiles.Resume();
        ApplyPausedProjectOpenPresentation();
        await DrainActivatedProjectFilesAsync();
    }
    private void ClearProjectOpenButton_Click(object sender, RoutedEventArgs e)
    {
        // After Clear, IsPaused is read again and the buttons and status follow it.
        _activatedProjectFiles.Clear();
        ApplyPausedProjectOpenPresentation();
    }
    /// <summary>
    /// Single gate for opening a project: it is false while the window closes, the app exits or
    /// restarts, a picker, dialog, settings, tutorial or review view is open, an export or save
    /// runs, recording cannot start, or video is full screen. Passing processingSelection lets
    /// OpenSelectedProjectAsync pass its own _openingProjectFromPicker flag when it re-checks the
    /// gate.
    /// </summary>
    private bool CanOpenSelectedProject(bool processingSelection = false)
    {
        return !_windowClosed &&
               (processingSelection || !_openingProjectFromPicker) &&
               !_applicationExitInProgress &&
               !_closingMainWindow &&
               !_restartingForLanguage &&
               !_openingLibraryProject &&
               !_updatingLibraryProject &&
               !_deletingLibraryProjects &&
               !_projectPackagePickerOpen &&
               _localExportProgress == null &&
               !_tutorialExportInProgress &&
               !_tutorialPreviewOpen &&
               !_tutorialUpdateOpen &&
               !_documentReviewOpen &&
               !SettingsViewIsOpen &&
               !_captureSetupOpen &&
               !_screenshotPickerOpen &&
               _recordingState.CanStart &&
               !EditingRecordingStep &&
               !_savingStepFraming &&
               !_savingVideoEdit &&
               !_savingDocumentStep &&
               !_savingProjectStepText &&
               !_savingProjectTags &&
               !_annotationCanvasSaving &&
               !_confirmingPrivacyReview &&
               !_resolvingDocumentTextExit &&
               !_licenseDialogOpen &&
               !_applicationMenuDialogOpen &&
               !VideoExportOrImportActive &&
               CaptureViewAcceptsNavigation() &&
               !VideoIsFullScreen;
    }
    private async void OpenProjectButton_Click(object sender, RoutedEventArgs e)
    {
        await OpenProjectPickerAsync();
    }

    private async void ImportProjectAccelerator_Invoked(
        KeyboardAccelerator sender,
        KeyboardAcceleratorInvokedEventArgs args)
    {
        // During onboarding, or while opening is blocked, the accelerator is left unhandled, so
        // the key press continues routing.
        if (OnboardingPanel.Visibility == Visibility.Visible ||
            !CanOpenSelectedProject())
        {
            return;
        }
        args.Handled = true;
        await OpenProjectPickerAsync();
    }

    /// <summary>
    /// Runs the picker through OpenSelectedProjectAsync. The navigation revision and the focused
    /// control are saved first, so focus can be returned afterwards if nothing navigated in the
    /// meantime.
    /// </summary>
    private async Task OpenProjectPickerAsync()
    {
        if (!CanOpenSelectedProject())
        {
            return;
        }
        long navigation = _projectNavigationRevision;
        XamlRoot? root = RootLayout.XamlRoot;
        Control? currentFocus = root == null ? null :
            FocusManager.GetFocusedElement(root) as Control;
        ProjectOpenResult result = await OpenSelectedProjectAsync(async () =>
        {
            // The selector works through App.MainWindow rather than this; a null return counts as
            // no selection.
            if (App.MainWindow is not MainWindow window || window._windowClosed)
            {
                return null;
            }
            WindowId windowId = Win32Interop.GetWindowIdFromWindow(
                window.GetWindowHandle());
            // A picker left pending by startup activation is used as it is; only a freshly created
            // picker gets the filters, start location and commit text.
            FilePicker? startup = StartupActivation.TakePending(windowId);
            FilePicker picker = startup ?? new FilePicker(windowId);
            try
            {
                if (startup == null)
                {
                    picker.FileTypeFilter.Clear();
                    picker.SuggestedStartLocation = PickerLocationId.DocumentsLibrary;
                    picker.FileTypeFilter.Add(".valtevik");
                    picker.FileTypeFilter.Add(ProjectImporter.ProjectPackageFileType);
                    picker.CommitButtonText = window.LicenseText("OpenProject");
                }
                window._projectPackagePickerOpen = true;
                return (await picker.PickSingleFileAsync())?.Path;
            }
            catch (Exception exception) when (exception is not OutOfMemoryException)
            {
                // When a startup picker fails, it is offered back so it remains pending for this
                // window id.
                if (startup != null)
                {
                    StartupActivation.Offer(windowId, startup);
                }
                Trace.TraceWarning(
                    $"Could not open the project picker: {exception.Message}");
            }
            finally
            {
                // The flag has to drop before draining, because CanOpenSelectedProject is false
                // while _projectPackagePickerOpen is true.
                window._projectPackagePickerOpen = false;
                // The native sheet may have gone away without changing the
                // window, and the picked file may combine with one queued
                // while it was open. The queue decides safely.
                window.ApplyPausedProjectOpenPresentation();
                await window.DrainActivatedProjectFilesAsync();
            }
            return null;
        });
        // The paused controls are refreshed when this open paused the queue, or when the queue is
        // not paused so a stale paused message can clear; a pause that did not come from this open
        // is left untouched.
        if (result is ProjectOpenResult.PauseAndKeep or
                ProjectOpenResult.PauseWithOpenedProject ||
            !_activatedProjectFiles.IsPaused)
        {
            ApplyPausedProjectOpenPresentation();
        }
        await DrainActivatedProjectFilesAsync();
        // Focus returns to the saved control only if the revision is unchanged, opening is still
        // allowed and that control is still enabled and visible.
        if (navigation == _projectNavigationRevision &&
            CanOpenSelectedProject() &&
            currentFocus is { IsEnabled: true, Visibility: Visibility.Visible })
        {
            currentFocus.Focus(FocusState.Programmatic);
        }
    }

    /// <summary>
    /// Captures an activated file's open source on the thread pool and turns any failure,
    /// cancellation included, into an ExceptionDispatchInfo instead of throwing; that object keeps
    /// the original stack if it is rethrown later.
    /// </summary>
    private static async Task<(ProjectFileOpenSource? Source,
            ExceptionDispatchInfo? Failure)> CaptureActivatedFileAsync(
        string path,
        CancellationToken token)
    {
        try
        {
            ProjectFileOpenSource source = await Task.Run(
                    () => ProjectFileOpenSource.CaptureAsync(path, token),
                    token)
                .ConfigureAwait(false);
            return (source, null);
        }
        catch (Exception exception)
        {
            return (null, ExceptionDispatchInfo.Capture(exception));
        }
    }
    /// <summary>
    /// Shared open path. The select function returns null for no selection, and queued is set when
    /// the source was already captured by the queue. PauseAndKeep means opening was blocked,
    /// PauseWithOpenedProject means the project opened but could not be shown, Opened means
    /// success, and Handled covers everything else.
    /// </summary>
    private async Task<ProjectOpenResult> OpenSelectedProjectAsync(
        Func<Task<string?>> select,
        QueuedProjectFile? queued = null)
    {
        if (!CanOpenSelectedProject())
        {
            return ProjectOpenResult.PauseAndKeep;
        }

        // While this flag is set, any other caller of CanOpenSelectedProject without
        // processingSelection is refused.
        _openingProjectFromPicker = true;
        OpenProjectButton.IsEnabled = false;
        bool archive = false;
        string previousStatus = StatusText.Text;
        try
        {
            string? path = await select();
            if (path is null || _windowClosed)
            {
                return ProjectOpenResult.Handled;
            }

            // A picked path that matches a file still waiting in the queue is looked up by full
            // path; that entry is removed once the picked file has been captured.
            QueuedProjectFile? previousSelection = queued == null ?
                _activatedProjectFiles.FindPending(Path.GetFullPath(path)) :
                null;
            // This flag chooses between the package and manifest wording in the failure messages
            // below.
            archive =
                ProjectImporter.IsProjectPackagePath(path);
            CancellationToken token = _lifetimeCancellation.Token;
            StatusText.Text = LicenseText("LibraryValidatingProject");
            // A queued file reuses the source captured at activation; a picked file is captured
            // now, off the UI thread, under the lifetime token.
            ProjectFileOpenSource source = queued != null ?
                await queued.GetSourceAsync() :
                await Task.Run(() =>
                        ProjectFileOpenSource.CaptureAsync(path, token),
                    token);
            if (_windowClosed)
            {
                return ProjectOpenResult.Handled;
            }
            // A newer activation may supersede a queued entry during any await, so this check is
            // repeated after each one.
            if (queued != null && _activatedProjectFiles.IsSuperseded(queued))
            {
                return ProjectOpenResult.Handled;
            }
            if (queued == null)
            {
                _activatedProjectFiles.RemovePending(previousSelection);
            }

            // A chooser can legitimately wait for a close/open decision over
            // a dirty document. Leaving the validation status behind once a
            // canceled chooser completes looks like a failed import the user
            // never initiated, so a successful file must restore the prior
            // status before it is allowed to pause the queue.
            if (_windowClosed || !CanOpenSelectedProject(true) ||
                !await ResolveDocumentTextExitAsync(true) ||
                !CanOpenSelectedProject(true))
            {
                // When blocked, only a picked file is handed to the queue with DeferFirst; a
                // queued file is already held by the queue.
                if (!_windowClosed)
                {
                    if (queued == null)
                    {
                        _activatedProjectFiles.DeferFirst(source, true);
                    }
                    if (StatusText.Text == LicenseText("LibraryValidatingProject"))
                    {
                        StatusText.Text = previousStatus;
                    }
                }
                return ProjectOpenResult.PauseAndKeep;
            }
            if (queued != null && _activatedProjectFiles.IsSuperseded(queued))
            {
                return ProjectOpenResult.Handled;
            }
            // The project is opened from the validated source rather than from the path again.
            OpenedProject project =
                await _projectLibrary.OpenConfirmedFileAsync(source, token);
            if (!_windowClosed)
            {
                // The canPresent callback re-checks the gate at the moment of showing. If it
                // refuses, the opened project is captured as a new source, queued duplicates of
                // the original source are removed and the opened source is deferred in their
                // place.
                bool shown = await ShowProjectAsync(project,
                    canPresent: () => CanOpenSelectedProject(true));
                if (!shown)
                {
                    ProjectFileOpenSource opened =
                        await ProjectFileOpenSource.CaptureOpenedProjectAsync(
                            project, token);
                    await _activatedProjectFiles
                        .RemovePendingDuplicateAsync(source);
                    if (!_windowClosed)
                    {
                        _activatedProjectFiles.DeferFirst(opened, true);
                    }
                    return ProjectOpenResult.PauseWithOpenedProject;
                }
                if (!_windowClosed)
                {
                    // After a successful pick, a queued duplicate of the same source is dropped;
                    // queued opens leave their entries to the queue.
                    if (queued == null)
                    {
                        await _activatedProjectFiles
                            .RemovePendingDuplicateAsync(source);
                    }
                    return ProjectOpenResult.Opened;
                }
            }
        }
        catch (OperationCanceledException)
            when (_lifetimeCancellation.IsCancellationRequested)
        {
        }
        catch (ProjectPackageSourceChangedException)
        {
            // The source changed after validation, so the message uses the package or manifest
            // wording depending on archive.
            if (!_windowClosed)
            {
                StatusText.Text = LicenseText(archive ?
                    "ProjectPackageImportSourceChanged" :
                    "ProjectManifestOpenSourceChanged");
            }
        }
        catch (ProjectPackageChecksumException exception)
        {
            if (!_windowClosed)
            {
                StatusText.Text =
                    LicenseText("ProjectPackageImportCorrupt", exception.EntryName);
            }
        }
        catch (Exception exception)
        {
            if (!_windowClosed)
            {
                // Legacy upgrade failures get a fixed message; a package failure appends the
                // exception message on a new line; other failures format the message into the
                // picked-project text.
                StatusText.Text = exception is LegacyProjectUpgradeException ?
                    LicenseText("LibraryLegacyUpgradeFailed") :
                    archive ?
                        LicenseText("ProjectPackageImportFailed") + "\n" +
                        exception.Message :
                        LicenseText("LibraryPickedProjectOpenFailed",
                            exception.Message);
            }
        }
        finally
        {
            // The finally block runs for the early returns inside try as well, so the flag and the
            // button are always restored.
            _openingProjectFromPicker = false;
            if (!_windowClosed)
            {
                OpenProjectButton.IsEnabled = true;
            }
        }
        // Errors and lifetime cancellation end up here and report Handled rather than a pause.
        return ProjectOpenResult.Handled;
    }

    private bool CanEditProjectScreenshotStyle()
    {
        // Background and style editing depend on the current export entitlement, not on a separate
        // license flag.
        return ExportEntitlementPolicy.AllowsScreenshotProFeatures(
            CurrentExportEntitlement());
    }

    private void RefreshProjectScreenshotBackground()
    {
        // The toggle is enabled only for one selected step with a screenshot in an open project,
        // outside video and batch mode; when it is unavailable or not entitled it is unchecked.
        ProjectStepItem? row = PrimaryProjectStepRow();
        OpenedProject? project = _openedProject;
        bool available = !ShowingProjectVideo && !UsingProjectStepBatchActions &&
            row?.ScreenshotPath != null && project != null;
        ProjectScreenshotBackgroundButton.IsEnabled = available;
        if (!available || !CanEditProjectScreenshotStyle())
        {
            ProjectScreenshotBackgroundButton.IsChecked = false;
        }
        bool visible = ProjectScreenshotBackgroundButton.IsChecked == true &&
            row != null && project != null;
        ProjectScreenshotBackgroundPanel.Visibility = visible ?
            Visibility.Visible : Visibility.Collapsed;
        UpdateProjectDocumentInspector();
        if (!visible || row == null || project == null)
        {
            // Hiding the panel ends any preview with a restore and empties the panel, so it is
            // rebuilt when shown again.
            EndProjectBackgroundPreview(restore: true);
            if (_shownProjectBackground != null)
            {
                _shownProjectBackground = null;
                ProjectScreenshotBackgroundPanel.Children.Clear();
            }
            return;
        }
        // A preview that belongs to another project instance or step is dropped without a restore,
        // since the selection has already moved.
        if (_projectBackgroundPreview is { } pending &&
            (!ReferenceEquals(pending.Project, project) || pending.StepId != row.Id))
        {
            EndProjectBackgroundPreview(false);
        }
        ScreenshotReplyStyle style = project.ScreenshotStyle(row.Id);
        var request = (project.Manifest.Id, project.ProjectDirectory, row.Id, style);
        // Tuple equality compares each element, so the panel is rebuilt only when the project,
        // directory, step or style differs; the same step with an edited style rebuilds it.
        if (_shownProjectBackground == request)
        {
            return;
        }
        _shownProjectBackground = request;
        // Each callback captures this project, row id and style as its baseline: apply commits an
        // edit, import picks a wallpaper, preview queues a live render, and the last one ends the
        // preview with a restore.
        ScreenshotBackgroundControls.Populate(ProjectScreenshotBackgroundPanel,
            style, key => LicenseText(key),
            updated => ApplyProjectScreenshotStyleAsync(project,
                new ProjectStyleEdit(row.Id, style, updated)),
            () => ImportProjectScreenshotBackgroundAsync(project, row.Id, style),
            updated => QueueProjectBackgroundPreview(project, row.Id, updated),
            () => EndProjectBackgroundPreview(restore: true));
    }

    private void QueueProjectBackgroundPreview(OpenedProject baseline, Guid stepId,
        ScreenshotReplyStyle style)
    {
        // Live previews are ignored once the toggle is off, a document step is saving, the
        // selection has left the step or the baseline project is no longer current.
        if (_windowClosed ||
            !ProjectScreenshotBackgroundButton.IsChecked.GetValueOrDefault() ||
            _savingDocumentStep ||
            PrimaryProjectStepRow()?.Id != stepId ||
            !TryGetCurrentProject(baseline, out OpenedProject? project))
        {
            return;
        }
        if (!CanEditProjectScreenshotStyle())
        {
            // Losing the entitlement mid-edit does not preview; the refresh unchecks the toggle
            // and hides the panel.
            RefreshProjectScreenshotBackground();
            return;
        }
        // The version is reused while the current preview still owns the latest value for this
        // project and step, otherwise it is raised. Example: with the counter at 7 the first
        // preview takes 8, and later adjustments keep 8 until something else raises the counter.
        int version = _projectBackgroundPreview is { } current &&
            current.Version == _stepPreviewVersion &&
            ReferenceEquals(current.Project, project) &&
            current.StepId == stepId ? current.Version : ++_stepPreviewVersion;
        _projectBackgroundPreview = new(project, stepId, style, version);
        // Only the newest style is queued; a style set while a render is running replaces any
        // older queued one.
        _queuedProjectBackgroundPreview = _projectBackgroundPreview;
        CancelAnnotationCanvasDrag();
        // Annotation dragging is cancelled and hit testing is switched off while the preview image
        // is shown; EndProjectBackgroundPreview switches it back on.
        AnnotationCanvas.IsHitTestVisible = false;
        RefreshProjectAnnotationTools();
        if (!_renderingProjectBackgroundPreview)
        {
            _ = RenderQueuedProjectBackgroundAsync();
        }
    }

    /// <summary>
    /// A single loop renders the queued previews; the flag keeps a second loop from starting. Each
    /// pass clears the queue before awaiting, so a style queued during a render is picked up on the
    /// next pass.
    /// </summary>
    private async Task RenderQueuedProjectBackgroundAsync()
    {
        _renderingProjectBackgroundPreview = true;
        try
        {
            while (_queuedProjectBackgroundPreview is { } preview)
            {
                _queuedProjectBackgroundPreview = null;
                await RefreshSelectedStepPreviewAsync(
                    preview.StepId, preview.Version, preview.Style);
            }
        }
        finally
        {
            _renderingProjectBackgroundPreview = false;
        }
    }

    /// <summary>
    /// Clears both preview fields and returns whether a preview was active. Only a preview that
    /// still owns the latest version raises the counter, invalidates canvas geometry and, when
    /// restoring on the same step, re-renders with no override style; a newer version is left
    /// alone.
    /// </summary>
    private bool EndProjectBackgroundPreview(bool restore)
    {
        ProjectBackgroundPreview? preview = _projectBackgroundPreview;
        _projectBackgroundPreview = null;
        _queuedProjectBackgroundPreview = null;
        if (preview == null)
        {
            return false;
        }
        AnnotationCanvas.IsHitTestVisible = !UsingProjectStepBatchActions;
        if (preview.Version == _stepPreviewVersion)
        {
            _stepPreviewVersion++;
            InvalidateProjectCanvasGeometry();
            if (restore && PrimaryProjectStepRow()?.Id == preview.StepId)
            {
                _ = RefreshSelectedStepPreviewAsync(preview.StepId,
                    _stepPreviewVersion, null);
            }
        }
        RefreshProjectAnnotationTools();
        return true;
    }

    private async void ProjectScreenshotBackgroundButton_Click(
        object sender,
        RoutedEventArgs e)
    {
        // Each click takes a new request number; after each await the request, project and step
        // are checked, so an older click that finishes late does nothing.
        int request = ++_projectBackgroundRequestVersion;
        if (ProjectScreenshotBackgroundButton.IsChecked == true)
        {
            OpenedProject? requestedProject = _openedProject;
            Guid? requestedStepId = PrimaryProjectStepRow()?.Id;
            CancellationToken token = _lifetimeCancellation.Token;
            try
            {
                await _licenseManager.InitializeAsync(token);
                if (!ProjectBackgroundRequestRemainsCurrent(request, requestedProject, requestedStepId))
                {
                    return;
                }
                bool allowed = await RequireProjectBackgroundAccessAsync();
                if (!ProjectBackgroundRequestRemainsCurrent(request, requestedProject, requestedStepId))
                {
                    return;
                }
                // Unchecking skips this block and only refreshes, which hides the panel and ends
                // the preview.
                ProjectScreenshotBackgroundButton.IsChecked = allowed;
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                return;
            }
        }
        if (!_windowClosed)
        {
            RefreshProjectScreenshotBackground();
        }
    }

    /// <summary>
    /// Returns true at once when entitled. Otherwise it unchecks and refreshes first, shows the
    /// license center unless a license dialog is already open, then checks the entitlement again.
    /// </summary>
    private async Task<bool> RequireProjectBackgroundAccessAsync()
    {
        if (CanEditProjectScreenshotStyle())
        {
            return true;
        }
        ProjectScreenshotBackgroundButton.IsChecked = false;
        RefreshProjectScreenshotBackground();
        if (!_windowClosed && !_licenseDialogOpen)
        {
            await ShowLicenseCenterAsync(LicenseText("ScreenshotProFeature",
                LicenseText("ScreenshotBackground")));
        }
        return !_windowClosed && CanEditProjectScreenshotStyle();
    }

    private async Task ImportProjectScreenshotBackgroundAsync(
        OpenedProject project,
        Guid stepId,
        ScreenshotReplyStyle expected)
    {
        // The _choosingProjectBackground flag stops a second wallpaper picker from starting while
        // one is open.
        if (_choosingProjectBackground || !CanEditProjectSteps())
        {
            return;
        }
        _choosingProjectBackground = true;
        try
        {
            if (!await RequireProjectBackgroundAccessAsync())
            {
                return;
            }
            byte[]? candidate = await ScreenshotBackgroundControls.PickBackgroundAsync(
                this, _lifetimeCancellation.Token);
            if (candidate != null)
            {
                // The picked bytes go to the apply method as the wallpaper argument; the target
                // style is built from expected through WithBackground with two nulls and a new
                // Guid.
                var target = expected.WithBackground(null, null, Guid.NewGuid());
                await ApplyProjectScreenshotStyleAsync(project,
                    new ProjectStyleEdit(stepId, expected, target), candidate);
            }
        }
        catch (OperationCanceledException)
            when (_lifetimeCancellation.IsCancellationRequested)
        {
        }
        catch (Exception exception) when (exception is IOException or
            InvalidDataException or UnauthorizedAccessException or
            ArgumentException or COMException)
        {
            // Only the listed I/O, data, access, argument and COM failures set the failure status;
            // other exceptions are not caught here.
            if (!_windowClosed)
            {
                StatusText.Text = LicenseText("ScreenshotBackgroundImportFailed");
            }
        }
        finally
        {
            _choosingProjectBackground = false;
        }
    }

    private async Task ApplyProjectScreenshotStyleAsync(OpenedProject baseline,
        ProjectStyleEdit style, ReadOnlyMemory<byte> wallpaper = default)
    {
        // When the edit can no longer apply (editing not allowed, batch or video shown, selection
        // moved, or baseline not current), the preview ends with a restore and nothing is saved.
        if (!CanEditProjectSteps() || UsingProjectStepBatchActions ||
            ShowingProjectVideo || PrimaryProjectStepRow()?.Id != style.StepId ||
            !TryGetCurrentProject(baseline, out OpenedProject? project))
        {
            EndProjectBackgroundPreview(restore: true);
            return;
        }
        // An edit whose target equals its expected style saves nothing and only ends the preview.
        if (style.Expected == style.Target)
        {
            EndProjectBackgroundPreview(restore: true);
            return;
        }
        if (await SaveProjectScreenshotStyleAsync(project, style, wallpaper))
        {
            // After a successful save, the history entry holds the reversed edit.
            RecordProjectEdit(new ProjectHistoryEntry(null, style.Reverse()));
            return;
        }
        // A failed persist falls back to the last durable style; a project that
        // changed while the save was pending keeps the state its edit earned.
        if (_windowClosed || !TryGetCurrentProject(baseline, out OpenedProject? current))
        {
            return;
        }
        // Clearing the cached tuple forces the panel to be rebuilt even if the tuple is unchanged,
        // and the preview is then re-rendered under a new version with no override style.
        _shownProjectBackground = null;
        RefreshProjectScreenshotBackground();
        if (PrimaryProjectStepRow()?.Id == style.StepId)
        {
            _ = RefreshSelectedStepPreviewAsync(style.StepId,
                ++_stepPreviewVersion, null);
        }
    }
}
