/*
 * Builds a Notion tutorial publication from an ExportProject. PrepareAsync turns each document
 * block into text blocks, renders screenshot steps to PNG files in a private temp directory, and
 * records each file's version and SHA-256 as a fingerprint behind a NotionTutorialImage. Callers
 * then read Title and Blocks and stream images with WriteAsync, and each access re-runs the
 * project's entitlement check, plus the source or transfer validator for publication and transfer.
 * Dispose marks the artifact ended and deletes the directory. Because deletion errors are
 * swallowed, an image transfer's finally calls DeleteIfDisposed again once its file is closed.
 */
using System.Buffers;
using System.Security.Cryptography;
using ValteVik.Contracts;
using ValteVik.Windows.Project;

namespace ValteVik.Windows.Export;

public sealed class NotionTutorialBlock
{
    internal NotionTutorialBlock(NotionTutorialBlockKind kind, string text, NotionTutorialImage? image = null)
    {
        Kind = kind;
        Text = text;
        Image = image;
    }

    public NotionTutorialBlockKind Kind { get; }
    public string Text { get; }
    public NotionTutorialImage? Image { get; }
}

public sealed class NotionTutorialImage
{
    /// <summary>
    /// Images are copied in chunks of at most 64 KiB.
    /// </summary>
    private const int TransferChunkBytes = 64 * 1024;
    private readonly string _path;
    private readonly ProjectFileFingerprint _file;
    private readonly NotionTutorialArtifact _artifact;

    internal NotionTutorialImage(NotionTutorialArtifact artifact, string path, ProjectFileFingerprint file)
    {
        _artifact = artifact;
        _path = path;
        _file = file;
        // The checked cast throws on files larger than int.MaxValue; PrepareAsync already caps
        // images at 20 MiB.
        Length = checked((int)file.Version.Length);
    }

    public string FileName => Path.GetFileName(_path);
    public int Length { get; }

    public async Task WriteAsync(
        Stream destination,
        CancellationToken cancellationToken = default,
        Action? authorizeTransfer = null)
    {
        ArgumentNullException.ThrowIfNull(destination);
        // Either the artifact's lifetime or the caller's token cancels the transfer.
        using var transfer = CancellationTokenSource.CreateLinkedTokenSource(_artifact.Lifetime, cancellationToken);
        var token = transfer.Token;
        token.ThrowIfCancellationRequested();
        _artifact.RequireCurrentPublication();
        authorizeTransfer?.Invoke();
        try
        {
            await using var source = await _file.OpenVerifiedAsync(_path, token).ConfigureAwait(false);
            // Buffer never exceeds the image: 150000 bytes copy as 65536, 65536, 18928, and a
            // zero-length image writes nothing.
            var buffer = new byte[Math.Min(TransferChunkBytes, Length)];
            var remaining = Length;
            while (remaining > 0)
            {
                var chunk = buffer.AsMemory(0, Math.Min(buffer.Length, remaining));
                // ReadExactlyAsync throws if the file ends before Length bytes.
                await source.ReadExactlyAsync(chunk, token).ConfigureAwait(false);
                token.ThrowIfCancellationRequested();
                // Checked after each read and before each write, so revoked access or changed
                // transfer sources stop the stream before more bytes reach the destination.
                _artifact.RequireCurrentTransfer();
                authorizeTransfer?.Invoke();
                await destination.WriteAsync(chunk, token).ConfigureAwait(false);
                remaining -= chunk.Length;
            }
            // Final checks after the last chunk, so a normal return means the whole image was
            // written while the publication was still current.
            token.ThrowIfCancellationRequested();
            _artifact.RequireCurrentPublication();
            authorizeTransfer?.Invoke();
        }
        finally
        {
            // The source stream is already closed here, so a Dispose that ran during the transfer
            // can now remove the files.
            _artifact.DeleteIfDisposed();
        }
    }
}

/// <summary>Disk-backed current Notion publication state.</summary>
public sealed class NotionTutorialArtifact : IDisposable
{
    private readonly string _directory;
    private readonly Action _requireEntitlement;
    private readonly Action _validateSource;
    private readonly Action _validateTransfer;
    private readonly string _title;
    private readonly IReadOnlyList<NotionTutorialBlock> _readOnlyBlocks;
    private readonly List<NotionTutorialBlock> _blocks = [];
    /// <summary>
    /// 0 while usable, 1 once disposed; written with Interlocked and read with Volatile.
    /// </summary>
    private int _disposed;

    private NotionTutorialArtifact(
        string title,
        Action requireEntitlement,
        Action validateSource,
        Action validateTransfer,
        CancellationToken lifetime)
    {
        // Unique per artifact; every image file lives here and is removed with it.
        _directory = Directory.CreateTempSubdirectory("ValteVik-Notion-").FullName;
        _requireEntitlement = requireEntitlement;
        _validateSource = validateSource;
        _validateTransfer = validateTransfer;
        Lifetime = lifetime;
        _title = title;
        // Read-only view of the live list; PrepareAsync appends to it and returns the artifact
        // only when the list is complete.
        _readOnlyBlocks = _blocks.AsReadOnly();
    }

    public string Title
    {
        get
        {
            RequireCurrentAccess();
            return _title;
        }
    }

    public IReadOnlyList<NotionTutorialBlock> Blocks
    {
        get
        {
            RequireCurrentAccess();
            return _readOnlyBlocks;
        }
    }

    internal CancellationToken Lifetime { get; }

    /// <summary>
    /// Order: disposed, lifetime cancelled, then the project's entitlement check, which may throw.
    /// </summary>
    public void RequireCurrentAccess()
    {
        ObjectDisposedException.ThrowIf(Volatile.Read(ref _disposed) != 0, this);
        Lifetime.ThrowIfCancellationRequested();
        _requireEntitlement();
    }

    public void RequireCurrentPublication()
    {
        RequireCurrentAccess();
        _validateSource();
    }

    public void RequireCurrentTransfer()
    {
        RequireCurrentAccess();
        _validateTransfer();
    }

    /// <summary>
    /// The caller's token serves as the lifetime, so cancelling it both stops preparation and ends
    /// later access.
    /// </summary>
    public static Task<NotionTutorialArtifact> PrepareAsync(ExportProject project, CancellationToken cancellationToken = default) =>
        PrepareAsync(project, cancellationToken, CancellationToken.None);

    public static async Task<NotionTutorialArtifact> PrepareAsync(
        ExportProject project,
        CancellationToken lifetime,
        CancellationToken preparationToken)
    {
        // The artifact stores only the lifetime token, so cancelling preparationToken after return
        // does not end access.
        using var preparation = CancellationTokenSource.CreateLinkedTokenSource(lifetime, preparationToken);
        var token = preparation.Token;
        token.ThrowIfCancellationRequested();
        project.AuthorizePublication();
        var document = ExportDocument.ForNotion(project);
        var artifact = new NotionTutorialArtifact(
            document.Manifest.Name,
            project.RequireCurrentEntitlement,
            project.RequireOutputCurrent,
            project.RequireTransferSourcesCurrent,
            lifetime);
        try
        {
            artifact.AddText(NotionTutorialBlockKind.Heading, document.Options.BrandName);
            foreach (var block in document.Blocks)
            {
                token.ThrowIfCancellationRequested();
                artifact.RequireCurrentAccess();
                var kind = block.Step.Kind switch
                {
                    ActionKind.Fail => NotionTutorialBlockKind.Callout,
                    ActionKind.Done => NotionTutorialBlockKind.Heading,
                    ActionKind.Section => NotionTutorialBlockKind.Heading,
                    ActionKind.Note => NotionTutorialBlockKind.Note,
                    _ => NotionTutorialBlockKind.NumberedStep,
                };
                artifact.AddText(kind, block.Step.Title);
                artifact.AddText(
                    block.Step.Kind == ActionKind.Fail
                    ? NotionTutorialBlockKind.Error
                    : NotionTutorialBlockKind.Paragraph,
                    block.Step.Caption);
                if (block.Step.ScreenshotFile is not null)
                {
                    // A missing render is an error rather than a skipped image.
                    var png = await document.RenderScreenshotPngAsync(block, token).ConfigureAwait(false)
                        ?? throw new InvalidDataException($"The screenshot for step {block.Step.Id} is unavailable.");
                    artifact.RequireCurrentAccess();
                    // Checked before writing, so an oversized image never reaches disk.
                    if (png.Length > 20 * 1024 * 1024)
                        throw new InvalidDataException("A tutorial screenshot exceeds the Notion image upload limit.");
                    // CreateNew throws if two steps produce the same file name instead of
                    // overwriting.
                    var path = Path.Combine(artifact._directory, $"{block.Step.Id:D}.png");
                    await using (var stream = new FileStream(
                        path,
                        FileMode.CreateNew,
                        FileAccess.Write,
                        FileShare.None,
                        bufferSize: 64 * 1024,
                        FileOptions.Asynchronous))
                        await stream.WriteAsync(png, token).ConfigureAwait(false);
                    // The version is read back from disk, and a length different from the rendered
                    // bytes throws.
                    if (ProjectMediaVersion.Read(path) is not { } version || version.Length != png.Length)
                        throw new ProjectFileContentChangedException();
                    // Hash of the in-memory bytes, paired with the on-disk version to form the
                    // fingerprint.
                    var fingerprint = new ProjectFileFingerprint(version, Convert.ToHexString(SHA256.HashData(png)));
                    artifact._blocks.Add(new NotionTutorialBlock(
                        NotionTutorialBlockKind.Image,
                        string.Empty,
                        new NotionTutorialImage(artifact, path, fingerprint)));
                }
            }
            artifact.AddText(NotionTutorialBlockKind.Callout, document.Options.FooterNote);
            token.ThrowIfCancellationRequested();
            // Last publication check, so a returned artifact was current when preparation
            // finished.
            artifact.RequireCurrentPublication();
            return artifact;
        }
        catch
        {
            // Any failure, cancellation included, deletes the directory and its partial images.
            artifact.Dispose();
            throw;
        }
    }

    private void AddText(NotionTutorialBlockKind kind, string text)
    {
        // Empty text is dropped except for NumberedStep, which keeps a block even with an empty
        // title.
        if (text.Length > 0 || kind == NotionTutorialBlockKind.NumberedStep)
            _blocks.Add(new NotionTutorialBlock(kind, text));
    }

    /// <summary>Ends access and removes the tutorial media.</summary>
    public void Dispose()
    {
        // Only the first Dispose proceeds; later calls return at once.
        if (Interlocked.Exchange(ref _disposed, 1) != 0)
            return;
        DeleteIfDisposed();
    }

    internal void DeleteIfDisposed()
    {
        // Does nothing while the artifact is live, so WriteAsync's finally never deletes files
        // still in use.
        if (Volatile.Read(ref _disposed) == 0) return;
        // Deletion failures are ignored; files stay until a later call succeeds.
        try { Directory.Delete(_directory, recursive: true); }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }
}
