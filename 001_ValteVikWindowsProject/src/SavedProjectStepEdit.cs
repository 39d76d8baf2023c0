/*
 * Pairs the manifests before and after saving one step's edit, plus optional artwork fingerprints.
 */
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

public sealed record SavedProjectStepEdit(SessionManifest Previous, SessionManifest Saved, Guid StepId)
{
    internal IReadOnlyDictionary<string, ProjectFileFingerprint>? Artwork { get; init; }
}
