/*
 * Turns a session manifest and a recording duration into an immutable timeline. The timeline maps
 * steps to seek positions, holds display markers for captured steps and resolves a playback time
 * back to a step. The verified duration is preferred over the manifest's, and stored times past it
 * are clamped or dropped.
 */
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

public readonly record struct DocumentRecordingMarker(
    Guid StepId,
    string Title,
    TimeSpan Position,
    int Ordinal,
    bool IsSkipped);

public sealed class RecordingTimeline
{
    /// <summary>
    /// With a 10 s duration, a step stored at 10.2 s seeks to 10 s, while a step at 10.4 s gets no
    /// seek position.
    /// </summary>
    private const double ContainerDurationTolerance = 0.300;
    private readonly IReadOnlyDictionary<Guid, TimeSpan> _seekPositions;
    private readonly IReadOnlyList<TimelineEntry> _navigableEntries;

    public IReadOnlyList<DocumentRecordingMarker> DocumentMarkers { get; }
    public double DocumentDuration { get; }

    private RecordingTimeline(
        IReadOnlyDictionary<Guid, TimeSpan> seekPositions,
        IReadOnlyList<TimelineEntry> navigableEntries,
        IReadOnlyList<DocumentRecordingMarker> documentMarkers,
        double documentDuration)
    {
        _seekPositions = seekPositions;
        _navigableEntries = navigableEntries;
        DocumentMarkers = documentMarkers;
        DocumentDuration = documentDuration;
    }

    public static RecordingTimeline Empty { get; } = new(
        new Dictionary<Guid, TimeSpan>(),
        [],
        [],
        0);

    /// <summary>
    /// The verified length wins, but the shorter of the two is used when the decoder also reports
    /// one. For example, verified 12.5 and decoder 12.0 give 12.0; when both are missing or zero,
    /// fallback is used, and 0 if it is invalid.
    /// </summary>
    public static double PlaybackDuration(
        double? verified,
        double? decoder,
        double? fallback = null)
    {
        var validVerified = ValidSeconds(verified);
        var validDecoder = ValidSeconds(decoder);
        if (validVerified is > 0)
            return validDecoder is > 0 ? Math.Min(validVerified.Value, validDecoder.Value) : validVerified.Value;
        return validDecoder is > 0 ? validDecoder.Value : ValidSeconds(fallback) ?? 0;
    }

    public static RecordingTimeline Create(
        SessionManifest manifest,
        bool recordingAvailable,
        double? verifiedRecordingDuration = null)
    {
        if (!recordingAvailable) return Empty;

        // An invalid verified value (negative, NaN or infinite) falls back to the manifest's
        // duration.
        var duration = ValidSeconds(verifiedRecordingDuration) ?? ValidSeconds(manifest.RecordingDuration);
        var seekPositions = new Dictionary<Guid, TimeSpan>();
        var sequence = new List<TimelineEntry>();
        var markers = new List<DocumentRecordingMarker>();
        // The ordinal counts every captured step, including steps with no recording time, so
        // marker numbers match the steps' order in the document.
        var capturedOrdinal = 0;

        for (var index = 0; index < manifest.Steps.Count; index++)
        {
            var step = manifest.Steps[index];
            var isCapturedStep = RecordingFrameSteps.IsCaptured(step);
            if (isCapturedStep) capturedOrdinal++;
            var storedSeconds = ValidSeconds(step.RecordingTime);
            if (storedSeconds is null) continue;

            // Markers use the exact duration with no tolerance and include skipped steps. With no
            // positive duration, every timed captured step gets a marker.
            if (isCapturedStep && !(duration is > 0 && storedSeconds > duration))
                markers.Add(new(step.Id, step.Title, TimeSpan.FromSeconds(storedSeconds.Value),
                    capturedOrdinal, step.IsSkipped));
            if (duration is > 0 && storedSeconds > duration + ContainerDurationTolerance)
                continue;

            var effectiveSeconds = duration is > 0 ? Math.Min(storedSeconds.Value, duration.Value) : storedSeconds.Value;
            var position = TimeSpan.FromSeconds(effectiveSeconds);
            seekPositions[step.Id] = position;
            // Skipped and non-captured steps can still be sought, but StepAt never returns them.
            if (step.IsSkipped || !isCapturedStep) continue;
            sequence.Add(new(step.Id, position, index));
        }

        var orderedSequence = sequence
            .OrderBy(entry => entry.Position)
            .ThenBy(entry => entry.DocumentIndex)
            .ToArray();
        var documentMarkers = markers.OrderBy(marker => marker.Position).ToArray();
        // Without a duration, the latest marker sets the length, at least 1 s. For example,
        // markers at 0.4 s and 0.7 s give 1, and no markers give 0.
        return new(
            seekPositions,
            orderedSequence,
            documentMarkers,
            duration is > 0
                ? duration.Value
                : documentMarkers.Length == 0 ? 0 : Math.Max(1, documentMarkers.Max(marker => marker.Position.TotalSeconds)));
    }

    public TimeSpan? SeekPosition(Guid stepID) =>
        _seekPositions.TryGetValue(stepID, out var position) ? position : null;

    public Guid? StepAt(TimeSpan position)
    {
        if (_navigableEntries.Count == 0) return null;
        // Times before the first entry map to the first navigable step.
        if (position <= _navigableEntries[0].Position) return _navigableEntries[0].StepID;

        var current = _navigableEntries[0];
        // The entries are sorted, so the scan stops at the first later entry. When positions tie,
        // the step that is later in the document wins.
        foreach (var entry in _navigableEntries.Skip(1))
        {
            if (entry.Position > position) break;
            current = entry;
        }
        return current.StepID;
    }

    private sealed record TimelineEntry(Guid StepID, TimeSpan Position, int DocumentIndex);

    /// <summary>
    /// Zero is accepted, but negative, non-finite or out-of-TimeSpan-range values become null.
    /// </summary>
    private static double? ValidSeconds(double? value) =>
        value is >= 0 && double.IsFinite(value.Value) && value.Value < TimeSpan.MaxValue.TotalSeconds
            ? value : null;
}
