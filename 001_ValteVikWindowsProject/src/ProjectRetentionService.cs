/*
 * Declares records holding retention review results and per-directory snapshots.
 */
namespace ValteVik.Windows.Project;

public sealed record ProjectRetentionReview(
    IReadOnlyList<ProjectRetentionCandidate> Candidates,
    int UnreadableProjectCount);

/// <summary>
/// Keeps a byte total alongside separate layout and content digests.
/// </summary>
internal sealed record ProjectDirectorySnapshot(long Bytes, string LayoutDigest, string ContentDigest);
