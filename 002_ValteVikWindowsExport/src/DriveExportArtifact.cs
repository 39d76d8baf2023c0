using System.Security.Cryptography;
using ValteVik.Windows.Project;

namespace ValteVik.Windows.Export;

/// <summary>
/// One rendered file in a private temporary folder, with its length and hashes, for upload or
/// sharing. Every access re-checks the plan, the sources and that the file is unchanged; disposing
/// deletes the folder.
/// </summary>
public sealed class DriveExportArtifact : IDisposable
{
    private const int ChunkBytes = 64 * 1024;
    private readonly string _path;
    private readonly ProjectMediaVersion _version;
    private readonly Action _authorize;
    private readonly CancellationToken _lifetime;
    private readonly Action? _validateSource;
    private readonly Action? _validateTransfer;
    private int _disposed;

    private DriveExportArtifact(string path, ProjectMediaVersion version, string contentType, string sha256, string md5,
        Action authorize, CancellationToken lifetime, Action? validateSource, Action? validateTransfer)
    {
        (_path, _version, ContentType, Sha256, Md5) = (path, version, contentType, sha256, md5);
        (_authorize, _lifetime, _validateSource, _validateTransfer) = (authorize, lifetime, validateSource, validateTransfer);
    }

    public string FileName => Path.GetFileName(_path);
    public string ContentType { get; }
    public string Sha256 { get; }
    public string Md5 { get; }
    public long Length => _version.Length;

    public static async Task<DriveExportArtifact> PrepareRenderedAsync(
        string title, string extension, string contentType, string tempPrefix,
        Func<string, CancellationToken, Task> render, Action authorize,
        CancellationToken lifetime, CancellationToken preparation,
        Action? onRendered = null, Action? validateSource = null, Action? validateTransfer = null)
    {
        // Either token cancels preparation. Only the lifetime token is kept for later checks.
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(lifetime, preparation);
        var token = linked.Token;
        authorize();
        // Each artifact gets its own folder, which Dispose deletes as a whole.
        var directory = Path.Combine(Path.GetTempPath(), tempPrefix + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(directory);
        try
        {
            // A blank title becomes "ValteVik". Invalid characters become '_', and the name is cut
            // to 120 characters before the extension.
            var name = string.Concat((string.IsNullOrWhiteSpace(title) ? "ValteVik" : title.Trim())
                .Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
            var path = Path.Combine(directory, name[..Math.Min(name.Length, 120)] + extension);
            await render(path, token).ConfigureAwait(false);
            token.ThrowIfCancellationRequested();
            onRendered?.Invoke();
            // The version is captured before hashing. Every later check compares against it, so
            // the hashes describe that exact file.
            var version = ProjectMediaVersion.Read(path) ?? throw new IOException("The export did not produce a file.");
            using var sha = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
            using var md5 = IncrementalHash.CreateHash(HashAlgorithmName.MD5);
            await using (var input = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, ChunkBytes, true))
            {
                var buffer = new byte[ChunkBytes];
                // A single read pass feeds both hashes.
                for (int read; (read = await input.ReadAsync(buffer, token).ConfigureAwait(false)) > 0;)
                {
                    sha.AppendData(buffer, 0, read);
                    md5.AppendData(buffer, 0, read);
                }
            }
            var artifact = new DriveExportArtifact(path, version, contentType,
                Convert.ToHexStringLower(sha.GetHashAndReset()), Convert.ToHexStringLower(md5.GetHashAndReset()),
                authorize, lifetime, validateSource, validateTransfer);
            // A plan or source change during rendering fails preparation instead of producing an
            // artifact.
            artifact.RequireCurrentAccess();
            return artifact;
        }
        catch
        {
            // Any failure, cancellation included, removes the folder before the exception is
            // rethrown.
            TryDelete(directory);
            throw;
        }
    }

    /// <summary>Checks the plan, the project's sources (contents) and the rendered file.</summary>
    public void RequireCurrentAccess()
    {
        RequireTransferAccess();
        _validateSource?.Invoke();
    }

    /// <summary>The lighter check used during a transfer: plan, source versions and the rendered file.</summary>
    public void RequireTransferAccess()
    {
        ObjectDisposedException.ThrowIf(Volatile.Read(ref _disposed) != 0, this);
        _lifetime.ThrowIfCancellationRequested();
        _authorize();
        (_validateTransfer ?? _validateSource)?.Invoke();
        if (ProjectMediaVersion.Read(_path) != _version) throw new IOException("The prepared export file changed.");
    }

    public Task WriteAsync(Stream destination, CancellationToken token) =>
        WriteAsync(destination, 0, static () => { }, static _ => { }, token);

    /// <summary>Copies the file from offset; bytesWritten receives the absolute position after each chunk.</summary>
    public async Task WriteAsync(Stream destination, long offset, Action authorize, Action<long> bytesWritten, CancellationToken token)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(offset);
        // An offset equal to Length is allowed. It writes nothing but still runs both full checks.
        ArgumentOutOfRangeException.ThrowIfGreaterThan(offset, Length);
        RequireCurrentAccess();
        await using var input = new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.Read, ChunkBytes, true);
        // The length is checked on the opened handle, because the file could change after the
        // version check.
        if (input.Length != Length) throw new IOException("The prepared export file changed.");
        input.Position = offset;
        var buffer = new byte[ChunkBytes];
        for (int read; (read = await input.ReadAsync(buffer, token).ConfigureAwait(false)) > 0;)
        {
            // Every chunk runs the caller's authorization and the lighter check. The full check
            // runs only before and after the copy.
            authorize();
            RequireTransferAccess();
            await destination.WriteAsync(buffer.AsMemory(0, read), token).ConfigureAwait(false);
            // The position is absolute, so a copy resumed from an offset reports totals that
            // include the skipped bytes.
            bytesWritten(input.Position);
        }
        RequireCurrentAccess();
    }

    public void Dispose()
    {
        // Only the first Dispose deletes the folder, which is the file's parent.
        if (Interlocked.Exchange(ref _disposed, 1) == 0) TryDelete(Path.GetDirectoryName(_path)!);
    }

    private static void TryDelete(string directory)
    {
        // Deletion errors are swallowed so that cleanup never replaces an exception that is
        // already in flight.
        try { if (Directory.Exists(directory)) Directory.Delete(directory, true); }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException) { }
    }
}
