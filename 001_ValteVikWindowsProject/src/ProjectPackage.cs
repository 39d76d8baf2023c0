/*
 * Declares the data types for a project library: an I/O exception for a package entry that fails
 * its integrity check, a record describing one project with its metadata and recovery flags, and a
 * snapshot that pairs a list of those records with a count of unreadable projects. Recovery state
 * is derived from other properties rather than stored.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using System.IO.Compression;
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

/// <summary>
/// Deriving from IOException means handlers that catch IOException also catch this; the message is
/// fixed, so EntryName is what tells callers which entry failed.
/// </summary>
public sealed class ProjectPackageChecksumException : IOException
{
    public ProjectPackageChecksumException(string entryName, Exception? cause = null)
        : base("A file in the project package failed its integrity check.", cause) =>
        EntryName = entryName;

    public string EntryName { get; }
}

public sealed record ProjectLibraryItem(
    Guid Id,
    string Name,
    DateTimeOffset CreatedAt,
    DateTimeOffset UpdatedAt,
    int CaptureStepCount,
    CapturePlatform OriginPlatform,
    CaptureMode Mode,
    CaptureTarget Target,
    IReadOnlyList<string> Tags,
    IReadOnlyList<string> StepTitles,
    bool IsPinned,
    bool IsFinished,
    string ManifestPath,
    bool HasRecording,
    string? ThumbnailPath)
{
    /// <summary>
    /// Defaults to an empty list, so readers need no null check when it is not set.
    /// </summary>
    public IReadOnlyList<string> StepCaptions { get; init; } = [];
    public CaptureStep? ThumbnailStep { get; init; }
    public ScreenshotReplyStyle ThumbnailStyle { get; init; }
    public Guid? LastStepId { get; init; }
    public bool RequiresSchemaUpgrade { get; init; }
    public bool IsInRetainedStorage { get; init; }
    /// <summary>The manifest names a recording that is missing or empty on disk, as ReviewRecovery would report it.</summary>
    public bool RequiresRecoveryReview { get; init; }
    /// <summary>An unfinished draft with an unavailable recording: edits made since the interruption may never have been saved.</summary>
    public bool RecoveryProofReadMayBeUnsaved => RequiresRecoveryReview && !IsFinished;
    /// <summary>
    /// These internal members are visible only inside this assembly and stay null unless set at
    /// creation.
    /// </summary>
    internal string? ManifestDigest { get; init; }
    internal Guid[]? InterruptedStepIds { get; init; }
    internal string? InterruptedRecordingFile { get; init; }
    internal ProjectDirectorySnapshot? DirectorySnapshot { get; init; }
}

/// <summary>
/// The unreadable count is kept as a separate number next to the list of readable items.
/// </summary>
public sealed record ProjectLibrarySnapshot(
    IReadOnlyList<ProjectLibraryItem> Projects,
    int UnreadableProjectCount);
