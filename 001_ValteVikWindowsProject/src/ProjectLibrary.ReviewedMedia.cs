namespace ValteVik.Windows.Project;

public sealed partial class ProjectLibrary
{
    /// <summary>
    /// Deletes the unreferenced media a storage review listed. Files of busy projects, names that
    /// leave their folder and files changed since the review are skipped.
    /// </summary>
    public Task<ProjectMediaCleanupResult> RemoveReviewedMediaAsync(ProjectStorageReview review, IReadOnlySet<Guid> busy,
        CancellationToken token = default) => Task.Run(() =>
    {
        int removed = 0, skipped = 0;
        long bytes = 0;
        foreach (var item in review.UnreferencedMedia)
        {
            token.ThrowIfCancellationRequested();
            var directory = Path.GetDirectoryName(item.Project.ManifestPath)!;
            var path = Path.Combine(item.Folder switch
            {
                ProjectMediaFolder.Images => Path.Combine(directory, "images"),
                ProjectMediaFolder.Evidence => Path.Combine(directory, "evidence"),
                _ => directory
            }, item.FileName);
            try
            {
                // A file is skipped for any of these reasons: the project is busy, the name
                // carries a directory part, the name is the manifest itself, the media version
                // differs from the review, or a recorded fingerprint no longer matches.
                if (busy.Contains(item.Project.Id) || Path.GetFileName(item.FileName) != item.FileName ||
                    item.FileName.Equals("session.json", StringComparison.OrdinalIgnoreCase) ||
                    ProjectMediaVersion.Read(path) != item.Version ||
                    item.Fingerprint is { } expected && ProjectFileFingerprint.Capture(path, item.Version) != expected)
                {
                    skipped++;
                    continue;
                }
                File.Delete(path);
                removed++;
                // The freed byte total uses the length recorded in the review, not a fresh
                // measurement.
                bytes += item.Version.Length;
            }
            catch (Exception error) when (error is IOException or UnauthorizedAccessException)
            {
                // A locked or denied file only counts as skipped, so one failure does not end the
                // run. Cancellation still throws.
                skipped++;
            }
        }
        return new ProjectMediaCleanupResult(removed, bytes, skipped);
    }, token);
}
