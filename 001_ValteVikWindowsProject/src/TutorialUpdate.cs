/*
 * Records, for each screenshot path referenced by either of two opened projects, the media version
 * it has now and, when a version is read, a content fingerprint of the file, then checks those
 * files again later. CaptureAsync builds the snapshot; RequireCurrentAsync checks every captured
 * path or a single one. Any difference found is raised as a TutorialUpdateSourceChangedException.
 */
using System.IO.Compression;
using ValteVik.Windows.Storage;

namespace ValteVik.Windows.Project;

public sealed class TutorialUpdateMediaSnapshot
{
    private readonly IReadOnlyDictionary<string, ProjectFileFingerprint?> _contents;

    private TutorialUpdateMediaSnapshot(IReadOnlyDictionary<string, ProjectFileFingerprint?> contents) =>
        _contents = contents;

    public static async Task<TutorialUpdateMediaSnapshot> CaptureAsync(
        OpenedProject original, OpenedProject revision, CancellationToken token = default)
    {
        // The folder comparer also drives Distinct, so a path listed by both projects is captured
        // once and Add never sees a duplicate key.
        Dictionary<string, ProjectFileFingerprint?> contents = new(CaptureProjectLocation.FolderComparer);
        foreach (string path in original.ScreenshotPaths.Values.Concat(revision.ScreenshotPaths.Values).Distinct(contents.Comparer))
        {
            token.ThrowIfCancellationRequested();
            try
            {
                ProjectMediaVersion? version = ProjectMediaVersion.Read(path);
                // A path with no readable version is stored with a null fingerprint, so a later
                // check passes only if it still has no version.
                contents.Add(
                    path,
                    version.HasValue
                        ? await ProjectFileFingerprint.CaptureAsync(path, version.Value, token).ConfigureAwait(false)
                        : null);
            }
            catch (ProjectFileContentChangedException)
            {
                throw new TutorialUpdateSourceChangedException();
            }
        }

        return new TutorialUpdateMediaSnapshot(contents);
    }

    public async Task RequireCurrentAsync(CancellationToken token)
    {
        foreach (string path in _contents.Keys)
            await RequireCurrentAsync(path, token).ConfigureAwait(false);
    }

    public async Task RequireCurrentAsync(string path, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        // A path absent from the snapshot counts as changed, the same as a version mismatch.
        if (!_contents.TryGetValue(path, out ProjectFileFingerprint? expected) ||
            ProjectMediaVersion.Read(path) != expected?.Version)
        {
            throw new TutorialUpdateSourceChangedException();
        }

        if (expected is null)
            return;

        try
        {
            // Opening the verified stream and disposing it at once is the content check itself;
            // nothing is read from it here.
            await using var _ = await expected.OpenVerifiedAsync(path, token).ConfigureAwait(false);
        }
        catch (ProjectFileContentChangedException)
        {
            throw new TutorialUpdateSourceChangedException();
        }
    }
}

public sealed class TutorialUpdateSourceChangedException : IOException
{
    public TutorialUpdateSourceChangedException()
        : base("A tutorial screenshot or referenced file changed.") { }
}
