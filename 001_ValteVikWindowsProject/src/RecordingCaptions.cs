/*
 * Turns a .mp4 or .mov recording into a JSON caption sidecar stored beside it, then loads,
 * projects and looks up those cues. GenerateAsync opens and fingerprints the recording, notes the
 * current sidecar's fingerprint, and calls the supplied transcriber with a scratch WAV path. It
 * then trims, filters and sorts the cues and hands them to PublishAsync. PublishAsync stages the
 * JSON in the target directory and moves it into place only if the sidecar still matches that
 * earlier fingerprint. RecordingCaptions reads a sidecar back as a Start-sorted array, which
 * Project, CaptionAt and SourceCues all rely on.
 */
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ValteVik.Windows.Project;

public static class RecordingCaptionGeneration
{
    /// <summary>
    /// Shared by every publish in the process, so the compare of the sidecar fingerprint and the
    /// move that replaces it run as one step; without it, two publishes could both see the old
    /// sidecar and both move.
    /// </summary>
    private static readonly SemaphoreSlim PublishGate = new(1);

    /// <summary>
    /// Waits for a recognition task up to a timeout; a timeout with no cancellation yields TimedOut
    /// and null captions, while cancellation and faults propagate.
    /// </summary>
    public static async Task<RecordingSpeechResult> WaitForRecognitionAsync(
        Task<RecordingSpeechResult> completion,
        TimeSpan timeout,
        Action cancelRecognition,
        CancellationToken cancellationToken)
    {
        try
        {
            return await completion.WaitAsync(timeout, cancellationToken).ConfigureAwait(false);
        }
        catch (TimeoutException)
        {
            // A timeout that races with cancellation is reported as cancellation, not as TimedOut.
            cancellationToken.ThrowIfCancellationRequested();
            return new(CaptionGenerationStatus.TimedOut, null);
        }
        finally
        {
            // Runs after timeout, cancellation and fault alike, so the recognizer is stopped
            // whenever the caller gives up waiting; only a successful completion skips it.
            if (!completion.IsCompletedSuccessfully) cancelRecognition();
        }
    }

    /// <summary>Transcribes one final recording and publishes every usable cue together.</summary>
    public static async Task<CaptionGenerationStatus> GenerateAsync(
        string recordingPath,
        Func<string, string, CancellationToken, Task<RecordingSpeechResult>> transcribe,
        CancellationToken cancellationToken = default,
        ProjectFileFingerprint? expectedRecording = null)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ArgumentNullException.ThrowIfNull(transcribe);
        var source = Path.GetFullPath(recordingPath);
        var extension = Path.GetExtension(source);
        // Unsupported containers are reported as SourceChanged rather than as a save error.
        if (!extension.Equals(".mp4", StringComparison.OrdinalIgnoreCase)
            && !extension.Equals(".mov", StringComparison.OrdinalIgnoreCase))
            return CaptionGenerationStatus.SourceChanged;

        OpenedRecordingFile recording;
        try
        {
            recording = await OpenedRecordingFile.OpenAsync(source, null, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // A recording that cannot be opened is treated as changed or gone.
            return CaptionGenerationStatus.SourceChanged;
        }

        using (recording)
        {
            // When the caller pinned a specific recording, a different content hash aborts before
            // any transcription work.
            if (expectedRecording is not null && recording.Fingerprint.Sha256 != expectedRecording.Sha256)
                return CaptionGenerationStatus.SourceChanged;

            var destination = RecordingCaptions.FilePath(source);
            // A null fingerprint means no sidecar exists yet; false means the sidecar path itself
            // is unusable (directory, link, reparse-point parent or oversized).
            if (!TryReadFile(destination, out var originalCaptions)) return CaptionGenerationStatus.SaveFailed;

            // Each call gets its own scratch directory, so concurrent transcriptions never share
            // the WAV path.
            var temporary = Directory.CreateTempSubdirectory("valtevik-speech-");
            try
            {
                var result = await transcribe(source, Path.Combine(temporary.FullName, "recording.wav"), cancellationToken)
                    .ConfigureAwait(false);
                cancellationToken.ThrowIfCancellationRequested();
                if (result.Status != CaptionGenerationStatus.Completed)
                    return result.Status;

                // Text is trimmed before validation, so whitespace-only cues are dropped; ordering
                // by Start is what CaptionAt and Project need.
                var captions = result.Captions?
                    .Select(cue => cue with { Text = cue.Text.Trim() })
                    .Where(RecordingCaptions.IsValid)
                    .OrderBy(cue => cue.Start)
                    .ToArray();
                // Both a null caption list and one where every cue was filtered out give NoSpeech.
                return captions is not { Length: > 0 }
                    ? CaptionGenerationStatus.NoSpeech
                    : await PublishAsync(recording, destination, originalCaptions, captions, cancellationToken)
                        .ConfigureAwait(false);
            }
            finally
            {
                try { temporary.Delete(recursive: true); }
                catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
                {
                    Trace.TraceWarning("Could not remove temporary caption audio: {0}", exception.Message);
                }
            }
        }
    }

    private static async Task<CaptionGenerationStatus> PublishAsync(
        OpenedRecordingFile original,
        string destination,
        ProjectFileFingerprint? oldCaptions,
        RecordingCaption[] captions,
        CancellationToken token)
    {
        var directory = Path.GetDirectoryName(destination)!;
        // Staged in the destination directory so the final move stays on one volume; the random
        // name plus CreateNew never clobbers an existing file.
        var staged = Path.Combine(directory, $".captions-{Guid.NewGuid():N}.tmp");
        try
        {
            var output = new FileStream(staged, FileMode.CreateNew, FileAccess.Write, FileShare.None,
                65536, FileOptions.Asynchronous | FileOptions.SequentialScan);
            await using (output)
            {
                await JsonSerializer.SerializeAsync(output, captions, cancellationToken: token).ConfigureAwait(false);
                // Returning here still runs the outer finally, which deletes the oversized staged
                // file.
                if (output.Length > RecordingCaptions.MaximumSidecarBytes) return CaptionGenerationStatus.SaveFailed;
                await output.FlushAsync(token).ConfigureAwait(false);
                // Forces the JSON to disk before it is moved into place.
                output.Flush(flushToDisk: true);
            }

            token.ThrowIfCancellationRequested();
            // A ProjectFileContentChangedException from reopening the recording is caught below
            // and mapped to SourceChanged.
            FileStream check = await original.OpenReadAsync(token).ConfigureAwait(false);
            await using (check)
            {
                await PublishGate.WaitAsync(token).ConfigureAwait(false);
                try
                {
                    // Compare-and-swap: if the sidecar was created, changed or removed since
                    // GenerateAsync captured it, the staged file is discarded.
                    if (!TryReadFile(destination, out var current) || current != oldCaptions)
                        return CaptionGenerationStatus.SourceChanged;
                    token.ThrowIfCancellationRequested();
                    // Overwrite is allowed only when a sidecar existed at the start, matching the
                    // state just checked.
                    File.Move(staged, destination, overwrite: oldCaptions is not null);
                }
                finally { PublishGate.Release(); }
            }

            return CaptionGenerationStatus.Completed;
        }
        catch (ProjectFileContentChangedException) { return CaptionGenerationStatus.SourceChanged; }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            Trace.TraceWarning("Could not publish source captions: {0}", exception.Message);
            return CaptionGenerationStatus.SaveFailed;
        }
        finally
        {
            // After a successful move the staged name no longer exists, and File.Delete on a
            // missing file does nothing.
            try { File.Delete(staged); }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                Trace.TraceWarning("Could not remove staged source captions: {0}", exception.Message);
            }
        }
    }

    /// <summary>
    /// Returns true with a null state when no file exists, true with a fingerprint for a readable
    /// regular file, and false otherwise.
    /// </summary>
    private static bool TryReadFile(string path, out ProjectFileFingerprint? state)
    {
        state = null;
        var file = new FileInfo(path);
        if (Directory.Exists(path) || file.LinkTarget is not null
            || file.Directory?.Attributes.HasFlag(FileAttributes.ReparsePoint) == true) return false;
        if (!file.Exists) return true;
        var version = ProjectMediaVersion.Read(path);
        // A null version or one over 16,777,216 (the same limit as MaximumSidecarBytes) makes the
        // path unusable.
        if (version is not { Length: <= 16_777_216 }) return false;
        try
        {
            state = ProjectFileFingerprint.Capture(path, version.Value);
            return true;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException) { return false; }
    }
}

/// <summary>
/// One cue in seconds of source time; all three JSON fields must be present when deserializing.
/// </summary>
public sealed record RecordingCaption(double Start, double End, string Text)
{
    [JsonPropertyName("start")] [JsonRequired] public double Start { get; init; } = Start;

    [JsonPropertyName("end")] [JsonRequired] public double End { get; init; } = End;

    [JsonPropertyName("text")] [JsonRequired] public string Text { get; init; } = Text;
}

public sealed class RecordingCaptions
{
    /// <summary>
    /// 16 MiB cap shared by reading and publishing sidecars.
    /// </summary>
    internal const int MaximumSidecarBytes = 16 * 1024 * 1024;
    /// <summary>
    /// Upper bound, in seconds, for a cue's End.
    /// </summary>
    private const double MaximumCueEnd = 100_000_000;
    private readonly RecordingCaption[] _cues;
    private readonly IReadOnlyList<RecordingCaption> _sourceCues;

    private RecordingCaptions(RecordingCaption[] cues)
    {
        _cues = cues;
        // Wraps the same sorted array without copying, so SourceCues can return it without
        // allocating.
        _sourceCues = Array.AsReadOnly(cues);
    }

    /// <summary>Returns the sidecar path used for a recording.</summary>
    public static string FilePath(string recordingPath) => recordingPath + ".captions.json";

    /// <summary>Returns a complete source-media sidecar without following links or accepting oversized data.</summary>
    internal static string? FindSourceSidecar(string recordingPath)
    {
        var file = new FileInfo(FilePath(recordingPath));
        // Empty files are excluded as well as oversized ones, links and reparse points.
        return file.Exists
            && file.Length is > 0 and <= MaximumSidecarBytes
            && file.LinkTarget is null
            && !file.Attributes.HasFlag(FileAttributes.ReparsePoint)
            && file.Directory?.Attributes.HasFlag(FileAttributes.ReparsePoint) != true
            ? file.FullName
            : null;
    }

    /// <summary>Loads a complete timing sidecar without following filesystem links.</summary>
    public static async Task<RecordingCaptions> LoadAsync(
        string recordingPath,
        CancellationToken cancellationToken = default)
    {
        var path = FilePath(recordingPath);
        FileStream file;
        try
        {
            file = await FileShareProbe.OpenForReadAsync(path).ConfigureAwait(false);
        }
        catch (FileNotFoundException) { return new([]); }
        catch (DirectoryNotFoundException) { return new([]); }
        await using (file)
        {
            // A non-asynchronous handle or an oversized file is treated as having no captions
            // rather than as an error.
            if (!file.SafeFileHandle.IsAsync || file.Length > MaximumSidecarBytes) return new([]);
            // The length is at most 16 MiB here, so the checked cast cannot overflow.
            var data = new byte[checked((int)file.Length)];
            try { await file.ReadExactlyAsync(data, cancellationToken).ConfigureAwait(false); }
            catch (EndOfStreamException exception) { throw new InvalidDataException("The caption sidecar could not be read fully.", exception); }
            catch (IOException exception)
            {
                Trace.TraceWarning("Caption sidecar load failed: {0}", exception.Message);
                return new([]);
            }

            RecordingCaption[]? cues;
            try { cues = JsonSerializer.Deserialize<RecordingCaption[]>(data); }
            catch (JsonException exception) { throw new InvalidDataException("Invalid caption sidecar.", exception); }
            // One null, textless or invalid cue discards the whole file; otherwise cues are sorted
            // by Start for binary search.
            return cues is null || cues.Any(cue => cue?.Text is null || !IsValid(cue))
                ? new([])
                : new(cues.OrderBy(cue => cue.Start).ToArray());
        }
    }

    /// <summary>
    /// For example, a cue (2.0, 2.0, "hi") fails because End must exceed Start, and (1, 3, "  ")
    /// fails on blank text.
    /// </summary>
    internal static bool IsValid(RecordingCaption cue) =>
        double.IsFinite(cue.Start) && double.IsFinite(cue.End)
        && cue.Start >= 0 && cue.End > cue.Start && cue.End < MaximumCueEnd
        && !string.IsNullOrWhiteSpace(cue.Text);

    /// <summary>Returns source captions that remain on kept timeline material after cuts.</summary>
    public static IReadOnlyList<RecordingCaption> Project(
        IReadOnlyList<RecordingCaption> sourceCaptions,
        RecordingVideoTimeMap timeline,
        CancellationToken cancellationToken = default,
        int maximumFragments = int.MaxValue)
    {
        // Sweep assuming cues sorted by Start and segments in ascending source order: nextSource
        // only moves forward, while active holds cues that may still overlap the current segment.
        var projected = new List<RecordingCaption>();
        var active = new List<RecordingCaption>();
        var nextSource = 0;
        foreach (var segment in timeline.PictureSegments())
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Cues ending at or before this segment's start cannot overlap it or any later
            // segment.
            active.RemoveAll(cue => cue.End <= segment.Source.Start);
            while (nextSource < sourceCaptions.Count
                   && sourceCaptions[nextSource].Start < segment.Source.End)
            { var cue = sourceCaptions[nextSource++]; if (cue.End > segment.Source.Start) active.Add(cue); }
            foreach (var cue in active)
            {
                // A cue crossing a cut yields one fragment per kept segment; for example, cue 4–10
                // with kept source 0–6 and 8–12 gives fragments for 4–6 and 8–10, each mapped to
                // output time.
                if (segment.Intersect(new(cue.Start, cue.End)) is not { } kept) continue;
                // The fragment cap guards against timelines that split captions into too many
                // pieces.
                if (projected.Count >= maximumFragments)
                    throw new InvalidDataException("The timeline contains too many cut caption fragments.");
                var range = kept.OutputRange();
                projected.Add(cue with { Start = range.Start, End = range.End });
            }
        }

        return projected.AsReadOnly();
    }

    /// <summary>Returns the cue containing a playback position, preferring the later cue at a boundary.</summary>
    public string? CaptionAt(TimeSpan position) => CaptionAt(_cues, position);

    public static string? CaptionAt(IReadOnlyList<RecordingCaption> cues, TimeSpan position)
    {
        var seconds = position.TotalSeconds;
        var low = 0;
        var high = cues.Count;
        while (low < high)
        {
            // Upper-bound search: low ends at the first cue whose Start exceeds the position, so
            // low - 1 is the last cue starting at or before it.
            var middle = low + (high - low) / 2;
            if (cues[middle].Start <= seconds) low = middle + 1;
            else high = middle;
        }
        // With cues 1–3 and 3–5, position 3 picks the 3–5 cue; only that last-starting cue is
        // checked, so an earlier overlapping cue is not returned.
        return low > 0 && seconds < cues[low - 1].End ? cues[low - 1].Text : null;
    }

    /// <summary>Returns retained cues in source time, clipped to the preserved recording when known.</summary>
    public IReadOnlyList<RecordingCaption> SourceCues(double? duration = null)
    {
        // A missing, non-finite or non-positive duration returns every cue unclipped.
        if (duration is not { } seconds || !double.IsFinite(seconds) || seconds <= 0) return _sourceCues;
        // With a duration of 10, a cue 8–12 becomes 8–10, and the scan stops at the first cue
        // starting at 10 or later.
        return _cues.TakeWhile(cue => cue.Start < seconds)
            .Select(cue => cue.End <= seconds ? cue : cue with { End = seconds })
            .ToArray();
    }
}
