/*
 * Switches the main window between its normal layout and a full-screen video presenter, and also
 * drives undo/redo of video edits and the setup of the media inspector. Entering full screen saves
 * the windowed presenter, its placement, its maximized state, the focused control and the enabled
 * accelerators. It then disables every accelerator except Escape and F11 and collapses the editing
 * chrome. Exiting puts the presenter back and then calls RestoreVideoWindowLayout, which clears
 * all of that saved state. A display request keeps the screen awake only while full-screen
 * playback runs in a visible, active window.
 */
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using Microsoft.Windows.AppNotifications;
using System.Buffers;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Resources;
using Windows.Globalization;
using Windows.Media.Playback;
using Windows.Storage.Pickers;
using Windows.System;
using Windows.System.Display;
using ValteVik.Contracts;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Project;
using ValteVik.Windows.RegionPicker;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Storage;
using ValteVik.Windows.Update;
using ValteVik.Windows.VideoCompositing;

namespace ValteVik.Windows;

public sealed partial class MainWindow : Window
{
    private void VideoFullScreenAccelerator_Invoked(
        KeyboardAccelerator sender,
        KeyboardAcceleratorInvokedEventArgs args)
    {
        // When the video can neither leave nor enter full screen, the handler returns without
        // setting Handled, so the key press stays unhandled.
        if (!VideoIsFullScreen && !CanEnterVideoFullScreen) return;
        args.Handled = true;
        ToggleVideoFullScreen();
    }

    private void ToggleVideoFullScreen()
    {
        if (VideoIsFullScreen)
        {
            ExitVideoFullScreen();
            return;
        }
        if (!CanEnterVideoFullScreen) return;

        // Picks, resizes, drags and slider drafts in progress are cancelled before the editing
        // panels are collapsed.
        CancelVideoFocusPick();
        CancelVideoFocusResize();
        CancelVideoPlacementDrag();
        CancelVideoStyleSliderDraft();
        // The focused control is saved so that RestoreVideoWindowLayout can give focus back to it;
        // the value is null when there is no XamlRoot or the focused element is not a Control.
        _videoWindowedFocus = RootLayout.XamlRoot is { } root
            ? FocusManager.GetFocusedElement(root) as Control
            : null;
        // The maximized state is saved on its own because ExitVideoFullScreen maximizes the window
        // again when restoring its placement fails.
        _videoWindowWasMaximized = AppWindow.Presenter is OverlappedPresenter { State: OverlappedPresenterState.Maximized };
        _videoWindowedPresenter = AppWindow.Presenter;
        // Placement is read only for an overlapped presenter; ExitVideoFullScreen passes it to
        // RestorePlacement.
        _videoWindowedPlacement = _videoWindowedPresenter is OverlappedPresenter
            ? WindowPlacement.ReadVisiblePlacement(_windowHandle)
            : null;
        // This flag is true only while the presenter is being changed, and the finally block
        // clears it even when the change throws.
        _changingVideoPresenter = true;
        try
        {
            AppWindow.SetPresenter(AppWindowPresenterKind.FullScreen);
            // Only accelerators that are enabled at this point are saved and disabled, so the exit
            // path re-enables just these and leaves already-disabled ones off.
            _windowedVideoAccelerators = RootLayout.KeyboardAccelerators
                .Where(gesture => gesture.IsEnabled &&
                    gesture.Key is not (VirtualKey.Escape or VirtualKey.F11))
                .ToArray();
            foreach (var gesture in _windowedVideoAccelerators) gesture.IsEnabled = false;
            ApplyVideoFullScreenLayout();
            // Focus goes to the play button when it is enabled and accepts focus; otherwise it
            // goes to the full-screen button.
            if (!VideoPreviewPlay.IsEnabled || !VideoPreviewPlay.Focus(FocusState.Programmatic))
                VideoFullScreenButton.Focus(FocusState.Programmatic);
        }
        catch (Exception error) when (IsVideoEditError(error))
        {
            Trace.TraceWarning("Could not enter full-screen video: {0}", error.Message);
            // If the presenter already became full screen, the full exit path runs; otherwise only
            // the saved state and the layout are reset. Both skip focus restore, and the failure
            // message is shown last because applying the layout hides the feedback text.
            if (AppWindow.Presenter.Kind == AppWindowPresenterKind.FullScreen)
                ExitVideoFullScreen(restoreFocus: false);
            else
                RestoreVideoWindowLayout(restoreFocus: false);
            ShowVideoFullScreenFailure("VideoFullScreenEnterFailed");
        }
        finally
        {
            _changingVideoPresenter = false;
        }
    }

    private bool ExitVideoFullScreen(bool restoreFocus = true)
    {
        // Returns false when no windowed state is saved, for example when full screen was never
        // entered or the window was already restored.
        if (_videoWindowedPresenter is not { } previousPresenter) return false;
        _changingVideoPresenter = true;
        try
        {
            if (AppWindow.Presenter.Kind == AppWindowPresenterKind.FullScreen)
            {
                // A saved overlapped presenter is not reused; the Default kind is set instead. Any
                // other kind of presenter is set back as it was saved.
                if (previousPresenter.Kind == AppWindowPresenterKind.Overlapped)
                    AppWindow.SetPresenter(AppWindowPresenterKind.Default);
                else
                    AppWindow.SetPresenter(previousPresenter);
            }
        }
        catch (Exception error) when (IsVideoEditError(error))
        {
            Trace.TraceWarning("Could not restore the video window: {0}", error.Message);
            // When the window is still full screen, the saved state is kept and false is returned,
            // so a later toggle can try to exit again. If the presenter left full screen anyway,
            // restoration continues.
            if (AppWindow.Presenter.Kind == AppWindowPresenterKind.FullScreen)
            {
                ShowVideoFullScreenFailure("VideoFullScreenExitFailed");
                return false;
            }
        }
        finally
        {
            _changingVideoPresenter = false;
        }

        // Geometry is fallback state. The OS exit above is authoritative and
        // never depends on this Win32 call succeeding.
        var restoredGeometry = AppWindow.Presenter is OverlappedPresenter &&
            _videoWindowedPlacement is { } placement &&
            WindowPlacement.RestorePlacement(_windowHandle, placement);
        // Maximize runs only as a fallback: the placement was not restored, the window was
        // maximized before, and the overlapped window is not maximized now.
        if (!restoredGeometry && _videoWindowWasMaximized &&
            AppWindow.Presenter is OverlappedPresenter { State: not OverlappedPresenterState.Maximized } overlapped)
        {
            try { overlapped.Maximize(); }
            catch (Exception error) when (IsVideoEditError(error))
            {
                Trace.TraceWarning("Could not restore the maximized video window: {0}", error.Message);
            }
        }
        // Clearing the saved presenter here makes a second ExitVideoFullScreen call return false
        // at the guard.
        RestoreVideoWindowLayout(restoreFocus);
        return true;
    }

    private void RestoreVideoWindowLayout(bool restoreFocus)
    {
        _videoWindowedPresenter = null;
        _videoWindowedPlacement = null;
        _videoWindowWasMaximized = false;
        // Re-enables only the accelerators that ToggleVideoFullScreen disabled.
        foreach (var gesture in _windowedVideoAccelerators) gesture.IsEnabled = true;
        _windowedVideoAccelerators = [];
        ApplyVideoFullScreenLayout();
        var focus = _videoWindowedFocus;
        _videoWindowedFocus = null;
        // Falls back to the full-screen button when no control was saved or it refuses focus, but
        // only if that button is enabled.
        if (restoreFocus && focus?.Focus(FocusState.Programmatic) != true &&
            VideoFullScreenButton.IsEnabled)
            VideoFullScreenButton.Focus(FocusState.Programmatic);
    }

    /// <summary>
    /// Every property is set from the same full-screen flag in both directions, so one method
    /// serves entry, exit and failure paths. For example, in full screen the tools column width is
    /// 0 and the panel margin is 0; in windowed mode they are 0.37 star and 8,8,8,0.
    /// </summary>
    private void ApplyVideoFullScreenLayout()
    {
        var full = VideoIsFullScreen;
        var visibility = full ? Visibility.Collapsed : Visibility.Visible;
        UpdateMainWindowTitleBarVisibility();
        ProjectEditorHeader.Visibility = visibility;
        ProjectPanel.Padding = full ? default : new Thickness(8);
        ProjectVideoWorkspace.RowSpacing = full ? 0 : 8;
        VideoWorkspacePanels.Margin = full
            ? default
            : new Thickness(8, 8, 8, 0);
        VideoToolsColumn.Width = full ? new GridLength(0) : new GridLength(0.37, GridUnitType.Star);
        VideoToolsPanel.Visibility = visibility;
        VideoPlaybackActions.Visibility = visibility;
        VideoCaptionStatusRow.Height = full ? new GridLength(0) : GridLength.Auto;
        VideoTimelinePanel.Visibility = visibility;
        ProjectRecordingPanel.BorderThickness = full ? default : new Thickness(1);
        ProjectRecordingPanel.CornerRadius = full ? default : new CornerRadius(6);
        // The opaque panel background is black in full screen and grey with each channel at 0x11
        // in windowed mode.
        var backgroundComponent = (byte)(full ? 0 : 0x11);
        ProjectRecordingPanel.Background = new SolidColorBrush(
            global::Windows.UI.Color.FromArgb(255, backgroundComponent, backgroundComponent, backgroundComponent));
        // The failure feedback is hidden on every layout pass, so ShowVideoFullScreenFailure must
        // run after this method.
        VideoFullScreenFeedback.Visibility = Visibility.Collapsed;
        VideoFullScreenIcon.Glyph = full ? "\uE73F" : "\uE740";
        SetAccessibleLabel(
            VideoFullScreenButton,
            full ? "VideoFullScreenExit" : "VideoFullScreenEnter");
        ApplyProjectEditorShell();
        ApplyVideoInspector();
        UpdateVideoCanvasLayout();
        RefreshVideoFullScreenControls();
    }

    private void ShowVideoFullScreenFailure(string key, params object[] args)
    {
        VideoFullScreenFeedback.Text = LicenseText(key, args);
        VideoFullScreenFeedback.Visibility = Visibility.Visible;
    }

    private void RefreshVideoFullScreenControls()
    {
        // Once the window has closed, the controls and the display request are left as they are.
        if (_windowClosed) return;
        var canToggle = CanEnterVideoFullScreen;
        // The button stays visible and enabled while in full screen even when entering is not
        // allowed, so the user can always leave full screen.
        VideoFullScreenButton.Visibility = canToggle || VideoIsFullScreen
            ? Visibility.Visible
            : Visibility.Collapsed;
        VideoFullScreenButton.IsEnabled = canToggle || VideoIsFullScreen;
        RefreshFullScreenDisplayRequest();
    }

    private void RefreshFullScreenDisplayRequest()
    {
        // All five conditions must hold; pausing playback or deactivating the window makes this
        // false, and the next refresh releases the request.
        var shouldKeepAwake =
            VideoIsFullScreen &&
            !_windowClosed &&
            AppWindow.IsVisible &&
            _videoWindowActive &&
            _playbackSession?.PlaybackState == MediaPlaybackState.Playing;
        try
        {
            // At most one request is held. The field is cleared before RequestRelease, so a
            // release that throws is not tried again on a later refresh.
            if (shouldKeepAwake && _fullScreenDisplayRequest is null)
            {
                var displayRequest = new DisplayRequest();
                displayRequest.RequestActive();
                _fullScreenDisplayRequest = displayRequest;
            }
            else if (!shouldKeepAwake && _fullScreenDisplayRequest is { } request)
            {
                _fullScreenDisplayRequest = null;
                request.RequestRelease();
            }
        }
        catch (Exception error) when (IsVideoEditError(error))
        {
            Trace.TraceWarning("Could not update the video display request: {0}", error.Message);
        }
    }
    /// <summary>
    /// Undo and redo need an open project video with trim state, and no save, drag, resize, move,
    /// preview load or native seek in progress.
    /// </summary>
    private bool CanRestoreVideoHistory =>
        !_windowClosed && !_applicationExitInProgress && ShowingProjectVideo &&
        ProjectPanel.Visibility == Visibility.Visible && !_savingVideoEdit && !_cameraExamplesOpen &&
        _videoCaptionDrag is null && _videoClipResize is null && _videoTrimDrag is null && _videoTrackMove is null &&
        _recordingPreviewLoad is null && _recordingPreviewOpened is null && _nativeVideoSeek is null &&
        _videoTrimState is not null;

    private void InitializeVideoHistory()
    {
        SetAccessibleLabel(VideoTimelineUndoButton, "VideoEditUndo");
        SetAccessibleLabel(VideoTimelineRedoButton, "VideoEditRedo");
    }

    private void UpdateVideoHistoryControls()
    {
        var enabled = CanRestoreVideoHistory;
        // Each button needs both the general permission and a history step in its own direction.
        VideoTimelineUndoButton.IsEnabled =
            enabled && _videoEditHistory.Next(redo: false) is not null;
        VideoTimelineRedoButton.IsEnabled =
            enabled && _videoEditHistory.Next(redo: true) is not null;
    }

    private async void VideoTimelineUndoButton_Click(object sender, RoutedEventArgs args) =>
        await RestoreVideoHistoryAsync(redo: false);

    private async void VideoTimelineRedoButton_Click(object sender, RoutedEventArgs args) =>
        await RestoreVideoHistoryAsync(redo: true);

    private async Task RestoreVideoHistoryAsync(bool redo)
    {
        // History, project, current trim state and target are captured before the access check is
        // awaited.
        var history = _videoEditHistory;
        var project = _openedProject;
        if (!CanRestoreVideoHistory || project?.RecordingPath is null ||
            _videoTrimState is not { } current ||
            history.Next(redo) is not { } target)
            return;
        if (!await RequireVideoEditingAccessAsync()) return;
        // After the await, the step is dropped silently if the history object, the trim state, the
        // target step or the open project changed in the meantime.
        if (!CanRestoreVideoHistory || !ReferenceEquals(history, _videoEditHistory) ||
            !ReferenceEquals(current, _videoTrimState) ||
            !ReferenceEquals(history.Next(redo), target) ||
            !IsCurrentRecordingExportProject(project))
            return;
        // When DiscardIfDiverged returns true, nothing is saved; a status message is shown and the
        // buttons are refreshed.
        if (history.DiscardIfDiverged(current))
        {
            StatusText.Text = LicenseText("VideoEditHistoryChanged");
            UpdateVideoHistoryControls();
            return;
        }
        CancelVideoFocusPick();
        CancelVideoFocusResize();
        CancelVideoPlacementDrag();
        CancelVideoStyleSliderDraft();

        // The target state is saved with recordHistory set to false. The history advances through
        // Applied only when the save succeeds, and it receives the state from before the restore.
        if (await SaveVideoEditAsync(
            project,
            target,
            failureKey: "VideoEditSaveFailed",
            recordHistory: false))
        {
            history.Applied(redo, current);
        }
        // The timeline and buttons are refreshed whether or not the save succeeded, as long as the
        // window is open and the same project is still current.
        if (!_windowClosed && IsCurrentRecordingExportProject(project))
        {
            UpdateVideoTimeline();
            UpdateVideoHistoryControls();
            EnsureCutPreview();
        }
    }

    /// <summary>
    /// Clears each selected id whose clip, scene, focus, placement or music clip no longer exists
    /// in the current state, for example after an undo removes the selected clip.
    /// </summary>
    private void ReconcileVideoEditSelection()
    {
        if (_selectedVideoClipId is { } selectedId &&
            (CurrentSourceClips() is not { } clips ||
            !clips.Items.Any(clip => clip.Id == selectedId)))
            _selectedVideoClipId = null;

        if (_selectedCameraSceneId is { } sceneId && CurrentCameraScenes()?.Find(sceneId) is null)
            _selectedCameraSceneId = null;

        if (_selectedVideoFocusId is { } focusId &&
            _videoTrimState?.Focus?.Find(focusId) is null)
            _selectedVideoFocusId = null;

        if (_selectedVideoPlacement is { } placementId &&
            _videoTrimState?.Placements?.Items.Any(
                item => item.Id == placementId) != true)
            _selectedVideoPlacement = null;

        if (_selectedVideoMusicClip is { } musicClipId &&
            _videoTrimState?.Music?.ContainsClip(musicClipId) != true)
            _selectedVideoMusicClip = null;
    }

    /// <summary>
    /// The asset limit is a lifted comparison: if the trim state or media library is null, "&lt;
    /// 100" evaluates to false, so import is blocked. With 99 assets import is allowed; with 100 it
    /// is not.
    /// </summary>
    private bool CanStartVideoMediaImport =>
        !_windowClosed && !_savingVideoEdit && !_applicationExitInProgress && !_licenseDialogOpen &&
        !_videoMediaPreviewOpen && _videoMediaImport is null && ShowingProjectVideo &&
        ProjectPanel.Visibility == Visibility.Visible && _videoInspector == VideoInspector.Media &&
        _videoTrimState?.MediaLibrary?.Assets.Count < 100;

    private void InitializeVideoMedia()
    {
        SetAccessibleLabel(VideoInspectorMediaButton, "VideoMediaHeading");
        ToolTipService.SetPlacement(VideoInspectorMediaButton, PlacementMode.Right);
        VideoMediaHeading.Text = LicenseText("VideoMediaHeading");
        VideoMediaImport.Content = LicenseText("VideoMediaImport");
        VideoMediaCancelImport.Content = LicenseText("LibraryCancel");
        // Cancel only signals the import in progress and refreshes the inspector; it does not wait
        // for the import to stop.
        VideoMediaCancelImport.Click += (_, _) => { _videoMediaImport?.Cancel(); UpdateVideoMediaInspector(); };
        VideoMediaRetryPreview.Content = LicenseText("VideoMediaRetryPreview");
        VideoMediaRetryPreview.Click += async (_, _) =>
        {
            // A retry runs only when a retry is flagged, a recording preview can be prepared, and
            // a project is open.
            if (!_videoPlacementPreviewNeedsRetry || !CanPrepareRecordingPreview() ||
                _openedProject is not { } project)
                return;
            // The displayed media is cleared first. Browser tutorial projects refresh their own
            // preview, and other projects clear _clipPreviewRevision before EnsureCutPreview runs.
            _displayedVideoMedia = null;
            UpdateVideoMediaInspector();
            if (HasBrowserTutorial(project))
                await ShowBrowserTutorialPreviewAsync(project, play: false, refresh: true);
            else
            {
                _clipPreviewRevision = null;
                EnsureCutPreview();
            }
        };
        VideoMediaUnlock.Content = LicenseText("VideoInspectorUnlock");
        // Unlock only runs the editing access check; its result is not used here.
        VideoMediaUnlock.Click += async (_, _) => await RequireVideoEditingAccessAsync();
        VideoMediaImport.Click += async (_, _) => await ImportVideoMediaAsync();
        InitializeVideoPlacements();
    }

    private void VideoInspectorMedia_Click(object sender, RoutedEventArgs args) =>
        SetVideoInspector(VideoInspector.Media);
}
