/*
 * Pairs a file's version with its SHA-256 hex digest and uses that pair to detect files that
 * changed between capture and later use. Reads go through OpenRead, which checks the on-disk
 * version before opening. After hashing, ReadFingerprint rechecks length and version, so a change
 * made during the read is caught too. CopyAsync and StageCopyAsync hash while copying, and
 * OpenVerifiedAsync and OpenVerifiedForReplacement hand back a stream only when its content
 * matches this fingerprint. A mismatch, an early end of file or a missing file surfaces as
 * ProjectFileContentChangedException.
 */
using System.Security.Cryptography;

namespace ValteVik.Windows.Project;

public sealed record ProjectFileFingerprint(ProjectMediaVersion Version, string Sha256)
{
    public static ProjectFileFingerprint Capture(string path, ProjectMediaVersion version)
    {
        using var input = OpenRead(
            path,
            version,
            FileOptions.SequentialScan);
        // SHA256.HashData reads the stream to its end, and ReadFingerprint then checks the final
        // length and version.
        return ReadFingerprint(input, version, SHA256.HashData(input));
    }

    public static async Task<ProjectFileFingerprint> CaptureAsync(
        string path,
        ProjectMediaVersion version,
        CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        await using var input = OpenRead(
            path,
            version,
            FileOptions.SequentialScan | FileOptions.Asynchronous);
        return await CaptureAsync(input, version, token).ConfigureAwait(false);
    }

    internal async Task<FileStream> StageCopyAsync(
        string path,
        string destination,
        CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        // On success the input stays open and is returned, so the caller owns it. While it is held
        // with FileShare.Read, opening the source for writing through another handle fails.
        var input = OpenRead(
            path,
            Version,
            FileOptions.SequentialScan | FileOptions.Asynchronous);
        var succeeded = false;
        try
        {
            var buffer = new byte[81920];
            // CreateNew fails if the destination already exists, so a staged copy never overwrites
            // an existing file.
            await using var output = new FileStream(
                destination,
                FileMode.CreateNew,
                FileAccess.Write,
                FileShare.None,
                buffer.Length,
                FileOptions.Asynchronous);
            var stagedFingerprint = await CopyAsync(input, Version, output, buffer, token)
                .ConfigureAwait(false);
            // Records compare by value, so this checks both the version and the digest.
            if (stagedFingerprint != this) throw new ProjectFileContentChangedException();
            await output.FlushAsync(token).ConfigureAwait(false);
            // The flush to disk follows the async flush so the staged bytes leave the OS cache
            // before the source stream is handed back.
            output.Flush(flushToDisk: true);
            succeeded = true;
            return input;
        }
        finally
        {
            if (!succeeded) await input.DisposeAsync().ConfigureAwait(false);
        }
    }

    internal static async Task<ProjectFileFingerprint> CaptureAsync(
        FileStream input,
        ProjectMediaVersion version,
        CancellationToken token)
    {
        var digest = await SHA256.HashDataAsync(input, token).ConfigureAwait(false);
        return ReadFingerprint(input, version, digest);
    }

    internal static async Task<ProjectFileFingerprint> CopyAsync(
        string path,
        ProjectMediaVersion version,
        Stream output,
        Memory<byte> buffer,
        CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        await using var input = OpenRead(
            path,
            version,
            FileOptions.SequentialScan | FileOptions.Asynchronous);
        return await CopyAsync(input, version, output, buffer, token).ConfigureAwait(false);
    }

    private static async Task<ProjectFileFingerprint> CopyAsync(
        FileStream input,
        ProjectMediaVersion version,
        Stream output,
        Memory<byte> buffer,
        CancellationToken token)
    {
        using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        try
        {
            if (input.Length != version.Length) throw new ProjectFileContentChangedException();
            var remaining = version.Length;
            while (remaining > 0)
            {
                // Each chunk is at most the buffer size: 200,000 bytes with an 81,920-byte buffer
                // read as 81,920, 81,920, then 36,160.
                var length = (int)Math.Min(buffer.Length, remaining);
                var chunk = buffer.Slice(0, length);
                await input.ReadExactlyAsync(chunk, token).ConfigureAwait(false);
                hash.AppendData(chunk.Span);
                await output.WriteAsync(chunk, token).ConfigureAwait(false);
                remaining -= length;
            }
            // A nonzero read past the expected length means the file grew during the copy.
            if (await input.ReadAsync(buffer.Slice(0, 1), token).ConfigureAwait(false) != 0)
                throw new ProjectFileContentChangedException();
            return ReadFingerprint(
                input,
                version,
                hash.GetHashAndReset());
        }
        catch (EndOfStreamException)
        {
            // ReadExactlyAsync throws EndOfStreamException when the file shrinks mid-copy, and
            // that is reported as a content change.
            throw new ProjectFileContentChangedException();
        }
    }

    public async Task<FileStream> OpenVerifiedAsync(
        string path,
        CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        var input = OpenRead(
            path,
            Version,
            FileOptions.SequentialScan | FileOptions.Asynchronous);
        return await VerifyOpenFileAsync(input, token).ConfigureAwait(false);
    }

    internal async Task<FileStream> VerifyOpenFileAsync(
        FileStream input,
        CancellationToken token)
    {
        var succeeded = false;
        try
        {
            if (await CaptureAsync(input, Version, token).ConfigureAwait(false) != this)
                throw new ProjectFileContentChangedException();
            // Hashing leaves the stream at its end, so it is rewound before being returned for
            // reading.
            input.Position = 0;
            succeeded = true;
            return input;
        }
        finally
        {
            if (!succeeded) await input.DisposeAsync().ConfigureAwait(false);
        }
    }

    internal FileStream OpenVerifiedForReplacement(string path, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        // FileShare.Delete lets another handle delete or rename the file while this one stays
        // open. Writes stay blocked.
        var input = OpenRead(
            path,
            Version,
            FileOptions.SequentialScan,
            FileShare.Read | FileShare.Delete);
        try
        {
            using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
            var buffer = new byte[64 * 1024];
            int read;
            while ((read = input.Read(buffer)) > 0)
            {
                token.ThrowIfCancellationRequested();
                hash.AppendData(buffer.AsSpan(0, read));
            }
            return ReadFingerprint(input, Version, hash.GetHashAndReset()) == this
                ? input
                : throw new ProjectFileContentChangedException();
        }
        catch
        {
            // On any failure, cancellation included, the handle is closed before rethrowing. On
            // success the caller owns it.
            input.Dispose();
            throw;
        }
    }

    internal static FileStream OpenRead(
        string path,
        ProjectMediaVersion version,
        FileOptions options,
        FileShare share = FileShare.Read,
        int bufferSize = 64 * 1024)
    {
        // The version is checked before opening. Missing files map to the same exception as a
        // version mismatch.
        if (ProjectMediaVersion.Read(path) != version)
            throw new ProjectFileContentChangedException();
        try { return new FileStream(path, FileMode.Open, FileAccess.Read, share, bufferSize, options); }
        catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException)
        { throw new ProjectFileContentChangedException(); }
    }

    /// <summary>
    /// After hashing, the stream length is rechecked and the version is re-read through the
    /// stream's file name, so a change made during the read invalidates the digest.
    /// </summary>
    private static ProjectFileFingerprint ReadFingerprint(
        FileStream input,
        ProjectMediaVersion version,
        byte[] digest) =>
        input.Length == version.Length &&
        ProjectMediaVersion.Read(input.Name) == version
            ? new(version, Convert.ToHexString(digest))
            : throw new ProjectFileContentChangedException();
}
