/*
 * Manages the background music track of the video editor: it learns the music file's length, shows
 * and edits that track's clips, and saves each change with the trimmed video. The file's length is
 * found by ProbeVideoMusicAsync, which runs in the background. Its result is cached in
 * _videoMusicAsset, keyed by path and by a file version read from disk. _videoMusicProbing marks
 * the probe now running, so a stale result can be recognised and dropped.
 * UpdateVideoMusicInspector and VisibleMusicClips read that cache through
 * TryGetVideoMusicDuration. Clip edits (set range, split, remove) all pass through
 * EditVideoMusicAsync, which checks access again after awaiting and then calls SaveVideoEditAsync.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Encodings.Web;
using System.Security.Cryptography;
using System.Threading.Tasks;
using ValteVik.Intelligence;
using ValteVik.Windows.Capture;
using ValteVik.Windows.Export;
using ValteVik.Windows.Licensing;
using ValteVik.Windows.Project;
using ValteVik.Windows.Settings;
using ValteVik.Windows.Storage;
using ValteVik.Windows.Update;
using ValteVik.Windows.VideoCompositing;
using Windows.Media.Core;
using Windows.Media.Effects;
using Windows.Media.MediaProperties;
using Windows.Media.Playback;
using Windows.Media.Transcoding;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Windowing;
using Microsoft.Web.WebView2.Core;
using Windows.Graphics;
using Windows.UI;
using WinRT.Interop;
using RecordingPointerEventArgs = Microsoft.UI.Xaml.Input.PointerRoutedEventArgs;

namespace ValteVik.Windows;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Clearing _videoMusicProbing also makes any probe still running drop its result, because
    /// ProbeVideoMusicAsync only stores a result while the marker still equals its own path and
    /// version.
    /// </summary>
    void ResetVideoMusicSource() {
        _videoMusicImport?.Cancel();
        _videoMusicAsset = null;
        _videoMusicProbing = null;
        _videoMusicPreviewNeedsRetry = false;
    }

    /// <summary>
    /// Acts only after a failed probe set the retry flag. Clearing both the cache and the probe
    /// marker makes the next TryGetVideoMusicDuration call, reached through EnsureCutPreview or the
    /// inspector, start a fresh probe.
    /// </summary>
    void RetryVideoMusicPreview() {
        if (!_videoMusicPreviewNeedsRetry || !CanPrepareRecordingPreview() ||
            _videoTrimState?.Music is null) return;
        _videoMusicPreviewNeedsRetry = false;
        _videoMusicAsset = null;
        _videoMusicProbing = null;
        _clipPreviewRevision = null;
        VideoMusicFeedback.Visibility = Visibility.Collapsed;
        EnsureCutPreview();
        UpdateVideoMusicInspector();
    }

    /// <summary>
    /// Returns true with the cached length only when the cached path matches case-insensitively and
    /// the cached version equals the version read from disk now. Otherwise it returns false with 0
    /// and starts a probe, unless one for the same path and version is already running. source is
    /// default when the version can't be read.
    /// </summary>
    bool TryGetVideoMusicDuration(
        string path,
        out double available,
        out RecordingMediaFile source)
    {
        var version = ReadMusicVersion(path);
        source = version is { } value ? new(path, value) : default;
        if (_videoMusicAsset is {} asset && SameMusicPath(asset.Path, path) &&
            asset.Version == version)
        {
            available = asset.Available;
            return true;
        }
        available = 0;
        // Avoid starting one probe per selected changed at 60
        // Hz while the worker is still reading the same file.
        // A revision change or completed probe either permits a
        // new request or rejects the old completed result.
        if (_videoMusicProbing is not {} probe ||
            !SameMusicPath(probe.Path, path) || probe.Version != version)
        {
            _videoMusicProbing = (path, version);
            _ = ProbeVideoMusicAsync(path, version);
        }
        return false;
    }

    /// <summary>
    /// Two null paths count as equal; a null path never equals a non-null one.
    /// </summary>
    static bool SameMusicPath(string? first, string? second) =>
        string.Equals(first, second, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Only errors accepted by IsVideoEditError become null; any other exception still propagates
    /// to the caller.
    /// </summary>
    static ProjectMediaVersion? ReadMusicVersion(string path)
    {
        try { return ProjectMediaVersion.Read(path); }
        catch (Exception error) when (IsVideoEditError(error)) { return null; }
    }

    async Task ProbeVideoMusicAsync(
        string path,
        ProjectMediaVersion? version)
    {
        // Yielding lets the synchronous caller finish its UI update before any probe work runs.
        await Task.Yield();
        var duration = 0.0;
        try
        {
            // A missing or zero-length version is never probed, so the duration stays 0 and is
            // handled as a read failure below.
            if (version is { Length: > 0 } projectVersion)
                duration = await RecordingMusicInput.DurationAsync(
                    new RecordingMediaFile(path, projectVersion),
                    _lifetimeCancellation.Token);
        }
        catch (OperationCanceledException) when (
            _lifetimeCancellation.IsCancellationRequested)
        { return; }
        catch (Exception error) when (IsVideoEditError(error))
        {
            Trace.TraceWarning(
                "Could not read project background audio: {0}",
                error.Message);
        }
        // Drops the result if the window closed, or if a reset or a newer request replaced the
        // marker while the probe awaited.
        if (_windowClosed || _videoMusicProbing != (path, version)) return;
        _videoMusicProbing = null;
        // A failure is cached as a length of 0. The same path and version is then not probed again
        // until RetryVideoMusicPreview clears the cache.
        _videoMusicAsset = (path, version, duration);
        // The retry is offered only if the file is unchanged since probing; a changed file gets a
        // new version and its own probe on the next lookup. A null or zero-length version shows
        // the unavailable-attachment message rather than cannot-read.
        if (duration <= 0 && ReadMusicVersion(path) == version)
        {
            _videoMusicPreviewNeedsRetry = true;
            ShowVideoMusicMessage(
                version is { Length: not 0 }
                    ? "VideoMusicCannotRead"
                    : "RecordingTimelineAttachmentUnavailable");
        }
        UpdateVideoMusicInspector();
        UpdateVideoClipControls();
        DrawVideoMusicTrack();
        EnsureCutPreview();
    }

    /// <summary>
    /// Returns no clips while the length is unknown, while a probe is still running, or when the
    /// length is 0. Clips are bounded by the shorter of music and video: 90 s of music under a 60 s
    /// video gives clips within 60 s.
    /// </summary>
    IReadOnlyList<RecordingAudioClip> VisibleMusicClips(RecordingBackgroundAudio music)
    {
        var recording = _openedProject?.RecordingPath;
        if (recording is null ||
            !TryGetVideoMusicDuration(
                music.PathBeside(recording),
                out var available,
                out _) ||
            available <= 0)
        {
            return [];
        }
        return music.Clips(Math.Min(available, OriginalVideoDuration()));
    }

    void UpdateVideoMusicInspector()
    {
        // The work is skipped unless the music inspector is the one on show.
        if (_windowClosed || _videoInspector != VideoInspector.Music) return;
        var canEdit = CanEditVideoMusic && CanEditVideo() && _videoMusicImport is null;
        // The browser-tutorial case is checked first, then unreadable music, then missing editing
        // access. The Unlock button appears only for the access case.
        var access = _videoTrimState switch
        {
            {HasBrowserTutorial: true} =>
                _openedProject is { } editable &&
                    BrowserNarrationSource.IsUnavailable(editable, _videoTrimState)
                ? "BrowserTutorialNarrationUnavailable"
                : "VideoMusicGeneratedNarration",
            {HasUnreadableMusic: true} => "VideoMusicCannotRead",
            _ when !CanEditVideo() => "VideoInspectorProDetail",
            _ => null
        };
        VideoMusicAccess.Text = access is null ? string.Empty : LicenseText(access);
        VideoMusicAccess.Visibility = access is null ? Visibility.Collapsed : Visibility.Visible;
        VideoMusicUnlock.Visibility = access == "VideoInspectorProDetail"
            ? Visibility.Visible : Visibility.Collapsed;
        VideoMusicImport.IsEnabled = canEdit;
        VideoMusicCancelImport.Visibility = _videoMusicImport is null
            ? Visibility.Collapsed : Visibility.Visible;
        VideoMusicCancelImport.IsEnabled =
            _videoMusicImport is { IsCancellationRequested: false };

        var music = _videoTrimState?.Music;
        VideoMusicRetryPreview.Visibility = music is not null &&
            _videoMusicPreviewNeedsRetry
            ? Visibility.Visible
            : Visibility.Collapsed;
        VideoMusicRetryPreview.IsEnabled = CanPrepareRecordingPreview() &&
            _videoMusicProbing is null && _videoMusicImport is null;
        UpdateVideoMusicCatalog(canEdit, music?.CatalogId);
        VideoMusicTitle.Text = music?.Title ?? string.Empty;
        VideoMusicControls.Visibility = music is null
            ? Visibility.Collapsed : Visibility.Visible;
        VideoMusicVolume.IsEnabled = VideoMusicSetVolume.IsEnabled =
            VideoMusicRemoveTrack.IsEnabled = canEdit;
        if (music is null)
        {
            _displayedVideoMusic = null;
            return;
        }
        // The selection is kept if that clip is still visible; otherwise the first visible clip is
        // selected, or none when the list is empty.
        var visible = VisibleMusicClips(music);
        var selected = visible.FirstOrDefault(
            clip => clip.Id == _selectedVideoMusicClip, visible.FirstOrDefault());
        _selectedVideoMusicClip = selected == default ? null : selected.Id;
        var available = _videoMusicAsset?.Available ?? 0;
        // A length of 0 with no probe running means reading failed. This replaces any access text
        // set above.
        if (available <= 0 && _videoMusicProbing is null)
        {
            VideoMusicAccess.Text = LicenseText("VideoMusicCannotRead");
            VideoMusicAccess.Visibility = Visibility.Visible;
        }
        VideoMusicClipFields.Visibility = selected == default
            ? Visibility.Collapsed : Visibility.Visible;
        VideoMusicApplyClip.IsEnabled = VideoMusicRemoveClip.IsEnabled =
            VideoMusicFade.IsEnabled = VideoMusicEnd.IsEnabled =
            VideoMusicStart.IsEnabled = canEdit;
        VideoMusicSplit.IsEnabled = canEdit && !VideoPlaybackTransitionPending;
        (Guid, double, RecordingAudioClip?, double) snapshot = (music.Id, music.Volume,
            selected == default ? null : selected, available);
        // Values are written to the controls only when the music, its volume, the selected clip or
        // the length changed. Unapplied slider edits survive the frequent refreshes.
        if (_displayedVideoMusic == snapshot) return;
        _displayedVideoMusic = snapshot;
        VideoMusicVolume.Value = music.Volume * 100;
        if (selected != default)
        {
            // This uses the same bound as VisibleMusicClips and the edit calls, so the sliders
            // can't reach past the music or the video.
            VideoMusicStart.Maximum = VideoMusicEnd.Maximum = Math.Min(available, OriginalVideoDuration());
            VideoMusicStart.Value = selected.Start;
            VideoMusicEnd.Value = selected.End;
            VideoMusicFade.SelectedIndex = (int)selected.Fade;
        }
    }

    async Task ApplyVideoMusicClipAsync()
    {
        // Needs a selected clip, a known positive length, and a fade item whose Tag holds a
        // RecordingAudioFade.
        if (_selectedVideoMusicClip is not { } id ||
            _videoMusicAsset is not { Available: > 0 } asset ||
            VideoMusicFade.SelectedItem is not ComboBoxItem
                { Tag: RecordingAudioFade fade }) return;
        // A null from SetClip means the range was rejected. The message is shown, and the
        // unchanged music still goes through the save path.
        await EditVideoMusicAsync(music => music.SetClip(
            id, VideoMusicStart.Value, VideoMusicEnd.Value, fade,
            Math.Min(asset.Available, OriginalVideoDuration())) ??
            RejectVideoMusicRange(music));
    }

    async Task SplitVideoMusicAsync()
    {
        if (!VideoPlaybackTransitionPending &&
            _selectedVideoMusicClip is { } id &&
            _videoMusicAsset is { Available: > 0 } asset)
        {
            // The playback position is converted to source time, so the split happens where the
            // clip plays in the unedited recording.
            var time = SourcePositionForPlayback(
                _playbackSession?.Position ?? TimeSpan.Zero).TotalSeconds;
            var next = Guid.Empty;
            if (await EditVideoMusicAsync(music =>
            {
                var result = music.Split(
                    id,
                    time,
                    Math.Min(asset.Available, OriginalVideoDuration()), out var newId);
                // The id of the new clip is captured from inside the callback. It is selected only
                // if the split succeeded and the save returned true.
                next = result is null ? Guid.Empty : newId;
                return result ?? RejectVideoMusicRange(music);
            }) &&
            next != Guid.Empty)
            {
                _selectedVideoMusicClip = next;
                UpdateVideoMusicInspector();
                DrawVideoMusicTrack();
            }
        }
    }

    /// <summary>
    /// Returning the input unchanged lets edit callbacks always produce a value after a rejected
    /// range.
    /// </summary>
    RecordingBackgroundAudio RejectVideoMusicRange(RecordingBackgroundAudio current)
    {
        ShowVideoMusicMessage("VideoMusicInvalidRange");
        return current;
    }

    Task RemoveSelectedVideoMusicClipAsync() =>
        _selectedVideoMusicClip is not {} id ? Task.CompletedTask :
        EditVideoMusicAsync(music => music.Remove(id));

    async Task<bool> EditVideoMusicAsync(
        Func<RecordingBackgroundAudio, RecordingBackgroundAudio> change)
    {
        // Ends with false before any await if music editing isn't allowed, an import is running,
        // or there is no project, trim state or music.
        if (!CanEditVideoMusic || _videoMusicImport is not null ||
            _openedProject is not {} project ||
            _videoTrimState is not {} before || before.Music is not {} music)
            return false;
        // The access check awaits, so the project and trim state are checked again afterwards. If
        // another edit changed them in the meantime, this change is dropped and false is returned.
        if (!await RequireVideoEditingAccessAsync() ||
            !IsCurrentRecordingExportProject(project) ||
            _videoTrimState != before) return false;
        VideoMusicFeedback.Visibility = Visibility.Collapsed;
        var updated = change(music);
        Action? validate = null;
        // A publish check is attached only when the cached probe is for the same file that the
        // music resolves to beside the recording. The file version that was probed is then checked
        // again when publishing.
        if (updated is not null &&
            project.RecordingPath is {} recording &&
            _videoMusicAsset is {Path: {} path, Version: {} version, Available: > 0} &&
            SameMusicPath(path, music.PathBeside(recording)))
            validate = new RecordingMediaFile(path, version).RequireCurrent;
        return await SaveVideoEditAsync(
            project,
            before with {Music = updated},
            "VideoMusicFailed",
            true,
            true,
            error => ShowVideoMusicMessage("VideoMusicFailed", error),
            authorizePublish: validate);
    }

    void ShowVideoMusicMessage(string key, params object[] args)
    {
        // The key is passed to LicenseText together with args to build the shown text.
        VideoMusicFeedback.Text = LicenseText(key, args);
        VideoMusicFeedback.Visibility = Visibility.Visible;
    }

    void AddVideoMusicTrackHeader()
    {
        // A fixed-width, icon-only header sits at the music track's vertical offset among the
        // track labels. It carries an accessible label and opens the music inspector when clicked.
        var button = new Button
        {
            Width = 59, Height = VideoMusicTrackHeight,
            Padding = new Thickness(0),
            Content = new FontIcon { Glyph = "\uE8D6", FontSize = 11 }
        };
        SetAccessibleLabel(button, "VideoMusicTrackLabel");
        button.Click += VideoInspectorMusic_Click;
        Canvas.SetTop(button, VideoMusicTrackTop);
        VideoTimelineTrackLabels.Children.Add(button);
    }
}
