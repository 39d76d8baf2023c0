using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

/// <summary>
/// A recording file as the recorder finalized it, pinned at the version read
/// right afterwards.
/// </summary>
public sealed record FinalizedRecordingFile(
    string Path, double? Duration, bool RecoveredAfterStopError,
    ProjectMediaVersion Version)
{
    public ProjectFileFingerprint? Fingerprint { get; init; }

    internal (string, ProjectFileFingerprint)? RecoveryBackup { get; init; }

    /// <summary>
    /// A missing file is never current.
    /// </summary>
    public bool IsCurrent() =>
        ProjectMediaVersion.Read(Path) is { } version && version == Version;

    /// <summary>
    /// Returns the recording duration, or the fallback when it is unknown, only
    /// if it is positive and every step's recording time fits within it;
    /// otherwise null.
    /// </summary>
    public double? DurationForManifest(
        SessionManifest manifest, double? fallback = null)
    {
        // The recorded duration takes precedence over the fallback.
        var duration = Duration ?? fallback;
        // A step may end up to 0.3 s past the end: with a 12.0 s duration, 12.25 fits but 12.4
        // yields null.
        return duration is > 0 && manifest.Steps.All(step =>
            step.RecordingTime is not { } time
            || time <= duration + 0.3)
            ? duration
            : null;
    }
}
