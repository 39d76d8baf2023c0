/*
 * Rebuilds an MP4-style recording with an extra track by copying its top-level boxes into a
 * staging file. The constructor indexes those boxes once and requires exactly one moov with an
 * mvhd, plus at least one mdat. WriteAsync then walks the boxes in file order. It rewrites moov
 * and any moof, mfra or sidx by the shift that the larger movie box causes, and copies every other
 * box byte for byte. It inserts the caller's media before a trailing mfra, or else at the end.
 * MediaPosition reports where that media starts in the output. PublishAsync runs a writer callback
 * and swaps the checked staging file over the original.
 */
using System.Buffers;
using System.Runtime.ExceptionServices;

namespace ValteVik.Windows.Project;

internal sealed class IsoTrackAppender
{
    readonly FileStream _source;
    readonly IsoMediaBox[] _boxes;
    readonly IsoMediaBox _movie;
    readonly IsoMediaBox _header;
    /// <summary>
    /// Holds the trailing mfra box when the file ends with one, otherwise default; appended media
    /// is written in front of it.
    /// </summary>
    readonly IsoMediaBox _footer;

    internal IsoTrackAppender(FileStream source, CancellationToken cancellationToken)
    {
        _source = source;
        Reader = new(source, cancellationToken);
        _boxes = Reader.Children(0, source.Length).ToArray();
        var movies = _boxes.Where(static box => box.Type == "moov").ToArray();
        if (movies.Length != 1 || !_boxes.Any(static box => box.Type == "mdat"))
            throw new InvalidDataException("The recording movie index is missing or ambiguous.");
        _movie = movies[0];
        // Caps the movie box at 32 MiB before its contents are read and rebuilt.
        if (_movie.Length > 32 * 1024 * 1024)
            throw new InvalidDataException("The recording movie index is too large.");
        _header = Reader.Require(_movie, "mvhd");
        MovieScale = Reader.TimeScale(_header);
        Tracks = Reader.Children(_movie.Payload, _movie.End)
            .Where(static box => box.Type == "trak")
            .ToArray();
        TrackID = AllocateTrackId();
        _footer = _boxes[^1].Type == "mfra" ? _boxes[^1] : default;
    }

    internal IsoMediaReader Reader { get; }
    internal IsoMediaBox[] Tracks { get; }
    internal uint TrackID { get; }
    internal uint MovieScale { get; }

    /// <summary>
    /// Every box, moov included, lies before the old end of file or the mfra start, so the movie
    /// box growth moves that spot forward; checked throws OverflowException on overflow.
    /// </summary>
    internal long MediaPosition(int trackLength)
        => checked((_footer == default ? _source.Length : _footer.Start)
            + MovieIndexShift(trackLength));

    /// <summary>
    /// Gives the track bytes plus an 8-byte header in place of the current header: a 500-byte track
    /// and a 16-byte large-size header give 492, and an 8-byte header gives 500.
    /// </summary>
    long MovieIndexShift(int trackLength)
        => trackLength + 8 - (_movie.Payload - _movie.Start);

    internal async Task WriteAsync(
        string staging,
        byte[] track,
        Func<FileStream, CancellationToken, Task> appendMedia,
        CancellationToken cancellationToken,
        uint trackCount = 1)
    {
        var shift = MovieIndexShift(track.Length);
        // CreateNew makes this fail if the staging path already exists rather than overwriting it.
        await using var output = new FileStream(staging,
            FileMode.CreateNew, FileAccess.Write, FileShare.None,
            bufferSize: 65536, FileOptions.Asynchronous | FileOptions.SequentialScan);
        // One rented buffer of at least 1 MiB serves every range copy and is returned in finally.
        var buffer = ArrayPool<byte>.Shared.Rent(1024 * 1024);
        try
        {
            foreach (var box in _boxes)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Media goes just before the trailing mfra, so the footer stays the last box.
                if (box == _footer) await appendMedia(output, cancellationToken).ConfigureAwait(false);
                if (box == _movie)
                {
                    // The rebuilt movie gets TrackID + trackCount as its next track ID, and
                    // checked throws if that overflows uint.
                    var refreshed = IsoMediaRelocation.RewriteMovie(
                        Reader, _movie, _header, checked(TrackID + trackCount), track, shift);
                    await output.WriteAsync(refreshed, cancellationToken).ConfigureAwait(false);
                }
                else if (box.Type is "moof" or "mfra" or "sidx")
                {
                    var relocated = IsoMediaRelocation.RewriteFragmentIndex(
                        Reader, box, _movie, shift);
                    await output.WriteAsync(relocated, cancellationToken).ConfigureAwait(false);
                }
                else
                {
                    // Under ISO base media rules a zero size means the box runs to end of file, so
                    // media appended after a copy of it would be read as part of that box.
                    if (Reader.UInt32(new(0, box.Start, box.End, 0), 0) == 0)
                        throw new InvalidDataException(
                            "An open-ended container box would hide the new track.");
                    await CopyRangeAsync(
                        _source, output, box.Start, box.End, buffer, cancellationToken).ConfigureAwait(false);
                }
            }
            if (_footer == default) await appendMedia(output, cancellationToken).ConfigureAwait(false);
            await output.FlushAsync(cancellationToken).ConfigureAwait(false);
            // Flush(true) pushes the data to the storage device after the async flush has emptied
            // the stream buffer.
            output.Flush(flushToDisk: true);
        }
        finally { ArrayPool<byte>.Shared.Return(buffer); }
    }

    internal static async Task<ProjectFileFingerprint> PublishAsync(
        string path,
        string temporaryPrefix,
        Func<FileStream, string, CancellationToken, Task<bool>> write,
        Func<string, CancellationToken, bool> validate,
        CancellationToken cancellationToken,
        ProjectFileFingerprint? expected = null)
    {
        var full = Path.GetFullPath(path);
        // The expected fingerprint's version wins, then the file's current version; having neither
        // aborts as a content change.
        var version = expected?.Version
            ?? ProjectMediaVersion.Read(full) ?? throw new ProjectFileContentChangedException();
        // The staging file sits in the target's directory, so the final move stays within one
        // directory.
        var staging = Path.Combine(Path.GetDirectoryName(full)!,
            $"{temporaryPrefix}-{Guid.NewGuid():N}.mp4");
        try
        {
            var source = expected is null
                ? ProjectFileFingerprint.OpenRead(full, version,
                    FileOptions.Asynchronous, FileShare.Read, 65536)
                : await expected.OpenVerifiedAsync(full, cancellationToken)
                    .ConfigureAwait(false);
            // Errors are held until the source is disposed, and ExceptionDispatchInfo rethrows
            // them with their original stack trace.
            Exception? failure = null;
            ProjectFileFingerprint? generated = null;
            try
            {
                // A false result means nothing to publish: the method returns null, and finally
                // deletes the staging file.
                if (!await write(source, staging, cancellationToken).ConfigureAwait(false))
                    generated = null;
                else
                {
                    if (!validate(staging, cancellationToken))
                        throw new InvalidDataException(
                            "The generated recording track could not be verified.");
                    var stagedVersion = ProjectMediaVersion.Read(staging)
                        ?? throw new ProjectFileContentChangedException();
                    generated = await ProjectFileFingerprint.CaptureAsync(
                        staging, stagedVersion, cancellationToken).ConfigureAwait(false);
                }
            }
            catch (Exception exception) { failure = exception; }
            if (source is not null) await source.DisposeAsync();
            if (failure is not null)
                ExceptionDispatchInfo.Capture(failure).Throw();
            if (generated is null) return null!;
            cancellationToken.ThrowIfCancellationRequested();
            // Re-reading the version just before the move catches changes to the original made
            // while the staging file was written.
            if (ProjectMediaVersion.Read(full) != version)
                throw new ProjectFileContentChangedException();
            File.Move(staging, full, overwrite: true);
            var published = ProjectMediaVersion.Read(full)
                ?? throw new ProjectFileContentChangedException();
            // Keeps the staged capture but takes the version read after the move.
            return generated with { Version = published };
        }
        finally { if (File.Exists(staging)) File.Delete(staging); }
    }

    internal static void ValidateRegularFile(FileInfo file)
    {
        // Rejects missing paths, directories and reparse points such as symbolic links.
        if (!file.Exists ||
            (file.Attributes & (FileAttributes.Directory | FileAttributes.ReparsePoint)) != 0)
            throw new IOException("Adding a track requires a regular recording file.");
    }

    internal static async Task CopyRangeAsync(
        FileStream source,
        FileStream target,
        long start,
        long end,
        byte[] buffer,
        CancellationToken cancellationToken)
    {
        // Copies in buffer-sized chunks: a 2.5 MiB range with a 1 MiB buffer goes as 1, 1 and 0.5
        // MiB. ReadExactlyAsync throws if the source ends early.
        source.Position = start;
        var remaining = end - start;
        while (remaining > 0)
        {
            var chunk = buffer.AsMemory(
                0, (int)Math.Min(remaining, buffer.Length));
            await source.ReadExactlyAsync(chunk, cancellationToken).ConfigureAwait(false);
            await target.WriteAsync(chunk, cancellationToken).ConfigureAwait(false);
            remaining -= chunk.Length;
        }
    }

    uint AllocateTrackId()
    {
        // Starts from the final 32-bit field of mvhd, which the ISO format defines as
        // next_track_ID, raised to at least 1. Each trak needs a unique non-zero ID, and the
        // result exceeds them all: mvhd 3 with tracks 1 and 5 gives 6. An ID of uint.MaxValue
        // overflows in checked.
        var next = Math.Max(1u, Reader.UInt32(_header, _header.Length - 4));
        var seen = new HashSet<uint>();
        foreach (var track in Tracks)
        {
            var id = Reader.TrackID(track);
            if (id == 0 || !seen.Add(id))
                throw new InvalidDataException("Invalid recording track identification.");
            next = Math.Max(next, checked(id + 1));
        }
        return next;
    }
}
