/*
 * Handles several main-window actions: showing dialogs that resize with the window, splitting the
 * selected video clip at the playhead, starting a capture from a hotkey, pausing or resuming a
 * recording, and opening URIs. Most of these methods check _windowClosed and other busy flags
 * first and return early when the window is closing or another operation is running. Busy flags
 * such as _captureSetupOpen and _changingRecordingPause are reset in finally blocks, so controls
 * come back even after a failure. Dialog and launch errors become status text or a false result
 * and do not propagate.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using ValteVik.Contracts;
using ValteVik.Windows.Project;
using ValteVik.Windows.Services;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Storage;
using System.Runtime.InteropServices;
using Windows.Foundation;
using Windows.System;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// Shows the dialog while keeping the scroll area's MaxHeight and the width callback matched to
    /// the XamlRoot size. The Changed handler is attached before showing, so resizing the window
    /// refits the dialog. It is detached in finally, so it does not outlive the dialog.
    /// </summary>
    private static async Task<ContentDialogResult> ShowFittedDialogAsync(
        ScrollViewer scroll, double reservedHeight, double maximumContentHeight, Action<double> updateWidth, ContentDialog dialog)
    {
        XamlRoot root = dialog.XamlRoot;
        FitToRoot(root);
        root.Changed += OnRootChanged;
        try
        {
            return await dialog.ShowAsync();
        }
        finally
        {
            root.Changed -= OnRootChanged;
        }

        void FitToRoot(XamlRoot target)
        {
            Size size = target.Size;
            // Example: with a root height of 700, reservedHeight 200 and maximum 600, MaxHeight is
            // min(600, 500) = 500. A root shorter than reservedHeight gives a negative value,
            // which is clamped to 0.
            scroll.MaxHeight = Math.Max(0, Math.Min(maximumContentHeight, size.Height - reservedHeight));
            updateWidth(size.Width);
        }

        void OnRootChanged(XamlRoot sender, XamlRootChangedEventArgs args) => FitToRoot(sender);
    }

    private async Task ShowNoticeDialogAsync(string titleKey, string bodyKey)
    {
        // A ContentDialog needs a XamlRoot to be shown, so there is nothing to do without one.
        if (_windowClosed || RootLayout.XamlRoot is not { } root)
        {
            return;
        }

        var dialog = new ContentDialog
        {
            XamlRoot = root,
            Title = LicenseText(titleKey),
            CloseButtonText = LicenseText("TutorialUpdateOK"),
            DefaultButton = ContentDialogButton.Close
        };
        // A null bodyKey gives a dialog with only a title.
        if (bodyKey != null)
        {
            dialog.Content = new TextBlock { Text = LicenseText(bodyKey), TextWrapping = TextWrapping.Wrap };
        }

        try
        {
            await dialog.ShowAsync();
        }
        catch (Exception exception) when (exception is InvalidOperationException || exception is COMException)
        {
            // If the dialog cannot be shown, the message goes to the status bar instead. It uses
            // the body text when there is one, otherwise the title.
            if (!_windowClosed) StatusText.Text = LicenseText(bodyKey ?? titleKey);
        }
    }

    private async Task SplitSelectedVideoClipAsync()
    {
        // The split runs only when the project video is visible and no caption selection, save,
        // resize, move or playback transition is active. The session must also be seekable. The
        // editing access check is awaited last, so it runs only after every other condition holds.
        if (_windowClosed || !ShowingProjectVideo || ProjectPanel.Visibility != Visibility.Visible || _savingVideoEdit || HasCaptionSelection
            || _openedProject is not { RecordingPath: not null } project
            || _videoTrimState is not { } trimState || _videoClipResize != null || _videoTrackMove != null || VideoPlaybackTransitionPending
            || _playbackSession is not { CanSeek: true } session
            || CurrentSourceClips() is not { } clips
            || !await RequireVideoEditingAccessAsync())
        {
            return;
        }

        double duration = OriginalVideoDuration();
        double position = SourcePositionForPlayback(session.Position).TotalSeconds;
        // Split works on source time, so the playback position is converted with
        // SourcePositionForPlayback first. A null result leaves the clips untouched and only
        // reports the invalid split.
        RecordingVideoClips? split = clips.Split(position, duration, _selectedVideoClipId, out Guid createdClipID);
        if (split == null)
        {
            StatusText.Text = LicenseText("VideoClipSplitInvalid");
            return;
        }

        // The new clip becomes the selection only when the save succeeds. The timeline is
        // refreshed either way, as long as the window is open and this project is still the
        // current export project.
        if (await SaveVideoEditAsync(project, trimState with { Clips = split }, "VideoClipSplitFailed", true, true))
        {
            _selectedVideoClipId = createdClipID;
        }
        if (!_windowClosed && IsCurrentRecordingExportProject(project))
        {
            UpdateVideoTimeline();
            EnsureCutPreview();
        }
    }

    private async Task StartHotkeyCaptureAsync(ForegroundCaptureWindow foreground)
    {
        // Ignored while capture setup, a session or the screenshot picker is open, or while the
        // browser capture window blocks quick screenshots.
        if (_captureSetupOpen || _activeSessionID.HasValue || _screenshotPickerOpen
            || (_browserCaptureWindow?.BlocksQuickScreenshot ?? false) || !CanStartCapture(null, true))
        {
            return;
        }

        // This flag and the disabled entry points stop a repeated hotkey from starting an
        // overlapping setup. The outer finally restores both.
        _captureSetupOpen = true;
        SetCaptureEntryEnabled(false);
        try
        {
            bool targetChanged = false;
            try
            {
                CapturePreferences preferences = _preferences.Capture;
                RecordingRequest request;
                switch (preferences.Target)
                {
                    case CaptureTarget.Display:
                        request = RecordingRequest.PrimaryDisplay;
                        break;
                    case CaptureTarget.Region:
                        // The last used region takes precedence over the saved preference. If
                        // AvailableRegion yields nothing, request stays null and the
                        // target-unavailable dialog is shown.
                        request = AvailableRegion(_lastCaptureRegion ?? preferences.Region, _lastCaptureRegionDisplay) is { } region
                            ? RecordingRequest.ForRegion(region, _lastCaptureRegionDisplay)
                            : null;
                        break;
                    default:
                        // The foreground window is looked up among the recordable windows. If it
                        // is not found, the request is null.
                        RecordableWindowInfo window = foreground.FindIn(WindowsVideoRecorder.GetRecordableWindows(_windowHandle));
                        request = window != null ? RecordingRequest.ForSelectedWindow(window) : null;
                        break;
                }

                if (request == null)
                {
                    ShowMainWindow();
                    await ShowCameraPreviewDeleteDialog(LicenseText("CaptureHotkeyTargetUnavailable"));
                    return;
                }

                request = WindowsVideoRecorder.ConfirmDisplayTarget(request);
                // CanStartCapture is checked again because state can change during the awaited
                // document-text exit.
                if (!await ResolveDocumentTextExitAsync(false) || !CanStartCapture(null, true))
                {
                    return;
                }

                // The countdown is forced to 0, so a hotkey capture uses no countdown whatever the
                // preferences say.
                RecordingCaptureOptions options = DefaultRecordingOptions(preferences) with { CountdownSeconds = 0 };
                string failure = await LaunchSelectedCaptureAsync(request.WithMode(preferences.Mode).WithOptions(options), null, true);
                if (failure != null && !_windowClosed)
                {
                    ShowMainWindow();
                    await ShowCameraPreviewDeleteDialog(failure);
                }
            }
            catch (OperationCanceledException) when (_windowClosed)
            {
            }
            catch (RecordingCaptureTargetChangedException)
            {
                // A target that changed during launch gets the same unavailable-target dialog as a
                // missing target. That dialog is shown after the try block.
                targetChanged = true;
            }
            catch (Exception exception)
            {
                if (!_windowClosed) StatusText.Text = LicenseText("CaptureSetupFailure", exception.Message);
            }

            if (targetChanged && !_windowClosed)
            {
                ShowMainWindow();
                await ShowCameraPreviewDeleteDialog(LicenseText("CaptureHotkeyTargetUnavailable"));
            }
        }
        finally
        {
            _captureSetupOpen = false;
            // Capture entry is re-enabled only if the recording state allows a new start.
            if (!_windowClosed) SetCaptureEntryEnabled(_recordingState.CanStart);
        }
    }

    /// <summary>
    /// Pauses when pausing is allowed, otherwise resumes. As an async void method, it catches its
    /// own exceptions so they do not escape to the caller.
    /// </summary>
    private async void ToggleRecordingPause()
    {
        if (_changingRecordingPause || _activeSessionID is not { } sessionID
            || !(_recordingState.CanPause || _recordingState.CanResume))
        {
            return;
        }

        bool pause = _recordingState.CanPause;
        _changingRecordingPause = true;
        PauseButton.IsEnabled = false;
        _recordingHud?.SetPauseTransition(true);
        RefreshNotificationIcon();
        try
        {
            // After the await, the UI is updated only if the recorder reported success, the same
            // session is still active, and the state still allows the requested change.
            if (!await _recorder.SetPausedAsync(pause, _lifetimeCancellation.Token) || _windowClosed
                || _activeSessionID != sessionID || (pause ? !_recordingState.CanPause : !_recordingState.CanResume))
            {
                return;
            }

            if (pause) _recordingState.MarkPaused();
            else _recordingState.MarkResumed();
            _incidentTracker.Update(pause ? LaunchPhase.Paused : LaunchPhase.Capturing, sessionID);
            StatusText.Text = LicenseText(pause ? "CapturePausedState" : "CaptureActiveState");
            if (_recorder.CameraInterrupted)
            {
                StatusText.Text += " " + LicenseText("CaptureCameraInterrupted");
            }
            ApplyCapturePausePresentation(pause);
        }
        catch (Exception exception)
        {
            // A failure is shown only while the same session is active and still pausable or
            // resumable.
            if (!_windowClosed && _activeSessionID == sessionID && (_recordingState.CanPause || _recordingState.CanResume))
            {
                StatusText.Text = LicenseText("CaptureStateFailure", exception.Message);
                _recordingHud?.SetStateFailure(exception.Message);
            }
        }
        finally
        {
            _changingRecordingPause = false;
            if (!_windowClosed && _activeSessionID == sessionID)
            {
                // The button state is taken from the current recording state rather than restored
                // to its old value.
                PauseButton.IsEnabled = _recordingState.CanPause || _recordingState.CanResume;
                _recordingHud?.SetPauseTransition(false);
                RefreshNotificationIcon();
            }
        }
    }

    private async Task<bool> TryLaunchUriAsync(Uri uri)
    {
        // Returns false without launching when the window is closing, the app is exiting, or the
        // window is hidden.
        if (_windowClosed || _applicationExitInProgress || !AppWindow.IsVisible)
        {
            return false;
        }

        try
        {
            return await Launcher.LaunchUriAsync(uri);
        }
        catch (Exception exception) when (exception is ExternalException || exception is InvalidOperationException
            || exception is UnauthorizedAccessException)
        {
            return false;
        }
    }
}
