using ValteVik.Contracts;

namespace ValteVik.Windows.Project;
public sealed record SavedRecordingStepMerge(
    SessionManifest Previous,
    SessionManifest Saved,
    Guid RemovedStepId,
    IReadOnlyDictionary<string, ProjectFileFingerprint> Screenshots);

/// <summary>
/// Derives an immediate Windows steps-list merge from ValteVik's existing geometry. Either side can be the leading
/// survivor, but never an initial shot: removing the tutorial's opening frame still needs explicit new draft
/// authorship instead of being smuggled through ordinary step surgery.
/// </summary>
public static class RecordingStepMerge
{
    /// <summary>
    /// Returns the id of the step after the selected one. Returns null when the selection is
    /// missing or last, or when either step is not captured.
    /// </summary>
    public static Guid? NextStepId(List<CaptureStep> steps, Guid selectedStepId)
    {
        var survivorIndex = FindPair(steps, selectedStepId);
        return survivorIndex < 0 ? null : steps[survivorIndex + 1].Id;
    }

    /// <summary>
    /// The set names both steps to merge; survivorId says which one remains.
    /// </summary>
    internal static SessionManifest Apply(SessionManifest current, Guid survivorId, Guid nextId)
        => ProjectStepMerge.Apply(current, survivorId, new HashSet<Guid> { survivorId, nextId });

    private static int FindPair(List<CaptureStep> steps, Guid selectedStepId)
    {
        var survivorIndex = steps.FindIndex(step => step.Id == selectedStepId);
        return survivorIndex >= 0 && survivorIndex < steps.Count - 1
            && RecordingFrameSteps.IsCaptured(steps[survivorIndex])
            && RecordingFrameSteps.IsCaptured(steps[survivorIndex + 1])
            ? survivorIndex
            : -1;
    }
}
