/*
 * Pins a chosen .valtevik package path and, if a plain file already exists there, a fingerprint of
 * it, so later steps can tell whether the destination was replaced. After export, SetPublishedFile
 * records the written file's fingerprint and OpenVerifiedArchiveAsync reopens the package through
 * it. A content mismatch becomes a destination-changed exception before publishing and a
 * result-changed exception afterwards.
 */
namespace ValteVik.Windows.Project;

public sealed class ProjectPackageDestination
{
    /// <summary>
    /// Fingerprint of the file found at capture; null when no plain file was there.
    /// </summary>
    readonly ProjectFileFingerprint? _selected;
    /// <summary>
    /// Written by SetPublishedFile and read by OpenVerifiedArchiveAsync through Volatile, so a
    /// value set on another thread is seen.
    /// </summary>
    ProjectFileFingerprint? _published;

    ProjectPackageDestination(string path, ProjectFileFingerprint? selected)
    {
        Path = path;
        _selected = selected;
    }

    public string Path { get; }

    internal ProjectMediaVersion? SelectedVersion => _selected?.Version;

    /// <summary>
    /// Captures the file-system identity of the chosen package path. The destination
    /// remains valid even when the exact file does not exist yet.
    /// </summary>
    public static async Task<ProjectPackageDestination> CaptureAsync(string path,
        CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        var full = System.IO.Path.GetFullPath(path);
        // The check runs on the full path and ignores case, so ".VALTEVIK" is accepted.
        if (!System.IO.Path.GetExtension(full).Equals(".valtevik", StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException("Project packages must use the .valtevik extension.");
        ProjectFileFingerprint? selected = null;
        // Missing files, links and reparse points give null here, so the path is captured with no
        // selected fingerprint.
        if (ProjectMediaVersion.Read(full) is { } version)
        {
            try
            {
                selected = await ProjectFileFingerprint.CaptureAsync(
                        full, version, token)
                    .ConfigureAwait(false);
            }
            catch (ProjectFileContentChangedException)
            {
                throw new ProjectPackageDestinationChangedException();
            }
        }
        return new ProjectPackageDestination(full, selected);
    }

    /// <summary>Blocking form of CaptureAsync for callers already off the UI thread.</summary>
    public static ProjectPackageDestination Capture(string path) => CaptureAsync(path).GetAwaiter().GetResult();

    internal async Task RequireSelectedContentAsync(CancellationToken token)
    {
        // Nothing existed at capture, so there is nothing to compare.
        if (_selected is null)
            return;
        try
        {
            // The stream is opened only for its verification and is disposed at once.
            await using var ignored = await _selected.OpenVerifiedAsync(Path, token)
                .ConfigureAwait(false);
        }
        catch (ProjectFileContentChangedException)
        {
            throw new ProjectPackageDestinationChangedException();
        }
    }

    internal void SetPublishedFile(ProjectFileFingerprint file)
    {
        Volatile.Write(ref _published, file);
    }

    public async Task<FileStream> OpenVerifiedArchiveAsync(CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        var file = Volatile.Read(ref _published);
        // Before SetPublishedFile runs there is no result, which is reported as a changed result.
        if (file is null)
            throw new ProjectPackageResultChangedException();
        try
        {
            return await file.OpenVerifiedAsync(Path, token).ConfigureAwait(false);
        }
        catch (ProjectFileContentChangedException)
        {
            throw new ProjectPackageResultChangedException();
        }
    }
}

/// <summary>
/// Raised when the published package is missing from this destination or no longer matches its
/// fingerprint.
/// </summary>
public sealed class ProjectPackageResultChangedException : IOException
{
    public ProjectPackageResultChangedException()
        : base("The exported project package was moved or replaced.")
    {
    }
}
