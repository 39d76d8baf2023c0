/*
 * Builds the video editor's music lane and online music catalog rows, and keeps on-canvas previews
 * of placed media in step with the main playback. DrawVideoMusicTrack rebuilds one button per
 * visible music clip from the trim state; each button selects its clip and, when editing is
 * allowed, offers fade, split and delete through a context menu. VideoMusicTileContent overlays
 * waveform ticks only when the active preview's waveform belongs to the current music file.
 * Catalog rows are created once and kept in _videoMusicCatalogRows, so UpdateVideoMusicCatalog can
 * later change their glyphs and enabled states. DrawVideoPlacementPreview reconciles
 * _videoPlacementPreviews with the placements active at the playback position, and
 * SyncPlacementVideo aligns each ready player's position, play state and rate with the primary
 * session.
 */
using Microsoft.UI;
using Microsoft.UI.Composition;
using Microsoft.UI.Composition.SystemBackdrops;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using ValteVik.Contracts;
using ValteVik.Windows.Project;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.System;

namespace ValteVik.Windows;

public sealed partial class MainWindow : Window
{
    private void DrawVideoMusicTrack()
    {
        // Clearing first means every early return below leaves the lane empty instead of keeping
        // tiles from an earlier project or trim state.
        VideoTimelineMusicClips.Children.Clear();
        if (_windowClosed || !ShowingProjectVideo || _videoTimelineViewport.Duration <= 0) return;
        var music = _videoTrimState?.Music;
        if (music is null) return;
        var y = VideoMusicTrackTop;
        // The lane background is inset 14 pixels on each side, which is why 28 is taken from the
        // content width.
        DrawTimelineRectangle(14, y, _videoTimelineViewport.ContentWidth - 28,
            VideoMusicTrackHeight, _timelineLaneFill, VideoTimelineMusicClips);
        foreach (var clip in VisibleMusicClips(music))
        {
            var left = _videoTimelineViewport.XAt(clip.Start);
            var right = _videoTimelineViewport.XAt(clip.End);
            // A clip whose ends map to the same or reversed x position would get a zero or
            // negative Width, so it is skipped.
            if (right <= left) continue;
            var label = LicenseText("VideoMusicClipLabel", music.Title,
                FormatTime(clip.Start), FormatTime(clip.End));
            var button = new Button
            {
                MinWidth = 0,
                Width = right - left,
                Height = VideoMusicTrackHeight,
                Padding = new Thickness(4, 0, 4, 0),
                BorderThickness = new Thickness(0),
                Background = _selectedVideoMusicClip == clip.Id
                    ? App.AccentSelectionBrush
                    : _musicClipFill,
                Content = VideoMusicTileContent(music, clip, right - left)
            };
            AutomationProperties.SetName(button, label);
            AutomationProperties.SetItemStatus(button, MusicFadeText(clip.Fade));
            ToolTipService.SetToolTip(button, label);
            // A left click selects the clip and also seeks the source timeline to the clip's
            // start.
            button.Click += (_, _) => SelectVideoMusic(clip, true);
            // The context menu is only attached when editing is allowed; otherwise the tile only
            // selects.
            if (CanEditVideo())
            {
                var flyout = new MenuFlyout();
                // One toggle per RecordingAudioFade value, with the clip's current fade shown as
                // checked.
                foreach (var fade in Enum.GetValues<RecordingAudioFade>())
                {
                    var item = new ToggleMenuFlyoutItem
                    {
                        Text = MusicFadeText(fade),
                        IsChecked = fade == clip.Fade
                    };
                    item.Click += (_, _) =>
                    {
                        // The clip is selected without seeking before the fade is applied, so
                        // choosing a fade does not move the playhead.
                        SelectVideoMusic(clip, false);
                        SetVideoMusicFade(fade);
                    };
                    flyout.Items.Add(item);
                }
                flyout.Items.Add(new MenuFlyoutSeparator());
                var split = new MenuFlyoutItem { Text = LicenseText("VideoClipSplit") };
                split.Click += (_, _) => SplitSelectedVideoMusic();
                var remove = new MenuFlyoutItem { Text = LicenseText("VideoClipDelete") };
                remove.Click += (_, _) => RemoveSelectedVideoMusic();
                flyout.Items.Add(split);
                flyout.Items.Add(remove);
                button.ContextFlyout = flyout;
            }
            Canvas.SetLeft(button, left);
            Canvas.SetTop(button, y);
            VideoTimelineMusicClips.Children.Add(button);
        }
    }

    private UIElement VideoMusicTileContent(RecordingBackgroundAudio music,
        RecordingAudioClip clip, double tileWidth)
    {
        // Subtracts the 4-pixel padding on each side; Math.Max keeps the width at least 1 so
        // MaxWidth and the tick count stay positive on very narrow tiles.
        var usable = Math.Max(1, tileWidth - 8);
        var label = new TextBlock
        {
            Text = music.Title,
            TextTrimming = TextTrimming.CharacterEllipsis,
            FontSize = 11,
            VerticalAlignment = VerticalAlignment.Center,
            MaxWidth = usable
        };
        // Without a preview waveform that has peaks, or without a music snapshot, only the title
        // is shown.
        if (_activeRecordingPreview is not { MusicWaveform: { Peaks.Count: > 0 } waveform } ||
            _activeRecordingPreview.Music is not { } snapshot) return label;
        var path = _openedProject?.RecordingPath;
        // Ticks are drawn only when the snapshot's audio path matches the music file resolved
        // beside the recording and the loaded asset version equals the snapshot's file version, so
        // peaks from another or older file never appear.
        if (path is null || !SameMusicPath(snapshot.AudioPath, music.PathBeside(path)) ||
            _videoMusicAsset?.Version != snapshot.AudioFile.Version)
            return label;
        var hud = new Canvas { Width = usable, Height = VideoFocusTileHeight, IsHitTestVisible = false, Opacity = 0.45 };
        // One tick per 4 pixels, limited to 1..96; a 200-pixel tile gives usable 192 and 48 ticks.
        var ticks = Math.Clamp((int)(usable / 4), 1, 96);
        var brush = new SolidColorBrush(Colors.White);
        for (var index = 0; index < ticks; index++)
        {
            // Ticks sit at the centres of equal slices, so with 48 ticks the first is at 0.5/48,
            // about 1% into the clip.
            var position = (index + 0.5) / ticks;
            var sourceTime = clip.Start + clip.Range.Duration * position;
            // The position grows with the index, so once one tick passes the waveform's end all
            // later ones would too, and the loop stops.
            if (sourceTime >= waveform.Duration) break;
            // Source time maps proportionally to a peak index; 30 s into a 120 s waveform with 400
            // peaks gives index 100. The clamp guards the last index.
            var peakIndex = Math.Clamp((int)(sourceTime / waveform.Duration *
                waveform.Peaks.Count), 0, waveform.Peaks.Count - 1);
            // The peak is scaled by 21 with a 1-pixel minimum, so quiet sections still show a
            // tick.
            var height = Math.Max(1, 21 * waveform.Peaks[peakIndex]);
            var tick = new Rectangle { Width = 2, Height = height, Fill = brush };
            Canvas.SetLeft(tick, usable * position);
            // Centres each tick vertically within the tile height.
            Canvas.SetTop(tick, (VideoFocusTileHeight - height) / 2);
            hud.Children.Add(tick);
        }
        // Later Grid children render on top, so the label stays readable above the ticks.
        var overlay = new Grid();
        overlay.Children.Add(hud);
        overlay.Children.Add(label);
        return overlay;
    }

    private void SelectVideoMusic(RecordingAudioClip clip, bool seek)
    {
        // Any selected video clip is cleared first so only the music clip is selected. The
        // inspector, clip controls and lane are then refreshed in turn.
        SetSelectedVideoClip(null);
        _selectedVideoMusicClip = clip.Id;
        SetVideoInspector(VideoInspector.Music);
        UpdateVideoMusicInspector();
        UpdateVideoClipControls();
        DrawVideoMusicTrack();
        if (seek) SeekSourceVideoTimeline(clip.Start, false, false);
    }

    /// <summary>
    /// Each call appends a full set of rows and another Click handler on the copy-credit button, so
    /// repeated calls would duplicate both.
    /// </summary>
    private void InitializeVideoMusicCatalog()
    {
        VideoMusicOnlineHeading.Text = LicenseText("VideoMusicOnline");
        VideoMusicCopyCredit.Content = LicenseText("VideoMusicCopyCredit");
        VideoMusicCopyCredit.Click += (_, _) => CopyVideoMusicCredit();
        foreach (var track in RecordingMusicCatalog.Tracks)
        {
            var title = new TextBlock
            {
                Text = track.Title,
                TextTrimming = TextTrimming.CharacterEllipsis,
                FontWeight = FontWeights.SemiBold
            };
            var credit = new HyperlinkButton
            {
                Content = track.Artist + " · " + track.License,
                NavigateUri = track.Source,
                FontSize = 12,
                Padding = new Thickness(0, 2, 0, 2)
            };
            var details = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            details.Children.Add(title);
            details.Children.Add(credit);
            // The glyph is left unset here; UpdateVideoMusicCatalog assigns it per row.
            var icon = new FontIcon { FontSize = 14 };
            var add = new Button { Content = icon, VerticalAlignment = VerticalAlignment.Center };
            add.Click += async (_, _) => await ImportVideoMusicAsync(track);
            var downloadLabel = LicenseText("VideoMusicDownloadTrack", track.Title);
            AutomationProperties.SetName(add, downloadLabel);
            ToolTipService.SetToolTip(add, downloadLabel);
            // The details column takes the remaining width and the download button sizes to its
            // content.
            var row = new Grid { ColumnSpacing = 8 };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Grid.SetColumn(add, 1);
            row.Children.Add(details);
            row.Children.Add(add);
            VideoMusicCatalogRows.Children.Add(row);
            // Keeps the row's track and controls so updates can change them without walking the
            // visual tree.
            _videoMusicCatalogRows.Add((track, add, icon, credit));
        }
    }

    private void UpdateVideoMusicCatalog(bool canEdit, string currentTrack)
    {
        // The canEdit argument gates the download buttons, while CanEditVideo gates the credit
        // links and copy button.
        var canBrowse = CanEditVideo();
        // Copy credit is only shown when the current track id resolves to a catalog entry.
        VideoMusicCopyCredit.Visibility = RecordingMusicCatalog.Find(currentTrack) is null
            ? Visibility.Collapsed : Visibility.Visible;
        VideoMusicCopyCredit.IsEnabled = canBrowse;
        // The spinner runs only while a download is in progress and no save is running.
        VideoMusicDownloadProgress.IsActive = _downloadingVideoMusic && !_savingVideoEdit;
        VideoMusicDownloadProgress.Visibility = VideoMusicDownloadProgress.IsActive
            ? Visibility.Visible : Visibility.Collapsed;
        VideoMusicCancelImport.Content = LicenseText(_downloadingVideoMusic
            ? "VideoMusicCancelDownload" : "LibraryCancel");
        foreach (var row in _videoMusicCatalogRows)
        {
            var isCurrent = row.track.Id == currentTrack;
            row.icon.Glyph = isCurrent ? "\uE73E" : "\uE896";
            // The current track gets a different glyph and a disabled button, so it cannot be
            // imported again.
            row.add.IsEnabled = canEdit && !isCurrent;
            row.credit.IsEnabled = canBrowse;
        }
    }

    private void CopyVideoMusicCredit()
    {
        // Requires editing to be allowed and the current music's catalog id to resolve to a
        // catalog track.
        if (!CanEditVideo() || RecordingMusicCatalog.Find(_videoTrimState?.Music?.CatalogId) is not { } track) return;
        try
        {
            var package = new DataPackage();
            package.SetText(track.Credit);
            Clipboard.SetContent(package);
            // Flush keeps the copied text on the clipboard after the app exits.
            Clipboard.Flush();
            ShowVideoMusicMessage("VideoMusicCreditCopied");
        }
        catch (Exception exception) when (IsVideoEditError(exception))
        {
            // Only exceptions accepted by IsVideoEditError become a failure message; others
            // propagate.
            ShowVideoMusicMessage("VideoMusicCreditCopyFailed");
        }
    }

    private void DrawVideoPlacementPreview(global::Windows.Media.Playback.MediaPlaybackSession session)
    {
        var width = ProjectVideoCanvas.ActualWidth;
        var height = ProjectVideoCanvas.ActualHeight;
        if (_windowClosed || !ShowingProjectVideo || session is null ||
            width <= 0 || height <= 0 || ProjectPanel.Visibility != Visibility.Visible ||
            _openedProject is not { RecordingPath: not null } project ||
            _videoTrimState is not { Placements: { HasItems: true } placements,
                MediaLibrary: { } library } ||
            _activeRecordingPreview is not { HasPlacedMedia: true })
        {
            // Any missing prerequisite removes all existing previews rather than leaving stale
            // frames.
            ClearVideoPlacementPreview();
            return;
        }
        var canSelect = CanSelectVideoPlacementOnCanvas;
        var canEdit = canSelect && _videoInspector == VideoInspector.Media;
        // When editing stops being possible, for example the inspector leaves Media, an
        // in-progress drag is cancelled.
        if (!canEdit && _videoPlacementGesture != null) CancelVideoPlacementDrag();
        PlaybackMediaOverlay.IsHitTestVisible = canSelect;
        // The playback position is converted to source-timeline seconds, which the placement
        // ranges use.
        var seconds = SourcePositionForPlayback(session.Position).TotalSeconds;
        var shown = new HashSet<Guid>();
        // The list index becomes the z-order, so later placements draw above earlier ones.
        for (var depth = 0; depth < placements.Items.Count; depth++)
        {
            var item = placements.Items[depth];
            // A live drag targets and previews the captured placement, even while
            // it temporarily reveals media beyond its old range.
            var drag = _videoPlacementGesture is { } d && d.Before.Id == item.Id ? d : null;
            // Skipped items are not added to shown, so their previews are removed after the loop.
            if (!item.Range.Contains(seconds) && drag is null) continue;
            var asset = library.Assets.FirstOrDefault(asset => asset.Id == item.AssetId);
            if (asset is null || _activeRecordingPreview.FileFor(item, asset) is not { } file) continue;
            shown.Add(item.Id);
            var preview = _videoPlacementPreviews.GetValueOrDefault(item.Id);
            // If the file resolved for a placement changed, its old preview is discarded and
            // rebuilt.
            if (preview != null && preview.File != file)
            {
                RemoveVideoPlacementPreview(item.Id);
                preview = null;
            }
            if (preview == null)
            {
                preview = CreateVideoPlacementPreview(item.Id, asset, file);
                _videoPlacementPreviews.Add(item.Id, preview);
                PlaybackMediaOverlay.Children.Add(preview.Frame);
                // Loading is started without awaiting; until the preview is Ready, the sync step
                // below is skipped.
                _ = ShowPlacementPreviewAsync(project, item.Id, preview);
            }
            // Fit returns fractions of the canvas, so X 0.25 on an 800-pixel canvas puts the frame
            // at 200 pixels. While dragging, the draft is laid out instead of the stored
            // placement.
            var rect = (drag?.Draft ?? item).Fit(width, height, asset);
            Canvas.SetLeft(preview.Frame, rect.X * width);
            Canvas.SetTop(preview.Frame, rect.Y * height);
            Canvas.SetZIndex(preview.Frame, depth);
            preview.Frame.Width = rect.Width * width;
            preview.Frame.Height = rect.Height * height;
            // Outline and handle appear only on the selected placement while media editing is
            // possible.
            var selected = canEdit && item.Id == _selectedVideoPlacement;
            preview.Outline.Visibility = selected ? Visibility.Visible : Visibility.Collapsed;
            preview.Handle.Visibility = selected ? Visibility.Visible : Visibility.Collapsed;
            if (!preview.Ready || preview.Source is not { } source || preview.Player is not { } player) continue;
            // Time into the placement; at 12.5 s for an item starting at 10 s this is 2.5 s, never
            // negative.
            var elapsed = Math.Max(0, seconds - item.Start);
            try { SyncPlacementVideo(preview, player, session, source, elapsed); }
            catch (Exception exception) when (IsVideoEditError(exception))
            {
                // Clearing Ready makes later redraws skip syncing this preview.
                preview.Ready = false;
                StatusText.Text = LicenseText("VideoMediaPreviewFailed");
            }
        }
        // ToArray snapshots the keys because RemoveVideoPlacementPreview changes the dictionary
        // during the loop.
        foreach (var id in _videoPlacementPreviews.Keys.Where(id => !shown.Contains(id)).ToArray())
            RemoveVideoPlacementPreview(id);
    }

    private PlacementPreview CreateVideoPlacementPreview(Guid id, RecordingMediaAsset asset,
        RecordingMediaFile source)
    {
        // A fully transparent brush, unlike a null background, lets the whole frame receive
        // pointer presses.
        var frame = new Grid { Background = new SolidColorBrush(global::Windows.UI.Color.FromArgb(0, 0, 0, 0)) };
        var preview = new PlacementPreview(frame, asset, source);
        // Videos get a MediaPlayerElement and other assets an Image; neither is hit-testable, so
        // pointer input reaches the frame.
        if (asset.IsVideo)
        {
            preview.Video = new MediaPlayerElement
            {
                Stretch = Stretch.Uniform,
                IsHitTestVisible = false
            };
            frame.Children.Add(preview.Video);
        }
        else
        {
            preview.Image = new Image
            {
                Stretch = Stretch.Uniform,
                IsHitTestVisible = false
            };
            frame.Children.Add(preview.Image);
        }
        // Added after the media element so the outline and handle draw above it.
        frame.Children.Add(preview.Outline);
        frame.Children.Add(preview.Handle);
        frame.PointerPressed += (_, args) =>
            BeginVideoPlacementDrag(frame, args, id, false);
        preview.Handle.PointerPressed += (_, args) =>
            BeginVideoPlacementDrag(frame, args, id, true);
        frame.PointerMoved += MoveVideoPlacementDrag;
        frame.PointerReleased += async (_, args) =>
            await EndVideoPlacementDragAsync(frame, args);
        // When this frame loses capture during its own gesture, the drag is cancelled and previews
        // are redrawn from the current session.
        frame.PointerCaptureLost += (_, _) =>
        {
            if (_videoPlacementGesture?.Host == frame)
            {
                CancelVideoPlacementDrag();
                DrawVideoPlacementPreview(_playbackSession);
            }
        };
        return preview;
    }

    /// <summary>
    /// True only while the project is still current and the dictionary still holds this exact
    /// instance, so work finishing after a rebuild or removal can tell it is stale.
    /// </summary>
    private bool IsCurrentPlacementPreview(OpenedProject project, Guid id, PlacementPreview preview) =>
        IsCurrentRecordingExportProject(project) &&
        ReferenceEquals(_videoPlacementPreviews.GetValueOrDefault(id), preview);

    private static void SyncPlacementVideo(PlacementPreview preview,
        global::Windows.Media.Playback.MediaPlayer player,
        global::Windows.Media.Playback.MediaPlaybackSession primary,
        global::Windows.Media.Core.MediaSource source, double seconds)
    {
        var session = player.PlaybackSession;
        var playing = primary.PlaybackState == global::Windows.Media.Playback.MediaPlaybackState.Playing;
        if (session.CanSeek)
        {
            // Duration comes from the source, then the session's natural duration, then the
            // asset's duration, and finally the requested seconds.
            var duration = source.Duration?.TotalSeconds ?? session.NaturalDuration.TotalSeconds;
            if (duration <= 0) duration = preview.Asset.Duration ?? seconds;
            // The target is kept 1 ms before the end; asking for 8 s of a 5 s clip seeks to 4.999
            // s.
            var target = Math.Min(seconds, Math.Max(0, duration - 0.001));
            // A wider tolerance while playing avoids constant seeks from normal drift; the tighter
            // one when paused keeps scrubbing precise.
            if (Math.Abs(session.Position.TotalSeconds - target) > (playing ? 0.12 : 0.025))
                session.Position = TimeSpan.FromSeconds(target);
        }
        // The preview's play or pause state follows the primary session.
        if (playing && session.PlaybackState == global::Windows.Media.Playback.MediaPlaybackState.Paused)
            player.Play();
        else if (!playing && session.PlaybackState == global::Windows.Media.Playback.MediaPlaybackState.Playing)
            player.Pause();
        // The rate is copied only while playing, and the cached value avoids resetting it on every
        // redraw.
        if (playing && preview.PlaybackRate != primary.PlaybackRate)
        {
            preview.PlaybackRate = primary.PlaybackRate;
            session.PlaybackRate = primary.PlaybackRate;
        }
    }
}
