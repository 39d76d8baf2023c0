/*
 * Pins one exported recording by its media version and SHA-256 digest, and hands out streams only
 * while both still match. CaptureAsync hashes a staging file but records the final path, so every
 * later open at that path must find the same bytes. The version is checked before and after
 * opening and again after hashing, so a change during any step raises
 * RecordingExportResultChangedException.
 */
using System.IO;
using System.Security.Cryptography;
using ValteVik.Windows.Project;

namespace ValteVik.Windows.Export;

public sealed class RecordingExportedFile : IFileShareAttachment
{
    private readonly ProjectMediaVersion _version;
    private readonly byte[] _digest;

    private RecordingExportedFile(string path, ProjectMediaVersion version, byte[] digest)
    {
        Path = path;
        _version = version;
        _digest = digest;
    }

    public string Path { get; }
    public string FileName => System.IO.Path.GetFileName(Path);

    internal ProjectMediaVersion Version => _version;

    internal static async Task<RecordingExportedFile> CaptureAsync(
        string path,
        string staging,
        ProjectMediaVersion version,
        CancellationToken token)
    {
        // OpenRead checks the version and the length before the hash starts.
        await using FileStream input = OpenRead(staging, version);
        byte[] digest = await SHA256.HashDataAsync(input, token).ConfigureAwait(false);
        // Rechecked after hashing, so a write during the hash is noticed.
        RequireVersion(staging, version);
        return new RecordingExportedFile(path, version, digest);
    }

    public void RequireCurrentAccess() => RequireVersion(Path, _version);

    /// <summary>
    /// Takes no cancellation token; the version is checked again after the copy finishes.
    /// </summary>
    public async Task WriteToAsync(Stream destination)
    {
        await using FileStream input = await OpenVerifiedAsync(CancellationToken.None).ConfigureAwait(false);
        await input.CopyToAsync(destination).ConfigureAwait(false);
        RequireCurrentAccess();
    }

    public Task<FileStream> OpenVerifiedAsync(CancellationToken token) =>
        OpenVerifiedAsync(Path, _version, token);

    private async Task<FileStream> OpenVerifiedAsync(
        string path,
        ProjectMediaVersion version,
        CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        // The returned stream is owned by the caller and is disposed here only on failure.
        FileStream input = OpenRead(path, version);
        try
        {
            byte[] digest = await SHA256.HashDataAsync(input, token).ConfigureAwait(false);
            RequireVersion(path, version);
            if (!digest.AsSpan().SequenceEqual(_digest)) throw new RecordingExportResultChangedException();
            // Rewound so the caller reads the verified bytes from the start.
            input.Position = 0;
            return input;
        }
        catch
        {
            await input.DisposeAsync().ConfigureAwait(false);
            throw;
        }
    }

    /// <summary>
    /// Opens a copy of this file at another path; it must hold the same length and digest.
    /// </summary>
    internal async Task<FileStream> OpenVerifiedCopyAsync(string path, CancellationToken token)
    {
        // The copy has its own file metadata, so only its length and digest are compared, not its
        // version.
        token.ThrowIfCancellationRequested();
        FileStream input = new(path, FileMode.Open, FileAccess.Read, FileShare.Read, 65_536,
            FileOptions.Asynchronous | FileOptions.SequentialScan);
        try
        {
            if (input.Length != _version.Length
                || !(await SHA256.HashDataAsync(input, token).ConfigureAwait(false)).AsSpan().SequenceEqual(_digest))
                throw new RecordingExportResultChangedException();
            input.Position = 0;
            return input;
        }
        catch
        {
            await input.DisposeAsync().ConfigureAwait(false);
            throw;
        }
    }

    private static FileStream OpenRead(string path, ProjectMediaVersion version)
    {
        // The version is checked before opening and again after, so a swap between the check and
        // the open is caught.
        RequireVersion(path, version);
        FileStream input = new(
            path,
            FileMode.Open,
            FileAccess.Read,
            FileShare.Read,
            65_536,
            FileOptions.Asynchronous | FileOptions.SequentialScan);
        try
        {
            RequireVersion(path, version);
            // The open handle's length must equal the recorded length.
            if (input.Length != version.Length) throw new RecordingExportResultChangedException();
            return input;
        }
        catch
        {
            input.Dispose();
            throw;
        }
    }

    private static void RequireVersion(string path, ProjectMediaVersion version)
    {
        // A missing file reads as a different version and throws.
        if (ProjectMediaVersion.Read(path) != version) throw new RecordingExportResultChangedException();
    }
}

public sealed class RecordingExportResultChangedException : IOException
{
    public RecordingExportResultChangedException()
        : base("The exported recording was replaced or removed.")
    {
    }
}
