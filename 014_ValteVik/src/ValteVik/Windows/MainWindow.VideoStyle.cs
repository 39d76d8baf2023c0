/*
 * Runs the video Style inspector: canvas sliders for inset, corners and shadow, a library of saved
 * style presets, and the timeline filmstrips. UpdateVideoStyleInspector is the central refresh. It
 * enables controls through the CanStartVideoStyleCommand gate and the license check, and it starts
 * a preset load when needed. Preset load, save and delete set busy or dialog flags that close the
 * gate, then refresh the inspector again in finally. A slider drag keeps a draft canvas that only
 * the preview uses, and the draft is saved only when the drag commits. Filmstrip sessions cache
 * decoded frames per source time and queue images until their frames load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using ValteVik.Windows.Project;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Dispatching;
using ValteVik.Intelligence;
using ValteVik.Contracts;
using VirtualKey = global::Windows.System.VirtualKey;
using VirtualKeyModifiers = global::Windows.System.VirtualKeyModifiers;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    /// <summary>
    /// Must run before the inspector is shown, because it creates the canvas sliders and the reel
    /// guide controls.
    /// </summary>
    void InitializeVideoStyleInspector()
    {
        SetAccessibleLabel(VideoInspectorStyleButton, "VideoInspectorStyle");
        ToolTipService.SetPlacement(VideoInspectorStyleButton, PlacementMode.Right);
        VideoStyleCanvasHeading.Text = LicenseText("VideoStyleCanvasHeading");
        VideoStyleBackgroundHeading.Text = LicenseText("VideoStyleBackgroundHeading");
        VideoStyleUpgradeTitle.Text = LicenseText("VideoInspectorProTitle");
        VideoStyleUpgradeDetail.Text = LicenseText("VideoInspectorProDetail");
        VideoStyleUnlockButton.Content = LicenseText("VideoInspectorUnlock");
        VideoStylePresetsHeading.Text = LicenseText("VideoStylePresets");
        VideoStyleSavePresetButton.Content = LicenseText("VideoStyleSavePreset");
        VideoStyleResetButton.Content = LicenseText("VideoCanvasResetStyle");
        VideoStylePresetsButton.Content = LicenseText("VideoStyleApplyPreset");
        VideoStyleSavePresetButton.Click += async (_, _) => await NameVideoStylePresetAsync();
        // Reset replaces the whole canvas with the default RecordingCanvas value instead of
        // clearing single properties.
        VideoStyleResetButton.Click += async (_, _) => await ChangeVideoCanvasAsync(_ => default);
        VideoStyleUnlockButton.Click += async (_, _) =>
        {
            await RequireVideoEditingAccessAsync();
            // This refresh is what shows the controls once access is granted, because the unlock
            // flow does not refresh the inspector itself.
            UpdateVideoStyleInspector();
        };
        InitializeVideoReelGuide();
        InitializeVideoStyleSliders();
    }

    void VideoInspectorStyle_Click(object sender, RoutedEventArgs args)
    {
        // Clearing the flag makes the next refresh reload the preset library when the tab opens.
        _readVideoPresetLibrary = false;
        SetVideoInspector(VideoInspector.Style);
    }

    /// <summary>
    /// Any open dialog, pending save, or busy preset operation closes this gate, so new style
    /// commands cannot overlap with one already in progress.
    /// </summary>
    bool CanStartVideoStyleCommand => !_windowClosed && !_applicationExitInProgress &&
        !_licenseDialogOpen && !_savingVideoEdit && !_videoPresetLibraryBusy && !_videoPresetDialogOpen &&
        _videoInspector == VideoInspector.Style && ShowingProjectVideo &&
        ProjectPanel.Visibility == Visibility.Visible && _videoTrimState is not null;

    void UpdateVideoStyleInspector()
    {
        // Nothing is updated while another inspector tab is shown, so the controls are only
        // refreshed when the Style tab is opened again.
        if (_windowClosed || _videoInspector != VideoInspector.Style) return;
        var paid = CanEditVideo();
        // When the license state flips, the preset list is marked unread so it is fetched again
        // under the new access.
        if (_videoStyleWasPaid != paid)
        {
            _readVideoPresetLibrary = false;
            _videoStyleWasPaid = paid;
        }
        var ready = CanStartVideoStyleCommand && paid;
        // With no trim state loaded, the default canvas drives the control states.
        var saved = _videoTrimState?.Canvas ?? default;
        VideoStyleUpgradeNotice.Visibility = paid ? Visibility.Collapsed : Visibility.Visible;
        VideoStyleUnlockButton.IsEnabled = !_licenseDialogOpen;
        VideoCanvasMenu.IsEnabled = VideoBackgroundMenu.IsEnabled = VideoCanvasScaleButton.IsEnabled = ready;
        // Framing only matters when the canvas differs from the source shape, meaning a custom
        // size or a non-original aspect.
        VideoFramingMenu.IsEnabled = ready && (saved.CustomSize is not null || saved.Aspect != RecordingAspect.Original);
        VideoStyleSavePresetButton.IsEnabled = VideoStylePresetsButton.IsEnabled = ready;
        VideoStyleResetButton.IsEnabled = ready && !saved.IsOriginal;
        VideoReelGuideControls.Visibility = saved.IsPortrait ? Visibility.Visible : Visibility.Collapsed;
        VideoReelGuidePicker.IsEnabled = ready;
        UpdateVideoStyleSliders(ready, saved);
        // The load is fire-and-forget. It sets the read flag before awaiting, so the refresh it
        // triggers does not start a second load.
        if (ready && !_readVideoPresetLibrary) _ = RefreshVideoStylePresetsAsync();
    }

    async Task RefreshVideoStylePresetsAsync()
    {
        // The busy flag closes the command gate for the whole load, which disables the controls
        // while it runs.
        _readVideoPresetLibrary = true;
        _videoPresetLibraryBusy = true;
        UpdateVideoStyleInspector();
        try
        {
            var presets = await _videoStylePresetStore.LoadAsync(_lifetimeCancellation.Token);
            if (_windowClosed) return;
            ShowVideoStylePresets(presets);
            VideoStyleFeedback.Visibility = Visibility.Collapsed;
        }
        catch (OperationCanceledException) when (_lifetimeCancellation.IsCancellationRequested)
        {
            return;
        }
        catch (Exception exception) when (IsVideoEditError(exception))
        {
            if (_windowClosed) return;
            ShowVideoStylePresets([]);
            ShowVideoStyleFeedback("VideoStylePresetsLoadFailed");
        }
        finally
        {
            _videoPresetLibraryBusy = false;
            UpdateVideoStyleInspector();
        }
    }

    void ShowVideoStylePresets(IReadOnlyList<RecordingStylePreset> presets)
    {
        // An empty library hides the apply button and drops its old flyout.
        VideoStylePresetsButton.Visibility = presets.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        if (presets.Count == 0)
        {
            VideoStylePresetsButton.Flyout = null;
            return;
        }
        // A fresh flyout is built each time, with one apply item per preset followed by a Delete
        // submenu that lists the same names.
        var flyout = new MenuFlyout();
        var deleteMenu = new MenuFlyoutSubItem { Text = LicenseText("VideoStyleDeletePreset") };
        foreach (var preset in presets)
        {
            var apply = new MenuFlyoutItem { Text = preset.Name };
            apply.Click += async (_, _) => await ApplyVideoStylePresetAsync(preset);
            flyout.Items.Add(apply);
            var delete = new MenuFlyoutItem { Text = preset.Name };
            delete.Click += async (_, _) => await UpdateVideoStylePresetsAsync(
                token => _videoStylePresetStore.DeleteAsync(preset.Id, () => CanStartVideoStyleCommand && CanEditVideo(), token));
            deleteMenu.Items.Add(delete);
        }
        flyout.Items.Add(new MenuFlyoutSeparator());
        flyout.Items.Add(deleteMenu);
        VideoStylePresetsButton.Flyout = flyout;
    }

    async Task NameVideoStylePresetAsync()
    {
        if (!await RequireVideoEditingAccessAsync() || !CanStartVideoStyleCommand) return;
        // The dialog flag closes the command gate while the name prompt is open.
        _videoPresetDialogOpen = true;
        VideoStyleSavePresetButton.Flyout?.Hide();
        UpdateVideoStyleInspector();
        try
        {
            var name = await PromptLicenseTextAsync(
                LicenseText("VideoStyleSavePreset"), LicenseText("VideoStyleSavePresetPrompt"),
                LicenseText("LicenseNamePlaceholder"), LicenseText("LicenseSave"), LicenseText("LicenseCancel"));
            // A blank or whitespace name cancels the action, and so does a gate that has closed
            // while the prompt was open.
            if (string.IsNullOrWhiteSpace(name) || !CanStartVideoStyleCommand) return;
            await UpdateVideoStylePresetsAsync(
                token => _videoStylePresetStore.SaveAsync(name, _videoTrimState?.Canvas ?? default, () => CanStartVideoStyleCommand && CanEditVideo(), token));
        }
        finally
        {
            _videoPresetDialogOpen = false;
            UpdateVideoStyleInspector();
        }
    }

    /// <summary>
    /// Runs one store operation given as a delegate and shows the preset list it returns. It
    /// returns true only when the operation finished. Access errors, the preset limit and other
    /// video-edit errors each map to their own feedback message and a false result.
    /// </summary>
    async Task<bool> UpdateVideoStylePresetsAsync(
        Func<CancellationToken, Task<IReadOnlyList<RecordingStylePreset>>> update)
    {
        // Access and the gate are checked again here because callers reach this method from menu
        // clicks.
        if (!await RequireVideoEditingAccessAsync() || !CanStartVideoStyleCommand) return false;
        _videoPresetLibraryBusy = true;
        // Old feedback is hidden before the attempt, so only the outcome of this operation is
        // shown.
        VideoStyleFeedback.Visibility = Visibility.Collapsed;
        UpdateVideoStyleInspector();
        try
        {
            var presets = await update(_lifetimeCancellation.Token);
            if (!_windowClosed) ShowVideoStylePresets(presets);
            return true;
        }
        catch (OperationCanceledException) when (_lifetimeCancellation.IsCancellationRequested)
        {
            return false;
        }
        catch (RecordingEditAccessException)
        {
            if (!_windowClosed) ShowVideoStyleFeedback("ExportEditedVideoRequiresPro");
        }
        catch (RecordingStylePresetLimitException)
        {
            if (!_windowClosed) ShowVideoStyleFeedback("VideoStylePresetLimit");
        }
        catch (Exception exception) when (IsVideoEditError(exception))
        {
            if (!_windowClosed) ShowVideoStyleFeedback("VideoStylePresetsSaveFailed");
        }
        finally
        {
            _videoPresetLibraryBusy = false;
            UpdateVideoStyleInspector();
        }
        return false;
    }

    void ShowVideoStyleFeedback(string key, params object[] arguments)
    {
        // The key is resolved through LicenseText with the optional format arguments.
        VideoStyleFeedback.Text = LicenseText(key, arguments);
        VideoStyleFeedback.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// The preview canvas is chosen in this order: the default canvas while a focus pick is active,
    /// otherwise the draft from an ongoing slider drag, otherwise the saved canvas.
    /// </summary>
    RecordingCanvas VisibleVideoCanvas =>
        _videoFocusPick is not null
            ? default
            : _videoStyleSliderDraft is { } draft
                ? draft.Canvas
                : _videoTrimState?.Canvas ?? default;

    /// <summary>
    /// Maximums are in canvas units, and the sliders show value times 100. Inset therefore runs
    /// 0–22, corners 0–10 and shadow 0–100.
    /// </summary>
    void InitializeVideoStyleSliders()
    {
        AddVideoStyleSlider("VideoCanvasInset", 0.22d,
            canvas => canvas.Inset, (canvas, value) => canvas with { Inset = value });
        AddVideoStyleSlider("VideoCanvasCorners", 0.1d,
            canvas => canvas.CornerRadius, (canvas, value) => canvas with { CornerRadius = value });
        AddVideoStyleSlider("VideoCanvasShadow", 1,
            canvas => canvas.Shadow, (canvas, value) => canvas with { Shadow = value });
    }

    void AddVideoStyleSlider(string key, double maximum,
        Func<RecordingCanvas, double> read, Func<RecordingCanvas, double, RecordingCanvas> change)
    {
        var slider = CreateCanvasSlider(key, 0, maximum, 0);
        // Registering the slider with its reader lets UpdateVideoStyleSliders rebind every slider
        // from the saved canvas.
        _canvasStyleSliders.Add((slider, read));
        VideoStyleSliders.Children.Add(slider);
        TrackVideoCanvasSlider(VideoStyleSliders, slider, read, change,
            () => !_bindingVideoStyleSliders && CanStartVideoStyleCommand && CanEditVideo(),
            message => ShowVideoStyleFeedback("VideoCanvasSaveFailed", message));
    }

    void TrackVideoCanvasSlider(StackPanel panel, Slider slider,
        Func<RecordingCanvas, double> read, Func<RecordingCanvas, double, RecordingCanvas> change,
        Func<bool> canEdit, Action<string>? reportFailure = null) =>
        ScreenshotBackgroundControls.TrackSlider(panel, slider,
            () =>
            {
                // Each change rebuilds the draft from the saved canvas, not from the previous
                // draft. For example, an inset slider at 11 gives Inset 0.11. Only the layout is
                // updated, and nothing is saved here.
                if (_videoTrimState is not { } trimState
                    || _openedProject is not { } project) return;
                _videoStyleSliderDraft = new(slider, project, trimState,
                    change(trimState.Canvas, slider.Value / 100),
                    canEdit);
                UpdateVideoCanvasLayout();
            },
            () => CommitVideoStyleSliderAsync(slider, reportFailure),
            () =>
            {
                // Only the slider that owns the draft may cancel it.
                if (_videoStyleSliderDraft?.Slider == slider) CancelVideoStyleSliderDraft();
            },
            () => canEdit() && (_videoStyleSliderDraft is null || _videoStyleSliderDraft.Slider == slider),
            () => read(_videoTrimState?.Canvas ?? default) * 100);

    async Task CommitVideoStyleSliderAsync(Slider slider, Action<string>? reportFailure)
    {
        // The draft is cleared before the await, so a second commit for the same slider finds
        // nothing to save.
        if (_videoStyleSliderDraft is not { } draft || draft.Slider != slider) return;
        _videoStyleSliderDraft = null;
        // The draft is discarded unless editing is still allowed, the trim state is the same
        // instance the drag started from, and the project is still the one being edited.
        if (draft.CanEdit()
            && ReferenceEquals(_videoTrimState, draft.State)
            && IsCurrentRecordingExportProject(draft.Project))
        {
            await SaveVideoEditAsync(draft.Project, draft.State with { Canvas = draft.Canvas },
                "VideoCanvasSaveFailed", reportFailure: reportFailure);
        }
        if (_windowClosed) return;
        UpdateVideoStyleInspector();
        UpdateVideoCanvasLayout();
    }

    void CancelVideoStyleSliderDraft()
    {
        if (_videoStyleSliderDraft is null) return;
        _videoStyleSliderDraft = null;
        if (_windowClosed) return;
        UpdateVideoStyleInspector();
        UpdateVideoCanvasLayout();
    }

    void UpdateVideoStyleSliders(bool ready, RecordingCanvas saved)
    {
        // A draft is dropped when edit permission is lost or the trim state has been replaced,
        // because committing it would apply the change to outdated data.
        if (_videoStyleSliderDraft is { } draft && (!draft.CanEdit()
            || !ReferenceEquals(draft.State, _videoTrimState)))
        {
            _videoStyleSliderDraft = null;
            UpdateVideoCanvasLayout();
        }
        _bindingVideoStyleSliders = true;
        try
        {
            foreach (var (slider, read) in _canvasStyleSliders)
            {
                slider.IsEnabled = ready;
                // While a draft exists, slider values are left alone so the user's drag is not
                // snapped back to the saved value.
                if (_videoStyleSliderDraft is null) slider.Value = read(saved) * 100;
            }
        }
        finally
        {
            _bindingVideoStyleSliders = false;
        }
    }

    /// <summary>
    /// The timeline track sits below the focus track and shifts down one pitch when a focus track
    /// is present.
    /// </summary>
    double VideoTimelineTrackTop =>
        VideoFocusTrackTop + (HasVideoFocusTrack ? VideoFocusTrackPitch : 0);

    void UpdateVideoFilmstrip()
    {
        // Without a visible project video, a recording path or a positive timeline duration, the
        // filmstrip session is stopped.
        if (_windowClosed || !ShowingProjectVideo
            || ProjectPanel.Visibility != Visibility.Visible
            || _openedProject is not { RecordingPath: { } path }
            || _videoTimelineViewport.Duration <= 0)
        {
            StopVideoFilmstrip();
            return;
        }

        // A new session is started when the recording path changes, compared case-insensitively.
        // Its token is linked to the window lifetime, so closing the window cancels it.
        if (!string.Equals(_videoFilmstrip?.SourcePath, path, StringComparison.OrdinalIgnoreCase))
        {
            StopVideoFilmstrip();
            _videoFilmstrip = new(path,
                CancellationTokenSource.CreateLinkedTokenSource(_lifetimeCancellation.Token), null);
        }
        var duration = OriginalVideoDuration();
        var mapping = BrowserPlaybackTimeline;
        var offset = VideoTimelineScroll.HorizontalOffset;
        // Tiles follow the visible source clips when there are any, and otherwise the browser
        // playback timeline mapping.
        var tiles = VisibleSourceClips() is { } clips
            ? VideoFilmstripLayout.VisibleClipTiles(_videoTimelineViewport, offset, duration, clips)
            : VideoFilmstripLayout.VisibleTiles(_videoTimelineViewport, offset, duration, mapping);
        UpdateFilmstrip(_videoFilmstrip, VideoTimelineFilmstrip, tiles, offset, duration);
        UpdateCameraFilmstrip(path, offset, duration);
    }

    void UpdateCameraFilmstrip(string path, double offset, double duration)
    {
        // Without camera scenes or camera info, the camera filmstrip is stopped.
        if (CurrentCameraScenes() is not { } scenes || _playbackCameraInfo is not { } camera)
        {
            StopFilmstrip(ref _cameraFilmstrip, VideoTimelineCameraFilmstrip);
            return;
        }
        // The camera session is replaced whenever the camera info object changes, since the
        // comparison is by reference.
        if (!ReferenceEquals(_cameraFilmstrip?.Camera, camera))
        {
            StopFilmstrip(ref _cameraFilmstrip, VideoTimelineCameraFilmstrip);
            _cameraFilmstrip = new(path,
                CancellationTokenSource.CreateLinkedTokenSource(_lifetimeCancellation.Token), camera);
        }
        var tiles = VideoFilmstripLayout.VisibleCameraTiles(_videoTimelineViewport, offset, duration, scenes, camera);
        UpdateFilmstrip(_cameraFilmstrip, VideoTimelineCameraFilmstrip, tiles, offset, duration);
    }

    void UpdateFilmstrip(FilmstripSession session, Canvas canvas,
        IReadOnlyList<VideoFilmstripTile> tiles, double offset, double duration)
    {
        // A session marked unavailable is left untouched.
        if (session.Unavailable) return;
        // The frame time tolerance is duration/96 seconds, clamped to 0.045–0.4. For example, 20 s
        // gives about 0.208 s, 2 s clamps up to 0.045 s, and 60 s clamps down to 0.4 s.
        session.Tolerance = TimeSpan.FromSeconds(Math.Clamp(duration / 96, 0.045, 0.4));
        // When the tile set is unchanged, only the vertical positions are refreshed, because lanes
        // can move while the images can be reused.
        if (session.Tiles.SequenceEqual(tiles))
        {
            foreach (var image in canvas.Children.OfType<Microsoft.UI.Xaml.Controls.Image>())
                if (image.Tag is VideoFilmstripTile tile)
                    image.SetValue(Canvas.TopProperty, FilmstripTop(session, tile));
            return;
        }
        session.Tiles = tiles;
        // When the tiles change, pending requests and images are discarded together, so stale
        // images are not filled later.
        session.Pending.Clear();
        canvas.Children.Clear();
        var viewportCenter = offset + _videoTimelineViewport.VisibleWidth / 2;
        // Fill the viewport from the centered thumbnail outward instead of left to right.
        foreach (var tile in tiles.OrderBy(tile => Math.Abs(tile.VisibleLeft + tile.VisibleWidth / 2 - viewportCenter)))
        {
            // Thumbnails are 56 high at 16:9 (about 99.6 wide), clipped to the part of the tile
            // that is visible relative to the tile's own left edge.
            var image = new Microsoft.UI.Xaml.Controls.Image
            {
                Width = 56d * 16 / 9, Height = 56,
                Stretch = Stretch.UniformToFill, Tag = tile,
                Clip = new RectangleGeometry
                {
                    Rect = new global::Windows.Foundation.Rect(
                        tile.VisibleLeft - tile.Left, 0, tile.VisibleWidth,
                        56),
                },
            };
            if (session.Frames.TryGetValue(tile.SourceTime, out var cached)) image.Source = cached;
            else
            {
                // Tiles that share a source time share one pending entry, so each frame is
                // requested once and fills every image waiting for it.
                if (!session.Pending.TryGetValue(tile.SourceTime, out var images))
                    session.Pending.Add(tile.SourceTime, images = []);
                images.Add(image);
            }
            Canvas.SetLeft(image, tile.Left);
            Canvas.SetTop(image, FilmstripTop(session, tile));
            AutomationProperties.SetAccessibilityView(image, AccessibilityView.Raw);
            canvas.Children.Add(image);
        }
        // Only one loader runs per session, and a new one is started only when frames are still
        // missing.
        if (!session.Loading && session.Pending.Count > 0)
        {
            session.Loading = true;
            _ = LoadVideoFilmstripAsync(session);
        }
    }

    /// <summary>
    /// Camera sessions use the camera scene track, and screen sessions use the lane and clip track
    /// of each tile.
    /// </summary>
    double FilmstripTop(FilmstripSession session, VideoFilmstripTile tile) =>
        session.Camera is null ? VideoTrackTop(tile.Lane, tile.ClipId) : CameraSceneTrackTop;
}
