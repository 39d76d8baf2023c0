/*
 * Builds the narration audio for a browser tutorial and checks it, then copies it beside a
 * published recording along with an edits sidecar. GenerateAsync first reads optional cursor and
 * pointer tracks from the verified recording and plans the beats. It then speaks each beat through
 * the caller's speak delegate, builds a draft timeline, mixes a WAV in a private temp workspace,
 * encodes it through encodeM4a and validates the M4A into the fingerprint kept in _audio.
 * StageAsync and PublishedDigests both rely on that fingerprint and on the edit bytes encoded once
 * in the constructor. Dispose deletes the workspace, which each instance owns.
 */
using System.Globalization;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

/// <summary>EN: Generates, publishes, and supplies the media for a browser product.\nZH-CN: 生成、发布并提供浏览器产物所需的媒体。</summary>
public sealed class BrowserTutorialAssets : IDisposable
{
    private readonly string _workspace;
    private readonly BrowserRecordingFile _original;
    private readonly string _audioTitle;
    private readonly string _language;
    private readonly bool _includesMusic;
    private readonly TutorialStep[] _steps;
    private readonly HashSet<Guid> _excludedSteps;
    /// <summary>
    /// Encoded once because EncodeEdits creates fresh ids on every call; the digest in
    /// PublishedDigests matches the sidecar written by StageAsync only because both use this one
    /// array.
    /// </summary>
    private readonly byte[] _edits;
    /// <summary>
    /// Fixed per instance: AudioName is derived from it, and the edits JSON names it as the music
    /// id, which ties the audio file to the sidecar.
    /// </summary>
    private readonly string _musicId = NewId();
    /// <summary>
    /// Stays null until GenerateAsync validates the encoded audio; while it is null,
    /// PublishedDigests and StageAsync throw BrowserNarrationSourceChangedException.
    /// </summary>
    private ProjectFileFingerprint? _audio;
    private bool _disposed;

    private static readonly JsonSerializerOptions JsonOptions = new() { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };

    private BrowserTutorialAssets(string workspace, BrowserRecordingFile recording,
        BrowserTutorialDraft draft, string audioTitle, string language, bool includesMusic,
        IReadOnlyList<CaptureStep> steps, HashSet<Guid> excludedSteps)
    {
        _workspace = workspace;
        _original = recording;
        Draft = draft;
        _audioTitle = audioTitle;
        _language = language;
        _includesMusic = includesMusic;
        _steps = steps.Select(TutorialStep.From).ToArray();
        _excludedSteps = excludedSteps;
        // Must run last, because EncodeEdits reads Draft, _original, _audioTitle and _musicId.
        _edits = EncodeEdits();
    }

    public BrowserTutorialDraft Draft { get; }

    internal bool MatchesPublication(BrowserCapturePublication publication)
    {
        // A disposed instance never matches, since its workspace has been deleted. Paths are
        // compared case-insensitively only on Windows.
        if (_disposed ||
            publication.Recording is not { } recording ||
            recording.Fingerprint.Sha256 != _original.Fingerprint.Sha256 ||
            recording.Duration != _original.Duration ||
            !string.Equals(recording.Path, _original.Path,
                OperatingSystem.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) ||
            publication.Manifest.SourceLanguage != _language) return false;
        // Compared in order through the TutorialStep projection, so a changed title, label, time,
        // kind or skip flag, or a reordering, fails the match.
        return _steps.SequenceEqual(publication.Manifest.Steps.Select(TutorialStep.From));
    }

    public bool MatchesRequest(BrowserCapturePublication publication,
        string audioTitle, bool includesMusic, IReadOnlySet<Guid> excludedSteps) =>
        _includesMusic == includesMusic && _audioTitle == audioTitle &&
        _excludedSteps.SetEquals(excludedSteps) && MatchesPublication(publication);

    private string AudioName => RecordingEditMedia.AudioName(Guid.Parse(_musicId), "m4a");

    private string AudioPath => Path.Combine(_workspace, AudioName);

    internal IReadOnlyDictionary<string, string> PublishedDigests()
    {
        var result = new Dictionary<string, string>(StringComparer.Ordinal);
        var audioName = AudioName;
        // Key for the sidecar comes from the fixed name recording.mp4, not from the path later
        // given to StageAsync.
        result[audioName] = (_audio ?? throw new BrowserNarrationSourceChangedException()).Sha256;
        var sidecar = RecordingEditMedia.SidecarPath("recording.mp4");
        result[sidecar] = Convert.ToHexString(SHA256.HashData(_edits));
        return result;
    }

    public static async Task<BrowserTutorialAssets> GenerateAsync(
        BrowserRecordingFile recording, IReadOnlyList<CaptureStep> steps, string language,
        string audioTitle, bool includesMusic,
        Func<string, CancellationToken, Task<short[]>> speak,
        Func<string, string, CancellationToken, Task> encodeM4a,
        IReadOnlySet<Guid>? excludedSteps = null, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Length is counted in text elements, so a character built from several code points counts
        // once toward the limit of 180.
        if (string.IsNullOrWhiteSpace(audioTitle) ||
            new StringInfo(audioTitle).LengthInTextElements > 180)
            throw new ArgumentException("A browser audio title is required.", nameof(audioTitle));
        var capturedSteps = steps.ToArray();
        var exclusions = excludedSteps?.ToHashSet() ?? [];
        // Collects recording times of skipped or excluded steps; steps with no time are dropped by
        // OfType<double>. Pointer presses near these times are filtered out below.
        var blocked = capturedSteps.Where(step => step.IsSkipped || exclusions.Contains(step.Id))
            .Select(step => step.RecordingTime).OfType<double>().ToArray();
        RecordingCursor? cursor;
        RecordingPointerActivity? pointer;
        // Both tracks are loaded by the source's name while the verified stream is open. A read
        // failure yields null instead of stopping generation.
        await using (var source = await recording.OpenVerifiedAsync(cancellationToken).ConfigureAwait(false))
        {
            cursor = ReadOptionalTrack(() => RecordingCursor.Load(source.Name, cancellationToken));
            pointer = ReadOptionalTrack(() => RecordingPointerActivity.Load(source.Name, cancellationToken))
                ?.ExcludingPressesNear(blocked);
        }
        var beats = BrowserTutorialPlan.Beats(
            capturedSteps, recording.Duration, language, cursor, exclusions);
        if (beats.Count == 0)
            throw new InvalidOperationException("The recording has no timed tutorial steps.");

        var takes = new List<float[]>(beats.Count);
        foreach (var beat in beats)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var speech = await speak(beat.Text, cancellationToken).ConfigureAwait(false);
            var normalized = BrowserTutorialAudio.NormalizeSpeech(speech);
            if (normalized.Length == 0)
                throw new InvalidDataException("The installed voice did not generate usable narration.");
            takes.Add(normalized);
        }
        // Treats each take as 44,100 samples per second, so a take of 88,200 samples lasts 2.0
        // seconds.
        var durations = takes.Select(take => take.Length / 44100d).ToArray();
        var draft = BrowserTutorialPlan.CreateDraft(beats, durations, recording.Duration, pointer, cursor);
        if (draft.Lines.Count == 0 || draft.Ranges.Count == 0)
            throw new InvalidDataException("The recording has no usable tutorial timeline.");

        // A unique directory for each generation, so concurrent instances never share files.
        var workspace = Path.Combine(Path.GetTempPath(), $"ValteVikNarration-{Guid.NewGuid():N}");
        Directory.CreateDirectory(workspace);
        var result = new BrowserTutorialAssets(
            workspace, recording, draft, audioTitle, language, includesMusic, capturedSteps, exclusions);
        // On any failure, cancellation included, the finally block disposes the instance and
        // deletes the workspace. On success the caller owns the instance and must dispose it.
        var success = false;
        try
        {
            var wave = Path.Combine(workspace, "narration.wav");
            await BrowserTutorialAudio.WriteWaveAsync(wave, draft, takes, includesMusic, cancellationToken)
                .ConfigureAwait(false);
            await encodeM4a(wave, result.AudioPath, cancellationToken).ConfigureAwait(false);
            cancellationToken.ThrowIfCancellationRequested();
            // Opens the recording again through its verified open after the long encode, so a
            // failure there aborts generation; the stream stays open until the method returns.
            await using var currentSource = await recording.OpenVerifiedAsync(cancellationToken).ConfigureAwait(false);
            result._audio = await result.ValidateGeneratedAudioAsync(cancellationToken).ConfigureAwait(false);
            // Only the M4A remains in the workspace once it has passed validation.
            File.Delete(wave);
            success = true;
            return result;
        }
        finally
        {
            if (!success) result.Dispose();
        }
    }

    internal async Task<FileStream> StageAsync(string recordingPath, CancellationToken cancellationToken)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        var expected = _audio ?? throw new BrowserNarrationSourceChangedException();
        // Places the audio in the recording's directory under the same AudioName used in the
        // workspace.
        var destinationAudio = Path.Combine(Path.GetDirectoryName(recordingPath)!, AudioName);
        FileStream audio;
        try
        {
            // A content change found during the copy is rethrown as
            // BrowserNarrationSourceChangedException, so callers handle one exception type.
            audio = await expected.StageCopyAsync(AudioPath, destinationAudio, cancellationToken)
                .ConfigureAwait(false);
        }
        catch (ProjectFileContentChangedException)
        { throw new BrowserNarrationSourceChangedException(); }
        try
        {
            // CreateNew makes staging fail rather than overwrite an existing sidecar; the catch
            // below then disposes the staged audio stream.
            await using var edits = new FileStream(RecordingEditMedia.SidecarPath(recordingPath),
                FileMode.CreateNew, FileAccess.Write, FileShare.None, 4096, FileOptions.Asynchronous);
            await edits.WriteAsync(_edits, cancellationToken).ConfigureAwait(false);
            await edits.FlushAsync(cancellationToken).ConfigureAwait(false);
            // The async flush empties the stream's buffer, and Flush(true) then asks the OS to
            // write the bytes through to disk.
            edits.Flush(true);
            // Ownership of the open audio stream passes to the caller.
            return audio;
        }
        catch
        {
            await audio.DisposeAsync().ConfigureAwait(false);
            throw;
        }
    }

    private async Task<ProjectFileFingerprint> ValidateGeneratedAudioAsync(CancellationToken token)
    {
        var path = AudioPath;
        // An unreadable media version is treated the same as changed content.
        var version = ProjectMediaVersion.Read(path) ?? throw new ProjectFileContentChangedException();
        var fingerprint = await ProjectFileFingerprint.CaptureAsync(path, version, token).ConfigureAwait(false);
        await using var source = await fingerprint.OpenVerifiedAsync(path, token).ConfigureAwait(false);
        var reader = new IsoMediaReader(source, token);
        var roots = reader.Children(0, source.Length).ToArray();
        var moov = roots.FirstOrDefault(box => box.Type == "moov");
        // Requires top-level ftyp and moov boxes.
        if (moov == default || !roots.Any(box => box.Type == "ftyp"))
            throw new InvalidDataException("The browser narration is not a finalized M4A file.");
        var movie = reader.Require(moov, "mvhd");
        // Seconds equal the mvhd duration divided by its timescale; for example 441000 / 44100
        // gives 10.0 s.
        var audioDuration = reader.Duration(movie) / (double)reader.TimeScale(movie);
        var tracks = reader.Children(moov.Payload, moov.End).Where(box => box.Type == "trak").ToArray();
        // The audio must end within 0.15 s of the last draft range and hold exactly one trak.
        if (Math.Abs(audioDuration - Draft.Ranges[^1].End) > .15 || tracks.Length != 1)
            throw new InvalidDataException("The browser narration does not match the source timeline.");
        var media = reader.Require(tracks[0], "mdia");
        var sampleTable = reader.Require(reader.Require(media, "minf"), "stbl");
        // The four bytes at offset 8 of hdlr must read soun, and the sample table is checked
        // against the top-level mdat boxes.
        if (reader.FourCC(reader.Require(media, "hdlr"), 8) != "soun" ||
            !reader.HasProgressiveSamples(sampleTable, [.. roots.Where(box => box.Type == "mdat")]))
            throw new InvalidDataException("The browser narration has no encoded audio samples.");
        return fingerprint;
    }

    private byte[] EncodeEdits()
    {
        // Each draft range gets its own new segment id.
        var audioSegments = Draft.Ranges.Select(range => new
        {
            id = NewId(), start = range.Start, end = range.End,
        }).ToArray();
        // Flattens each segment into an id followed by none; for example, two ranges give [id1,
        // none, id2, none].
        var tracks = audioSegments.SelectMany(segment => new[]
        { segment.id, "none" }).ToArray();
        // When the only range spans the whole recording from 0 to its duration, cuts is null, and
        // JsonOptions then leaves it out of the JSON.
        var videoRanges = Draft.Ranges.Count == 1 && Draft.Ranges[0] == new RecordingTimeRange(0,
            _original.Duration) ? null
            : Draft.Ranges.Select(range => new { cutId = NewId(), range.Start, range.End, replacementMs = 0 }).
                ToArray();
        var captions = Draft.Lines.Select((line, index) => new { Index = -index - 1, line.Caption })
            .ToDictionary(entry => entry.Index, entry => entry.Caption);
        return JsonSerializer.SerializeToUtf8Bytes(new
        {
            version = 1,
            source = new { id = "source", muted = false, color = "black", caption = 0, transition = 0, angle = 0 },
            overlays = Array.Empty<object>(),
            cuts = videoRanges,
            music = new
            {
                id = _musicId, title = _audioTitle, fileName = "m4a", level = 1,
                segments = audioSegments, tracks,
            },
            captions,
        }, JsonOptions);
    }
    /// <summary>
    /// Only these three exception types become null with a warning. Any other exception,
    /// cancellation included, propagates.
    /// </summary>
    private static T? ReadOptionalTrack<T>(Func<T?> read) where T : class
    {
        try { return read(); }
        catch (Exception error) when (error is InvalidDataException or IOException or UnauthorizedAccessException)
        {
            Trace.TraceWarning("Could not read optional browser pointer metadata: {0}", error.Message);
            return null;
        }
    }
    private static string NewId() => Guid.NewGuid().ToString("D").ToUpperInvariant();

    public void Dispose()
    {
        // Calling Dispose again does nothing. The flag is set before the delete, so the instance
        // stays disposed even when deletion fails.
        if (_disposed) return;
        _disposed = true;
        try { Directory.Delete(_workspace, true); }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        { Trace.TraceWarning("Could not remove the browser narration workspace: {0}", error.Message); }
    }

    /// <summary>
    /// The record struct's value equality is what lets SequenceEqual in MatchesPublication compare
    /// steps field by field.
    /// </summary>
    private readonly record struct TutorialStep(Guid Id, ActionKind Kind, string Title,
        string Label, double? Time, bool IsSkipped)
    {
        public static TutorialStep From(CaptureStep step) => new(step.Id, step.Kind,
            step.Title, step.Target.Label, step.RecordingTime, step.IsSkipped);
    }
}

/// <summary>
/// Derives from IOException, so handlers for I/O failures also catch it.
/// </summary>
public sealed class BrowserNarrationSourceChangedException : IOException
{
    public BrowserNarrationSourceChangedException()
        : base("The generated browser narration changed.")
    { }
}
