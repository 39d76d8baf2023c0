/*
 * Records fingerprints of a tutorial output file and, for Markdown, of every entry in its adjacent
 * image directory, so that a later replacement of either can be detected. Capture checks the path
 * and extension and fingerprints whatever already exists at the destination. CaptureStaged
 * fingerprints staged files for the same destination. SetPublishedFile attaches the snapshot that
 * OpenVerifiedDocumentAsync later compares with the live files. A missing file or directory is
 * recorded as null, whereas a directory, link, reparse point or non-file entry where content is
 * expected raises TutorialExportDestinationChangedException.
 */
using ValteVik.Windows.Project;

namespace ValteVik.Windows.Export;

/// <summary>
/// A tutorial result target and, for Markdown, the exact adjacent image directory it will claim.
/// Capture before writing so a concurrent replacement cannot be emitted or deleted as if owned.
/// </summary>
public sealed class TutorialExportDestination
{
    /// <summary>
    /// Null when no file existed at the captured path; ReplaceDocument reports this.
    /// </summary>
    readonly ProjectFileFingerprint? _document;
    readonly string? _imageDirectory;
    readonly IReadOnlyDictionary<string, ProjectFileFingerprint>? _images;
    /// <summary>
    /// Written and read through Volatile so a snapshot set on one thread is seen by
    /// OpenVerifiedDocumentAsync running on the thread pool.
    /// </summary>
    TutorialExportDestination? _publishedFile;

    TutorialExportDestination(string path, ProjectExportFormat format, string document, string? images)
    {
        Path = path;
        Format = format;
        _document = ReadFile(document);
        if (format == ProjectExportFormat.Markdown)
        {
            // The image directory always comes from the final destination path, even when the
            // fingerprinted images were read from a staged directory.
            _imageDirectory = ExportPublisher.MarkdownImageDirectory(path);
            // With no staged directory given, the live directory next to the destination is
            // fingerprinted.
            _images = ReadImageDirectory(images ?? _imageDirectory);
        }
    }

    public string Path { get; }
    public ProjectExportFormat Format { get; }
    internal bool ReplaceDocument => _document is not null;
    internal bool ReplaceImages => _images is not null;

    public static TutorialExportDestination Capture(
        string path, ProjectExportFormat format, CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        // Normalizing to a full path means the extension check and the image directory both work
        // on the absolute location.
        var full = System.IO.Path.GetFullPath(path);
        if (!System.IO.Path.GetExtension(full).Equals(
                ProjectExportFormatExtensions.Extension(format), StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException("The destination extension must match the tutorial format.", nameof(path));
        if (format == ProjectExportFormat.Markdown)
            ExportPublisher.ValidateManagedImageDestination(
                ExportPublisher.MarkdownImageDirectory(full), full, token);
        return new(full, format, full, null);
    }

    internal TutorialExportDestination CaptureStaged(string document, string? images = null) =>
        new(Path, Format, document, images);

    internal void SetPublishedFile(TutorialExportDestination published) =>
        System.Threading.Volatile.Write(ref _publishedFile, published);

    public Task<FileStream> OpenVerifiedDocumentAsync(CancellationToken token = default) => Task.Run(
        async () =>
        {
            // Only a published fingerprint whose version matches the current file verifies.
            var published = System.Threading.Volatile.Read(ref _publishedFile);
            var expected = published?._document;
            // No published snapshot, a snapshot without a document, or a version mismatch all
            // count as a replaced result before any file is opened.
            if (expected is null || ProjectMediaVersion.Read(Path) != expected.Version)
                throw new TutorialExportResultChangedException();

            FileStream? document = null;
            try
            {
                document = await expected.OpenVerifiedAsync(Path, token).ConfigureAwait(false);
                // A version match alone does not prove the Markdown media;
                // verify every image after the handle pins the bytes.
                published!.RequireImagesCurrent(token);
                return document;
            }
            catch (Exception exception)
            {
                // On any failure the opened handle is disposed. Content or destination changes and
                // missing files become the single result-changed exception, and other errors are
                // rethrown unchanged.
                document?.Dispose();
                if (exception is TutorialExportDestinationChangedException or
                                 ProjectFileContentChangedException or
                                 FileNotFoundException or DirectoryNotFoundException)
                    throw new TutorialExportResultChangedException();
                throw;
            }
        }, token);

    internal void RequireCurrent()
    {
        var version = ProjectMediaVersion.Read(Path);
        // Both the version and the full fingerprint must match. When nothing existed at capture,
        // the check passes only if the path still has no version and no file.
        if (version != _document?.Version || ReadFile(Path) != _document)
            throw new TutorialExportDestinationChangedException();
        RequireImagesCurrent();
    }

    void RequireImagesCurrent(CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        // Non-Markdown destinations have no image directory to check.
        if (_imageDirectory is null) return;
        var current = ReadImageDirectory(_imageDirectory, token);
        // A directory that was absent at capture and is still absent counts as current.
        if (_images is null && current is null) return;

        // Equal counts plus a matching fingerprint for every captured name rule out extra names.
        // For example, captured {a.png, b.png} against current {a.png, c.png} has equal counts,
        // but the lookup of b.png fails, so this throws.
        if (_images is null || current is null || _images.Count != current.Count ||
            _images.Any(image => !current.TryGetValue(image.Key, out var fingerprint) ||
                                  fingerprint != image.Value))
            throw new TutorialExportDestinationChangedException();
    }

    static IReadOnlyDictionary<string, ProjectFileFingerprint>? ReadImageDirectory(
        string path, CancellationToken token = default)
    {
        var directory = new DirectoryInfo(path);
        // A link, a file sitting at the directory path, or a reparse-point directory is treated as
        // a changed destination instead of being followed.
        if (directory.LinkTarget is not null || File.Exists(path) ||
            directory.Exists && directory.Attributes.HasFlag(FileAttributes.ReparsePoint))
            throw new TutorialExportDestinationChangedException();
        if (!directory.Exists) return null;
        var entries = new Dictionary<string, ProjectFileFingerprint>(StringComparer.Ordinal);
        foreach (var entry in directory.EnumerateFileSystemInfos())
        {
            token.ThrowIfCancellationRequested();
            // Subdirectories and entries that vanish or cannot be fingerprinted throw. Names
            // compare ordinally, so names that differ only in case count as different entries.
            if (entry is not FileInfo || ReadFile(entry.FullName) is not { } fingerprint)
                throw new TutorialExportDestinationChangedException();
            entries.Add(entry.Name, fingerprint);
        }

        token.ThrowIfCancellationRequested();
        return entries;
    }

    static ProjectFileFingerprint? ReadFile(string path)
    {
        ProjectMediaVersion version;
        // Without a readable version, anything present at the path (directory, link or file) is
        // treated as a changed destination. Only a truly absent path yields null.
        if (ProjectMediaVersion.Read(path) is { } current) version = current;
        else if (Directory.Exists(path) || new FileInfo(path).LinkTarget is not null ||
                 File.Exists(path))
            throw new TutorialExportDestinationChangedException();
        else return null;
        // A content change detected while fingerprinting is reported as a destination change.
        try { return ProjectFileFingerprint.Capture(path, version); }
        catch (ProjectFileContentChangedException)
        {
            throw new TutorialExportDestinationChangedException();
        }
    }
}

/// <summary>Thrown when a claimed tutorial result no longer matches its capture.</summary>
public sealed class TutorialExportDestinationChangedException() :
    IOException("The selected tutorial destination changed.");

/// <summary>Thrown when a published tutorial result cannot be verified by a later caller.</summary>
public sealed class TutorialExportResultChangedException() :
    IOException("The exported tutorial was replaced or removed.");
