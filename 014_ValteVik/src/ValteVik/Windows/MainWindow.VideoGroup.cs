using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using ValteVik.Contracts;
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

// Video editing members the video files call: canvas layout, music clip commands, trim
// boundaries, style presets and step framing.
public sealed partial class MainWindow
{
    private static DependencyProperty VisibilityProperty => UIElement.VisibilityProperty;
    private static DependencyProperty IsEnabledProperty => Control.IsEnabledProperty;

    private bool HasVideoMusicSelection => ShowingProjectVideo && _selectedVideoMusicClip is { } id
        && _videoTrimState?.Music?.ContainsClip(id) == true;

    private bool HasCaptionSelection => ShowingProjectVideo && SelectedCaption is not null;

    private void SetVideoMusicFade(RecordingAudioFade fade)
    {
        if (_selectedVideoMusicClip is { } id)
            _ = EditVideoMusicAsync(music => music.SetFade(id, fade) ?? RejectVideoMusicRange(music));
    }

    private void SplitSelectedVideoMusic() => _ = SplitVideoMusicAsync();

    private void RemoveSelectedVideoMusic() => _ = RemoveSelectedVideoMusicClipAsync();

    /// <summary>Sets the trim start or end at the playback position, in recording time.</summary>
    private Task SetVideoTrimBoundaryAsync(bool start) => NudgePlaybackWithInterlockAsync(start);

    /// <summary>
    /// Sizes the preview canvas through the preview viewport (zoom, full screen and pan) at the
    /// canvas aspect, places the video card in it and refreshes the clip, backdrop, reel guide and
    /// focus preview that follow that layout.
    /// </summary>
    private void UpdateVideoCanvasLayout()
    {
        if (_windowClosed) return;
        var canvas = VisibleVideoCanvas;
        var session = _playbackSession;
        uint sourceWidth = session?.NaturalVideoWidth ?? 0, sourceHeight = session?.NaturalVideoHeight ?? 0;
        RecordingCanvasLayout? layout = null;
        LogicalRect? bounds = null;
        var knowsAspect = ShowingProjectVideo && sourceWidth > 0 && sourceHeight > 0;
        var fitted = UpdateVideoPreviewViewport(VideoPreviewScroll.ViewportWidth, VideoPreviewScroll.ViewportHeight,
            knowsAspect ? canvas.Resolve(sourceWidth, sourceHeight) : default, knowsAspect);
        if (fitted is { } rect)
        {
            bounds = new LogicalRect(0, 0, rect.Width, rect.Height);
            layout = canvas.Place(rect.Width, rect.Height, sourceWidth, sourceHeight);
        }
        _videoCanvasLayout = layout;
        ProjectVideoCanvas.Width = bounds?.Width ?? double.NaN;
        ProjectVideoCanvas.Height = bounds?.Height ?? double.NaN;
        // The canvas sits where the viewport centred it on the scroll surface.
        ProjectVideoCanvas.HorizontalAlignment = fitted is null ? HorizontalAlignment.Stretch : HorizontalAlignment.Left;
        ProjectVideoCanvas.VerticalAlignment = fitted is null ? VerticalAlignment.Stretch : VerticalAlignment.Top;
        ProjectVideoCanvas.Margin = fitted is { } at ? new Thickness(at.X, at.Y, 0, 0) : default;
        if (layout is { } placed)
        {
            ProjectVideoCard.HorizontalAlignment = HorizontalAlignment.Left;
            ProjectVideoCard.VerticalAlignment = VerticalAlignment.Top;
            ProjectVideoCard.Width = placed.VisibleCard.Width;
            ProjectVideoCard.Height = placed.VisibleCard.Height;
            ProjectVideoCard.Margin = new Thickness(placed.VisibleCard.X, placed.VisibleCard.Y, 0, 0);
        }
        else
        {
            ProjectVideoCard.HorizontalAlignment = HorizontalAlignment.Stretch;
            ProjectVideoCard.VerticalAlignment = VerticalAlignment.Stretch;
            ProjectVideoCard.Width = ProjectVideoCard.Height = double.NaN;
            ProjectVideoCard.Margin = default;
        }
        SetVideoClip(layout);
        SetVideoBackdrop(canvas, bounds);
        SetStyledVideoBackdrop(canvas, bounds, sourceWidth, sourceHeight);
        UpdateVideoReelGuide(canvas, bounds);
        UpdateVideoFocusPreview(session?.Position);
    }

    /// <summary>Shows the batch bar of the step list only while steps are being edited in the document.</summary>
    private void UpdateProjectStepSelectionBar()
    {
        var batch = _editingProjectSteps && !ShowingProjectVideo;
        var selected = batch ? ProjectStepList.SelectedItems.Count : 0;
        ProjectStepsSelectionBar.Visibility = ShowingProjectVideo ? Visibility.Collapsed : Visibility.Visible;
        ProjectStepsSelectedCount.Text = LicenseText("LibrarySelectedCount", selected);
        ProjectStepsSelectedCount.Visibility = ProjectStepsSelectAllButton.Visibility =
            ProjectStepsDeleteSelectedButton.Visibility = batch ? Visibility.Visible : Visibility.Collapsed;
        ProjectStepsDeleteSelectedButton.IsEnabled = batch && selected > 0 && CanEditProjectSteps();
    }

    private async Task ApplyVideoStylePresetAsync(RecordingStylePreset preset)
    {
        if (!CanStartVideoStyleCommand) return;
        await EditVideoCanvasAsync(_ => Task.FromResult<RecordingCanvas?>(preset.Canvas),
            message => ShowVideoStyleFeedback("VideoCanvasSaveFailed", message));
    }

    /// <summary>
    /// Saves a step's framing while the stored framing still matches the one shown; a changed step
    /// reports the screenshot-changed status.
    /// </summary>
    private async Task SaveStepFramingAsync(OpenedProject project, CaptureStep step, CaptureStep updated)
    {
        if (_savingStepFraming || _windowClosed || (updated.IsFramed == step.IsFramed &&
            updated.FramingTightness == step.FramingTightness && updated.CustomCrop == step.CustomCrop)) return;
        var token = _lifetimeCancellation.Token;
        _savingStepFraming = true;
        try
        {
            var saved = await ProjectManifestStore.SaveProjectStepFramingAsync(project, step, updated, token);
            if (saved is null)
            {
                if (!_windowClosed && TryGetCurrentProject(project, out _))
                    StatusText.Text = LicenseText("ProjectStepScreenshotChanged");
                return;
            }
            PresentProjectDocumentEdit(project, saved);
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
        catch (Exception error)
        {
            if (!_windowClosed) StatusText.Text = LicenseText("ProjectStepSaveFailed", error.Message);
        }
        finally { _savingStepFraming = false; }
    }

    private TutorialVideoCanvasSizing? _tutorialVideoCanvasSuggestion;
    private RecordingCanvasScaleDecision? _tutorialVideoCanvasScaleOverride;

    /// <summary>The quick scale slider edits only while its flyout is open and style commands may run.</summary>
    private bool VideoCanvasEditingInFlyout => !_bindingVideoQuickScale && _videoQuickScaleOpen && CanStartVideoStyleCommand && CanEditVideo();

    private void CloseVideoCanvasFlyout()
    {
        _videoQuickScaleOpen = false;
        if (_videoStyleSliderDraft is { } draft && draft.Slider == _videoQuickScaleSlider) CancelVideoStyleSliderDraft();
        if (!_windowClosed) UpdateVideoCanvasControls();
    }

    private Task ChooseVideoQuickAspectAsync(RecordingAspect aspect) => UpdateTutorialVideoCanvas(aspect);

    private Task UpdateTutorialVideoCanvas(RecordingAspect aspect) =>
        ChangeVideoCanvasAsync(canvas => canvas with { Aspect = aspect, CustomSize = null });

    private Task UpdateTutorialVideoCanvasBackground(RecordingCanvasBackground background) =>
        ChangeVideoCanvasAsync(canvas => canvas.WithBackground(background, canvas.BackgroundImage));

    private Task UpdateTutorialVideoCanvasFraming(bool fill) =>
        ChangeVideoCanvasAsync(canvas => canvas with { FillsCanvas = fill });

    /// <summary>Picks an image file and makes it the canvas background.</summary>
    private Task ChooseCanvasImageAsync() => EditVideoCanvasAsync(ChooseImageVideoBackgroundAsync);

    private bool IsCurrentTutorialVideoCanvasAction(long navigation) =>
        !_windowClosed && navigation == _projectNavigationRevision && ShowingProjectVideo && _videoTrimState is not null;

    private bool TryGetCurrentVideoTrimState(long navigation, out RecordingTrimState state)
    {
        state = _videoTrimState!;
        return IsCurrentTutorialVideoCanvasAction(navigation);
    }

    /// <summary>Saves the video scale (null = automatic) while the same project view is still current.</summary>
    private Task SetTutorialVideoCanvasScaleAsync(double? scale, long navigation) =>
        IsCurrentTutorialVideoCanvasAction(navigation)
            ? ChangeVideoCanvasAsync(canvas => canvas with { VideoScale = scale })
            : Task.CompletedTask;

    /// <summary>The scale a cached canvas suggestion proposes, if any.</summary>
    private static double? VisibleStepSuggestion(TutorialVideoCanvasSizing? suggestion) => suggestion?.ProvenScale;

    /// <summary>
    /// Stages a picked audio file (track null) or downloads a catalog track beside the recording,
    /// then saves it as the video's music. The staged file is removed unless the save took it.
    /// </summary>
    private async Task ImportVideoMusicAsync(RecordingMusicCatalogTrack? track)
    {
        if (!await RequireVideoEditingAccessAsync() || !CanEditVideoMusic || _videoMusicImport is not null
            || _videoTrimState is not { } state || _openedProject is not { RecordingPath: { } recording } project) return;
        string? selected = null;
        if (track is null)
        {
            var picker = new global::Windows.Storage.Pickers.FileOpenPicker
            {
                SuggestedStartLocation = global::Windows.Storage.Pickers.PickerLocationId.MusicLibrary
            };
            foreach (var extension in RecordingMusicInput.Extensions) picker.FileTypeFilter.Add(extension);
            WinRT.Interop.InitializeWithWindow.Initialize(picker, _windowHandle);
            selected = (await picker.PickSingleFileAsync())?.Path;
            if (selected is null || !CanEditVideoMusic || _videoMusicImport is not null
                || !IsCurrentRecordingExportProject(project) || _videoTrimState != state) return;
        }
        var import = CancellationTokenSource.CreateLinkedTokenSource(_lifetimeCancellation.Token);
        _videoMusicImport = import;
        _downloadingVideoMusic = track is not null;
        VideoMusicFeedback.Visibility = Visibility.Collapsed;
        UpdateVideoMusicInspector();
        string? staged = null;
        try
        {
            var (audio, source, duration) = track is null
                ? await RecordingMusicInput.StageAsync(selected!, recording, import.Token)
                : await RecordingMusicInput.StageOnlineAsync(track, recording, import.Token);
            staged = source.Path;
            if (duration <= 0)
            {
                ShowVideoMusicMessage("VideoMusicCannotRead");
                return;
            }
            if (!IsCurrentRecordingExportProject(project) || _videoTrimState != state) return;
            if (await SaveVideoEditAsync(project, state with { Music = audio }, "VideoMusicFailed", true, true,
                    error => ShowVideoMusicMessage("VideoMusicFailed", error ?? string.Empty), stagedMusic: staged,
                    cancellationToken: import.Token))
            {
                staged = null;
                ResetVideoMusicSelection();
            }
        }
        catch (OperationCanceledException) when (import.IsCancellationRequested) { }
        catch (Exception error) when (IsVideoEditError(error))
        {
            if (!_windowClosed) ShowVideoMusicMessage("VideoMusicFailed", error.Message);
        }
        finally
        {
            if (staged is not null) RecordingMusicInput.DeleteStaging(staged);
            if (ReferenceEquals(_videoMusicImport, import))
            {
                _videoMusicImport = null;
                _downloadingVideoMusic = false;
            }
            import.Dispose();
            if (!_windowClosed) UpdateVideoMusicInspector();
        }
    }

    /// <summary>
    /// Loads a placed image or video into its canvas preview. A preview replaced or removed while
    /// loading is left alone, and a player made for it is disposed.
    /// </summary>
    /// <summary>Shows a dialog on this window's root; a closed window shows nothing.</summary>
    private async Task<ContentDialogResult> ShowContentDialogAsync(ContentDialog dialog)
    {
        if (_windowClosed || RootLayout.XamlRoot is not { } root) return ContentDialogResult.None;
        dialog.XamlRoot ??= root;
        dialog.RequestedTheme = RootLayout.ActualTheme;
        return await dialog.ShowAsync();
    }
}
