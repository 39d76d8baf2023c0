using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

public static partial class ProjectManifestStore
{
    /// <summary>
    /// Undo or redo of a recording-step edit: writes the target manifest while the stored one still
    /// equals expected and each listed screenshot keeps its recorded version. Null means a conflict.
    /// </summary>
    public static async Task<SessionManifest?> RestoreRecordingStepHistoryAsync(OpenedProject project,
        SessionManifest expected, SessionManifest target,
        IReadOnlyDictionary<string, ProjectFileFingerprint> screenshots, CancellationToken token = default)
    {
        var saved = await EditAsync(project, current =>
        {
            if (!Same(current, expected)) return null;
            foreach (var (file, fingerprint) in screenshots)
                if (ProjectMediaVersion.Read(Path.Combine(project.ProjectDirectory, "images", file)) != fingerprint.Version)
                    return null;
            return target;
        }, token).ConfigureAwait(false);
        return saved?.Saved;
    }
}
