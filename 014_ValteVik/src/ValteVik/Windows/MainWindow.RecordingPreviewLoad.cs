/*
 * Shows a dialog of camera layout examples, reports library deletion and capture start failures,
 * and loads a recording preview into the project player. The camera dialog draws each frame with a
 * SkiaSharp canvas into a bitmap, and a WriteableBitmap's pixel stream feeds an Image on screen. A
 * 30 Hz timer drives the frames while system animations are enabled. The preview loader opens the
 * recording and prepares playback on a worker thread, then checks that the project, cut and media
 * are still current before it hands the stream and playback to the player. The active load is
 * tracked so that a newer load can replace it, and only the current load resets the shared
 * transport state when it ends.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using SkiaSharp;
using ValteVik.Windows.Project;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using UISettings = global::Windows.UI.ViewManagement.UISettings;
using UISettingsAnimationsEnabledChangedEventArgs = global::Windows.UI.ViewManagement.UISettingsAnimationsEnabledChangedEventArgs;
namespace ValteVik.Windows
{
    public sealed partial class MainWindow : Window
    {
        private sealed partial class CameraExamplesDialogState
        {
            /// <summary>
            /// Shared by the dialog and its timer and settings handlers, so the drawing surfaces
            /// and flags live on one object rather than in locals.
            /// </summary>
            public MainWindow Owner = null!;
            /// <summary>
            /// Starts as the layout of the current inspector scene, or the default layout when
            /// there is none.
            /// </summary>
            public RecordingCameraLayout Selected;
            public bool Animate;
            public bool DialogActive;
            public Stopwatch Stopwatch = null!;
            public DispatcherQueueTimer Timer = null!;
            /// <summary>
            /// Pixels and Rows are the bitmap's width and height in physical pixels, so the Skia
            /// bitmap and the WriteableBitmap always match in size.
            /// </summary>
            public int Pixels;
            public int Rows;
            public SKBitmap? Bitmap;
            public SKCanvas? Art;
            public WriteableBitmap? Surface;
            public Stream? PixelStream;
            public Image? Image;
            public TextBlock? Text;
            public IReadOnlyList<CameraLayoutCard> Cards = Array.Empty<CameraLayoutCard>();
        }

        /// <summary>
        /// Buffers are created in order (Skia bitmap, canvas, WriteableBitmap stream) and released
        /// in reverse by nested finally blocks, so a failure at any step frees only what exists.
        /// </summary>
        private async Task ShowCameraExamplesAsync(XamlRoot root)
        {
            var state = new CameraExamplesDialogState { Owner = this };
            var scene = CameraInspectorScene(CurrentCameraScenes(), null);
            state.Selected = scene.HasValue ? scene.Value.Layout : default;
            var settings = new UISettings();
            state.Animate = settings.AnimationsEnabled;
            state.DialogActive = true;
            state.Stopwatch = Stopwatch.StartNew();
            state.Timer = DispatcherQueue.CreateTimer();
            // One thirtieth of a second, about 33 ms per tick.
            state.Timer.Interval = TimeSpan.FromSeconds(1d / 30);
            // The dialog width is the window width less 100, held between 230 and 760. For a
            // 1000-wide root this gives 760, which counts as wide (660 or more), so the cards sit
            // beside a 480×270 preview.
            var width = Math.Clamp(root.Size.Width - 100d, 230d, 760d);
            var wide = width >= 660d;
            // A narrow layout stacks the cards above the preview. For example, a root 500 wide
            // gives width 400, a preview 400 wide and, at the fixed 16:9 ratio, 225 high.
            var previewWidth = wide ? width - 280d : Math.Min(width, 480d);
            var previewHeight = previewWidth * 270d / 480d;
            // The scale factor is held between 1 and 3. A 480×270 preview at scale 1.5 gives a
            // 720×405 bitmap, and Ceiling keeps a fractional size from shrinking the buffer.
            state.Pixels = (int)Math.Ceiling(previewWidth * Math.Clamp(root.RasterizationScale, 1d, 3d));
            state.Rows = (int)Math.Ceiling(previewHeight * Math.Clamp(root.RasterizationScale, 1d, 3d));
            // Bgra8888 with premultiplied alpha is the layout WriteableBitmap's pixel buffer uses,
            // so the canvas pixels can be copied straight into it.
            state.Bitmap = new SKBitmap(state.Pixels, state.Rows, SKColorType.Bgra8888, SKAlphaType.Premul);
            try
            {
                state.Art = new SKCanvas(state.Bitmap);
                try
                {
                    state.Surface = new WriteableBitmap(state.Pixels, state.Rows);
                    // The stream over the pixel buffer is opened once and reused for every frame.
                    // It is disposed in the matching finally block.
                    state.PixelStream = state.Surface.PixelBuffer.AsStream();
                    try
                    {
                        // Stretch.Fill maps the high-resolution bitmap onto the preview's logical
                        // size.
                        state.Image = new Image { Source = state.Surface, Width = previewWidth, Height = previewHeight, Stretch = Stretch.Fill };
                        state.Text = new TextBlock { FontSize = 14, Foreground = InspectorGray, TextWrapping = TextWrapping.Wrap };
                        var preview = new StackPanel { Spacing = 8, Width = previewWidth };
                        preview.Children.Add(new Border { CornerRadius = new CornerRadius(10), Child = state.Image });
                        preview.Children.Add(state.Text);
                        var cardsPanel = new Grid { Width = wide ? 264 : width, VerticalAlignment = VerticalAlignment.Top };
                        state.Cards = Array.Empty<CameraLayoutCard>();
                        // The card callbacks go to the state object, so selecting a card works
                        // against the same surfaces the timer draws into.
                        state.Cards = BuildCameraCards(cardsPanel, state.SelectLayoutAsync);
                        var layout = new StackPanel { Orientation = wide ? Orientation.Horizontal : Orientation.Vertical, Spacing = 16, Width = width };
                        layout.Children.Add(cardsPanel);
                        layout.Children.Add(preview);
                        var dialog = new ContentDialog
                        {
                            XamlRoot = root,
                            Title = LicenseText("VideoCameraExamples"),
                            CloseButtonText = LicenseText("VideoCameraExamplesClose"),
                            RequestedTheme = ElementTheme.Dark,
                            Content = new ScrollViewer { Content = layout, MaxHeight = Math.Max(145d, root.Size.Height - 160d) }
                        };
                        // The dialog's width limits are widened so the content fits: 68 is added
                        // for the maximum, and at most 320 is used as the minimum.
                        dialog.Resources["ContentDialogMaxWidth"] = Math.Max(300d, width + 68d);
                        dialog.Resources["ContentDialogMinWidth"] = Math.Min(320d, width + 44d);
                        state.Timer.Tick += state.OnTick;
                        settings.AnimationsEnabledChanged += state.OnAnimationsEnabledChanged;
                        try
                        {
                            // One frame is drawn before showing, so the preview is filled even
                            // when animations are off and the timer never starts.
                            state.Render();
                            if (state.Animate)
                            {
                                state.Timer.Start();
                            }
                            await dialog.ShowAsync();
                        }
                        finally
                        {
                            // The state is marked inactive before the timer stops and the settings
                            // handler is removed. This runs whether the dialog closed normally or
                            // threw.
                            state.DialogActive = false;
                            state.Timer.Stop();
                            settings.AnimationsEnabledChanged -= state.OnAnimationsEnabledChanged;
                        }
                    }
                    finally
                    {
                        state.PixelStream?.Dispose();
                    }
                }
                finally
                {
                    state.Art?.Dispose();
                }
            }
            finally
            {
                state.Bitmap?.Dispose();
            }
        }

        /// <summary>
        /// Puts the failure in the status bar as well as the dialog, so the message stays visible
        /// after the dialog closes.
        /// </summary>
        private async Task ShowCameraPreviewDeleteDialog(string error)
        {
            StatusText.Text = LicenseText("CaptureStartFailure", error);
            await new ContentDialog
            {
                XamlRoot = RootLayout.XamlRoot,
                Title = LicenseText("CaptureStartFailedTitle"),
                CloseButtonText = LicenseText("CaptureStartFailureConfirm"),
                DefaultButton = ContentDialogButton.Close,
                Content = new TextBlock { Text = error, TextWrapping = TextWrapping.Wrap }
            }.ShowAsync();
        }

        private async Task ShowLibraryDeleteReport(ProjectLibraryDeletionResult result)
        {
            // When nothing was busy, failed or left for cleanup, there is nothing to report.
            if (result.BusyCount == 0 && result.FailedCount == 0 && result.CleanupPendingCount == 0)
            {
                return;
            }
            var messages = new System.Collections.Generic.List<string>();
            // Busy and failed items share one message. Pending cleanup gets its own, so a result
            // can produce one or two messages.
            if (result.BusyCount > 0 || result.FailedCount > 0)
            {
                messages.Add(LicenseText(
                    "LibraryDeleteIncompleteMessage",
                    result.BusyCount,
                    result.FailedCount));
            }
            if (result.CleanupPendingCount > 0)
            {
                messages.Add(LicenseText("LibraryDeleteCleanupPending", result.CleanupPendingCount));
            }
            // When another dialog is up or the library panel is hidden, the messages are joined
            // with spaces into the status text instead. WinUI allows only one ContentDialog open
            // at a time.
            if (_licenseDialogOpen || LibraryPanel.Visibility != Visibility.Visible)
            {
                StatusText.Text = string.Join(" ", messages);
                return;
            }
            // The incomplete title wins whenever anything was busy or failed. For example, Busy 1
            // and CleanupPending 3 gives two paragraphs under the incomplete title, while only
            // CleanupPending 2 gives the cleanup title.
            var dialog = new ContentDialog
            {
                XamlRoot = Content.XamlRoot,
                Title = LicenseText(
                    result.BusyCount > 0 || result.FailedCount > 0
                        ? "LibraryDeleteIncompleteTitle"
                        : "LibraryDeleteCleanupTitle"),
                CloseButtonText = LicenseText("LibraryDeleteOK"),
                DefaultButton = ContentDialogButton.Close,
                Content = new TextBlock
                {
                    Text = string.Join("\n\n", messages),
                    TextWrapping = TextWrapping.Wrap
                }
            };
            // The fixed automation id lets UI automation find this report.
            AutomationProperties.SetAutomationId(dialog, "LibraryDeleteReport");
            await dialog.ShowAsync();
        }

        private async Task ObserveRecordingPreviewAsync(
            Func<RecordingMediaFile, CancellationToken, Task<RecordingCompositionPlayback>> prepare,
            OpenedProject project,
            bool play,
            CutPreviewRevision? cut)
        {
            // Without a recording path or the ability to prepare a preview, the call returns
            // before it touches any shared state.
            if (!CanPrepareRecordingPreview() || project.RecordingPath == null)
            {
                return;
            }
            // The navigation revision is captured now and passed to the failure handler, so a
            // later failure can tell whether the user has moved to another project.
            var navigation = _projectNavigationRevision;
            // The token is linked to the window lifetime, so closing the window cancels the load.
            // Storing the source marks this load as the current one.
            using var source = CancellationTokenSource.CreateLinkedTokenSource(_lifetimeCancellation.Token);
            var token = source.Token;
            _recordingPreviewLoad = source;
            // When playback was requested, the current position is saved as a pending seek with
            // Play set. The finally block applies it once loading ends.
            if (play && ProjectPlayer.MediaPlayer is { } previewPlayer)
            {
                var liveSeek = CaptureVideoPlayback(previewPlayer);
                liveSeek = liveSeek with { Play = true };
                _pendingVideoSeek = liveSeek;
            }
            UpdateBrowserTutorialPreviewButton();
            UpdateVideoTimelineTransport();
            RecordingCompositionPlayback? playback = null;
            RecordingMediaFile? editSource = null;
            FileStream? original = null;
            try
            {
                var recording = ReadEditorRecording(project, token);
                var input = recording.File;
                editSource = input;
                var stream = await recording.OpenReadAsync(token);
                original = stream;
                // Preparation runs on the thread pool with the same token. After it, the load
                // checks again for cancellation and for whether the recording file is still
                // current.
                playback = await Task.Run(() => prepare(input, token), token);
                token.ThrowIfCancellationRequested();
                recording.RequireCurrent();
                // The prepared playback is installed only if this preview is still current, a
                // player exists, and the cut revision it was built for still matches. Otherwise
                // the finally block disposes it.
                if (IsCurrentRecordingPreview() &&
                    ProjectPlayer.MediaPlayer is { } player &&
                    (!cut.HasValue || CurrentCutPreviewRevision() == cut))
                {
                    if (!playback.PlacedMediaIsCurrent())
                    {
                        throw new RecordingMediaChangedException();
                    }
                    if (playback.BoundAudio is { } boundAudio)
                    {
                        boundAudio.RequireCurrent();
                    }
                    // A new position comes from the player's current state. With no pending or
                    // native seek, a tutorial in the captions inspector instead opens paused at
                    // the selected caption's time.
                    var reopenPosition = CaptureVideoPlayback(player);
                    RecordingPlaybackSeek? restore = _pendingVideoSeek;
                    if (restore == null && _nativeVideoSeek == null &&
                        playback.Tutorial != null && _videoInspector == VideoInspector.Captions &&
                        SelectedCaption is { } selectedCaption)
                    {
                        reopenPosition = new(
                            CaptionPreviewTime(selectedCaption.Cue, playback.Timeline),
                            false);
                    }
                    // The old session is paused, detached and released before the new preview
                    // takes its place.
                    player.Pause();
                    DetachPlaybackSession();
                    ReleaseRecordingPreview();
                    var preview = playback;
                    // The preview takes over the original stream here. Nulling the local stops the
                    // finally block from disposing a stream the active preview now holds, and
                    // clearing playback below does the same for the playback.
                    preview.RetainOriginal(original);
                    original = null;
                    _activeRecordingPreview = preview;
                    if (_videoPlacementPreviewNeedsRetry)
                    {
                        _videoPlacementPreviewNeedsRetry = false;
                        VideoMediaFeedback.Visibility = Visibility.Collapsed;
                    }
                    // Zero makes the next media check run right away against the new preview.
                    _nextPlaybackMediaCheck = 0;
                    if (preview.Music != null && _videoMusicPreviewNeedsRetry)
                    {
                        _videoMusicPreviewNeedsRetry = false;
                        VideoMusicFeedback.Visibility = Visibility.Collapsed;
                    }
                    _clipPreviewRevision = cut;
                    playback = null;
                    // The handler captures everything needed to retry or report, including the
                    // token, so a failure from an older preview can be recognised.
                    _recordingPreviewFailed = (sender, failure) =>
                        OnRecordingPreviewFailed(sender, failure, prepare, project, navigation, token, input, preview);
                    player.MediaFailed += _recordingPreviewFailed;
                    SetPreparedRecordingSource(player, preview.Item, reopenPosition);
                    DrawVideoMusicTrack();
                }
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
            }
            catch (Exception exception) when (IsVideoEditError(exception) || exception is NotSupportedException)
            {
                if (!token.IsCancellationRequested && IsCurrentRecordingPreview())
                {
                    // When the source file changed under the load, the preview is invalidated
                    // rather than reported as a failure.
                    if ((editSource is { IsCurrent: false }) ||
                        exception is ValteVik.Windows.Project.ProjectFileContentChangedException)
                    {
                        InvalidateChangedRecordingPreview();
                    }
                    else if (!token.IsCancellationRequested && IsCurrentRecordingPreview() &&
                    (!cut.HasValue || CurrentCutPreviewRevision() == cut))
                {
                    _clipPreviewRevision = cut;
                    // The pending seek is kept but set not to play, so the position survives
                    // without starting playback after an error.
                    if (_pendingVideoSeek is { } playbackSeek)
                    {
                        _pendingVideoSeek = playbackSeek with { Play = false };
                    }
                    if (cut?.Music != null)
                    {
                        _videoMusicPreviewNeedsRetry = true;
                        ShowVideoMusicMessage("VideoMusicFailed", exception.Message);
                    }
                    // Known change and availability errors map to localized text. Any other error
                    // shows its own message.
                    var message = exception is RecordingExportEditorChangedException ? LicenseText("RecordingExportEditorChanged")
                        : exception is BrowserNarrationSourceChangedException ? LicenseText("RecordingExportEditorChanged")
                        : exception is BrowserNarrationUnavailableException ? LicenseText("BrowserTutorialNarrationUnavailable")
                        : exception is RecordingExportSourceChangedException || exception is RecordingMediaChangedException ? LicenseText("VideoMediaSourceChanged")
                        : exception is RecordingTimelineAttachmentUnavailableException ? LicenseText("RecordingTimelineAttachmentUnavailable")
                        : exception.Message;
                    // With a preview already active, the original recording is restored with the
                    // message. Without one, the failure is reported, and the flag marks a load
                    // that had no cut.
                    var retryOriginal = _activeRecordingPreview;
                    if (retryOriginal != null)
                    {
                        RestoreOriginalRecording(retryOriginal, false, message);
                    }
                    else
                    {
                        ReportRecordingPreviewFailure(!cut.HasValue, message);
                    }
                }
                }
            }
            finally
            {
                // Both locals are null here if ownership passed to the active preview, so only an
                // unused stream or playback is disposed.
                original?.Dispose();
                playback?.Dispose();
                // Only the load still stored as current resets the shared state. A newer load that
                // replaced it keeps its own. A stale cut revision starts another cut preview
                // before the pending seek is applied.
                if (ReferenceEquals(_recordingPreviewLoad, source))
                {
                    _recordingPreviewLoad = null;
                    if (!_windowClosed)
                    {
                        UpdateBrowserTutorialPreviewButton();
                        if (cut.HasValue && CurrentCutPreviewRevision() != cut)
                        {
                            EnsureCutPreview();
                        }
                        ApplyPendingVideoSeek();
                        UpdateVideoTimelineTransport();
                    }
                }
            }
        }
    }
}
