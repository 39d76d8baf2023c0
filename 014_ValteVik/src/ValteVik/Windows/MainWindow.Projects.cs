/*
 * Opens a project, either from a path or from an already opened project, and shows it in the
 * editor, optionally with a preview of its browser tutorial. The path overload reads the project
 * through the project library and hands it to the project overload. That overload calls
 * OpenProjectInEditorAsync, which sets up licensing, settles pending edits and opens the recording
 * before calling DisplayOpenedProject. DisplayOpenedProject resets the editor state and picks a
 * workspace. After every await, _windowClosed and the optional canPresent callback are checked
 * again, so a stale open stops without touching the UI.
 */
using System.Text.Json;
using ValteVik.Windows.Services;
using System.Numerics;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Hosting;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using ValteVik.Intelligence;
using ValteVik.Windows.Export;
using ValteVik.Contracts;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Storage;
using ValteVik.Windows.Project;
using System;
using System.IO;
using System.Threading.Tasks;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    private async Task<bool> ShowProjectAsync(
        string path,
        ProjectEditorWorkspace? workspace = null)
    {
        var project = await _projectLibrary.OpenPathAsync(path, _lifetimeCancellation.Token);
        // The window can close while the project is being read, and then nothing more should reach
        // the UI.
        if (_windowClosed) return false;
        return await ShowProjectAsync(project, workspace);
    }

    private async Task<bool> ShowProjectAsync(
        ValteVik.Windows.Project.OpenedProject project,
        ProjectEditorWorkspace? workspace = null,
        Func<bool>? canPresent = null)
    {
        if (!await OpenProjectInEditorAsync(project, workspace, canPresent))
            return false;
        // The tutorial preview is only prepared here, with play and refresh both off, and only
        // while the project video is showing.
        if (ShowingProjectVideo && HasBrowserTutorial(project))
            await ShowBrowserTutorialPreviewAsync(
                project,
                play: false,
                refresh: false);
        return true;
    }

    private async Task<bool> OpenProjectInEditorAsync(
        ValteVik.Windows.Project.OpenedProject project,
        ProjectEditorWorkspace? workspace = null,
        Func<bool>? canPresent = null)
    {
        // Licensing is set up only for projects that have a recording; cancellation caused by the
        // app closing gives false, and any other exception propagates.
        if (project.RecordingPath is not null)
        {
            try { await _licenseManager.InitializeAsync(_lifetimeCancellation.Token); }
            catch (OperationCanceledException)
                when (_lifetimeCancellation.IsCancellationRequested)
            {
                return false;
            }
        }
        // Unsaved edits must be settled before switching projects; if TryGetCurrentProject then
        // returns a project, that project replaces the argument so the display reflects the state
        // after the exit prompt.
        if (HasProjectEditsForNavigation(includeTags: true))
        {
            if (!await ResolveDocumentTextExitAsync(includeTags: true)
                || _windowClosed)
                return false;
            if (TryGetCurrentProject(project, out var preservedProject))
                project = preservedProject;
        }
        if (_windowClosed || canPresent?.Invoke() == false) return false;
        EditorRecordingPlayback? recording = null;
        try
        {
            try
            {
                // The recording is opened with its receipt so that playback can check it;
                // cancellation falls through to the outer catch.
                if (project.RecordingPath is { } path)
                    recording = await EditorRecordingPlayback.OpenAsync(
                        path,
                        project.RecordingReceipt,
                        _lifetimeCancellation.Token);
            }
            catch (Exception error) when (
                error is IOException
                    or NotSupportedException
                || IsOptionalPlaybackError(error))
            {
                if (_windowClosed || canPresent?.Invoke() == false) return false;
                // When playback cannot open, a project with no steps has nothing left to show;
                // otherwise it continues as a guide with its recording path and verified duration
                // cleared.
                if (project.Manifest.Steps.Count == 0)
                {
                    StatusText.Text = LicenseText("VideoMediaSourceChanged");
                    return false;
                }
                project = project with
                {
                    RecordingPath = null,
                    VerifiedRecordingDuration = null
                };
            }
            if (_windowClosed || canPresent?.Invoke() == false) return false;
            // DisplayOpenedProject takes ownership of the playback; nulling it stops the finally
            // block from disposing it, so disposal happens only on early returns or failures.
            DisplayOpenedProject(project, workspace, recording);
            recording = null;
            return true;
        }
        catch (OperationCanceledException) when (
            _lifetimeCancellation.IsCancellationRequested)
        {
            return false;
        }
        finally
        {
            recording?.Dispose();
        }
    }

    private void DisplayOpenedProject(
        ValteVik.Windows.Project.OpenedProject project,
        ProjectEditorWorkspace? workspace,
        EditorRecordingPlayback? recording)
    {
        var firstProject = _openedProject is null;
        // Both flags are computed before any state is reset, because DisplayProject replaces the
        // current project.
        var projectChanged = !TryGetCurrentProject(project, out _);
        CancelRecordingStepEdit();
        // Bumping the revision lets work that stored an earlier value, such as a capture stop,
        // detect that the user navigated away meanwhile.
        _projectNavigationRevision++;
        CancelDocumentOptimization();
        if (workspace.HasValue
            && project.Manifest.Mode == CaptureMode.BrowserTutorial)
        {
            ProjectPlayer.MediaPlayer?.Pause();
            DetachPlaybackSession();
            ResetRecordingPreview();
        }
        ClearProjectStepDrag();
        ResetProjectEditHistory();
        FinishProjectStepEditing();
        _showSkippedProjectSteps = false;
        var hasRecording = project.RecordingPath is not null;
        // The stored workspace preference is read only for projects with a recording and when the
        // caller named no workspace; Resolve then chooses between the mode, the requested
        // workspace and the stored one.
        var storedWorkspace = hasRecording && !workspace.HasValue
            ? _projectWorkspacePreference.Load(project.Manifest.Id)
            : null;
        _projectWorkspace = ProjectWorkspacePreference.Resolve(
            project.Manifest.Mode, hasRecording, workspace, storedWorkspace);
        ResetVideoTimeline();
        DisplayProject(
            project,
            verifiedRecording: recording);
        if (projectChanged)
            PresentNewProjectWindow(firstProject);
        RemoveDeferredDesktopCapture(project);
        if (workspace.HasValue && hasRecording)
            RememberProjectWorkspace(project);
        // A recording with no trim state after DisplayProject gets the trim-failure message; an
        // unavailable recording then overrides any status.
        StatusText.Text = hasRecording && _videoTrimState is null
            ? LicenseText("VideoTrimLoadFailed")
            : string.Empty;
        if (project.HasUnavailableRecording)
            StatusText.Text = LicenseText("ProjectRecordingUnavailable");
    }
}
