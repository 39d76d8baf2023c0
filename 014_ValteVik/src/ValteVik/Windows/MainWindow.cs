/*
 * Keeps the brand settings (name, accent color, footer note and logo) in step with the settings
 * UI, drives the video editor's side inspector panels, opens a saved browser capture in the
 * editor, and imports or exports shared brand presets. A panel choice goes through
 * SetVideoInspector into ApplyVideoInspector, which shows the matching panel and starts or stops a
 * one-second timer that refreshes the panel in view. UpdateCameraInspector keeps its last inputs
 * in _cameraInspectorState and does nothing when they are unchanged. While a preset is imported or
 * exported, SaveSettingsButton stays disabled, and the accent reset is gated on the same button
 * state. After each await, the async paths check _windowClosed or the lifetime token before
 * touching the UI.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using ValteVik.Windows.Project;
using Windows.UI;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// Copies the stored preferences into the editors; how the logo is shown depends on the current
    /// export entitlement.
    /// </summary>
    private void ApplyBrandPreferences()
    {
        BrandNameEditor.Text = _preferences.BrandName;
        SetBrandAccent(_preferences.AccentHex);
        FooterNoteEditor.Text = _preferences.FooterNote;
        ApplyBrandLogoPresentation(CurrentExportEntitlement());
    }

    /// <summary>
    /// Expects "#RRGGBB" and always uses alpha 255. For "#EC3013" the channels are R=0xEC=236,
    /// G=0x30=48, B=0x13=19. A string shorter than seven characters makes Substring throw, and
    /// non-hex digits make Convert.ToByte throw.
    /// </summary>
    private void SetBrandAccent(string hex)
    {
        AccentColorPicker.Color = Color.FromArgb(255,
            Convert.ToByte(hex.Substring(1, 2), 16),
            Convert.ToByte(hex.Substring(3, 2), 16),
            Convert.ToByte(hex.Substring(5, 2), 16));
        // Refreshes the shown hex value and the reset button so they match the color just set.
        ApplyBrandAccentPresentation();
    }

    private void ApplyBrandAccentPresentation()
    {
        SettingsBrandAccentValue.Text = CurrentBrandAccent();
        // CurrentBrandAccent yields uppercase hex, so a plain string comparison with the uppercase
        // default is enough to hide the reset button when the accent is already the default.
        SettingsBrandAccentDefaultButton.Visibility =
            SettingsBrandAccentValue.Text == "#EC3013"
                ? Visibility.Collapsed
                : Visibility.Visible;
        // SaveSettingsButton is disabled while a brand preset import or export runs, so the reset
        // cannot fire during one.
        SettingsBrandAccentDefaultButton.IsEnabled =
            ValteVik.Windows.Export.ExportEntitlementPolicy.AllowsBranding(CurrentExportEntitlement()) &&
            SaveSettingsButton.IsEnabled;
    }

    private void SettingsBrandAccentDefault_Click(object sender, RoutedEventArgs args)
    {
        // Repeats the enablement test because the click can arrive after the entitlement or the
        // busy state has changed.
        if (ValteVik.Windows.Export.ExportEntitlementPolicy.AllowsBranding(CurrentExportEntitlement()) &&
            SaveSettingsButton.IsEnabled)
        {
            SetBrandAccent("#EC3013");
        }
    }

    private string CurrentBrandAccent()
    {
        // X2 gives two uppercase digits per channel and drops alpha. R=236 becomes "EC", so the
        // result round-trips through SetBrandAccent.
        return $"#{AccentColorPicker.Color.R:X2}{AccentColorPicker.Color.G:X2}{AccentColorPicker.Color.B:X2}";
    }

    /// <summary>
    /// Creates _videoInspectorTimer, so this must run before ApplyVideoInspector, which starts and
    /// stops that timer.
    /// </summary>
    private void InitializeCameraInspector()
    {
        SetAccessibleLabel(VideoInspectorCameraButton, "VideoInspectorCamera");
        SetAccessibleLabel(VideoInspectorStepsButton, "VideoInspectorSteps");
        Microsoft.UI.Xaml.Controls.ToolTipService.SetPlacement(VideoInspectorCameraButton,
            Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Right);
        Microsoft.UI.Xaml.Controls.ToolTipService.SetPlacement(VideoInspectorStepsButton,
            Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Right);
        SetAccessibleLabel(VideoCameraExamplesButton, "VideoCameraExamples");
        VideoCameraInspectorTitle.Text = LicenseText("VideoCameraLayouts");
        VideoCameraUpgradeTitle.Text = LicenseText("VideoInspectorProTitle");
        VideoCameraUpgradeDetail.Text = LicenseText("VideoInspectorProDetail");
        VideoCameraUnlockButton.Content = LicenseText("VideoInspectorUnlock");
        // Picking a card applies its layout to the camera scene under the playhead.
        _cameraInspectorCards = BuildCameraCards(
            VideoCameraLayoutCards,
            ApplyInspectorCameraLayoutAsync);
        _videoInspectorTimer = DispatcherQueue.CreateTimer();
        _videoInspectorTimer.Interval = TimeSpan.FromSeconds(1);
        // UpdateCameraInspector returns at once unless the camera panel is active. The other calls
        // refresh only the panel in view, and the captions panel refreshes only its manual caption
        // save state.
        _videoInspectorTimer.Tick += (_, _) =>
        {
            UpdateCameraInspector();
            if (_videoInspector == VideoInspector.Style)
            {
                UpdateVideoStyleInspector();
            }
            if (_videoInspector == VideoInspector.Focus)
            {
                UpdateVideoFocusInspector();
            }
            if (_videoInspector == VideoInspector.Music)
            {
                UpdateVideoMusicInspector();
            }
            if (_videoInspector == VideoInspector.Media)
            {
                UpdateVideoMediaInspector();
            }
            if (_videoInspector == VideoInspector.Captions)
            {
                RefreshManualCaptionSave();
            }
        };
    }

    private void VideoInspectorCamera_Click(object sender, RoutedEventArgs args) =>
        SetVideoInspector(VideoInspector.Camera);

    private void VideoInspectorSteps_Click(object sender, RoutedEventArgs args) =>
        SetVideoInspector(VideoInspector.Steps);

    private void SetVideoInspector(VideoInspector panel)
    {
        // These are read before the switch and compared after it, so the timeline is rebuilt only
        // when the switch changed whether a focus or music track is shown.
        bool wasFocus = HasVideoFocusTrack;
        bool wasMusic = HasVideoMusicTrack;
        _videoInspector = panel;
        // Any panel other than captions drops the caption selection.
        if (panel != VideoInspector.Captions)
        {
            ClearCaptionSelection();
        }
        ApplyVideoInspector();
        UpdateVideoClipControls();
        if (HasVideoFocusTrack != wasFocus || HasVideoMusicTrack != wasMusic)
        {
            UpdateVideoTimeline();
        }
    }

    private void ApplyVideoInspector()
    {
        bool camera = _videoInspector == VideoInspector.Camera;
        bool captions = _videoInspector == VideoInspector.Captions;
        bool steps = _videoInspector == VideoInspector.Steps;
        bool style = _videoInspector == VideoInspector.Style;
        bool focus = _videoInspector == VideoInspector.Focus;
        bool music = _videoInspector == VideoInspector.Music;
        bool media = _videoInspector == VideoInspector.Media;
        // An unfinished focus pick or resize is abandoned once the focus panel or the project
        // video stops being visible.
        if (!focus || !ShowingProjectVideo || ProjectPanel.Visibility != Visibility.Visible)
        {
            CancelVideoFocusPick();
            CancelVideoFocusResize();
        }
        // A style slider draft survives while the quick scale control is open, even if the style
        // panel is not.
        if ((!style && !_videoQuickScaleOpen) ||
            !ShowingProjectVideo || ProjectPanel.Visibility != Visibility.Visible)
        {
            CancelVideoStyleSliderDraft();
        }
        if (!media)
        {
            CancelVideoPlacementDrag();
        }
        VideoInspectorStyleButton.IsChecked = style;
        VideoInspectorFocusButton.IsChecked = focus;
        VideoInspectorCameraButton.IsChecked = camera;
        VideoInspectorStepsButton.IsChecked = steps;
        VideoInspectorCaptionsButton.IsChecked = captions;
        VideoInspectorMusicButton.IsChecked = music;
        VideoInspectorMediaButton.IsChecked = media;
        VideoStyleInspector.Visibility = style ? Visibility.Visible : Visibility.Collapsed;
        VideoFocusInspector.Visibility = focus ? Visibility.Visible : Visibility.Collapsed;
        VideoMusicInspector.Visibility = music ? Visibility.Visible : Visibility.Collapsed;
        VideoMediaInspector.Visibility = media ? Visibility.Visible : Visibility.Collapsed;
        // The placement section is part of the media panel but is hidden in full screen.
        VideoPlacementInspector.Visibility = media && !VideoIsFullScreen
            ? Visibility.Visible : Visibility.Collapsed;
        VideoCameraInspector.Visibility = camera ? Visibility.Visible : Visibility.Collapsed;
        ProjectVideoStepsHost.Visibility = steps ? Visibility.Visible : Visibility.Collapsed;
        VideoCaptionsInspector.Visibility = captions ? Visibility.Visible : Visibility.Collapsed;
        UpdateVideoCanvasLayout();
        // The timer runs only while a live-updating panel is visible on an open window, outside
        // full screen. The steps panel is left out, so choosing it stops the timer.
        if (!_windowClosed && !VideoIsFullScreen && (camera || captions || style || focus || music || media) &&
            ShowingProjectVideo && ProjectPanel.Visibility == Visibility.Visible)
        {
            UpdateCameraInspector();
            if (style)
            {
                UpdateVideoStyleInspector();
            }
            if (focus)
            {
                UpdateVideoFocusInspector();
            }
            if (music)
            {
                UpdateVideoMusicInspector();
            }
            if (media)
            {
                UpdateVideoMediaInspector();
            }
            if (!_videoInspectorTimer.IsRunning)
            {
                _videoInspectorTimer.Start();
            }
        }
        else
        {
            _videoInspectorTimer.Stop();
            // Clearing the cache makes the next camera update repaint in full, not skip as
            // unchanged.
            _cameraInspectorState = null;
        }
    }

    // The camera scene at the playhead, looked up by its source position.
    private RecordingCameraScene? CameraInspectorScene(RecordingCameraScenes scenes,
        TimeSpan? position = null)
    {
        // Without an explicit position, this uses the playback position, or zero when there is no
        // session. Scenes are looked up by source time, so the screen time is converted first.
        TimeSpan screen = position ?? _playbackSession?.Position ?? TimeSpan.Zero;
        TimeSpan source = SourcePositionForPlayback(screen);
        // Returns null when there are no scenes.
        return scenes?.SceneForInspector(_selectedCameraSceneId, source.TotalSeconds,
            OriginalVideoDuration());
    }

    private void UpdateCameraInspector(TimeSpan? position = null)
    {
        if (_videoInspector != VideoInspector.Camera || !ShowingProjectVideo ||
            _windowClosed)
        {
            return;
        }
        var scenes = CurrentCameraScenes();
        var scene = CameraInspectorScene(scenes, position);
        bool canEdit = CanEditVideo();
        bool canChange = scene.HasValue && canEdit && CanChangeCameraScene();
        bool canAddExample = canEdit && !_cameraExamplesOpen && !_savingVideoEdit &&
            OriginalVideoDuration() > 0d;
        // Tuple of every input that shapes the panel. When it matches the previous one, the
        // controls are already correct and the update is skipped.
        var state = (scene, scenes != null, canEdit, canChange, canAddExample);
        if (_cameraInspectorState is { } prior &&
            prior.Item1 == state.Item1 && prior.Item2 == state.Item2 &&
            prior.Item3 == state.Item3 && prior.Item4 == state.Item4 &&
            prior.Item5 == state.Item5)
        {
            return;
        }
        _cameraInspectorState = state;
        VideoCameraUpgradeNotice.Visibility = canEdit ? Visibility.Collapsed : Visibility.Visible;
        VideoCameraExamplesButton.IsEnabled = canAddExample;
        foreach (var card in _cameraInspectorCards)
        {
            card.Button.IsEnabled = canChange;
            card.Select(card.Layout == scene?.Layout);
        }
        // No scene and no track gives "VideoCameraNoTrack". No scene with a track gives
        // "VideoCameraChooseTime". A Cutout scene while cutout playback is unavailable gives
        // "VideoCameraCutoutUnavailable". Any other case shows no hint.
        string? hintKey = scene is null
            ? scenes is null ? "VideoCameraNoTrack" : "VideoCameraChooseTime"
            : scene.Value.Layout == RecordingCameraLayout.Cutout
                && _playbackCutoutUnavailable ? "VideoCameraCutoutUnavailable" : null;
        VideoCameraInspectorHint.Text = hintKey is null ? string.Empty : LicenseText(hintKey);
        VideoCameraInspectorHint.Visibility = hintKey is null ? Visibility.Collapsed : Visibility.Visible;
    }

    private async System.Threading.Tasks.Task ApplyInspectorCameraLayoutAsync(
        RecordingCameraLayout layout)
    {
        // Change the scene under the playhead.
        var scenes = CurrentCameraScenes();
        // Resolved at click time from the current playback position. If no scene is there, the
        // click does nothing.
        var scene = CameraInspectorScene(scenes);
        if (scene is { } found)
        {
            await SetCameraLayoutAsync(found.Id, layout);
        }
    }

    private async void VideoCameraUnlock_Click(object sender, RoutedEventArgs args)
    {
        await RequireVideoEditingAccessAsync();
        // Because of the state cache, this repaints only if unlocking changed canEdit or another
        // input.
        UpdateCameraInspector();
    }

#nullable disable
    /// <summary>
    /// Returns true once the capture is shown in the editor. It returns false if the window closes,
    /// a newer navigation supersedes this one, pending edits fail to save, or the window lifetime
    /// is cancelled.
    /// </summary>
    private async System.Threading.Tasks.Task<bool> OpenSavedBrowserProjectAsync(
        SavedCaptureProject capture, BrowserCaptureOutput output,
        bool userInitiated, long sourceNavigation,
        OpenedProject tutorialOriginal, string recoveryFolder)
    {
        if (_windowClosed) return false;
        // A user-initiated open pins the current revision and goes stale when any newer navigation
        // happens. A passive open is checked against its source revision through
        // EnsurePassiveProjectRevision. Current() is re-checked after every await.
        long navigation = userInitiated ? _projectNavigationRevision : sourceNavigation;
        bool Current() => !_windowClosed && (userInitiated
            ? navigation == _projectNavigationRevision
            : EnsurePassiveProjectRevision(navigation));
        try
        {
            // A passive open refreshes the library before anything else.
            if (!userInitiated) await RefreshProjectLibraryAsync();
            if (tutorialOriginal is not null)
            {
                // Re-record path: if stale, or if passive and the original is no longer the
                // current project, the revision is deferred, not applied.
                var pending = new PendingTutorialRevision(capture, recoveryFolder);
                if (!Current() || !userInitiated
                    && !TryGetCurrentProject(tutorialOriginal, out _))
                {
                    return DeferTutorialRerecord(tutorialOriginal, pending);
                }
                ShowMainWindow();
                bool completed = await CompleteTutorialRerecordAsync(
                    tutorialOriginal, pending, null, true, userInitiated);
                if (completed && recoveryFolder is not null && !_windowClosed)
                {
                    StatusText.Text = LicenseText("BrowserRecordingFolderRetained", recoveryFolder);
                }
                return completed;
            }
            if (!Current()) return false;
            var current = _openedProject;
            // Unsaved edits in the open project are saved first; a failed save aborts the open.
            if (current is not null && HasPendingProjectEdits(current) &&
                !await SavePendingProjectEditsAsync(current))
            {
                return false;
            }
            if (!Current()) return false;
            var opened = await _projectLibrary.OpenSavedCaptureAsync(
                capture, _lifetimeCancellation.Token);
            if (!Current() || !CanReplaceCaptureView()) return false;
            // Guide outputs open in the Steps workspace; every other output opens in Video.
            var recordWorkspace = output is BrowserCaptureOutput.GuideRecording or
                BrowserCaptureOutput.GuideWithoutRecording
                ? Windows.Project.ProjectEditorWorkspace.Steps
                : Windows.Project.ProjectEditorWorkspace.Video;
            // When the prepared capture does not deconstruct, this throws an exception that is not
            // caught here and so reaches the caller.
            if (Windows.Project.ProjectWorkspacePreference.PrepareSavedCapture(
                opened, recordWorkspace) is not (var project, var initialWorkspace))
            {
                throw new InvalidOperationException(LicenseText("VideoMediaSourceChanged"));
            }
            ShowMainWindow();
            if (!await OpenProjectInEditorAsync(project, initialWorkspace, Current))
            {
                return false;
            }
            if (project.BrowserTutorialChangedOnHandoff)
            {
                StatusText.Text = LicenseText("BrowserTutorialHandoffChanged");
            }
            // Written after the handoff message, so it replaces it when both apply.
            if (recoveryFolder is not null)
            {
                StatusText.Text = LicenseText(
                    "BrowserRecordingFolderRetained", recoveryFolder);
            }
            bool openedFirstSegment = initialWorkspace ==
                Windows.Project.ProjectEditorWorkspace.Steps;
            // Opening in Steps focuses the first step row and returns early, skipping the tutorial
            // preview below.
            if (openedFirstSegment && PrimaryProjectStepRow() is { } firstSegment)
            {
                ProjectStepList.ScrollIntoView(firstSegment);
                ProjectStepList.Focus(FocusState.Programmatic);
                return true;
            }
            if (output == BrowserCaptureOutput.VideoTutorial && HasBrowserTutorial(project))
            {
                StatusText.Text = LicenseText("BrowserTutorialSaved");
                await ShowBrowserTutorialPreviewAsync(project, false, false);
            }
            return true;
        }
        catch (OperationCanceledException) when (_lifetimeCancellation.IsCancellationRequested)
        {
            // Only cancellation caused by the window lifetime is absorbed; any other cancellation
            // propagates.
            return false;
        }
    }

    private async Task EditSharedBrandAsync(bool importing)
    {
        // SaveSettingsButton doubles as the busy flag, so a second import or export cannot start
        // while one is running.
        if (_windowClosed || !SaveSettingsButton.IsEnabled) return;
        SaveSettingsButton.IsEnabled = false;
        ShowBrandPresetStatus(string.Empty);
        ApplyBrandFilePresentation(CurrentExportEntitlement());
        var cancellation = _lifetimeCancellation.Token;
        try
        {
            // The license is initialized before the entitlement check, so the check sees the
            // loaded license.
            await _licenseManager.InitializeAsync(cancellation);
            cancellation.ThrowIfCancellationRequested();
            // Throws BrandPresetTeamRequiredException when not allowed; it is handled below as the
            // locked status.
            RequireTeamBrandPreset();
            if (importing)
            {
                await PickBrandPresetAsync(cancellation);
            }
            else
            {
                await ExportBrandPresetAsync(cancellation);
            }
        }
        catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
        {
        }
        catch (BrandPresetTeamRequiredException)
        {
            if (!_windowClosed)
            {
                ShowBrandPresetStatus(LicenseText("BrandPresetLocked"));
            }
        }
        catch (BrandPresetDestinationChangedException)
        {
            if (!_windowClosed)
            {
                ShowBrandPresetStatus(LicenseText("ScreenshotDeliveryDestinationChanged"));
            }
        }
        catch (Windows.Project.ProjectFileContentChangedException)
        {
            if (!_windowClosed)
            {
                // A file changing underneath counts as a failure for an import and as a changed
                // destination for an export.
                ShowBrandPresetStatus(LicenseText(importing
                    ? "BrandPresetFailure" : "ScreenshotDeliveryDestinationChanged"));
            }
        }
        catch (Exception exception) when
            (exception is IOException or InvalidDataException or
                UnauthorizedAccessException or InvalidOperationException or
                ArgumentException or System.Runtime.InteropServices.COMException)
        {
            if (!_windowClosed)
            {
                ShowBrandPresetStatus(LicenseText("BrandPresetFailure"));
            }
        }
        finally
        {
            if (!_windowClosed)
            {
                // Restores the button and reapplies the license presentation, which depends on the
                // entitlement the export path may have refreshed. Skipped once the window is
                // closed.
                SaveSettingsButton.IsEnabled = true;
                ApplyLicensePresentation();
            }
        }
    }

    private static ProjectFileFingerprint CaptureBrandPresetDestination(string path)
    {
        // Returns null when no version can be read from the path; nullable checks are disabled in
        // this region.
        return ProjectMediaVersion.Read(path) is { } version
            ? ProjectFileFingerprint.Capture(path, version)
            : null;
    }

    private void RequireTeamBrandPreset()
    {
        if (!Windows.Export.ExportEntitlementPolicy.AllowsSharedBrandPresets(
            CurrentExportEntitlement()))
        {
            throw new BrandPresetTeamRequiredException();
        }
    }

    private void ShowBrandPresetStatus(string text)
    {
        BrandPresetStatusText.Text = text;
        // An empty text hides the status line, as at the start of each preset edit.
        BrandPresetStatusText.Visibility = text.Length == 0
            ? Visibility.Collapsed : Visibility.Visible;
    }

    private async void BrandPresetUpgrade_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Only cancellation caused by the window lifetime is absorbed here.
            await ShowLicenseCenterAsync(LicenseText("BrandPresetLocked"), true, false, null);
        }
        catch (OperationCanceledException) when (_lifetimeCancellation.IsCancellationRequested)
        {
        }
    }

    /// <summary>
    /// EditSharedBrandAsync catches only the listed exception types; any other exception escapes
    /// this async void handler.
    /// </summary>
    private async void ImportBrandPreset_Click(object sender, RoutedEventArgs e) =>
        await EditSharedBrandAsync(importing: true);

    private async void ExportBrandPreset_Click(object sender, RoutedEventArgs e) =>
        await EditSharedBrandAsync(importing: false);
}
