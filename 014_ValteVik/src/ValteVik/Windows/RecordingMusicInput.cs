/*
 * Imports background music for a recording, either a local file or an online catalog track, by
 * copying it into a uniquely named hidden staging file beside the recording and then measuring its
 * duration through the Windows media APIs. Both public staging entry points pass a copy delegate
 * to one private StageAsync, so the writing, validation and cleanup steps are shared.
 * RequireCurrent is called on the captured file before and after the awaited media work.
 * DecodeAsync later turns a staged file into a fixed-format WAV inside a workspace folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using global::Windows.Media.Core;
using global::Windows.Media.MediaProperties;
using global::Windows.Media.Transcoding;
using global::Windows.Storage;
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

static class RecordingMusicInput
{
    // The picker only chooses candidates; MediaSource remains the validating
    // authority.
    internal static IReadOnlyList<string> Extensions { get; } = [
        ".mp3", ".wav", ".flac", ".m4a", ".aac", ".wma", ".aif", ".aiff"];

    internal static Task<double> DurationAsync(string path, CancellationToken token) =>
        DurationAsync(RecordingMediaFile.Capture(path), token);
    internal static async Task<double> DurationAsync(
        RecordingMediaFile source, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        source.RequireCurrent();
        // The asset is validated before any Windows storage or media object is opened on it.
        RecordingBackgroundAudio.ValidateAsset(source.Path);
        var file = await StorageFile.GetFileFromPathAsync(source.Path).AsTask(token)
            .ConfigureAwait(false);
        using var media = MediaSource.CreateFromStorageFile(file);
        await media.OpenAsync().AsTask(token).ConfigureAwait(false);
        var profile = await MediaEncodingProfile.CreateFromFileAsync(file)
            .AsTask(token).ConfigureAwait(false);
        // A missing duration counts as 0, so a file with no duration or one of 0.05 s fails here,
        // as does a file whose encoding profile has no audio part.
        double seconds = media.Duration?.TotalSeconds ?? 0;
        if (profile.Audio is null || seconds < .1) throw new InvalidDataException(
            "The selected file does not contain supported audio.");
        // This is checked again because the file could change during the awaited opens above.
        source.RequireCurrent();
        return seconds;
    }

    internal static Task<(RecordingBackgroundAudio Audio,
            RecordingMediaFile Source, double Duration)>
        StageAsync(string selected, string recording, CancellationToken token)
    {
        RecordingBackgroundAudio.ValidateAsset(selected);
        // The file is captured once here, and the copy delegate reads through that capture instead
        // of reopening the path.
        var source = RecordingMediaFile.Capture(selected);
        return StageAsync(
            RecordingBackgroundAudio.FromFile(selected), recording,
            (target, cancellationToken) => source.CopyToAsync(
                target, 150_000_000L, cancellationToken),
            token);
    }
    internal static Task<(RecordingBackgroundAudio Audio,
            RecordingMediaFile Source, double Duration)>
        StageOnlineAsync(RecordingMusicCatalogTrack track,
            string recording, CancellationToken token) =>
        StageAsync(
            new(Guid.NewGuid(), track.Title, "mp3",
                0.2, track.Id),
            recording,
            (target, cancellationToken) => RecordingMusicDownload.CopyAsync(
                track.Id, target, cancellationToken),
            token);

    static async Task<(RecordingBackgroundAudio Audio,
            RecordingMediaFile Source, double Duration)>
        StageAsync(RecordingBackgroundAudio music,
            string recording, Func<Stream, CancellationToken, Task> copy, CancellationToken token)
    {
        // The staging file goes in the same folder where PathBeside would place the music for this
        // recording.
        string directory = Path.GetDirectoryName(music.PathBeside(recording))!;
        // GUIDs avoid cross-process races.
        string staging = Path.Combine(directory,
            $".music-import-{Guid.NewGuid():N}.{music.FileExtension}");
        try
        {
            // CreateNew throws if the name already exists, and FileShare.None keeps other handles
            // off the file while it is written.
            await using (var target = new FileStream(staging, FileMode.CreateNew,
                FileAccess.Write, FileShare.None, 8192, useAsync: true))
            {
                await copy(target, token).ConfigureAwait(false);
                await target.FlushAsync(token).ConfigureAwait(false);
                // The stream is flushed through to disk before it is closed and reopened below for
                // the duration check.
                target.Flush(flushToDisk: true);
            }
            var media = RecordingMediaFile.Capture(staging);
            // The duration is measured on the staged copy, not the original, so a download or copy
            // that is truncated or not audio is rejected.
            double duration = await DurationAsync(media, token).ConfigureAwait(false);
            token.ThrowIfCancellationRequested();
            return (music, media, duration);
        }
        catch
        {
            // Any failure, including cancellation, deletes the partial staging file before
            // rethrowing; on success the file is left in place for the caller.
            DeleteStaging(staging);
            throw;
        }
    }

    internal static void DeleteStaging(string path)
    {
        // Only IO and access errors are swallowed and traced; any other exception still
        // propagates.
        try { File.Delete(path); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            Trace.TraceWarning("Could not remove temporary background audio: {0}",
                e.Message);
        }
    }

    /// <summary>
    /// Decodes through the Media Foundation transcoder into a 48 kHz, 16-bit
    /// stereo PCM WAV file in the workspace.
    /// </summary>
    internal static async Task DecodeAsync(RecordingMediaFile source,
        string workspace, CancellationToken token)
    {
        source.RequireCurrent();
        RecordingBackgroundAudio.ValidateAsset(source.Path);
        var input = await StorageFile.GetFileFromPathAsync(source.Path)
            .AsTask(token).ConfigureAwait(false);
        var folder = await StorageFolder.GetFolderFromPathAsync(workspace)
            .AsTask(token).ConfigureAwait(false);
        // FailIfExists makes a second decode into the same workspace throw instead of overwriting
        // the earlier WAV.
        var output = await folder.CreateFileAsync(
            "background-source.wav",
            CreationCollisionOption.FailIfExists).AsTask(token).ConfigureAwait(false);

        var profile = MediaEncodingProfile.CreateWav(AudioEncodingQuality.High);
        profile.Audio = AudioEncodingProperties.CreatePcm(48000, 2, 16);
        profile.Video = null; // Audio-only.

        // AlwaysReencode forces a full transcode even when the input already matches the target
        // format.
        var transcoder = new MediaTranscoder { AlwaysReencode = true };
        var prepared = await transcoder.PrepareFileTranscodeAsync(input, output, profile)
            .AsTask(token).ConfigureAwait(false);
        if (!prepared.CanTranscode)
            throw new InvalidDataException(
                $"Could not decode the background audio ({prepared.FailureReason}).");
        await prepared.TranscodeAsync().AsTask(token).ConfigureAwait(false);
        source.RequireCurrent();
    }
}
