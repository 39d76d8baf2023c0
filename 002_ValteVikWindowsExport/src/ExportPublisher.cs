/*
 * Writes export output to a hidden staging path beside its destination, checks the staged result,
 * and moves it into place only after a late authorization callback passes; the finally blocks
 * remove any staging output still left behind. Recording exports wrap the single-file path with
 * source checks tied to an editor-lifetime token, and record the published file only after the
 * move succeeds. Markdown exports stage a document and its companion image folder together, move
 * existing output into backups, install the new pair, and roll back or keep the backups if
 * installation fails. Destination and image-folder checks run once before rendering and again just
 * before commit, so changes made during a slow render are caught.
 */
using ValteVik.Windows.Project;

namespace ValteVik.Windows.Export;

/// <summary>Stages and commits rendered documents so a slow export never corrupts its destination.</summary>
internal static class ExportPublisher
{
    /// <summary>
    /// An image folder containing this file, or the legacy marker below, is accepted as earlier
    /// export output without looking for references in the document.
    /// </summary>
    public const string MarkdownMarkerFile = ".valtevik-export";
    private const string LegacyMarkdownMarkerFile = ".actioncapture-export";

    /// <summary>
    /// Order matters: render runs first, then preparePublication captures the staged file, opens
    /// the confirmed inputs and verifies replacement, and only then does the authorize callback
    /// re-check that the target is still current before the move.
    /// </summary>
    public static async Task PublishRecordingAsync(
        string source,
        string destination,
        Func<string, CancellationToken, Task> render,
        Action authorizePublish,
        CancellationToken cancellationToken,
        RecordingExportTarget target,
        bool keepFileExtension = false)
    {
        target.RequireCurrent(source, destination);
        // A linked source is created only when the editor token can actually fire; otherwise the
        // caller's token is used directly and nothing needs disposing.
        using var editorLifetime = target.EditorClosed.CanBeCanceled
            ? CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, target.EditorClosed)
            : null;
        var exportToken = editorLifetime?.Token ?? cancellationToken;
        RecordingExportedFile? prepared = null;
        IDisposable? confirmedInputs = null;
        try
        {
            using var confirmedMedia = await target.OpenConfirmedMediaAsync(exportToken).ConfigureAwait(false);
            await PublishFileAsync(
                destination,
                render,
                () =>
                {
                    authorizePublish();
                    target.RequireCurrent(source, destination);
                },
                exportToken,
                keepFileExtension,
                target.ReplaceExisting,
                async (staging, version, token) =>
                {
                    prepared = await RecordingExportedFile
                        .CaptureAsync(target.Path, staging, version, token)
                        .ConfigureAwait(false);
                    // On Windows the confirmed edit state is held, elsewhere the confirmed source;
                    // either stays open through the move and is released in the finally block
                    // below.
                    confirmedInputs = OperatingSystem.IsWindows()
                        ? await target.OpenConfirmedEditStateAsync(token).ConfigureAwait(false)
                        : await target.OpenConfirmedSourceAsync(token).ConfigureAwait(false);
                    await target.VerifyReplacementAsync(token).ConfigureAwait(false);
                }).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (target.EditorClosed.IsCancellationRequested
            && !cancellationToken.IsCancellationRequested)
        {
            // Only cancellation caused by the editor closing is translated; cancellation requested
            // by the caller propagates unchanged.
            throw new RecordingExportSourceChangedException();
        }
        finally
        {
            confirmedInputs?.Dispose();
        }
        // Reached only when publishing did not throw; prepared is null if preparePublication never
        // ran.
        if (prepared is not null)
            target.SetPublishedFile(prepared);
    }

    public static async Task<ProjectMediaVersion> PublishFileAsync(
        string destination,
        Func<string, CancellationToken, Task> render,
        Action authorizePublish,
        CancellationToken cancellationToken,
        bool keepFileExtension = false,
        bool overwrite = true,
        Func<string, ProjectMediaVersion, CancellationToken, Task>? preparePublication = null,
        TutorialExportDestination? tutorialDestination = null,
        Func<CancellationToken, Task<IDisposable>>? openPublicationSources = null)
    {
        var fullDestination = ValidateDestination(destination);
        var directory = Path.GetDirectoryName(fullDestination)!;
        // For C:\out\guide.pdf this yields C:\out\.guide.pdf.<32 hex digits>.exporting, with .pdf
        // appended when keepFileExtension is set, so renderers that pick a format from the
        // extension still work and the final move stays in one directory.
        var staging = Path.Combine(
            directory,
            $".{Path.GetFileName(fullDestination)}.{Guid.NewGuid():N}.exporting{(keepFileExtension ? Path.GetExtension(fullDestination) : string.Empty)}");
        try
        {
            await render(staging, cancellationToken).ConfigureAwait(false);
            cancellationToken.ThrowIfCancellationRequested();
            // The length and UTC write time of the staged file become the version returned to the
            // caller and passed to preparePublication.
            var version = ValidateStagedFile(staging);
            if (preparePublication is not null)
                await preparePublication(staging, version, cancellationToken).ConfigureAwait(false);
            var confirmedDestination = tutorialDestination?.CaptureStaged(staging);
            using var sources = openPublicationSources is null
                ? null
                : await openPublicationSources(cancellationToken).ConfigureAwait(false);
            // Re-validated because the parent or the destination may have been replaced by a link
            // or a directory while rendering was awaited.
            ValidateDestination(fullDestination);
            // The last gate before commit; any exception here aborts the export and the finally
            // block deletes the staged file.
            authorizePublish();
            cancellationToken.ThrowIfCancellationRequested();
            // A tutorial destination's ReplaceDocument overrides the overwrite flag; when the
            // result is false, the move fails if a file already exists.
            File.Move(staging, fullDestination, tutorialDestination?.ReplaceDocument ?? overwrite);
            if (confirmedDestination is not null)
                tutorialDestination!.SetPublishedFile(confirmedDestination);
            return version;
        }
        finally
        {
            // After a successful move the staging path no longer exists, so this only removes
            // output left by a failed or cancelled export.
            if (File.Exists(staging)) File.Delete(staging);
        }
    }

    /// <summary>
    /// The render callback receives both the staged document path and the staged image folder path;
    /// backups of the current document and images are kept in the same staging root so that they
    /// can be restored.
    /// </summary>
    public static async Task PublishMarkdownAsync(
        string destination,
        Func<string, string, CancellationToken, Task> render,
        Action authorizePublish,
        CancellationToken cancellationToken,
        TutorialExportDestination? tutorialDestination = null,
        Func<CancellationToken, Task<IDisposable>>? openPublicationSources = null)
    {
        var fullDestination = ValidateDestination(destination);
        var directory = Path.GetDirectoryName(fullDestination)!;
        var imageDestination = MarkdownImageDirectory(fullDestination);

        // Checked before rendering so an unrelated folder is rejected before any slow work, and
        // checked again before commit.
        ValidateManagedImageDestination(imageDestination, fullDestination, cancellationToken);
        var stagingRoot = Path.Combine(directory, $".markdown-{Guid.NewGuid():N}.exporting");
        var stagedDocument = Path.Combine(stagingRoot, Path.GetFileName(fullDestination));
        var stagedImages = Path.Combine(stagingRoot, Path.GetFileName(imageDestination));
        var backupDocument = Path.Combine(stagingRoot, ".previous-document");
        var backupImages = Path.Combine(stagingRoot, ".previous-images");
        Directory.CreateDirectory(stagingRoot);
        var preserveBackups = false;
        try
        {
            await render(stagedDocument, stagedImages, cancellationToken).ConfigureAwait(false);
            cancellationToken.ThrowIfCancellationRequested();
            ValidateStagedFile(stagedDocument);
            var confirmedDestination = tutorialDestination?.CaptureStaged(stagedDocument, stagedImages);
            using var sources = openPublicationSources is null
                ? null
                : await openPublicationSources(cancellationToken).ConfigureAwait(false);
            ValidateDestination(fullDestination);
            ValidateManagedImageDestination(imageDestination, fullDestination, cancellationToken);
            authorizePublish();
            cancellationToken.ThrowIfCancellationRequested();
            // Without a tutorial destination both flags simply reflect what exists now; with one,
            // they must still match the current disk state, otherwise the destination changed
            // after it was captured.
            var replaceDocument = tutorialDestination?.ReplaceDocument ?? File.Exists(fullDestination);
            var replaceImages = tutorialDestination?.ReplaceImages ?? Directory.Exists(imageDestination);
            if (replaceDocument != File.Exists(fullDestination)
                || replaceImages != Directory.Exists(imageDestination))
                throw new TutorialExportDestinationChangedException();
            // These flags record how far the commit got, so the rollback undoes only the steps
            // that actually happened.
            var movedDocument = false;
            var movedImages = false;
            var installedDocument = false;
            var installedImages = false;
            try
            {
                if (replaceDocument)
                {
                    File.Move(fullDestination, backupDocument);
                    movedDocument = true;
                }
                if (replaceImages)
                {
                    Directory.Move(imageDestination, backupImages);
                    movedImages = true;
                }
                // The renderer may produce no images; in that case any old image folder has
                // already been moved into the backups and is deleted along with the staging root.
                if (Directory.Exists(stagedImages))
                {
                    Directory.Move(stagedImages, imageDestination);
                    installedImages = true;
                }
                File.Move(stagedDocument, fullDestination);
                installedDocument = true;
                if (confirmedDestination is not null)
                    tutorialDestination!.SetPublishedFile(confirmedDestination);
            }
            catch (Exception commitFailure)
            {
                try
                {
                    // A newly installed document is deleted only when there was no previous
                    // document to restore.
                    if (installedDocument && !movedDocument && File.Exists(fullDestination)) File.Delete(fullDestination);
                    if (movedDocument) File.Move(backupDocument, fullDestination);
                    // The new image folder is removed first so that the backup can be moved back
                    // to the same path.
                    if (installedImages && Directory.Exists(imageDestination)) Directory.Delete(imageDestination, true);
                    if (movedImages) Directory.Move(backupImages, imageDestination);
                }
                catch (Exception rollbackFailure)
                when (rollbackFailure is IOException or UnauthorizedAccessException)
                {
                    // Keeps the staging root, and with it the backups, on disk; the exception
                    // reports its path.
                    preserveBackups = true;
                    throw new MarkdownExportRecoveryException(stagingRoot, commitFailure, rollbackFailure);
                }
                // Rollback completed, so the original commit failure is rethrown.
                throw;
            }
        }
        finally
        {
            // On success or a completed rollback the whole staging root, backups included, is
            // deleted.
            if (!preserveBackups && Directory.Exists(stagingRoot)) Directory.Delete(stagingRoot, true);
        }
    }

    /// <summary>
    /// For C:\docs\guide.md this returns C:\docs\guide-images.
    /// </summary>
    public static string MarkdownImageDirectory(string documentPath)
    {
        return Path.Combine(
            Path.GetDirectoryName(documentPath)!,
            Path.GetFileNameWithoutExtension(documentPath) + "-images");
    }

    /// <summary>
    /// Returns the full path only when the parent is an existing directory that is neither a link
    /// nor a reparse point, and the destination itself is neither a directory nor a link.
    /// </summary>
    private static string ValidateDestination(string destination)
    {
        if (string.IsNullOrWhiteSpace(destination)) throw new ArgumentException("An export destination is required.", nameof(destination));
        var fullPath = Path.GetFullPath(destination);
        var parent = new DirectoryInfo(Path.GetDirectoryName(fullPath) ?? throw new IOException("The export destination has no parent directory."));
        if (!parent.Exists || parent.LinkTarget is not null || parent.Attributes.HasFlag(FileAttributes.ReparsePoint))
            throw new IOException("The export parent must be an existing regular directory.");
        if (Directory.Exists(fullPath)) throw new IOException("An export cannot replace a directory.");
        var destinationInfo = new FileInfo(fullPath);
        if (destinationInfo.LinkTarget is not null || destinationInfo.Exists && destinationInfo.Attributes.HasFlag(FileAttributes.ReparsePoint))
            throw new IOException("An export cannot replace a symbolic link.");
        return fullPath;
    }

    /// <summary>
    /// A missing folder passes. An existing folder may hold only plain files, and only files with
    /// managed names or a marker file; without a marker, the current document must also reference
    /// the folder.
    /// </summary>
    internal static void ValidateManagedImageDestination(string path, string document, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        var directory = new DirectoryInfo(path);
        if (File.Exists(path) || directory.LinkTarget is not null
            || directory.Exists && directory.Attributes.HasFlag(FileAttributes.ReparsePoint))
            throw new MarkdownExportImageConflictException();
        if (!directory.Exists) return;
        var validatePreviousImages = false;
        foreach (var entry in directory.EnumerateFileSystemInfos())
        {
            token.ThrowIfCancellationRequested();
            if (entry is not FileInfo
                || entry.LinkTarget is not null
                || entry.Attributes.HasFlag(FileAttributes.ReparsePoint))
                throw new MarkdownExportImageConflictException();
            // A marker file proves the folder came from an export, so the document check below is
            // skipped.
            if (entry.Name is MarkdownMarkerFile or LegacyMarkdownMarkerFile) validatePreviousImages = true;
            else if (!IsManagedImageName(entry.Name)) throw new MarkdownExportImageConflictException();
        }
        if (validatePreviousImages) return;
        var folder = Path.GetFileName(path);
        // For a folder named guide-images this matches "](guide-images/"; the encoded form covers
        // names like "my guide-images", written as "](my%20guide-images/".
        var escapedReference = "](" + folder + "/";
        var encodedReference = "](" + Uri.EscapeDataString(folder) + "/";
        if (File.Exists(document))
        {
            foreach (var line in File.ReadLines(document))
            {
                token.ThrowIfCancellationRequested();
                if (line.Contains(escapedReference, StringComparison.Ordinal)
                    || line.Contains(encodedReference, StringComparison.Ordinal))
                    return;
            }
        }
        // Reached when an unmarked folder exists and the document is missing or never links into
        // it.
        throw new MarkdownExportImageConflictException();
    }

    /// <summary>
    /// Accepts logo.png, or step- followed by one or more ASCII digits and .png; the length check
    /// rejects "step-.png" (9 characters), so "step-12.png" passes while "step-1a.png" fails.
    /// </summary>
    private static bool IsManagedImageName(string name)
        => name == "logo.png"
            || name.Length > 9
            && name.StartsWith("step-", StringComparison.Ordinal)
            && name.EndsWith(".png", StringComparison.Ordinal)
            && name[5..^4].All(char.IsAsciiDigit);

    /// <summary>
    /// Rejects missing or empty output and links, so a renderer that silently wrote nothing cannot
    /// replace a good destination.
    /// </summary>
    private static ProjectMediaVersion ValidateStagedFile(string path)
    {
        var info = new FileInfo(path);
        if (!info.Exists || info.Length == 0 || info.LinkTarget is not null
            || info.Attributes.HasFlag(FileAttributes.ReparsePoint))
            throw new IOException("The exporter did not produce a complete regular file.");
        return new ProjectMediaVersion(info.Length, info.LastWriteTimeUtc);
    }
}

/// <summary>Indicates that a Markdown companion image folder is not disposable export output.</summary>
public sealed class MarkdownExportImageConflictException : IOException
{
    /// <summary>
    /// Thrown for every rejected folder shape: a file or link at the path, non-file entries,
    /// unknown names, or an unmarked folder the document never links to.
    /// </summary>
    public MarkdownExportImageConflictException()
        : base("The Markdown companion image folder contains unrecognized files.") { }
}

/// <summary>Indicates that an export commit failed and automatic recovery did not complete.</summary>
public sealed class MarkdownExportRecoveryException : IOException
{
    /// <summary>WARNING: this directory can contain the last good Markdown document and companion images.</summary>
    public string BackupDirectory { get; }

    /// <summary>
    /// The inner AggregateException holds the commit failure first and the rollback failure second.
    /// </summary>
    public MarkdownExportRecoveryException(string backupDirectory, Exception commitFailure, Exception rollbackFailure)
        : base($"The Markdown export failed and could not be rolled back; the previous files are in {backupDirectory}.",
            new AggregateException(commitFailure, rollbackFailure)) => BackupDirectory = backupDirectory;
}
