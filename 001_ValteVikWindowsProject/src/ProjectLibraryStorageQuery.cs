/*
 * Records that carry storage totals, media cleanup candidates and cleanup outcomes.
 */
namespace ValteVik.Windows.Project;

public sealed record ProjectLibraryStorageReport(
    long Bytes,
    int ProjectCount,
    int UnreadableProjectCount);

public sealed record ProjectRetentionCandidate(ProjectLibraryItem Project, long Bytes);

public sealed record ProjectMediaCleanupItem(
    ProjectLibraryItem Project,
    ProjectMediaFolder Folder,
    string FileName,
    ProjectMediaVersion Version)
{
    internal ProjectFileFingerprint? Fingerprint { get; init; }
}

public sealed record ProjectStorageReview(
    ProjectLibraryStorageReport Storage,
    IReadOnlyList<ProjectMediaCleanupItem> UnreferencedMedia,
    int BusyProjectCount,
    int MediaInspectionFailures)
{
    public int ProtectedLegacyProjectCount { get; init; }
    /// <summary>
    /// Each addition is capped at the room left below long.MaxValue, so the total stops at
    /// long.MaxValue instead of overflowing.
    /// </summary>
    public long ReclaimableBytes => UnreferencedMedia.Aggregate(0L, (bytes, item) =>
        bytes + Math.Min(item.Version.Length, long.MaxValue - bytes));
}

public sealed record ProjectMediaCleanupResult(int RemovedFiles, long RemovedBytes, int SkippedFiles);
