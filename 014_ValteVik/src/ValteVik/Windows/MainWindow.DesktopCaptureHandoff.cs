/*
 * Runs speech-to-caption jobs for the opened recording, opens desktop captures saved by a
 * recording session in the editor, and wires the global capture hotkeys into settings and
 * recording actions. Caption jobs and their last status keys are both stored per recording path,
 * and `UpdateCaptionGeneration` redraws the menu and label from them. A saved capture is presented
 * at once when no other view state blocks it; otherwise it goes to the front of
 * `_deferredDesktopCaptures`, and the open-saved button reopens it later under a stricter check.
 * Native hotkey presses are queued onto the window's dispatcher. Each press is checked against the
 * live registration, then either fills the shortcut being recorded in settings or runs its capture
 * action.
 */
using System.Collections.Concurrent;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Json;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Input;
using Windows.ApplicationModel;
using Windows.ApplicationModel.DataTransfer;
using Windows.ApplicationModel.Resources;
using Windows.Foundation;
using Windows.Graphics;
using Windows.Media.Core;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.System;
using Windows.UI;
using Microsoft.UI.Text;
using ValteVik.Contracts;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Project;
using ValteVik.Windows.Services;
using ValteVik.Windows.Settings;
using ValteVik.Windows.VideoCompositing;
using Windows.Graphics.Capture;
using Windows.Graphics.DirectX.Direct3D11;
using PixelColor = System.Drawing.Color;
using WinColor = Windows.UI.Color;
using PixelPoint = System.Drawing.Point;
using Task = System.Threading.Tasks.Task;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// Rebuilds the caption controls for the current recording path only. With no project open, the
    /// source is null, so the generate menu is enabled, the cancel item is hidden and the status
    /// label is collapsed.
    /// </summary>
    void UpdateCaptionGeneration()
    {
        var source = _openedProject?.RecordingPath;
        var isGenerating = source is not null && _captionJobs.ContainsKey(source);
        GenerateCaptionsMenu.IsEnabled = !isGenerating;
        CancelCaptionGenerationItem.Visibility = isGenerating ? Visibility.Visible : Visibility.Collapsed;
        // A stored status key is turned into text through `LicenseText` on every refresh. A job
        // for another recording keeps its key until its own project is shown again.
        var status = source is not null && _captionStatuses.TryGetValue(source, out var key)
            ? LicenseText(key)
            : string.Empty;
        ProjectCaptionStatus.Text = status;
        ProjectCaptionStatus.Visibility = status.Length is > 0 ? Visibility.Visible : Visibility.Collapsed;
        UpdateVideoCaptionInspector();
    }

    /// <summary>
    /// Returns without effect when the window is closed, no recording is loaded, or the menu item's
    /// `Tag` is not a `RecordingSpeechLanguage` name. The recording's fingerprint at click time is
    /// passed on, so captions for a replaced recording are not applied.
    /// </summary>
    async void GenerateCaptions_Click(object sender, RoutedEventArgs e)
    {
        if (_windowClosed
            || _openedProject?.RecordingPath is not { } source
            || _editorRecording?.Original is not { } recording
            || sender is not MenuFlyoutItem { Tag: string rawLanguage }
            || !Enum.TryParse<RecordingSpeechLanguage>(rawLanguage, out var language))
        {
            return;
        }

        await GenerateRecordingCaptionsAsync(source, language, recording.Fingerprint);
    }

    /// <summary>
    /// Only signals the token. Removing the job and showing the cancelled status happen in
    /// `GenerateRecordingCaptionsAsync` once the running call observes cancellation.
    /// </summary>
    void CancelCaptionGeneration_Click(object sender, RoutedEventArgs e)
    {
        if (_openedProject?.RecordingPath is { } source
            && _captionJobs.TryGetValue(source, out var job))
        {
            job.Cancel();
        }
    }

    async Task GenerateRecordingCaptionsAsync(
        string source,
        RecordingSpeechLanguage language,
        ProjectFileFingerprint? expectedRecording = null)
    {
        // The token is linked to the window lifetime, so shutdown cancels the job as well. The
        // `using` disposes it after the `finally` block has removed it from `_captionJobs`.
        using var job = CancellationTokenSource.CreateLinkedTokenSource(_lifetimeCancellation.Token);
        // A second request for a path that already has a job returns here and leaves the running
        // job's status untouched.
        if (!_captionJobs.TryAdd(source, job))
        {
            return;
        }
        ShowCaptionStatus(source, "CaptionGenerationProcessing");
        try
        {
            var result = await WindowsRecordingSpeech.GenerateAsync(
                source,
                language,
                job.Token,
                expectedRecording);
            // Captions are loaded only when generation succeeded, the same path is still open, and
            // the loaded recording's SHA-256 matches the expected one. When no fingerprint was
            // given, any loaded recording passes.
            if (result == CaptionGenerationStatus.Ready &&
                IsCurrentCaptionSource(source) &&
                _editorRecording?.Original is { } recording &&
                (expectedRecording is null ||
                    recording.Fingerprint.Sha256 == expectedRecording.Sha256))
            {
                // Bumping the revision before the await means any later bump during
                // `ReadPlaybackSpeechAsync` makes this result stale, and it is then dropped. The
                // project and recording checks are also repeated after the await for the same
                // reason.
                var revision = ++_captionSourceRevision;
                var speech = await ReadPlaybackSpeechAsync(recording, job.Token);
                if (revision == _captionSourceRevision &&
                    IsCurrentCaptionSource(source) &&
                    _editorRecording?.Original == recording &&
                    speech is not null)
                {
                    _playbackCaptions = speech;
                    UpdateRecordingSpeech(refreshedSource: true);
                    UpdatePlaybackOverlays();
                }
            }
            // The outcome status is shown even when the captions were not applied because the view
            // changed. Any status value not listed falls back to the generic failure text.
            ShowCaptionStatus(source, result switch
            {
                CaptionGenerationStatus.Ready => "CaptionGenerationReady",
                CaptionGenerationStatus.NoAudio => "CaptionGenerationNoAudio",
                CaptionGenerationStatus.LanguageUnavailable => "CaptionGenerationLanguageUnavailable",
                CaptionGenerationStatus.NoSpeech => "CaptionGenerationNoSpeech",
                CaptionGenerationStatus.TimedOut => "CaptionGenerationTimedOut",
                CaptionGenerationStatus.AudioFailed => "CaptionGenerationAudioFailed",
                CaptionGenerationStatus.SourceChanged => "CaptionGenerationSourceChanged",
                CaptionGenerationStatus.SaveFailed => "CaptionGenerationSaveFailed",
                _ => "CaptionGenerationFailed"
            });
        }
        catch (OperationCanceledException) when (job.IsCancellationRequested)
        {
            ShowCaptionStatus(source, "CaptionGenerationCancelled");
        }
        catch (Exception exception) when (
            exception is IOException or UnauthorizedAccessException or InvalidOperationException
                or COMException or OperationCanceledException or ArgumentException)
        {
            // This filter also catches an `OperationCanceledException` that did not come from this
            // job's token, reporting it as a failure rather than as a cancellation.
            ShowCaptionStatus(source, "CaptionGenerationFailed");
        }
        finally
        {
            // The job is removed before the refresh, so `UpdateCaptionGeneration` sees no job and
            // re-enables the generate menu.
            _captionJobs.Remove(source);
            if (!_windowClosed)
            {
                UpdateCaptionGeneration();
            }
        }
    }

    /// <summary>
    /// Paths are compared case-insensitively. After the window closes, no source counts as current.
    /// </summary>
    bool IsCurrentCaptionSource(string source) =>
        !_windowClosed &&
        string.Equals(_openedProject?.RecordingPath, source, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The key is stored for any source, so a status finished in the background appears when that
    /// project is reopened. The controls are redrawn only if that source is the one on screen.
    /// </summary>
    void ShowCaptionStatus(string source, string key)
    {
        if (_windowClosed)
        {
            return;
        }
        _captionStatuses[source] = key;
        if (IsCurrentCaptionSource(source))
        {
            UpdateCaptionGeneration();
        }
    }

    /// <summary>
    /// With `finishingDesktop`, a recording still in its `Finishing` phase is also accepted, so a
    /// capture handed off at the end of a session can open. Every other blocking state must be
    /// clear, including the onboarding panel being collapsed.
    /// </summary>
    bool CanOpenCaptureResult(bool finishingDesktop = false) =>
        !_windowClosed
        && !_applicationExitInProgress
        && !_closingMainWindow
        && (_recordingState.CanStart || (finishingDesktop && _recordingState.Phase == RecordingSessionPhase.Finishing))
        && !ExitBlockedByOperation
        && _localExportProgress is null
        && !_projectPackagePickerOpen
        && !_documentReviewOpen
        && !_tutorialUpdateOpen
        && !SettingsViewIsOpen
        && OnboardingPanel.Visibility == Visibility.Collapsed;

    /// <summary>
    /// Navigation is refused while a library edit, a screenshot share, an annotation pointer or
    /// text entry, a step drag or an editor modal is in progress.
    /// </summary>
    bool CaptureViewAcceptsNavigation()
    {
        return !_editingLibrary &&
            !_sharingProjectScreenshot &&
            _annotationPointerID is null &&
            _projectAnnotationText is null &&
            _projectStepDrag is null &&
            !ProjectEditorModalActive;
    }

    /// <summary>
    /// Replacing the view additionally requires that no video is full screen and that the opened
    /// project has no unsaved edits.
    /// </summary>
    bool CanReplaceCaptureView() =>
        CaptureViewAcceptsNavigation() &&
        !VideoIsFullScreen &&
        (_openedProject is not { } currentProject || !HasPendingProjectEdits(currentProject));

    /// <summary>
    /// `navigation` is the revision taken by the caller. If the user navigated since then, nothing
    /// is presented. Without a workspace, the window only returns to the library with
    /// `savedStatus`. With one, a failed attempt while the app keeps running puts the handoff at
    /// index 0, so the newest capture is listed first.
    /// </summary>
    async Task PresentSavedDesktopCaptureAsync(
        SavedCaptureProject capture,
        string name,
        ProjectEditorWorkspace? workspace,
        long navigation,
        string savedStatus)
    {
        if (!workspace.HasValue)
        {
            if (!CanPresent())
            {
                return;
            }
            if (_hiddenInNotificationArea)
            {
                ShowMainWindow();
            }
            ReturnToProjectLibrary(savedStatus, true);
            return;
        }
        var handoff = new DesktopCaptureHandoff(capture, name, workspace.Value);
        if (!await TryPresentSavedDesktopCaptureAsync(handoff, CanPresent) && !_windowClosed && !_applicationExitInProgress)
        {
            _deferredDesktopCaptures.Insert(0, handoff);
            UpdateDeferredDesktopCaptures();
        }

        // This is re-evaluated at each checkpoint of the attempt, not just once at the start.
        bool CanPresent() => CanOpenCaptureResult(true) && navigation == _projectNavigationRevision;
    }

    /// <summary>
    /// Returns true only when `OpenProjectInEditorAsync` reports the project opened. `canPresent`
    /// is checked before loading, again after the load, and is passed into the editor, because each
    /// await can let the window state change.
    /// </summary>
    async Task<bool> TryPresentSavedDesktopCaptureAsync(
        DesktopCaptureHandoff handoff,
        Func<bool> canPresent)
    {
        if (!canPresent())
        {
            return false;
        }
        try
        {
            var opened = await _projectLibrary.OpenSavedCaptureAsync(handoff.Capture, _lifetimeCancellation.Token);
            if (!canPresent())
            {
                return false;
            }
            // When preparation does not yield a project and workspace pair, the media-changed
            // status is shown and the capture is not opened.
            if (ProjectWorkspacePreference.PrepareSavedCapture(opened, handoff.Workspace) is not (var project, var workspace))
            {
                StatusText.Text = LicenseText("VideoMediaSourceChanged");
                return false;
            }
            if (_hiddenInNotificationArea)
            {
                ShowMainWindow();
            }
            return await OpenProjectInEditorAsync(project, workspace, canPresent);
        }
        catch (OperationCanceledException) when (_lifetimeCancellation.IsCancellationRequested)
        {
        }
        catch (Exception exception) when (
            exception is IOException or UnauthorizedAccessException or InvalidDataException or JsonException
                or InvalidOperationException or COMException)
        {
            // Load errors are reported only while presenting is still allowed, so a stale failure
            // does not overwrite the status of a view the user has since moved to.
            if (canPresent())
            {
                StatusText.Text = LicenseText("CaptureSavedPreviewFailure", exception.Message);
            }
        }
        return false;
    }

    /// <summary>
    /// An entry is removed only when its ID, creation time and manifest path all match. The
    /// expected manifest is `session.json` in the project directory, compared case-insensitively.
    /// </summary>
    void RemoveDeferredDesktopCapture(OpenedProject project)
    {
        var manifest = Path.Combine(project.ProjectDirectory, "session.json");
        _deferredDesktopCaptures.RemoveAll(item =>
            item.Capture.Id == project.Manifest.Id
            && item.Capture.CreatedAt == project.Manifest.CreatedAt
            && string.Equals(item.Capture.ManifestPath, manifest, StringComparison.OrdinalIgnoreCase));
        UpdateDeferredDesktopCaptures();
    }

    /// <summary>
    /// The button is visible only while at least one capture is deferred.
    /// </summary>
    void UpdateDeferredDesktopCaptures()
    {
        OpenSavedCaptureButton.Visibility = _deferredDesktopCaptures.Count == 0
            ? Visibility.Collapsed
            : Visibility.Visible;
    }

    /// <summary>
    /// A single deferred capture opens directly. Several captures are offered in a flyout labelled
    /// with the name and the local creation time in the general `"G"` format, and each item gets an
    /// automation ID built from the capture ID.
    /// </summary>
    async void OpenSavedCaptureButton_Click(object sender, RoutedEventArgs e)
    {
        if (_windowClosed || _deferredDesktopCaptures.Count == 0)
        {
            return;
        }
        if (_deferredDesktopCaptures.Count == 1)
        {
            await OpenDeferredDesktopCaptureAsync(_deferredDesktopCaptures[0]);
            return;
        }
        var menu = new MenuFlyout();
        foreach (var handoff in _deferredDesktopCaptures)
        {
            var item = new MenuFlyoutItem
            {
                Text = handoff.Name + " · " + handoff.Capture.CreatedAt.ToLocalTime().ToString("G")
            };
            AutomationProperties.SetAutomationId(item, "CaptureOpenSaved-" + handoff.Capture.Id.ToString("D"));
            // Each handler captures its own `handoff`, because a `foreach` variable is scoped to
            // its iteration.
            item.Click += async (_, _) => await OpenDeferredDesktopCaptureAsync(handoff);
            menu.Items.Add(item);
        }
        menu.ShowAt(OpenSavedCaptureButton);
    }

    async Task OpenDeferredDesktopCaptureAsync(DesktopCaptureHandoff handoff)
    {
        // A disabled button means another open is already running. A handoff missing from the list
        // has already been removed.
        if (_windowClosed || !OpenSavedCaptureButton.IsEnabled || !_deferredDesktopCaptures.Contains(handoff))
        {
            return;
        }
        // Either block only reports busy. The deferred entry stays in the list for a later
        // attempt.
        if (!CanOpenCaptureResult() || !CaptureViewAcceptsNavigation())
        {
            StatusText.Text = LicenseText("CaptureOpenSavedBusy");
            return;
        }
        // The revision is taken before saving edits, so a navigation during the save makes the
        // predicate below fail.
        var navigation = _projectNavigationRevision;
        OpenSavedCaptureButton.IsEnabled = false;
        try
        {
            // Unsaved edits in the current project must save successfully first. If the save
            // returns false, the open is abandoned.
            if (_openedProject is { } currentProject
                && HasPendingProjectEdits(currentProject)
                && !await SavePendingProjectEditsAsync(currentProject))
            {
                return;
            }
            // This predicate is stricter than the hand-off one. It has no `Finishing`-phase
            // allowance, it also requires `CanReplaceCaptureView`, and the handoff must still be
            // deferred at every check.
            await TryPresentSavedDesktopCaptureAsync(
                handoff,
                () => CanOpenCaptureResult() && CanReplaceCaptureView() && navigation == _projectNavigationRevision && _deferredDesktopCaptures.Contains(handoff));
        }
        catch (InvalidDataException)
        {
            // An `InvalidDataException` escaping the save or the open is reported as busy rather
            // than as a load failure.
            if (!_windowClosed)
            {
                StatusText.Text = LicenseText("CaptureOpenSavedBusy");
            }
        }
        finally
        {
            if (!_windowClosed)
            {
                // The button is re-enabled on every exit path except after close, which also ends
                // the guard against concurrent opens.
                OpenSavedCaptureButton.IsEnabled = true;
            }
        }
    }

    /// <summary>
    /// The resource key is `"CaptureHotkey"` followed by the enum name, for example
    /// `"CaptureHotkeyManualShot"` for `ManualShot`.
    /// </summary>
    string CaptureHotkeyTitle(CaptureHotkeyAction action) =>
        LicenseText("CaptureHotkey" + action);

    /// <summary>
    /// Creates the native hotkeys for this window handle and builds the settings panel. This must
    /// run before `InitializeSavedCaptureHotkeys`, which uses `_captureNativeHotkeys`.
    /// </summary>
    void InitializeCaptureHotkeySettings()
    {
        _captureNativeHotkeys = new CaptureNativeHotkeys(
            _windowHandle,
            hotkey =>
            {
                // The foreground window is read inside the callback, before queuing, so it
                // reflects the window focused at the key press. It is read only for
                // `ToggleCapture`, and other actions receive a default value.
                var foreground = hotkey.Action == CaptureHotkeyAction.ToggleCapture
                    ? WindowCaptureProtection.ReadForegroundCaptureWindow()
                    : default;
                // The action runs on the window's dispatcher queue. The returned task is
                // discarded, so nothing here observes its outcome.
                DispatcherQueue.TryEnqueue(() =>
                {
                    _ = InvokeCaptureHotkeyAsync(
                        hotkey,
                        foreground);
                });
            });
        CaptureHotkeySettings.Children.Add(
            new TextBlock
            {
                Text = LicenseText("ScreenshotHotkeyGroup"),
                FontSize = 16,
                FontWeight = FontWeights.SemiBold
            });
        _enableCaptureHotkeys.Header = LicenseText("CaptureHotkeysEnable");
        _enableCaptureHotkeys.Toggled += (_, _) =>
        {
            // Toggles made while `_bindingCaptureHotkeys` is set are programmatic and must not
            // mark the draft as edited.
            if (_bindingCaptureHotkeys)
            {
                return;
            }
            _editedCaptureHotkeys = true;
            _captureHotkeyFeedback.Text = string.Empty;
            EndCaptureHotkeyRecording();
            SettingsDraftEdited();
        };
        CaptureHotkeySettings.Children.Add(_enableCaptureHotkeys);
        // Edits go to this copy of the resolved bindings, built with the quick screenshot
        // shortcut, and not to the preferences themselves.
        _captureHotkeyDraft = new Dictionary<CaptureHotkeyAction, ScreenshotShortcut>(
            _preferences.DesktopHotkeys.Resolve(_preferences.QuickScreenshotShortcut));
        // Each action gets a row with a wrapping title, a record button and a reset button in
        // star, auto and auto columns, followed by its own conflict line.
        foreach (var action in Enum.GetValues<CaptureHotkeyAction>())
        {
            var row = new Grid { ColumnSpacing = 8 };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var title = CaptureHotkeyTitle(action);
            row.Children.Add(new TextBlock
            {
                Text = title,
                VerticalAlignment = VerticalAlignment.Center,
                TextWrapping = TextWrapping.Wrap
            });
            var record = new Button { MinWidth = 116 };
            AutomationProperties.SetName(record, title);
            // Clicking enters recording mode for this action. Focus is moved to the button so its
            // `PreviewKeyDown` handler receives the next key.
            record.Click += (_, _) =>
            {
                _recordingCaptureHotkey = action;
                _captureHotkeyFeedback.Text = string.Empty;
                record.Focus(FocusState.Programmatic);
                UpdateCaptureHotkeyControls();
            };
            record.PreviewKeyDown += RecordCaptureHotkeyKeyDown;
            // Recording ends on focus loss only if this action is still the one being recorded.
            // Clicking another row's button, which switches the recording action, is therefore not
            // cancelled by this row.
            record.LostFocus += (_, _) =>
            {
                if (_recordingCaptureHotkey == action)
                {
                    EndCaptureHotkeyRecording();
                }
            };
            Grid.SetColumn(record, 1);
            row.Children.Add(record);
            var clear = new Button
            {
                Content = LicenseText("ScreenshotHotkeyReset")
            };
            AutomationProperties.SetName(clear, LicenseText("CaptureHotkeyResetLabel", title));
            // Reset writes the action's default binding into the draft.
            clear.Click += (_, _) => SetCaptureHotkeyDraft(action, CaptureHotkeys.Default(action));
            Grid.SetColumn(clear, 2);
            row.Children.Add(clear);
            var conflict = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                Visibility = Visibility.Collapsed
            };
            // The row controls are kept by action so they can be updated later without searching
            // the panel.
            _captureHotkeyRows.Add(action, (record, clear, conflict));
            CaptureHotkeySettings.Children.Add(row);
            CaptureHotkeySettings.Children.Add(conflict);
        }
        CaptureHotkeySettings.Children.Add(new TextBlock
        {
            Text = LicenseText("CaptureHotkeysHint"),
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap
        });
        // The feedback line is a polite live region, so screen readers announce changes without
        // interrupting.
        AutomationProperties.SetLiveSetting(
            _captureHotkeyFeedback,
            Microsoft.UI.Xaml.Automation.Peers.AutomationLiveSetting.Polite);
        CaptureHotkeySettings.Children.Add(_captureHotkeyFeedback);
        ApplyCaptureHotkeySettings();
    }

    void InitializeSavedCaptureHotkeys()
    {
        // Only enabled bindings are registered. The key snapshot is then published before the
        // controls are updated, and a summary status is shown if any binding could not be
        // registered.
        _captureNativeHotkeys.Registration.Initialize(EnabledCaptureHotkeys(_preferences));
        PublishActiveCaptureHotkeys();
        ApplyCaptureHotkeySettings();
        if (_captureNativeHotkeys.Registration.Unavailable.Count > 0)
        {
            StatusText.Text = LicenseText("CaptureHotkeyUnavailableSummary");
        }
    }

    async Task InvokeCaptureHotkeyAsync(
        RegisteredCaptureHotkey hotkey,
        ForegroundCaptureWindow foreground)
    {
        // Presses are dropped after close or exit, and for hotkeys that are no longer active
        // because they were replaced between the press and this dispatch. `!= true` also covers a
        // null `_captureNativeHotkeys`.
        if (_windowClosed || _applicationExitInProgress ||
            _captureNativeHotkeys?.Registration.IsActive(hotkey) != true)
        {
            return;
        }
        // While a shortcut is being recorded and settings input is available, the press becomes
        // that action's new binding instead of running. Otherwise the press falls through and runs
        // its action.
        if (_recordingCaptureHotkey is { } recording)
        {
            if (SettingsInputAvailable)
            {
                SetCaptureHotkeyDraft(recording, hotkey.Binding);
                return;
            }
        }
        switch (hotkey.Action)
        {
            case CaptureHotkeyAction.ToggleCapture:
                // The same key toggles the session, stopping it when it can stop and starting a
                // new one otherwise.
                if (_recordingState.CanStop)
                {
                    await StopRecordingAsync();
                }
                else
                {
                    await StartCaptureFromHotkeyAsync(foreground);
                }
                break;
            case CaptureHotkeyAction.ManualShot:
                await CaptureManualScreenshotAsync();
                break;
            case CaptureHotkeyAction.TogglePause:
                ToggleRecordingPause();
                break;
            case CaptureHotkeyAction.UndoLastStep:
                UndoLastCapturedStep();
                break;
            case CaptureHotkeyAction.QuickScreenshot:
                await CaptureScreenshotReplyAsync();
                break;
        }
    }

    Task CaptureManualScreenshotAsync()
    {
        // A manual shot is taken only while a session is pausable, meaning it is running, and not
        // during a pause change or an exit.
        if (!_recordingState.CanPause || _changingRecordingPause || _applicationExitInProgress)
        {
            return Task.CompletedTask;
        }
        return RunCaptureStepEditAsync(async session =>
        {
            var step = await _recorder.CaptureManualStepAsync(
                session,
                _lifetimeCancellation.Token);
            // A step saved without a screenshot file gets text-only feedback. This is shown only
            // when the window is still open and the same session is still recording.
            if (step is { ScreenshotFile: null } && !_windowClosed &&
                _activeSessionID == session && _recordingState.CanStop)
            {
                var feedback = LicenseText("CaptureManualTextOnly");
                StatusText.Text = feedback;
                _liveDocument?.SetRestoreError(feedback);
            }
        }, "CaptureManualScreenshotFailed");
    }

    async Task StartCaptureFromHotkeyAsync(ForegroundCaptureWindow foreground)
    {
        // The hotkey does not start a recording while any export, browser capture window, settings
        // view, pause change or exit is in progress.
        if (!_recordingState.CanStart || _changingRecordingPause ||
            ExitBlockedByOperation || _localExportProgress is not null ||
            _tutorialExportInProgress || _browserCaptureWindow is not null || SettingsViewIsOpen || _applicationExitInProgress)
        {
            return;
        }

        // The descendant selection policy is taken first, because it decides below whether the
        // launch's foreground window is kept.
        var descendantSelection = WindowCaptureMembershipPolicy.AfterSameProgramDescendantSelection();

        var launch = WindowCaptureDescendantPolicy.Launch(
            _windowHandle,
            IsWindow,
            WindowCaptureProtection.CreateExcludedProcessTreeTargetResolver(
                GetWindowThreadProcessId,
                trustedChannel: "hotkey"));
        // The `None` excluded set is taken as a failed start. The window is moved toward the
        // foreground process, a failure status is shown, and no recording starts.
        if (ReferenceEquals(launch.Excluded, WindowCaptureProcessTreeTargets.None))
        {
            _ = Win32WindowTargetMove.TryMoveToTarget(_windowHandle, foreground.Process);
            StatusText.Text = LicenseText("CaptureTargetChangedFailure");
            return;
        }
        // The foreground window from the launch is kept only when cross-process groups are
        // allowed, and is cleared otherwise.
        _foregroundCaptureWindow = descendantSelection.AllowCrossProcessGroup ? launch.ForegroundWindow : default;
        _stopAfterRecordingStarts = false;
        try
        {
            await StartRecordingFromEntryAsync(
                launch.Entry,
                foreground,
                launch.Excluded,
                descendantSelection);
        }
        finally
        {
            // If the recording did not start, so `CanStart` still holds, the stored foreground
            // window is cleared so that a later start does not reuse it.
            if (_recordingState.CanStart)
            {
                _foregroundCaptureWindow = default;
            }
        }
    }

    void PublishActiveCaptureHotkeys()
    {
        // `Volatile.Write` publishes the whole snapshot at once, so `IsActiveCaptureControlKey`,
        // which reads it with `Volatile.Read`, sees either the old set or the new one.
        Volatile.Write(
            ref _activeCaptureHotkeyKeys,
            _captureNativeHotkeys.Registration.SnapshotKeys());
    }

    /// <summary>
    /// The raw key and modifier integers are cast into a `ScreenshotShortcut` and looked up in the
    /// last published snapshot.
    /// </summary>
    bool IsActiveCaptureControlKey(int key, int modifiers) =>
        Volatile.Read(ref _activeCaptureHotkeyKeys).Contains(
            new ScreenshotShortcut(key, (ScreenshotShortcutModifiers)modifiers));

    /// <summary>
    /// When the global shortcut is turned off, an empty map is returned, so no hotkey is registered
    /// at all.
    /// </summary>
    static IReadOnlyDictionary<CaptureHotkeyAction, ScreenshotShortcut> EnabledCaptureHotkeys(
        AppPreferences preferences) =>
        preferences.UsesGlobalScreenshotShortcut
            ? preferences.DesktopHotkeys.Resolve(preferences.QuickScreenshotShortcut)
            : new Dictionary<CaptureHotkeyAction, ScreenshotShortcut>();
}
