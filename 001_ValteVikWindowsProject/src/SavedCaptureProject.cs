using System.Security.Cryptography;
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

/// <summary>
/// A persisted capture project selected for explicit reopening. Storage owns
/// the manifest boundary; opening it reconstructs the validated in-memory
/// shot objects without decoding any image files. The only extra receipt is
/// Browser's recording fingerprint. Ordinary projects stay manifest-sized,
/// while Windows owns verifying the durable tutorial files and any persisted
/// narration arrangement.
/// </summary>
public sealed record SavedCaptureProject(
    string ManifestPath,
    Guid Id,
    DateTimeOffset CreatedAt)
{
    public SavedCaptureProject(string manifestPath, SessionManifest manifest)
        : this(manifestPath, manifest.Id, manifest.CreatedAt)
    {
    }

    public SavedCaptureProject(
        string manifestPath,
        SessionManifest manifest,
        ProjectFileFingerprint recording)
        : this(manifestPath, manifest) =>
        (HasRecordingReceipt, Recording) = (true, recording);

    public SavedCaptureProject(
        string manifestPath,
        BrowserCapturePublication publication)
        : this(manifestPath, publication.Manifest, publication.Recording?.Fingerprint) =>
        BrowserTutorialDigests = publication.Tutorial?.PublishedDigests();

    /// <summary>
    /// This separates "opened with a receipt whose fingerprint is null" from ordinary projects,
    /// which skip verification entirely.
    /// </summary>
    private bool HasRecordingReceipt { get; init; }

    private ProjectFileFingerprint? Recording { get; init; }

    private IReadOnlyDictionary<string, string>? BrowserTutorialDigests
    {
        get;
        init;
    }

    internal async Task<OpenedProject> VerifyRecordingAsync(
        OpenedProject opened,
        CancellationToken token)
    {
        if (!HasRecordingReceipt) return opened;

        // The receipt is attached before the path check, so it is kept even when no recording path
        // was resolved.
        opened = opened with { RecordingReceipt = Recording };
        var path = opened.RecordingPath;
        if (path is null) return opened;

        var expected = Recording;
        // A receipt built from a publication without a recording has a null fingerprint, so the
        // recording is dropped rather than trusted unchecked.
        ProjectFileFingerprint? actual = expected is null
            ? null
            : await FingerprintAsync(path, token).ConfigureAwait(false);
        // A mismatch degrades to a project without playable recording instead of throwing.
        if (actual is null || actual.Sha256 != expected!.Sha256)
            return opened with
            {
                RecordingPath = null,
                VerifiedRecordingDuration = null,
            };

        // The freshly captured fingerprint replaces the stored one so later checks compare against
        // what is on disk now.
        opened = opened with { RecordingReceipt = actual };
        if (BrowserTutorialDigests is not null)
        {
            (string Id, string Digest)? narration = null;
            foreach (var (id, digest) in BrowserTutorialDigests)
            {
                var file = await FingerprintAsync(
                    Path.Combine(opened.ProjectDirectory, id), token)
                    .ConfigureAwait(false);
                // A missing or unreadable file also yields null and counts as changed; returning
                // here leaves no narration receipt.
                if (file?.Sha256 != digest)
                    return opened with { BrowserTutorialChangedOnHandoff = true };
                // If several .m4a files are published, the last one enumerated becomes the
                // narration receipt.
                if (id.EndsWith(
                    ".m4a",
                    StringComparison.OrdinalIgnoreCase))
                    narration = (id, digest);
            }
            opened = opened with { BrowserNarrationReceipt = narration };
        }
        return opened;
    }

    internal static async Task<ProjectFileFingerprint?> FingerprintAsync(
        string file,
        CancellationToken token)
    {
        try
        {
            var version = ProjectMediaVersion.Read(file);
            // A file with no readable media version is treated as unverifiable.
            return version is not { } expected
                ? null
                : await ProjectFileFingerprint.CaptureAsync(file, expected, token)
                    .ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }
}

public sealed record ProjectLibraryDeletionResult(
    int DeletedCount,
    int BusyCount,
    int FailedCount,
    int CleanupPendingCount)
{
    public long ReclaimedBytes { get; init; }
    public bool Moved { get; init; }
    public IReadOnlyList<Guid> DeletedManifestIds { get; init; } = [];
    public string? DestinationName { get; init; }
}

public sealed record ProjectLibraryDeletionReview(
    IReadOnlyList<ProjectLibraryItem> Projects,
    int BusyCount,
    int FailedCount);

/// <summary>
/// Raised when Storage identifies by ID and generation, then finds the visible
/// name changed before its preview was confirmed, so the app asks again rather
/// than renaming a different project a second time.
/// </summary>
public sealed class ProjectLibraryNameChangedException() : IOException(
    "The project name changed before the rename was confirmed.");

/// <summary>
/// The handoff could not be verified and no listed segment can be played.
/// Setup/rehearsal receipt failures fall back safely; a tampered or partially
/// removed recording package must not.
/// </summary>
public sealed class InterruptedCaptureUnavailableException() : IOException(
    "No playable recording or saved steps are available.");

public sealed record ProjectLibraryTag(
    string Name,
    int ProjectCount);

public sealed record ProjectTagRemovalResult(
    int ClearedCount,
    int BusyCount,
    int FailedCount,
    int UnreadableCount);
