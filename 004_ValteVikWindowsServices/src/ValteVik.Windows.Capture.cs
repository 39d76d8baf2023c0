/*
 * Turns a recording's audio into timed captions with an installed Windows speech recognizer, and
 * decodes small filmstrip thumbnails from a recording's video or camera file. For captions,
 * RecordingCaptionGeneration supplies a wave path and calls back into transcription, which runs
 * four steps in order. It probes the audio, picks a recognizer by culture tag, transcodes the
 * source to 16 kHz mono 16-bit PCM, and then runs dictation with a timeout scaled by the audio
 * length. The listed exception types are turned into CaptionGenerationStatus values. The video
 * reader builds a one-clip composition once and samples thumbnails clamped to its duration, while
 * the camera reader checks that the camera file is still current around each decode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using ValteVik.Windows.Project;
using Windows.Media.Editing;
using Windows.Storage;
using Windows.Storage.Streams;
using SpeechRecognitionEngine = System.Speech.Recognition.SpeechRecognitionEngine;
using RecognizeCompletedEventArgs = System.Speech.Recognition.RecognizeCompletedEventArgs;
using SpeechRecognizedEventArgs = System.Speech.Recognition.SpeechRecognizedEventArgs;
using DictationGrammar = System.Speech.Recognition.DictationGrammar;
using AudioEncodingProperties = global::Windows.Media.MediaProperties.AudioEncodingProperties;
using AudioEncodingQuality = global::Windows.Media.MediaProperties.AudioEncodingQuality;
using MediaEncodingProfile = global::Windows.Media.MediaProperties.MediaEncodingProfile;
using ImageStream = global::Windows.Graphics.Imaging.ImageStream;
using VideoFramePrecision = global::Windows.Media.Editing.VideoFramePrecision;

namespace ValteVik.Windows.Services;

/// <summary>
/// GenerateAsync runs the whole pipeline on the thread pool, so synchronous recognizer work does
/// not block the caller. The lambda adapts TranscribeAsync to the callback that receives the
/// recording path, the wave path and a token.
/// </summary>
public static class WindowsRecordingSpeech
{ public static Task<CaptionGenerationStatus> GenerateAsync(string source, RecordingSpeechLanguage language,
        CancellationToken cancellationToken = default, ProjectFileFingerprint? expectedRecording = null) =>
        Task.Run(() => RecordingCaptionGeneration.GenerateAsync(source, (recording, wave, token) =>
            TranscribeAsync(recording, wave, language, token), cancellationToken, expectedRecording), cancellationToken);

    private static async Task<RecordingSpeechResult> TranscribeAsync(string source, string wave,
        RecordingSpeechLanguage language, CancellationToken token)
    {
        // A recording the probe reports as missing audio gets EmptyAudio before any recognizer is
        // loaded. Other probe results fall through, and ExtractAudioAsync checks again for an
        // audio stream.
        if (RecordingAudioProbe.Verify(source, token) == RecordingAudioStatus.Missing)
        { return new(CaptionGenerationStatus.EmptyAudio, null); }
        // Only three languages map to a culture tag; any other enum value throws instead of
        // returning a status.
        var tag = language switch
        {
            RecordingSpeechLanguage.ChineseSimplified => "zh-CN",
            RecordingSpeechLanguage.English => "en-US",
            RecordingSpeechLanguage.Japanese => "ja-JP",
            _ => throw new ArgumentOutOfRangeException(nameof(language))
        };
        // The engine is disposed when TranscribeAsync returns. A null engine means no installed
        // recognizer matches the tag or loading it failed, and it is reported as
        // LanguageUnavailable.
        using var engine = OpenRecognizer(tag);
        if (engine is null)
        { return new(CaptionGenerationStatus.LanguageUnavailable, null); }
        // Extraction comes after the recognizer is opened, so a missing language is reported
        // without transcoding anything.
        var (extraction, durationSeconds) = await ExtractAudioAsync(source, wave, token).ConfigureAwait(false);
        if (extraction != CaptionGenerationStatus.Ready)
        { return new(extraction, null); }
        try
        {
            // The timeout grows with the audio length: a 30-second wave gets 75 + 2 × 30 = 135
            // seconds.
            var timeout = TimeSpan.FromSeconds(75 + 2 * durationSeconds);
            // A cancellation that does not come from the caller's token, such as a recognizer run
            // reported as cancelled, becomes RecognitionFailed. A cancellation from the caller's
            // token propagates.
            return await RecognizeAsync(engine, wave, timeout, token).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (!token.IsCancellationRequested)
        { return new(CaptionGenerationStatus.RecognitionFailed, null); }
        catch (Exception error) when (error is COMException or InvalidCastException or InvalidOperationException
            or IOException or ArgumentException or NotSupportedException)
        {
            Trace.TraceWarning("Could not transcribe recording audio: {0}", error.Message);
            return new(CaptionGenerationStatus.RecognitionFailed, null);
        }
    }
    private static SpeechRecognitionEngine? OpenRecognizer(string tag)
    {
        try
        {
            // Picks the first recognizer whose culture name equals the tag, ignoring case; the
            // null-conditional accesses skip entries without a culture.
            var recognizer = SpeechRecognitionEngine.InstalledRecognizers().FirstOrDefault(candidate => string.Equals(candidate?.Culture?.Name, tag, StringComparison.OrdinalIgnoreCase));
            if (recognizer is null) { return null; }
            var engine = new SpeechRecognitionEngine(recognizer.Id);
            // If loading the dictation grammar fails, the new engine is disposed before the
            // exception reaches the outer filter, which turns the listed types into a null result.
            try { engine.LoadGrammar(new DictationGrammar()); return engine; }
            catch { engine.Dispose(); throw; }
        }
        catch (Exception error) when (error is COMException or InvalidCastException or InvalidOperationException or ArgumentException or NotSupportedException or TypeLoadException)
        {
            Trace.TraceWarning("The installed speech recognizer is unavailable: {0}", error.Message);
            return null;
        }
    }
    private static async Task<(CaptionGenerationStatus, double)> ExtractAudioAsync(
        string source, string wave, CancellationToken token)
    {
        try
        {
            var input = await StorageFile.GetFileFromPathAsync(source).AsTask(token).ConfigureAwait(false);
            var probe = await MediaEncodingProfile.CreateFromFileAsync(input).AsTask(token).ConfigureAwait(false);
            // A source without an audio stream yields EmptyAudio, and no wave file is created.
            if (probe.Audio is null)
            { return (CaptionGenerationStatus.EmptyAudio, 0); }
            var folder = await StorageFolder.GetFolderFromPathAsync(Path.GetDirectoryName(wave)!).AsTask(token).ConfigureAwait(false);
            // FailIfExists refuses to overwrite a file already at the wave path.
            var output = await folder.CreateFileAsync(Path.GetFileName(wave), CreationCollisionOption.FailIfExists).AsTask(token).ConfigureAwait(false);
            var profile = MediaEncodingProfile.CreateWav(AudioEncodingQuality.Medium);
            // The output is redefined as 16,000 Hz, mono, 16-bit PCM with no video, the format fed
            // to the recognizer below.
            profile.Audio = AudioEncodingProperties.CreatePcm(16000u, 1u, 16u);
            profile.Video = null;
            var transcode = new global::Windows.Media.Transcoding.MediaTranscoder { AlwaysReencode = true };
            var prepared = await transcode.PrepareFileTranscodeAsync(input, output, profile).AsTask(token).ConfigureAwait(false);
            if (!prepared.CanTranscode)
            { return (CaptionGenerationStatus.Unavailable, 0); }
            await prepared.TranscodeAsync().AsTask(token).ConfigureAwait(false);
            // Checked again because the transcode can finish after cancellation was requested.
            token.ThrowIfCancellationRequested();
            // A wave of 44 bytes or fewer holds at most a standard RIFF header and no samples, so
            // it counts as empty. Otherwise its duration in seconds feeds the recognition timeout.
            return new FileInfo(wave).Length <= 44 ? (CaptionGenerationStatus.EmptyAudio, 0)
                : (CaptionGenerationStatus.Ready, RecordingMusicWave.Duration(wave));
        }
        catch (Exception error) when (error is COMException or InvalidCastException or IOException or InvalidDataException
            or UnauthorizedAccessException or InvalidOperationException or ArgumentException or NotSupportedException or TypeLoadException)
        {
            Trace.TraceWarning("Could not extract recorded audio for captions: {0}", error.Message);
            return (CaptionGenerationStatus.Unavailable, 0);
        }
    }
    private static async Task<RecordingSpeechResult> RecognizeAsync(SpeechRecognitionEngine engine,
        string wave, TimeSpan timeout, CancellationToken token)
    {
        // Recognizer events can arrive on another thread, so every access to this list takes its
        // lock.
        var cues = new List<RecordingCaption>();
        // RunContinuationsAsynchronously keeps the awaiting code from running inline on the
        // recognizer's event thread.
        var complete = new TaskCompletionSource<RecordingSpeechResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Each recognized phrase adds its candidate captions, and the wave duration is read again
        // for every phrase.
        void Recognized(object? sender, SpeechRecognizedEventArgs args)
        { lock (cues) { cues.AddRange(SpeechCaptions.Candidates(args.Result, RecordingMusicWave.Duration(wave))); } }
        void Completed(object? sender, RecognizeCompletedEventArgs args)
        {
            // An error takes precedence over cancellation, and the Try methods make any later
            // completion a no-op.
            if (args.Error is not null) { complete.TrySetException(args.Error); return; }
            if (args.Cancelled) { complete.TrySetCanceled(); return; }
            lock (cues) { complete.TrySetResult(new(CaptionGenerationStatus.Ready, cues.ToArray())); }
        }
        // Input and handlers are attached before recognition starts, so no early event is missed.
        // The finally block detaches the handlers however the wait ends.
        engine.SetInputToWaveFile(wave);
        engine.SpeechRecognized += Recognized;
        engine.RecognizeCompleted += Completed;
        try
        {
            token.ThrowIfCancellationRequested();
            // Multiple mode keeps recognizing phrases through the whole wave instead of stopping
            // after the first.
            engine.RecognizeAsync(System.Speech.Recognition.RecognizeMode.Multiple);
            // The callback cancels the recognizer, and exceptions raised while cancelling are only
            // logged.
            return await RecordingCaptionGeneration.WaitForRecognitionAsync(
                complete.Task, timeout, () =>
                { try { engine.RecognizeAsyncCancel(); }
                  catch (Exception error) when (error is COMException or InvalidCastException or InvalidOperationException)
                  { Trace.TraceWarning("Could not cancel recording speech recognition: {0}", error.Message); } },
                token).ConfigureAwait(false);
        }
        finally
        { engine.SpeechRecognized -= Recognized; engine.RecognizeCompleted -= Completed; }
    }
}

/// <summary>Decodes one bounded video frame for a Project filmstrip thumbnail.</summary>
public sealed class VideoFilmstripFrameReader
{
    /// <summary>
    /// Keeps sampled times just inside the composition: a 10-second clip is sampled at most at
    /// 9.999 seconds.
    /// </summary>
    private static readonly TimeSpan FrameMargin = TimeSpan.FromMilliseconds(1);
    private readonly MediaComposition _composition;
    private readonly int _width;
    private readonly int _height;
    /// <summary>
    /// 512 shifted left by 10 is 524,288 bytes, the largest thumbnail ReadAsync returns.
    /// </summary>
    private const ulong MaximumThumbnailBytes = 512UL << 10;

    private VideoFilmstripFrameReader(MediaComposition composition, int width, int height)
    { _composition = composition; _width = width; _height = height; }

    /// <summary>
    /// The composition built here is reused by every ReadAsync call on the returned reader.
    /// </summary>
    public static async Task<VideoFilmstripFrameReader> OpenAsync(string path, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        var file = await StorageFile.GetFileFromPathAsync(path).AsTask(token).ConfigureAwait(false);
        var clip = await MediaClip.CreateFromFileAsync(file).AsTask(token).ConfigureAwait(false);
        var metadata = clip.GetVideoEncodingProperties();
        // Rejecting zero dimensions also keeps the aspect division below from dividing by zero.
        if (metadata.Width == 0 || metadata.Height == 0 || clip.OriginalDuration <= TimeSpan.Zero)
        { throw new InvalidDataException("The project recording has no video frames."); }
        // As an aspect example, 1920×1080 (about 1.78) meets the 16:9 test and gets width 192 and
        // height 0. A 1024×768 recording (about 1.33) gets height 108 and width 0.
        var composition = new MediaComposition();
        composition.Clips.Add(clip);
        // Bound the limiting axis to 192×108 and let the other follow the recording aspect.
        return metadata.Width / (double)metadata.Height >= 16d / 9d
            ? new VideoFilmstripFrameReader(composition, width: 192, height: 0)
            : new VideoFilmstripFrameReader(composition, width: 0, height: 108);
    }

    public async Task<ImageStream?> ReadAsync(TimeSpan sourceTime, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        var ceiling = _composition.Duration > FrameMargin ? _composition.Duration - FrameMargin : TimeSpan.Zero;
        // Negative times clamp to zero and later times clamp to the ceiling; a duration of 1 ms or
        // less makes the ceiling zero.
        var sampled = sourceTime < TimeSpan.Zero ? TimeSpan.Zero : sourceTime > ceiling ? ceiling : sourceTime;
        var image = await _composition.GetThumbnailAsync(sampled, _width, _height, VideoFramePrecision.NearestFrame)
            .AsTask(token).ConfigureAwait(false);
        if (image is null) { return null; }
        var byteCount = image.Size;
        // Only a non-empty stream within the byte cap goes to the caller, who then owns it; any
        // other stream is disposed here.
        if (byteCount is > 0 and <= MaximumThumbnailBytes) { return image; }
        image.Dispose();
        return null;
    }
}

/// <summary>Decodes bounded camera frames for a Project filmstrip thumbnail.</summary>
public sealed class CameraFilmstripFrameReader : IDisposable
{
    /// <summary>
    /// The frame reader is disposed with this object, while the camera preview is only used for its
    /// file and visibility checks.
    /// </summary>
    private readonly RecordingFrameReader _reader;
    private readonly RecordingCameraPreview _camera;

    private CameraFilmstripFrameReader(RecordingFrameReader reader, RecordingCameraPreview camera)
    { _reader = reader; _camera = camera; }

    public static async Task<CameraFilmstripFrameReader> OpenAsync(
        RecordingCameraPreview camera, CancellationToken token)
    {
        // The file is checked before and after the decoder opens, and the catch below disposes the
        // reader if the second check throws.
        camera.File.RequireCurrent();
        // The 192×108 bound matches the limit used for video thumbnails.
        var reader = await RecordingFrameReader.OpenAsync(camera.File.Path,
                1, (192u, 108u), token).ConfigureAwait(false);
        try { camera.File.RequireCurrent(); return new CameraFilmstripFrameReader(reader, camera); }
        catch { reader.Dispose(); throw; }
    }

    public async Task<IRandomAccessStream?> ReadAsync(TimeSpan time, TimeSpan tolerance, CancellationToken token)
    {
        // Skip decoding when the camera is hidden at the requested time.
        if (!_camera.IsVisibleAt(time)) { return null; }
        _camera.File.RequireCurrent();
        var decoded = await _reader.ReadNearestAsync(
            time, tolerance, _camera.IsVisibleAt, token).ConfigureAwait(false);
        if (decoded is null) { return null; }
        var png = await decoded.EncodePngAsync(token).ConfigureAwait(false);
        // If the file changed during decoding or encoding, the PNG is disposed and
        // RecordingMediaChangedException is thrown, so no frame from a replaced file is returned.
        if (!_camera.File.IsCurrent) { png.Dispose(); throw new RecordingMediaChangedException(); }
        return png;
    }

    /// <summary>
    /// Disposes only the frame reader; the camera preview is left untouched.
    /// </summary>
    public void Dispose() => _reader.Dispose();
}
