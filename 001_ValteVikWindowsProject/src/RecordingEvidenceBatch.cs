using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ValteVik.Intelligence;
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

/// <summary>
/// Owns a staged set of generated frame PNGs for one immutable recording.
/// </summary>
public sealed class RecordingEvidenceBatch : IDisposable
{
    private readonly FileStream _recording;
    private readonly ProjectMediaVersion _source;
    private readonly string _stage;
    private readonly string _batchId = Guid.NewGuid().ToString("N");
    private readonly HashSet<string> _files = new(StringComparer.Ordinal);

    private RecordingEvidenceBatch(string directory, string recordingPath, SessionManifest baseline, FileStream recording, ProjectMediaVersion source)
    {
        ProjectDirectory = directory;
        RecordingPath = recordingPath;
        Baseline = baseline;
        _recording = recording;
        _source = source;
        // Each batch stages in its own directory inside the project, named by its batch id.
        _stage = Path.Combine(directory, ".evidence-" + _batchId + ".staging");
        Directory.CreateDirectory(_stage);
    }

    internal string ProjectDirectory { get; }

    /// <summary>
    /// Manifest snapshot used as the compare-and-merge base.
    /// </summary>
    public SessionManifest Baseline { get; }

    /// <summary>
    /// Immutable validated recording the prepared frames were sampled from.
    /// </summary>
    public string RecordingPath { get; }

    /// <summary>
    /// Checks that the validated recording file is unchanged.
    /// </summary>
    internal bool IsCurrentRecording =>
        ProjectMediaVersion.Read(RecordingPath) == _source;

    public static async Task<RecordingEvidenceBatch> BeginAsync(
        string projectDirectory,
        SessionManifest baseline,
        ProjectFileFingerprint expected,
        CancellationToken token = default)
    {
        if (!baseline.IsFinished || baseline.RecordingFile is not { } recordingFile)
            throw new InvalidDataException("Evidence requires a finalized project recording.");
        ProjectImporter.ValidateMediaBasename(recordingFile, nameof(recordingFile));
        string directory = Path.GetFullPath(projectDirectory);
        string recording = Path.Combine(directory, recordingFile);
        // The verified stream cannot be relinked or replaced while the batch
        // owns it. Later shared writers may append, but cannot change the
        // validated prefix the extractor decoded.
        FileStream stream = await expected.OpenVerifiedAsync(recording, token).ConfigureAwait(false);
        try
        {
            return new RecordingEvidenceBatch(directory, recording, baseline, stream, expected.Version);
        }
        catch
        {
            // If the constructor throws, the verified stream is closed here so the recording is
            // not left open.
            await stream.DisposeAsync().ConfigureAwait(false);
            throw;
        }
    }

    public async Task<VisualEvidenceFrame> StageFrameAsync(
        Guid stepId,
        RecordingEvidenceFrameKind kind,
        double time,
        double confidence,
        Stream png,
        CancellationToken token)
    {
        // Time must lie within 0 to RecordingDuration and confidence within 0 to 1; NaN and
        // infinities are rejected.
        if (!double.IsFinite(time) || time < 0 || time > Baseline.RecordingDuration ||
            !double.IsFinite(confidence) || confidence < 0 || confidence > 1)
            throw new InvalidDataException("The evidence frame has invalid timing or confidence.");
        // The 32-hex batch id keeps names from different batches apart; a step gets one name per
        // kind within a batch.
        string name = $"{stepId:D}-{kind.ToString().ToLowerInvariant()}-{_batchId}.png";
        await ProjectPngFiles.WriteNewAsync(Path.Combine(_stage, name), png, token).ConfigureAwait(false);
        // Only frames that were written are recorded, and Owns gates both publishing and merging
        // on this set.
        _files.Add(name);
        return new VisualEvidenceFrame
        {
            FileName = name,
            RecordingTime = time,
            Source = VisualEvidenceSource.VideoFrame,
            Confidence = confidence
        };
    }

    internal bool Owns(string fileName) => _files.Contains(fileName);

    internal void Publish(SessionManifest manifest, List<string> published, CancellationToken token)
    {
        // Manual steps can share one generated still, and separate prepared
        // passes can each choose the same stable deterministic file name.
        // Publish one deduplicated snapshot, not one item per JSON reference.
        string[] files = manifest.Steps
            .SelectMany(step => EnumerateFrames(step.VisualEvidence))
            .Select(frame => frame.FileName)
            .Where(Owns)
            .Distinct(StringComparer.Ordinal)
            .ToArray();
        // When no owned frame is referenced, the evidence directory is not created.
        if (files.Length == 0)
            return;
        DirectoryInfo evidence = ProjectPngFiles.EnsureLocalDirectory(Path.Combine(ProjectDirectory, "evidence"));
        foreach (string name in files)
        {
            // Cancellation is checked between moves, so frames moved earlier stay published and
            // listed.
            token.ThrowIfCancellationRequested();
            string staged = Path.Combine(_stage, name);
            string final = Path.Combine(evidence.FullName, name);
            // This fails if the final name already exists, because Move does not overwrite; moves
            // already done stay in published.
            File.Move(staged, final);
            published.Add(final);
        }
    }

    internal static IEnumerable<VisualEvidenceFrame> EnumerateFrames(StepVisualEvidence? visual)
    {
        // A null visual yields no frames; otherwise the order is before, after, stable.
        if (visual?.Before is { } before) yield return before;
        if (visual?.After is { } after) yield return after;
        if (visual?.Stable is { } stable) yield return stable;
    }

    public void Dispose()
    {
        // Release the recording handle before clearing the stage.
        _recording.Dispose();
        try
        {
            // This removes every staged frame that was never published.
            Directory.Delete(_stage, recursive: true);
        }
        catch (IOException)
        {
            // Publication may have moved the final file already.
        }
        catch (UnauthorizedAccessException)
        {
            // A transient scanner or permission race leaves ignored temp data.
        }
    }
}

/// <summary>
/// Applies recording-derived video evidence without erasing a newer edit to
/// existing text elements or reintroducing a deleted/replaced recording.
/// </summary>
internal static class RecordingEvidenceMerge
{
    internal static SessionManifest Apply(
        SessionManifest current,
        RecordingEvidenceBatch batch,
        IReadOnlyDictionary<Guid, RecordingEvidenceUpdate> updates)
    {
        // A changed manifest recording or recording file merges nothing and returns current
        // unchanged.
        if (!SameRecording(current, batch.Baseline) || !batch.IsCurrentRecording)
            return current;

        return Merge(current, batch.Baseline, before =>
        {
            // Steps without an update stay untouched.
            if (!updates.TryGetValue(before.Id, out var update)) return null;
            // StageFrameAsync creates at most one current frame per live kind.
            // This avoids reenumerating evidence for every loaded step.
            var prepared = RecordingEvidenceBatch.EnumerateFrames(update.Visual).ToArray();
            // A stale/reordered updates array can contain IDs from another
            // prepared publication. Never adopt that private evidence path.
            if (prepared.Length == 0 || !prepared.All(frame => batch.Owns(frame.FileName)))
                throw new InvalidDataException("The update references evidence outside the prepared recording.");
            return update;
        });
    }

    /// <summary>
    /// After a competing writer replaces the stored document, preserve the
    /// unambiguous append of new video evidence while retaining the competing
    /// writer's unrelated fields. Never copy text or an older optional object
    /// over a newer value with the same step ID.
    /// </summary>
    internal static SessionManifest PreserveNewEvidence(
        SessionManifest baseline,
        SessionManifest stored,
        SessionManifest pending)
    {
        // If the stored document still has the baseline's UpdatedAt or belongs to another
        // recording, there is nothing to preserve and pending is returned as is.
        if (!SameRecording(stored, baseline) || !SameRecording(pending, baseline) || stored.UpdatedAt == baseline.UpdatedAt)
            return pending;

        // ToDictionary throws on duplicate step IDs.
        var latest = stored.Steps.ToDictionary(step => step.Id);
        return Merge(pending, baseline, before =>
        {
            // A missing or remedia'd stored step, or one without new visual evidence, keeps
            // pending's step.
            if (!latest.TryGetValue(before.Id, out var current) ||
                !SameStepMedia(before, current) ||
                current.VisualEvidence == null ||
                current.VisualEvidence == before.VisualEvidence)
                return null;

            // VideoAnalysisCoordinator can commit stable and outcome frames as
            // two async restamps against the same stored baseline. Preserving
            // only the "new" visual object would make its later disjoint
            // outcome write overwrite the first. Treat GUI-replaceable and
            // recording-derived evidence as one merged optional object and let
            // MergeRestamp choose provenance field by field.
            return new RecordingEvidenceUpdate(current.VisualEvidence, current.OutcomeEvidence);
        });
    }

    /// <summary>
    /// Applies non-null per-step evidence to the current manifest's object.
    /// Conflicting media identity aborts that whole update to avoid attaching
    /// frames from one recording to a step from another.
    /// </summary>
    private static SessionManifest Merge(
        SessionManifest current,
        SessionManifest baseline,
        Func<CaptureStep, RecordingEvidenceUpdate?> readUpdate)
    {
        var before = baseline.Steps.ToDictionary(step => step.Id);
        List<CaptureStep>? merged = null;
        for (int index = 0; index < current.Steps.Count; index++)
        {
            var after = current.Steps[index];
            // Skip any step that is new since the baseline, has changed media, or whose visual or
            // outcome evidence differs from the baseline's, so a newer edit is never overwritten.
            if (!before.TryGetValue(after.Id, out var expected) ||
                !SameStepMedia(after, expected) ||
                after.VisualEvidence != expected.VisualEvidence ||
                !SameOutcome(after.OutcomeEvidence, expected.OutcomeEvidence) ||
                readUpdate(expected) is not { } update)
            {
                continue;
            }

            // Copy the step list only on the first real change; with no change, the same manifest
            // instance is returned.
            merged ??= [.. current.Steps];
            merged[index] = LocalDocumentPlanner.WithRecordedEvidence(
                after,
                update.Visual,
                update.Outcome,
                current.SourceLanguage);
        }
        return merged is null ? current : current with { Steps = merged };
    }

    private static bool SameRecording(SessionManifest left, SessionManifest right) =>
        left.IsFinished && right.IsFinished &&
        left.Id == right.Id &&
        left.CreatedAt == right.CreatedAt &&
        left.RecordingFile is not null &&
        left.RecordingFile == right.RecordingFile &&
        left.RecordingDuration == right.RecordingDuration;

    private static bool SameStepMedia(CaptureStep left, CaptureStep right) =>
        left.Kind == right.Kind &&
        left.ScreenshotFile == right.ScreenshotFile &&
        left.RecordingTime == right.RecordingTime;

    private static bool SameOutcome(
        StepOutcomeEvidence? left,
        StepOutcomeEvidence? right) =>
        ReferenceEquals(left, right) ||
        left is not null && right is not null &&
        left with { Sources = right.Sources } == right &&
        left.Sources.SequenceEqual(right.Sources);
}
