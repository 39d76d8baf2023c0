namespace ValteVik.Windows.Project;

/// <summary>Validated media handed to Native AOT-safe WPF media controls.</summary>
public sealed record ResolvedVisualEvidence(
    string BeforePath,
    string AfterPath,
    string StablePath);

/// <summary>
/// A project validated and resolved from disk.
/// </summary>
public sealed record OpenedProject(
    ValteVik.Contracts.SessionManifest Manifest,
    string ProjectDirectory,
    string? RecordingPath,
    IReadOnlyDictionary<Guid, string> ScreenshotPaths,
    IReadOnlyDictionary<Guid, ResolvedVisualEvidence> EvidencePaths,
    bool WasImported)
{
    /// <summary>Volatile reply styling retained for the currently open document.</summary>
    public IReadOnlyDictionary<Guid, ScreenshotReplyStyle> ScreenshotStyles { get; init; }
        = new Dictionary<Guid, ScreenshotReplyStyle>();

    /// <summary>Schema version of a source legacy project, when this project was migrated.</summary>
    public int? LegacySchemaVersion { get; init; }

    /// <summary>Verified playable length of the packaged or migrated MP4.</summary>
    public double? VerifiedRecordingDuration { get; init; }

    /// <summary>Captured byte/time receipt for the recording.</summary>
    public ProjectFileFingerprint? RecordingReceipt { get; internal init; }

    /// <summary>Source video changed while the derivative package was loading elsewhere.</summary>
    public bool BrowserTutorialChangedOnHandoff { get; init; }

    /// <summary>Recorder handoff could supply verified narration without re-probing it.</summary>
    internal (string Path, string ContentDigest)? BrowserNarrationReceipt { get; init; }

    /// <summary>Hash of the manifest body present when this document was opened from disk.</summary>
    internal string? ManifestDigest { get; init; }

    /// <summary>
    /// True only when the manifest names a recording file but no playable path was resolved. A
    /// project whose manifest has no recording reports false, which tells a missing file apart from
    /// a project that never had one.
    /// </summary>
    public bool HasUnavailableRecording =>
        Manifest.RecordingFile is not null && RecordingPath is null;

    /// <summary>Returns in-memory reply styling, defaulting to the canonical style for this step.</summary>
    public ScreenshotReplyStyle ScreenshotStyle(Guid step) =>
        ScreenshotStyles.GetValueOrDefault(step, ScreenshotReplyStyle.Default);
}
