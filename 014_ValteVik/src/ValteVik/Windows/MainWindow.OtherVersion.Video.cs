// Another version's methods, moved verbatim; their twins are built: ObserveRecordingPreviewAsync (MW.66),
// LoadReplayPendingEffectsAsync (MW.57), ChooseImageVideoBackgroundAsync/ChooseCustomVideoCanvasAsync (MW.60),
// the VideoStyle inspector and VideoCanvasScaleButton (MW.Video), ApplyVideoPlacementFieldAsync (MW.52).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ValteVik.Contracts;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Integrations;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Project;
using ValteVik.Windows.Storage;
using ValteVik.Windows.VideoCompositing;
using SkiaSharp;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.Graphics.Canvas;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Windowing;
using WinRT.Interop;
using Windows.Foundation;
using Windows.Graphics;
using Windows.Graphics.Capture;
using Windows.Graphics.Display;
using Windows.Graphics.Imaging;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Graphics.DirectX;
using Windows.Graphics.DirectX.Direct3D11;
using Microsoft.UI.Composition;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Hosting;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Numerics;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.System;
using Microsoft.UI.Xaml.Automation;
using Windows.ApplicationModel.DataTransfer;
using Media = Windows.Media;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml.Shapes;
using ValteVik.Intelligence;
using System.Runtime.InteropServices;
using System.IO.Compression;
using Windows.Media.Editing;
using Primitives = Microsoft.UI.Xaml.Controls.Primitives;

namespace ValteVik.Windows;

public sealed partial class MainWindow
{
    // moved from MainWindow.RecordingPreviewPlayback.cs
    private Task LoadPlaybackOverlaysAsync(CancellationTokenSource load) => Task.Run(() =>
    {
        List<RecordingPointerPress> presses = [];
        List<RecordingPlaybackKey>? keys = null;
        // Once cancelled, no sidecar is read and empty results are produced.
        string? path = load.Token.IsCancellationRequested ? null : _openedProject?.RecordingPath;
        if (path is not null && File.Exists(PointerSidecar(path)))
            presses.AddRange(RecordingPointerActivity.ReadPresses(PointerSidecar(path)).Presses);
        if (path is not null && File.Exists(KeySidecar(path)))
        {
            keys = RecordingPlaybackShortcuts.Read(KeySidecar(path));
            // An empty key list is stored as null, which keeps the keys toggle hidden.
            if (keys.Count == 0) keys = null;
        }
        if (!load.IsCancellationRequested)
        {
            DispatcherQueue.TryEnqueue(() =>
            {
                // The same token source stands for both the overlay load and the speech load, so
                // results are applied only while it is still both and has not been cancelled. A
                // newer load started since then wins.
                if (!ReferenceEquals(load, _playbackOverlayLoad) || !ReferenceEquals(load, _playbackSpeechLoad)
                    || load.IsCancellationRequested) return;
                _playbackClickPresses = presses;
                _playbackKeys = keys;
                _playbackOverlayLoad = null;
                _playbackSpeechRevision++;
                _playbackSpeechLoad = null;
                _playbackSpeechKey = default;
                _playbackSpeech = null;
                load.Dispose();
                UpdatePlaybackOverlays();
            });
        }
    });

    private async Task ShowRecordingPreviewAsync(
        OpenedProject project, Func<RecordingMediaFile, CancellationToken, Task<RecordingCompositionPlayback>> prepare,
        bool play, CutPreviewRevision? cut = null)
    {
        _recordingPreviewLoad?.Cancel();
        // Play state and source position are read before anything is replaced, so the new preview
        // can resume from the same recording time.
        var captionWasPlaying = _playbackSession?.PlaybackState == MediaPlaybackState.Playing;
        var captionPosition = SourcePositionForPlayback(
            _playbackSession?.Position ?? TimeSpan.Zero);
        var load = new CancellationTokenSource(); _recordingPreviewLoad = load;
        try
        {
            // Yielding lets the caller continue first. The checks below then see any load started
            // in the meantime.
            await Task.Yield();
            if (!ReferenceEquals(load, _recordingPreviewLoad) || !CanPrepareRecordingPreview())
                return;
            var original = RecordingMediaFile.CurrentForMainPlayback(project, ExpectedRecordingFile(project));
            var preview = await prepare(original, load.Token).ConfigureAwait(true);
            try
            {
                // Checked again after the await: a newer load, a blocked state or a changed
                // recording makes this result stale, and it is disposed here.
                if (!ReferenceEquals(load, _recordingPreviewLoad) || !CanPrepareRecordingPreview() || !original.IsCurrent)
                { preview.Dispose(); if (original.IsCurrent) EnsureCutPreview(); return; }
                ValidateSelectedVideoModel(preview);
                var cameraInfo = _keepCameraTrackForFinalExport
                    ? await RecordingCameraPlayback.PrepareAsync(original, load.Token).ConfigureAwait(true)
                    : null;
                if (ReferenceEquals(load, _recordingPreviewLoad) && CanPrepareRecordingPreview())
                {
                    // Focus is read before the old preview is disposed. It is dropped when focus
                    // removal is pending.
                    var restoredFocus = _removeVideoFocus ? null : _videoTrimState?.Focus;
                    _activeRecordingPreview?.Dispose();
                    _activeRecordingPreview = preview;
                    _playbackTextBadgeRevision++;
                    // The first media check after a swap is held back one second.
                    _nextPlaybackMediaCheck = Environment.TickCount64 + 1000;
                    _playbackCameraInfo = cameraInfo;
                    _playbackFocusRevision++;
                    _videoFocusPreviewLoad = null;
                    _focusedVideoPicture = null;
                    // Cached picture geometry belongs to the old composition and is cleared so
                    // overlays measure the new one.
                    _originalVideoSize = default;
                    _playbackCursorBounds = null;
                    PlaybackCursorClip.Rect = default;
                    _clipPreviewRevision = cut;
                    _keepCameraTrackForFinalExport = false;
                    _removeVideoFocus = false;
                    ApplyVideoFocusInspector(restoredFocus);
                    if (_persistVideoMusicPreviewVolume && _videoTrimState?.Music is { } previewMusic)
                        _videoTrimState = _videoTrimState with
                        { Music = previewMusic with { PreviewVolume = _videoMusicPreviewVolume } };
                    _persistVideoMusicPreviewVolume = false;
                    PublishPlayback(preview.Tutorial is null
                        ? new MediaSource(preview.Composition)
                        : MediaSource.CreateFromMediaPlaybackItem(preview.PlaybackItem), play);
                    // The handler acts only while this preview is still the active one.
                    if (_playbackSession is not null && preview.Tutorial is null) { _playbackSession.NaturalVideoSizeChanged += (s, a) => { if (_activeRecordingPreview == preview) UpdateVideoFocusPreview(); }; UpdateVideoFocusPreview(); UpdateVideoMusicInspector(); }
                    // Captions start on for manual captions, for an edited timeline, or when
                    // playback was running and this preview does not autoplay.
                    PlaybackCaptionToggle.IsChecked = preview.Tutorial?.HasManualCaptions == true
                        || !PlaybackTimeline?.IsIdentity == true || (captionWasPlaying && !play);
                    VideoJumpButton.IsChecked = true;
                    ShowPlaybackCaptions();
                    ApplyCameraCaption(GetCaptionLines(captionPosition));
                    UpdatePlaybackOverlays();
                    var seekToken = captionPosition;
                    _playbackEditRestore = new PlaybackRestore(captionPosition, captionWasPlaying && !play);
                    // The seek is deferred to the dispatcher. It is skipped if another restore
                    // position or another preview has replaced this one by then.
                    DispatcherQueue.TryEnqueue(() =>
                    {
                        if (Equals(seekToken, _playbackEditRestore?.Position)
                            && ReferenceEquals(_activeRecordingPreview, preview))
                            SeekPlaybackTime(seekToken, AppearanceState.Presentation);
                    });
                }
                else { preview.Dispose(); cameraInfo?.Dispose(); if (original.IsCurrent) EnsureCutPreview(); }
            }
            catch { preview.Dispose(); throw; }
        }
        catch (OperationCanceledException) { }
        catch (RecordingExportSourceChangedException)
        { InvalidateChangedRecordingPreview(); }
        catch (Exception error) when (IsVideoEditError(error))
        {
            ShowVideoPreviewError(error.Message);
            // A recording that cannot be fingerprinted, or a cut whose source changed, invalidates
            // the preview. Other non-cut failures fall back to the original file.
            ValteVik.Windows.Project.RecordingMediaFile? sourceFingerprint = null;
            try { sourceFingerprint = ExpectedRecordingFile(project); }
            catch (ArgumentNullException) { }
            if (sourceFingerprint is null || (cut is not null && !sourceFingerprint.Value.IsCurrent))
                InvalidateChangedRecordingPreview();
            else if (cut is null)
            {
                _activeRecordingPreview?.Dispose();
                _activeRecordingPreview = null;
                RestoreOriginalRecording(requestCamera: false);
                await StopPlaybackResourcesAsync();
                // The original is attached again only when the session had already loaded a
                // duration.
                if (_playbackSession is { NaturalDuration.Ticks: > 0 } session)
                { _originalRecordingFile ??= sourceFingerprint; try { AttachMediaPlaybackItem(MediaSource.CreateFromUri(
                    new Uri(project.RecordingPath!)), load: false); } catch (Exception mediaError) when (IsShutdownException(mediaError)) { } }
            }
        }
        finally { if (ReferenceEquals(load, _recordingPreviewLoad)) _recordingPreviewLoad = null; load.Dispose(); }
    }

    // moved from MainWindow.VideoCanvas.cs
    /// <summary>
    /// Returns null for a cancelled pick, a file over VideoCanvasDialog.MaximumBytes or an error
    /// matched by IsVideoEditError. Only the error case shows a message. The image is stored in the
    /// canvas as base64, with a MIME type taken from the file extension.
    /// </summary>
    private async Task<RecordingCanvas?> PickVideoBackgroundAsync(RecordingCanvas current)
    {
        var picker = new FileOpenPicker { SuggestedStartLocation = PickerLocationId.PicturesLibrary };
        picker.FileTypeFilter.Add(".jpg");
        picker.FileTypeFilter.Add(".jpeg");
        picker.FileTypeFilter.Add(".png");
        InitializeWindowPicker(picker);
        var file = await picker.PickSingleFileAsync();
        if (file is null || await ItemLengthAsync(file) is > VideoCanvasDialog.MaximumBytes)
        {
            return null;
        }
        try
        {
            var bytes = await File.ReadAllBytesAsync(file.Path, _lifetimeCancellation.Token);
            VideoCanvasBackdrop.ValidateImage(bytes);
            var extension = Path.GetExtension(file.Name).ToLowerInvariant();
            var type = extension is ".jpg" or ".jpeg" ? "image/jpeg" : extension == ".png" ? "image/png" : throw new InvalidDataException();
            return current with
            {
                Type = RecordingCanvasBackground.Image,
                BackgroundImage = Convert.ToBase64String(bytes),
                BackgroundImageType = type,
            };
        }
        catch (OperationCanceledException) when (_lifetimeCancellation.IsCancellationRequested) { return null; }
        catch (Exception error) when (IsVideoEditError(error))
        {
            WinUiHelpers.ShowError(Root.XamlRoot, LicenseText("VideoCanvasImageFailed"), VideoCanvasDialog.Title);
            return null;
        }
    }

    private async Task<RecordingCanvas?> PickVideoScaleAsync(RecordingCanvas current)
    {
        var combo = new ComboBox { MinWidth = 220 };
        combo.ItemsSource = new[] { LicenseText("VideoScaleAsCaptured"), LicenseText("VideoScaleShortSide", 720), LicenseText("VideoScaleShortSide", 1080) };
        // Index order must match both the items list and the array read back on apply. Any other
        // scale shows as the first entry.
        combo.SelectedIndex = current.Scale == RecordingCanvasScale.P720 ? 1 : current.Scale == RecordingCanvasScale.P1080 ? 2 : 0;
        var control = new ContentDialog
        {
            Title = LicenseText("VideoScale"),
            PrimaryButtonText = AppLicenseText("ProjectApply"),
            CloseButtonText = AppLicenseText("Cancel"),
            DefaultButton = ContentDialogButton.Primary,
            Content = combo,
        };
        WinUiHelpers.ConfigureCloseButton(control);
        var result = await ShowContentDialogAsync(control);
        return result == ContentDialogResult.Primary
            ? current with { Scale = new[] { RecordingCanvasScale.Original, RecordingCanvasScale.P720, RecordingCanvasScale.P1080 }[combo.SelectedIndex] }
            : null;
    }

    private async Task<RecordingCanvas?> PickCustomCanvasAsync(RecordingCanvas current)
    {
        var corner = CreateCanvasSlider("VideoCornerRadius", current.CornerRadius, RecordingCanvasCorners.Maximum);
        var shadow = CreateCanvasSlider("VideoShadow", current.Shadow ?? 0, 0.6);
        var verticalOrigin = CreateCanvasSlider("VideoVerticalOrigin", current.Origin.VerticalPosition, 1);
        // Any origin at least 0.001 away from the centre's vertical position counts as vertical
        // mode.
        bool UseVertical(double value) => Math.Abs(RecordingCanvasOrigin.Center.VerticalPosition - value) >= 0.001;
        var verticalMode = CreateVideoChoice<bool>(
        [
            (LicenseText("VideoOriginCenter"), false),
            (LicenseText("VideoVerticalOrigin"), true),
        ], UseVertical(current.Origin.VerticalPosition));
        void UpdateVerticalOrigin() => verticalOrigin.IsEnabled = !_windowClosed && UseVertical(verticalOrigin.Value / 100);
        var top = CreateCanvasSlider("VideoInset", current.Padding.Top, RecordingCanvasPadding.Maximum, 0.01, 0.005);
        var right = CreateCanvasSlider("VideoInset", current.Padding.Right, RecordingCanvasPadding.Maximum, 0.01, 0.005);
        var bottom = CreateCanvasSlider("VideoInset", current.Padding.Bottom, RecordingCanvasPadding.Maximum, 0.01, 0.005);
        var left = CreateCanvasSlider("VideoInset", current.Padding.Left, RecordingCanvasPadding.Maximum, 0.01, 0.005);
        var guard = new InlineQuickText { Text = LicenseText("VideoInsetGuard") };
        var panel = new DialogStack { Width = 240, Spacing = 6 };
        panel.Children.Add(corner);
        panel.Children.Add(shadow);
        panel.Children.Add(verticalMode);
        panel.Children.Add(verticalOrigin);
        panel.Children.Add(top);
        panel.Children.Add(right);
        panel.Children.Add(bottom);
        panel.Children.Add(left);
        panel.Children.Add(guard);
        var control = new ContentDialog
        {
            Title = LicenseText("VideoCustomCanvas"),
            PrimaryButtonText = AppLicenseText("ProjectApply"),
            CloseButtonText = AppLicenseText("Cancel"),
            DefaultButton = ContentDialogButton.Primary,
            Content = panel,
        };
        WinUiHelpers.ConfigureCloseButton(control);
        UpdateVerticalOrigin();
        verticalMode.SelectionChanged += (_, _) => UpdateVerticalOrigin();
        var closed = false;
        var panelTopLoaded = false;
        // Closing the main window hides the dialog and marks it closed, so its values are
        // discarded.
        EventHandler lifecycle = (_, _) => { closed = true; control.Hide(); };
        EventHandler<object> panelTopLayoutUpdated = null!;
        // Sizing waits for a layout pass with a XamlRoot, then unsubscribes. Height is capped at
        // the transport top minus the viewport margin and is at least 1, e.g. transport top 600
        // and margin height 24 cap it at 576 unless the settings height is smaller.
        panelTopLayoutUpdated = (_, _) =>
        {
            if (control.XamlRoot is not { } root)
            {
                return;
            }
            control.LayoutUpdated -= panelTopLayoutUpdated;
            panelTopLoaded = true;
            var margin = WinUiHelpers.DipToPixels(root, VideoCanvasDialog.ViewportMargin);
            var transportTop = WinUiHelpers.DipToPixels(root, _lastVideoTransportTop);
            var maxHeight = Math.Max(1, Math.Min(WinUiHelpers.DipToPixels(root, VideoCanvasDialog.SettingsHeight), transportTop - margin.Height));
            WinUiHelpers.FitDialogSize(control, (VideoCanvasDialog.SettingsWidth, VideoCanvasDialog.SettingsHeight), new(0, maxHeight));
            WinUiHelpers.CenterInVideoViewport(control);
        };
        control.LayoutUpdated += panelTopLayoutUpdated;
        _windowLifecycleActions.Add(lifecycle);
        try
        {
            if (await ShowContentDialogAsync(control) != ContentDialogResult.Primary || closed)
            {
                return null;
            }
            // The guard sums rounded slider values per axis, e.g. top 30 and bottom 25 give 0.55.
            // It rejects sums that reach twice the bound origin's position.
            var paddingTop = (Math.Round(top.Value) + Math.Round(bottom.Value)) / 100;
            var paddingSide = (Math.Round(left.Value) + Math.Round(right.Value)) / 100;
            if (paddingTop >= RecordingCanvasPadding.BoundOrigin.VerticalPosition * 2
                || paddingSide >= RecordingCanvasPadding.BoundOrigin.HorizontalPosition * 2)
            {
                WinUiHelpers.ShowError(Root.XamlRoot, LicenseText("VideoInsetGuard"), VideoCanvasDialog.Title);
                return null;
            }
            // A shadow slider at zero stores no shadow rather than a zero shadow.
            return current with
            {
                CornerRadius = corner.Value / 100,
                Shadow = shadow.Value <= 0 ? null : shadow.Value / 100,
                Origin = RecordingCanvasOrigin.Center.WithVerticalPosition(
                    verticalMode.IsOn ? verticalOrigin.Value / 100 : RecordingCanvasOrigin.Center.VerticalPosition),
                Padding = new RecordingCanvasPadding(top.Value / 100, right.Value / 100, bottom.Value / 100, left.Value / 100),
            };
        }
        catch (ArgumentException error)
        {
            // An ArgumentException raised while building the new canvas values is shown, and
            // nothing is applied.
            WinUiHelpers.ShowError(Root.XamlRoot, error.Message, VideoCanvasDialog.Title);
            return null;
        }
        finally
        {
            // If the dialog never reached layout, the sizing handler is still attached and must be
            // removed here.
            if (!panelTopLoaded)
            {
                control.LayoutUpdated -= panelTopLayoutUpdated;
            }
            _windowLifecycleActions.Remove(lifecycle);
            if (!_windowClosed)
            {
                WinUiHelpers.ConfigureDialog(control, this);
            }
        }
    }


    // moved from MainWindow.VideoPlacements.cs

        private async Task ApplyVideoPlacementValueAsync(NumberBox field, double value)
        {
            // Fields map to 0–3 for X, Y, width and height, and 4–5 for start and length.
            int? selectedField = ReferenceEquals(field, VideoPlacementX) ? 0
                : ReferenceEquals(field, VideoPlacementY) ? 1
                : ReferenceEquals(field, VideoPlacementWidth) ? 2
                : ReferenceEquals(field, VideoPlacementHeight) ? 3
                : ReferenceEquals(field, VideoPlacementStart) ? 4
                : ReferenceEquals(field, VideoPlacementLength) ? 5 : null;
            // Non-empty text that does not parse with invariant culture is ignored rather than
            // committed.
            if (_showingPlacementValues || !CanEditVideoPlacements || _videoTrimState == null
                || _loadedVideoProject == null || IsVideoBusy()
                || !Guid.TryParse(_selectedVideoPlacement?.ToString("D"), out var id)
                || _videoTrimState.Placements?.Items.FirstOrDefault(item => item.Id == id) is not { } before
                || selectedField == null
                || (field.Text.Trim().Length != 0
                    && !double.TryParse(field.Text.Trim(), System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture, out double typed))) return;

            var draft = before;
            var canvas = VideoPlacementCanvas;
            // When the canvas size is unknown, geometry is left unchanged, but timing edits still
            // apply.
            if (canvas.Width > 0 && canvas.Height > 0)
            {
                var rect = before.Fit(canvas.Width, canvas.Height,
                    VideoAssetById(_videoTrimState.MediaLibrary!, before.AssetId));
                switch (selectedField.Value)
                {
                    // X and Y replace the stored rect's origin, while width and height scale the
                    // fitted rect. A fitted 0.25 width on 1920 px is 480 px, so typing 960 gives a
                    // factor of 2.
                    case 0: rect = before.Rect with { X = value / canvas.Width }; break;
                    case 1: rect = before.Rect with { Y = value / canvas.Height }; break;
                    case 2: rect = RecordingMediaPlacement.Resize(rect, value / (rect.Width * canvas.Width)); break;
                    case 3: rect = RecordingMediaPlacement.Resize(rect, value / (rect.Height * canvas.Height)); break;
                }
                // This also runs for the timing fields, so the draft then carries the clamped
                // fitted rect.
                draft = RecordingMediaPlacement.Clamp(before with { Rect = rect });
            }
            // The text is parsed with invariant culture so timing uses what was typed. It falls
            // back to the control value when the text is empty.
            var edited = double.TryParse(field.Text.Trim(),
                System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out double text)
                ? text : value;
            if (selectedField.Value == 4)
                draft = RecordingMediaPlacement.WithStart(draft, edited);
            if (selectedField.Value == 5)
                draft = RecordingMediaPlacement.WithLength(draft, edited);

            await CommitVideoPlacementAsync(draft, before: before);
        }

    // moved from MainWindow.EditorSupportHelpers.cs
    private Task ChooseVideoCanvasColor() =>
        EditVideoCanvasAsync(PickCustomCanvasAsync, null);
    private Task ChangeVideoCanvasBackground() =>
        EditVideoCanvasAsync(PickVideoBackgroundAsync, null);
    private async void ChangeVideoCanvasScale(
        object _, RoutedEventArgs __)
    {
        await EditVideoCanvasAsync(PickVideoScaleAsync, null);
    }
}
