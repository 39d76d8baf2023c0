/*
 * Starts and stops screen recording sessions from the main window and relays the recorder's live
 * callbacks to the status bar, the HUD and the live document. StartRecordingAsync checks the
 * environment, starts the recorder, and stores the session id, the navigation revision and any
 * tutorial being re-recorded. It then launches an observer that triggers an interrupted stop if
 * native capture ends on its own. The stop button, the HUD and that observer all go through
 * StopRecordingAsync, which shares one in-flight stop task per session. StopRecordingCoreAsync
 * finalizes the capture, presents it or defers a tutorial revision, and starts background
 * enrichment. Recorder callbacks are marshalled through DispatcherQueue and dropped unless their
 * session id matches _activeSessionID, while _recordingState phases gate each transition.
 */
using System.Diagnostics;
using System.Numerics;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using ValteVik.Intelligence;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Hosting;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using ValteVik.Windows.Services;
using WinRT.Interop;
using Windows.Storage.Pickers;
using ValteVik.Contracts;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Storage;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Project;
using ValteVik.Windows.Update;
using System;
using System.IO;
using System.Threading.Tasks;

namespace ValteVik.Windows;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Callbacks can arrive off the UI thread, so they are queued onto it. A hint is shown only if
    /// its session is still active, pausing is still allowed and the recorder reports the hint as
    /// current, which drops hints that arrive late.
    /// </summary>
    private void HandleRecordingKeyHint(Guid sessionID, RecordingKeyHint hint)
    {
        DispatcherQueue.TryEnqueue(() =>
        {
            if (!_windowClosed
                && _activeSessionID == sessionID
                && _recordingState.CanPause
                && _recorder.IsKeyHintCurrent(hint))
            {
                _recordingHud?.ShowKeyHint(hint);
            }
        });
    }

    private void HandleRecordingStepsChanged(RecordingStepUpdate update)
    {
        DispatcherQueue.TryEnqueue(() =>
        {
            // Updates from another session, or arriving after stopping is no longer possible, are
            // ignored. The status text changes only when the session can pause, but the HUD, the
            // draft and the live document always get the update.
            if (_windowClosed || _activeSessionID != update.SessionID || !_recordingState.CanStop) return;
            if (_recordingState.CanPause)
                StatusText.Text = update.LastStepTitle is { } title
                    ? LicenseText("CaptureStepStatus", update.CapturedCount, title)
                    : LicenseText("CaptureActiveState");
            _recordingHud?.UpdateStepCount(update.CapturedCount, update.CanUndo);
            _currentRecordingSteps = update;
            _liveDocument?.ApplyDraft(update);
            RefreshNotificationIcon();
        });
    }

    private async Task<string?> StartRecordingAsync(
        RecordingRequest request,
        ValteVik.Windows.Project.OpenedProject? tutorialOriginal)
    {
        // The revision is taken before any await and stored when the start succeeds, so that the
        // stop can tell whether the user opened another project during capture.
        var navigation = _projectNavigationRevision;
        try
        {
            // The state moves from checking to starting to recording; the capture and open entries
            // stay disabled meanwhile to block a second start.
            _recordingState.BeginEnvironmentCheck();
            RefreshNotificationIcon();
            SetCaptureEntryEnabled(false);
            OpenProjectButton.IsEnabled = false;
            OpenRecordingButton.IsEnabled = false;
            StatusText.Text = LicenseText("CaptureChecking");
            var projectRoot = _preferences.ProjectLocation
                .PrepareCaptureFolder(WindowsVideoRecorder.DefaultStorageRoot);
            // Exclusion is attempted until it succeeds once, and then the cached true is kept.
            if (!_mainWindowExcludedFromCapture)
                _mainWindowExcludedFromCapture =
                    WindowCaptureProtection.TryExcludeFromCapture(_windowHandle);
            _screenshotPreview?.SetRecordingCaptureExclusion(true);
            var environment = RecordingEnvironmentProbe.Check(
                request,
                projectRoot,
                _mainWindowExcludedFromCapture);
            // Blockers become an exception so that the shared catch below localizes them along
            // with the other start failures.
            if (!environment.CanRecord)
                throw new RecordingEnvironmentException(environment);
            _recordingState.BeginStarting();
            StatusText.Text = LicenseText("CaptureStarting");
            var recording = await _recorder.StartAsync(
                new CaptureStepText(ReadLocalizedTemplate),
                request,
                _windowHandle,
                _lifetimeCancellation.Token,
                ReadRecordingCloudPlanningOptions(),
                projectRoot,
                IsActiveCaptureControlKey);
            _recordingState.MarkRecording();
            _activeSessionID = recording.SessionID;
            _captureStartNavigation = navigation;
            _tutorialRerecordOriginal = tutorialOriginal;
            _recordingProjectDirectory = recording.ProjectDirectory;
            _currentRecordingSteps = _recorder.ReadDraft(recording.SessionID);
            RefreshNotificationIcon();
            _incidentTracker.Update(LaunchPhase.Capturing, _activeSessionID);
            var estimated = FormatBytes(recording.Storage.EstimatedVideoBytes);
            var statusWarning = LocalizeRecordingIssues(environment.Warnings);
            // Each note is appended after a space and trimmed, so an empty warning gains no
            // leading space; for example, "" plus the focus hint becomes just the hint.
            if (recording.ReducedSize is { } reduced)
                statusWarning = ($"{statusWarning} " +
                    LicenseText(
                        "CaptureReducedVideoSize",
                        reduced.Width,
                        reduced.Height)).Trim();
            if (request.Kind == RecordingSourceKind.Window
                && !WindowCaptureProtection.IsForegroundWindow(request.WindowHandle))
                statusWarning = ($"{statusWarning} " +
                    LicenseText("CaptureFocusWindowHint")).Trim();
            // With no warnings, the project directory takes the warning's place in the status
            // text.
            var warning = statusWarning.Length == 0
                ? recording.ProjectDirectory : statusWarning;
            StatusText.Text = LicenseText(
                "CaptureRecordingEstimate",
                estimated,
                warning);
            ApplyCapturePausePresentation(false);
            PauseButton.IsEnabled = true;
            StopButton.IsEnabled = true;
            // A HUD failure does not end the recording: the message is appended to the status and
            // the main window is restored so capture can still be controlled.
            try { ShowRecordingHud(statusWarning, request); }
            catch (Exception ex)
            {
                StatusText.Text += " " + LicenseText("CaptureHudFailure", ex.Message);
                RestoreMainWindowAfterCapture();
            }
            // The observer is not awaited; a null return means the start succeeded, and a string
            // is the message to show.
            _ = ObserveDesktopRecordingEndAsync(recording);
            return null;
        }
        catch (Exception error)
        {
            if (_windowClosed) return null;
            // If the recorder may already be running, BeginStopping lets the code try to stop it;
            // a failure from that stop is swallowed so that the original error is the one
            // reported.
            if (_recordingState.BeginStopping())
            {
                try { await _recorder.StopAsync(); }
                catch { /* The capture failure is the user-facing error. */ }
            }
            _recordingState.Fail();
            _activeSessionID = null;
            RefreshNotificationIcon();
            _tutorialRerecordOriginal = null;
            _incidentTracker.Update(LaunchPhase.Idle, null);
            _recordingHud?.CloseAfterRecording();
            _recordingHud = null;
            CloseLiveDocument();
            // Failures map to localized text, and a missing available-byte count shows as 0. The
            // camera arm that has an inner cause must come before the plain camera arm so that
            // permission denial can be told apart.
            var message = error switch
            {
                RecordingEnvironmentException unavailable =>
                    LocalizeRecordingIssues(unavailable.Report.Blockers),
                RecordingCaptureTargetChangedException =>
                    LicenseText("OnboardingIssue_invalidCaptureTarget"),
                ValteVik.Windows.Storage.CaptureFolderUnavailableException =>
                    LicenseText("CaptureProjectFolderUnavailable"),
                InsufficientRecordingStorageException storage => LicenseText(
                    "CaptureStorageInsufficient",
                    FormatBytes(storage.Decision.AvailableBytes ?? 0),
                    FormatBytes(storage.Decision.EstimatedVideoBytes),
                    FormatBytes(storage.Decision.RequiredBytes)),
                TimeoutException => LicenseText("CaptureStartTimedOut"),
                RecordingMicrophoneUnavailableException =>
                    LicenseText("CaptureMicrophoneUnavailable"),
                RecordingCameraStartException { InnerException: { } cameraCause } =>
                    CaptureMediaPrivacy.IsPermissionDenied(cameraCause)
                        ? LicenseText("CaptureCameraPermission")
                        : LicenseText("CaptureCameraUnavailable"),
                RecordingCameraStartException =>
                    LicenseText("CaptureCameraUnavailable"),
                _ => error.Message
            };
            if (!_windowClosed)
            {
                OpenProjectButton.IsEnabled = true;
                // Opening the recording is enabled only when the last video file still exists on
                // disk.
                OpenRecordingButton.IsEnabled = _lastVideoPath is not null && File.Exists(_lastVideoPath);
                PauseButton.IsEnabled = false;
                StopButton.IsEnabled = false;
            }
            return message;
        }
    }

    private void PauseButton_Click(object sender, RoutedEventArgs e) =>
        ToggleRecordingPause();

    private void ApplyCapturePausePresentation(bool paused)
    {
        PauseButton.Content = new FontIcon { Glyph = paused ? "\uE768" : "\uE769" };
        var label = LicenseText(paused ? "CaptureResumeAction" : "CapturePauseAction");
        ToolTipService.SetToolTip(PauseButton, label);
        AutomationProperties.SetName(PauseButton, label);
        // The HUD also receives the recorder's camera-interruption flag along with the pause
        // state.
        _recordingHud?.SetPaused(paused, _recorder.CameraInterrupted);
    }

    private async void StopButton_Click(object sender, RoutedEventArgs e) =>
        await StopRecordingAsync();

    /// <summary>
    /// Native completion here means capture ended without a user stop. If the same session is still
    /// active and stoppable, it is stopped as interrupted. Media errors are left for StopAsync to
    /// report, and any other exception ends this discarded task.
    /// </summary>
    private async Task ObserveDesktopRecordingEndAsync(RecordingStartResult recording)
    {
        try { await recording.NativeCompletion.WaitAsync(_lifetimeCancellation.Token); }
        catch (OperationCanceledException)
            when (_lifetimeCancellation.IsCancellationRequested)
        {
            // The app is closing.
            return;
        }
        catch (Exception error)
            when (RecordingFinalization.IsMediaError(error))
        {
            // StopAsync remains the user-facing completion point and reports
            // the normalized failure when it observes the same completion.
        }
        if (!_windowClosed
            && _activeSessionID == recording.SessionID
            && _recordingState.CanStop)
            await StopRecordingAsync(interrupted: true);
    }

    /// <summary>
    /// A running stop is reused when there is no active session, or when it is for the same
    /// session. For example, a button click and a HUD stop for session A share one task, while a
    /// stop for a newer session B starts its own.
    /// </summary>
    private Task<bool> StopRecordingAsync(bool interrupted = false)
    {
        var requestedSession = _activeSessionID;
        if (_stopRecordingTask is { IsCompleted: false }
            && (requestedSession is not { } session
                || session == _stoppingRecordingID))
            return _stopRecordingTask;
        _stoppingRecordingID = requestedSession;
        return _stopRecordingTask = StopRecordingCoreAsync(interrupted);
    }

    private async Task<bool> StopRecordingCoreAsync(bool interrupted)
    {
        // Returns false when the state is already stopping or has nothing to stop.
        if (!_recordingState.BeginStopping()) return false;
        var navigation = _captureStartNavigation;
        RefreshNotificationIcon();
        // The tutorial original is taken and cleared at once so that no later session reuses it.
        var tutorialOriginal = _tutorialRerecordOriginal;
        _tutorialRerecordOriginal = null;
        _incidentTracker.Update(LaunchPhase.Finalizing, _activeSessionID);
        RecordingStopResult? saved = null;
        // This starts as a completed null task, so enrichment always has a redaction task even if
        // stopping fails before redaction begins.
        var redactions = Task.FromResult<SessionManifest?>(null);
        SavedCaptureProject? rerecord = null;
        try
        {
            PauseButton.IsEnabled = false;
            StopButton.IsEnabled = false;
            StatusText.Text = LicenseText(
                interrupted ? "CaptureInterruptedFinishing" : "CaptureFinishingState");
            _recordingHud?.SetStopping(interrupted);
            _recordingHud?.SetCloudPlanningState(LiveCloudPlanningState.Unavailable);
            _liveDocument?.SetRestoreEnabled(false);
            _liveDocument?.SetCloudPlanningState(LiveCloudPlanningState.Unavailable);
            var result = await _recorder.StopAsync();
            saved = result;
            ClearRecordingCaptureExclusion();
            // Once the recorder has stopped, a closed window still counts as saved, but no further
            // UI work is done.
            if (_windowClosed) return true;
            redactions = BeginAutomaticRedaction(result);
            _activeSessionID = null;
            var status = result.HasPlayableVideo
                ? LicenseText("CaptureSaved", result.Duration.ToString(@"hh\:mm\:ss"), result.VideoPath)
                : LicenseText("CaptureGuideSavedVideoUnavailable");
            if (interrupted)
                status = LicenseText("CaptureInterruptedStatus", status);
            StatusText.Text = status;
            var manifest = result.FinalizedManifest;
            if (manifest is not null)
            {
                // The receipt points at the session.json file in the video's folder.
                var receipt = new SavedCaptureProject(
                    Path.Combine(Path.GetDirectoryName(result.VideoPath)!, "session.json"),
                    manifest,
                    result.RecordingFingerprint);
                // A re-recorded tutorial is held back until finalization completes. Other captures
                // are presented now unless the app is exiting, in the editor workspace only when
                // the preference asks for it.
                if (tutorialOriginal is not null)
                {
                    rerecord = receipt;
                }
                else if (!_applicationExitInProgress)
                {
                    var workspace = _preferences.OpensEditorAfterCapture
                        ? ProjectWorkspacePreference.AfterCapture(
                            manifest, result.HasPlayableVideo)
                        : (ProjectEditorWorkspace?)null;
                    await PresentSavedDesktopCaptureAsync(
                        receipt,
                        manifest.Name,
                        workspace,
                        navigation,
                        status);
                }
            }
            if (_windowClosed) return true;
            // The last video is remembered only while no project is open, even when settings hide
            // the library; an open project keeps its own recording here.
            if (_openedProject is null)
            {
                _lastVideoPath = result.HasPlayableVideo ? result.VideoPath : null;
                _lastVideoFingerprint = result.RecordingFingerprint;
            }
            // Partial problems are appended to the saved status, not put in its place.
            if (result.RecoveredAfterStopError) StatusText.Text += " " + LicenseText("CaptureVideoRecovered");
            if (result.KeystrokeTrackFailed) StatusText.Text += " " + LicenseText("CaptureKeysTrackSaveFailure");
            if (result.CursorTrackFailed) StatusText.Text += " " + LicenseText("CaptureCursorTrackSaveFailure");
            if (result.MicrophoneAudio == RecordingAudioStatus.Unavailable)
                StatusText.Text += " " + LicenseText("CaptureMicrophoneAudioMissing");
            else if (result.MicrophoneAudio == RecordingAudioStatus.Unverified)
                StatusText.Text += " " + LicenseText("CaptureMicrophoneAudioUnverified");
            if (result.CameraInterrupted)
                StatusText.Text += " " + LicenseText("CaptureCameraInterrupted");
            if (result.CameraRecoveryPath is { } recoveredCamera)
                StatusText.Text += " " + LicenseText("CaptureCameraRecovery", recoveredCamera);
            else if (result.CameraTrackMissing)
                StatusText.Text += " " + LicenseText("CaptureCameraTrackMissing");
        }
        catch (Exception error)
        {
            // A null result means the stop itself failed, so the state fails. Otherwise the
            // capture was saved and only presenting it failed, and the Stopping phase is completed
            // in finally.
            if (saved is null) _recordingState.Fail();
            if (!_windowClosed)
            {
                var message = saved is null
                    ? LicenseText("CaptureSaveFailure", error.Message)
                    : LicenseText("CaptureSavedPreviewFailure", error.Message);
                StatusText.Text = interrupted
                    ? LicenseText("CaptureInterruptedStatus", message)
                    : message;
            }
        }
        finally
        {
            // This runs on every path, including the early returns for a closed window; the UI is
            // restored only while the window is open.
            _activeSessionID = null;
            // Only a Stopping phase is completed; a failed stop keeps its failed phase.
            if (_recordingState.Phase == RecordingSessionPhase.Stopping)
                _recordingState.Complete();
            if (!_windowClosed)
            {
                RefreshNotificationIcon();
                _incidentTracker.Update(LaunchPhase.Idle, null);
                _recordingHud?.CloseAfterRecording();
                _recordingHud = null;
                CloseLiveDocument();
                RestoreMainWindowAfterCapture();
                SetCaptureEntryEnabled(true);
                OpenProjectButton.IsEnabled = true;
                OpenRecordingButton.IsEnabled = _lastVideoPath is not null && File.Exists(_lastVideoPath);
            }
        }
        if (_windowClosed) return saved is not null;
        // The status is captured here so that the tutorial revision can show it later.
        var rerecordStatus = rerecord is null ? null : StatusText.Text;
        _ = RefreshProjectLibraryAsync();
        if (!_windowClosed)
            if (saved?.AutomaticCaptionLanguage is { } captionLanguage
                && saved.RecordingFingerprint is { } recordingFingerprint)
            {
                _ = GenerateRecordingCaptionsAsync(
                    saved.VideoPath, captionLanguage, recordingFingerprint);
            }
        if (saved?.FinalizedManifest is { } finalized)
        {
            // Enrichment is tracked by manifest id. Only a re-record waits for it, so its revision
            // uses the enriched media, while other captures finish it in the background.
            var finalization = TrackFinalizedProjectMediaAsync(
                finalized.Id,
                EnrichFinalizedCaptureAsync(saved, redactions));
            if (rerecord is not null)
                await finalization;
        }
        if (!_windowClosed
            && tutorialOriginal is not null
            && rerecord is not null)
        {
            var pending = new PendingTutorialRevision(rerecord, null);
            // If no navigation happened since the start, the re-record completes now; otherwise it
            // is deferred.
            if (navigation == _projectNavigationRevision)
                await CompleteTutorialRerecordAsync(
                    tutorialOriginal, pending, rerecordStatus, false, false);
            else DeferTutorialRerecord(tutorialOriginal, pending);
        }
        return saved is not null;
    }

    /// <summary>
    /// Any previous HUD is closed, and the new one has its events wired and is seeded with the
    /// current step count and cloud planning state before being shown without activation.
    /// </summary>
    private void ShowRecordingHud(string warning, RecordingRequest request)
    {
        _recordingHud?.CloseAfterRecording();
        var hud = new RecordingHudWindow(LicenseText, warning, request);
        hud.PauseResumeRequested += ToggleRecordingPause;
        hud.UndoRequested += UndoLastCapturedStep;
        hud.LiveDocumentRequested += OpenLiveDocument;
        hud.StopRequested += () => _ = StopRecordingAsync();
        try
        {
            if (_currentRecordingSteps is { } steps)
            {
                hud.UpdateStepCount(steps.CapturedCount, steps.CanUndo);
                hud.SetCloudPlanningState(
                    _recorder.ReadCloudPlanningState(steps.SessionID));
            }
            hud.AppWindow.Show(activateWindow: false);
            // The HUD is stored only after it shows. On failure it is closed and the exception is
            // rethrown for StartRecordingAsync to report.
            _recordingHud = hud;
        }
        catch
        {
            hud.CloseAfterRecording();
            throw;
        }
    }

    private async void OpenRecordingButton_Click(object sender, RoutedEventArgs e)
    {
        // A missing file disables the button so the user cannot retry a path that is gone.
        string? path = _lastVideoPath;
        if (path is null || !File.Exists(path))
        {
            OpenRecordingButton.IsEnabled = false;
            StatusText.Text = LicenseText("CaptureRecordingFileMissing");
            return;
        }
        // The fingerprint and the navigation revision are captured before the awaits so the checks
        // after them can detect a stale click.
        var previousCapture = _lastVideoFingerprint;
        var navigation = _projectNavigationRevision;
        try
        {
            var cancellation = _lifetimeCancellation.Token;
            // A path matching the open project's recording, compared case-insensitively, is read
            // through the editor recording. Otherwise it is checked against the last fingerprint,
            // and with no fingerprint the stream is null and no check is made.
            var sourceRecording = _openedProject is { } projectRecording
                && string.Equals(projectRecording.RecordingPath, path, StringComparison.OrdinalIgnoreCase)
                ? ReadEditorRecording(projectRecording, cancellation)
                : null;
            // The verified stream stays open until the method returns, which covers the shell
            // launch.
            using var source = sourceRecording is not null
                ? await sourceRecording.OpenReadAsync(cancellation)
                : previousCapture is null
                    ? null
                    : await previousCapture.OpenVerifiedAsync(
                        path, cancellation);
            if (!ProjectRefreshRemainsCurrent(path, previousCapture, navigation)) return;
            // Shell execute opens the file in its associated app.
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }
        catch (OperationCanceledException) when (_lifetimeCancellation.IsCancellationRequested)
        {
            // The app lifetime ended; no current-window status should remain.
        }
        catch (ValteVik.Windows.Project.ProjectFileContentChangedException)
        {
            // Changed content is reported only if the click is still current.
            if (!ProjectRefreshRemainsCurrent(path, previousCapture, navigation))
                return;
            StatusText.Text = LicenseText("VideoMediaSourceChanged");
        }
        catch (Exception error)
        {
            if (!ProjectRefreshRemainsCurrent(path, previousCapture, navigation))
                return;
            StatusText.Text = LicenseText("CaptureRecordingOpenFailed", error.Message);
        }
    }
}
