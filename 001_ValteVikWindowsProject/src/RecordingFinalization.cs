/*
 * Confirms that a finished MP4 or MOV recording can be played by walking its ISO media boxes, and
 * returns a FinalizedRecordingFile with its duration, version and fingerprint. FinishAsync stops
 * the recorder when needed and waits for it. It then verifies the file on a thread-pool thread,
 * and keeps any media error from stopping so that it is rethrown only if verification also fails.
 * RecoverAfterStopAsync handles a file cut off before its index. It first tries normal
 * confirmation. If that fails, it finds the longest prefix of complete fragments, copies it to a
 * dot-prefixed staging file while hashing it, verifies the copy, and swaps it in with
 * File.Replace, keeping the original as a backup. InspectMovie and ReadFragmentDuration serve both
 * paths, and an optional callback reports which fragment is being read.
 */
using System.Runtime.InteropServices;
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

public static class RecordingFinalization {
    public static async Task<FinalizedRecordingFile> FinishAsync(
        string path,
        Task completion,
        Action stop,
        bool requireProgressive = false,
        CancellationToken token = default,
        TimeSpan? timeout = null) {
        // A token cancelled on entry throws before stop is called, so the recorder is left
        // running.
        token.ThrowIfCancellationRequested();
        Exception? stopError = null;
        try {
            // The stop callback is skipped once completion has finished. A media error thrown by
            // stop itself is caught below like a failed wait.
            if (!completion.IsCompleted) stop();
            // The wait defaults to 20 seconds. A timeout raises TimeoutException, which counts as
            // a media error, so the file is still verified.
            await completion.WaitAsync(timeout ?? TimeSpan.FromSeconds(20), token).ConfigureAwait(false);
        } catch (Exception error) when (IsMediaError(error)) {
            stopError = error;
        }
        try {
            // RecoveredAfterStopError is true only when stopping failed but the file verified
            // anyway.
            return await Task.Run(() => ConfirmAsync(path, requireProgressive, token), token).ConfigureAwait(false)
                with { RecoveredAfterStopError = stopError is not null };
        } catch (Exception error) when (stopError is not null && IsMediaError(error)) {
            // This catch runs only when stopping had already failed, and the stop error becomes
            // the inner exception. Without a stop error, verification errors propagate unchanged.
            throw new IOException("The recorder stopped before a playable video could be verified.", stopError);
        }
    }

    public static FinalizedRecordingFile? TryRead(string path, CancellationToken token = default) {
        // Only media errors become null. Cancellation is not in IsMediaError's list, so it still
        // propagates.
        try { return Read(path, token); } catch (Exception error) when (IsMediaError(error)) { return null; }
    }

    internal static FinalizedRecordingFile? TryRead(FileStream file, ProjectMediaVersion version, CancellationToken token) {
        try { return ReadMovie(file, version, token); } catch (Exception error) when (IsMediaError(error)) { return null; }
    }

    private static async Task<FinalizedRecordingFile> ConfirmAsync(
        string path, bool requireProgressive, CancellationToken token) {
        token.ThrowIfCancellationRequested();
        // The version is read before the file is opened and is passed to OpenRead. A file that
        // cannot be versioned is reported as changed content.
        var version = ProjectMediaVersion.Read(path)
            ?? throw new ProjectFileContentChangedException();
        await using var input = ProjectFileFingerprint.OpenRead(
            Path.GetFullPath(path), version, FileOptions.RandomAccess | FileOptions.Asynchronous, FileShare.Read, 65536);
        // Progressive (browser) mode accepts only the .mp4 extension. The check runs after the
        // file has been opened.
        if (requireProgressive && !Path.GetExtension(path).Equals(
                ".mp4", StringComparison.OrdinalIgnoreCase)) {
            throw new InvalidDataException("The browser recording must use an MP4 container.");
        }
        var recording = requireProgressive
            ? new FinalizedRecordingFile(
                input.Name, BrowserRecordingFile.ReadProgressiveVideo(input, token), false, version)
            : ReadMovie(input, version, token);
        // Parsing leaves the stream position elsewhere, so the stream is rewound before the
        // fingerprint is captured.
        input.Position = 0;
        var fingerprint = await ProjectFileFingerprint.CaptureAsync(input, version, token).ConfigureAwait(false);
        return recording with { Fingerprint = fingerprint };
    }

    private static FinalizedRecordingFile Read(string path, CancellationToken token) {
        token.ThrowIfCancellationRequested();
        var version = ProjectMediaVersion.Read(path)
            ?? throw new InvalidDataException("The recording file is unavailable.");
        var info = new FileInfo(path);
        var extension = info.Extension.ToLowerInvariant();
        // Rejects wrong extensions, missing or empty files, symbolic links and reparse points with
        // the same generic message.
        if ((extension is not ".mp4" and not ".mov") || !info.Exists || info.Length == 0 ||
            info.LinkTarget is not null || info.Attributes.HasFlag(FileAttributes.ReparsePoint)) {
            throw new InvalidDataException("The recording file is unavailable.");
        }
        using FileStream file = new(info.FullName, FileMode.Open, FileAccess.Read, FileShare.Read, 8192,
            FileOptions.RandomAccess);
        return ReadMovie(file, version, token);
    }

    private static FinalizedRecordingFile ReadMovie(
        FileStream file, ProjectMediaVersion version, CancellationToken token) {
        token.ThrowIfCancellationRequested();
        var extension = Path.GetExtension(file.Name).ToLowerInvariant();
        // The open file's length must equal the length recorded in the version taken before it was
        // opened.
        if ((extension is not ".mp4" and not ".mov") || file.Length != version.Length) {
            throw new InvalidDataException("The recording file is unavailable.");
        }
        var reader = new IsoMediaReader(file, token);
        var root = reader.Children(0, file.Length).ToArray();
        var duration = InspectMovie(reader, root);
        // The version is read again after parsing. Any difference means the file was written
        // during verification.
        var current = ProjectMediaVersion.Read(file.Name);
        if (current != version) throw new IOException("The recording changed during verification.");
        return new FinalizedRecordingFile(file.Name, duration, false, version);
    }

    /// <summary>
    /// Needs a moov box with an mvhd box. Duration is mvhd duration over timescale, so 90000 units
    /// at 1000 per second gives 90.0 seconds. Only tracks whose handler is vide or soun take part.
    /// </summary>
    internal static double? InspectMovie(IsoMediaReader reader, IsoMediaBox[] root, Action<IsoMediaBox>? readingFragment = null) {
        var movie = root.FirstOrDefault(box => box.Type == "moov");
        if (movie == default) throw new InvalidDataException("The recording has no movie header.");
        var header = reader.Require(movie, "mvhd");
        var duration = (double)reader.Duration(header) / reader.TimeScale(header);
        var mediaData = root.Where(box => box.Type == "mdat").ToArray();
        var fragmented = root.Any(box => box.Type == "moof");
        var fragmentAudioTrackIds = new HashSet<uint>();
        var fragmentMediaTracks = new Dictionary<uint, IsoMediaBox>();
        bool progressive = false;
        foreach (var track in reader.Children(movie.Payload, movie.End).Where(box => box.Type == "trak")) {
            var media = reader.Require(track, "mdia");
            var kind = reader.FourCC(reader.Require(media, "hdlr"), 8);
            if (kind != "vide" && kind != "soun") continue;
            // A callback is passed only by the prefix search. In that case every media track must
            // reference its data locally.
            if (readingFragment is not null) reader.RequireLocalDataReference(reader.Require(media, "minf"));
            uint id = reader.TrackID(track);
            // Every audio or video track needs a nonzero ID that no earlier track has used.
            if (id == 0 || !fragmentMediaTracks.TryAdd(id, media))
                throw new InvalidDataException("The recording contains invalid audio or video track IDs.");
            if (kind != "vide") continue;
            // The set collects IDs of video tracks only, because sound tracks leave the loop on
            // the line above.
            fragmentAudioTrackIds.Add(id);
            var table = reader.Require(reader.Require(media, "minf"), "stbl");
            // The result is OR-ed across tracks, so one video track with progressive samples is
            // enough.
            progressive |= reader.HasProgressiveSamples(table, mediaData);
        }
        // A fragmented file needs at least one video track plus fragment samples confirmed by the
        // probe. An unfragmented file relies on the progressive check.
        bool decodable = fragmented
            ? fragmentAudioTrackIds.Count > 0 && RecordingAudioProbe.HasFragmentedSamples(
                  reader, movie, root, mediaData, fragmentAudioTrackIds, true, true, readingFragment)
            : progressive;
        if (decodable && fragmented) {
            // Resets the caller's fragment marker, so that a later failure is blamed on the
            // fragment the duration pass had reached.
            readingFragment?.Invoke(default);
            var fragmentDuration = ReadFragmentDuration(reader, movie, root, fragmentMediaTracks, readingFragment);
            // A zero mvhd duration is replaced by the fragment span. Otherwise the smaller value
            // wins: mvhd 30.0 and fragments 12.5 give 12.5.
            duration = duration == 0 ? fragmentDuration : Math.Min(duration, fragmentDuration);
        }
        // Rejects a duration too large for a TimeSpan, as well as undecodable files.
        if (!decodable || duration >= TimeSpan.MaxValue.TotalSeconds)
            throw new InvalidDataException("The recording has no verified video samples.");
        // A zero duration is reported as null (unknown) rather than 0.
        return duration > 0 ? duration : null;
    }

    /// <summary>
    /// OperationCanceledException is not listed, so cancellation passes through every catch
    /// filtered by this method.
    /// </summary>
    public static bool IsMediaError(Exception error) => error is IOException or InvalidDataException
        or UnauthorizedAccessException or InvalidOperationException or COMException or TimeoutException
        or NotSupportedException or OverflowException;

    /// <summary>Preserves a crash-safe MP4 that stopped before its movie index and duration.</summary>
    public static async Task<FinalizedRecordingFile?> RecoverAfterStopAsync(string source, CancellationToken token = default) {
        token.ThrowIfCancellationRequested();
        // A file that is missing, unversioned or empty yields null before any staging path is
        // created.
        ProjectMediaVersion sourceVersion = ProjectMediaVersion.Read(source) ?? default;
        if (sourceVersion.Length <= 0) return null;
        (string staging, string backup) = FragmentRecoveryPaths(source);
        try {
            try {
                // A file that already verifies is returned as recovered without being rewritten.
                return await Task.Run(() => ConfirmAsync(source, false, token), token).ConfigureAwait(false) with {
                    RecoveredAfterStopError = true
                };
            } catch (Exception error) when (IsMediaError(error)) {
                // Recover below.
            }
            StagedRecordingRecovery? staged = await TryStageFragmentRecoveryAsync(source, staging, sourceVersion, token).ConfigureAwait(false);
            token.ThrowIfCancellationRequested();
            // Cancellation is checked after staging and before publishing, so a cancelled call
            // never replaces the source.
            return staged is null ? null : PublishFragmentRecovery(staged, source, backup, token);
        } catch (Exception error) when (IsMediaError(error)) {
            return null;
        } finally {
            // Runs on success, failure and cancellation. After a publish, File.Replace has already
            // moved the staging file away.
            if (File.Exists(staging)) File.Delete(staging);
        }
    }

    internal static (string Staging, string Backup) FragmentRecoveryPaths(string source) {
        string? directory = Path.GetDirectoryName(source);
        string extension = Path.GetExtension(source);
        // One GUID names both files, tying the staging copy to its backup in the source's
        // directory.
        Guid id = Guid.NewGuid();
        return (Path.Combine(directory!, $".recovery-{id:N}{extension}"),
            Path.Combine(directory!, $"recording-interrupted-{id:N}{extension}"));
    }

    internal static FinalizedRecordingFile PublishFragmentRecovery(
        StagedRecordingRecovery staged, string source, string backup, CancellationToken token) {
        // The source stays open through the replace. The staged copy is checked and then closed
        // first, and the cancellation check inside is the last chance to abort.
        using (staged.Source.OpenVerifiedForReplacement(source, token)) {
            using (staged.Recovered.OpenVerifiedForReplacement(staged.Video.Path, token)) token.ThrowIfCancellationRequested();
            File.Replace(staged.Video.Path, source, backup);
            // Versions are re-read after the replace and fall back to the staged values when
            // unreadable.
            ProjectMediaVersion backupVersion = ProjectMediaVersion.Read(backup)
                ?? staged.Source.Version;
            ProjectMediaVersion version = ProjectMediaVersion.Read(source)
                ?? staged.Video.Version;
            // The result points at the source path and carries the recovered fingerprint. It also
            // carries the backup path with the original fingerprint, which
            // RollBackFragmentRecovery needs.
            return staged.Video with {
                Path = source, Version = version, Fingerprint = staged.Recovered with { Version = version },
                RecoveryBackup = (backup, staged.Source with { Version = backupVersion })
            };
        }
    }

    internal static void RollBackFragmentRecovery(
        StagedRecordingRecovery staged, string source, ProjectMediaVersion publishedVersion, string backup) {
        // Without a readable backup there is nothing to restore.
        if (ProjectMediaVersion.Read(backup) is not { } backupVersion) return;
        try {
            ProjectFileFingerprint expected = staged.Recovered with { Version = publishedVersion };
            ProjectFileFingerprint backupSource = staged.Source with { Version = backupVersion };
            // Both files must still match their fingerprints. The handles close before
            // File.Replace, and CancellationToken.None keeps the rollback from being cancelled
            // midway.
            using (expected.OpenVerifiedForReplacement(source, CancellationToken.None))
            using (backupSource.OpenVerifiedForReplacement(backup, CancellationToken.None)) { }
            // A null backup name discards the recovered file as the original moves back.
            File.Replace(backup, source, null);
        } catch (ProjectFileContentChangedException) {
            // A concurrent change owns the path; never replace over it.
        }
    }

    internal static async Task<StagedRecordingRecovery?> TryStageFragmentRecoveryAsync(
        string source, string staging, ProjectMediaVersion version, CancellationToken token) {
        await using FileStream input = new(source, FileMode.Open, FileAccess.Read, FileShare.Read, 65536,
            FileOptions.Asynchronous);
        // The caller's version must still describe the file that was opened.
        if (input.Length != version.Length || ProjectMediaVersion.Read(source) != version) {
            throw new IOException("The interrupted project's recording changed.");
        }
        (long byteLimit, double? completedDuration)? completed = await Task.Run(
            () => FindCompletedPrefix(input, token), token).ConfigureAwait(false);
        // Null means no complete prefix of fragments was found.
        if (completed is null) return null;

        input.Position = 0;
        using var prefixHash = System.Security.Cryptography.IncrementalHash.CreateHash(
            System.Security.Cryptography.HashAlgorithmName.SHA256);
        // CreateNew fails if the staging name already exists instead of overwriting it.
        await using (FileStream output = new(staging, FileMode.CreateNew, FileAccess.Write, FileShare.None, 65536,
            FileOptions.SequentialScan | FileOptions.Asynchronous)) {
            byte[] buffer = new byte[64 * 1024];
            long remaining = completed.Value.byteLimit;
            while (remaining > 0) {
                // Copies exactly byteLimit bytes in chunks; 150000 bytes go as 65536, 65536 and
                // 18928.
                int length = (int)Math.Min(remaining, buffer.Length);
                await input.ReadExactlyAsync(buffer.AsMemory(0, length), token).ConfigureAwait(false);
                // The hash covers the bytes read from the source, the same bytes that are written.
                prefixHash.AppendData(buffer.AsSpan(0, length));
                await output.WriteAsync(buffer.AsMemory(0, length), token).ConfigureAwait(false);
                remaining -= length;
            }
            await output.FlushAsync(token).ConfigureAwait(false);
            // Flush(true) forces the copy to disk before it is verified and published.
            output.Flush(true);
        }

        input.Position = 0;
        // Fingerprints the whole original from byte 0, for later replacement checks and rollback.
        ProjectFileFingerprint original = await ProjectFileFingerprint.CaptureAsync(input, version, token).ConfigureAwait(false);
        FinalizedRecordingFile? recovered = await Task.Run(() => TryRead(staging, token), token).ConfigureAwait(false);
        // The staged copy must verify on its own and be exactly the prefix length.
        if (recovered is null || recovered.Version.Length != completed.Value.byteLimit)
            throw new IOException("The interrupted recording changed or its recovered copy could not be verified.");
        var recoveredVersion = new ProjectFileFingerprint(recovered.Version, Convert.ToHexString(prefixHash.GetHashAndReset()));
        // Duration comes from the prefix search rather than from reading the staged copy.
        return new StagedRecordingRecovery(recovered with { Duration = completed.Value.completedDuration, RecoveredAfterStopError = true }, original, recoveredVersion);
    }

    private static (long ByteLimit, double? CompletedDuration)? FindCompletedPrefix(Stream input, CancellationToken token) {
        var reader = new IsoMediaReader(input, token);
        var top = new List<IsoMediaBox>();
        // Top-level boxes are collected until the first malformed one.
        try { top.AddRange(reader.Children(0, input.Length)); }
        catch (InvalidDataException) { /* Preserve every complete top-level box before a malformed tail. */ }
        // The first candidate is the last mdat that ends before the end of the file. The prefix
        // must also contain ftyp and a moof.
        int mdat = top.FindLastIndex(box => box.Type == "mdat" && box.End < input.Length);
        if (!top.Any(box => box.Type == "ftyp")) return null;
        while (mdat >= 0) {
            var prefix = top.Take(mdat + 1).ToArray();
            if (!prefix.Any(box => box.Type == "moof")) return null;
            IsoMediaBox fragment = default;
            // The byte limit is the end of the last box in the prefix. The callback records which
            // fragment was being read when parsing failed.
            try { return (prefix[^1].End, InspectMovie(reader, prefix, box => fragment = box)); }
            catch (Exception error) when (error is InvalidDataException or OverflowException) {
                if (fragment == default) return null;
                // Retries with the last mdat ending at or before the failing fragment. For ftyp,
                // moov, moof1, mdat1, moof2, mdat2, a failure in moof2 leaves a prefix ending at
                // mdat1.
                mdat = top.FindLastIndex(mdat, box => box.Type == "mdat" && box.End <= fragment.Start);
            }
        }
        return null;
    }


    private static double ReadFragmentDuration(IsoMediaReader reader, IsoMediaBox movie, IsoMediaBox[] root, Dictionary<uint, IsoMediaBox> mediaTracks, Action<IsoMediaBox>? readingFragment) {
        // Keeps each track's mdhd timescale. In trex, offset 4 holds the track ID and offset 12
        // holds the default sample duration.
        var timescales = mediaTracks.ToDictionary(track => track.Key, track => reader.TimeScale(reader.Require(track.Value, "mdhd")));
        var defaults = new Dictionary<uint, uint>();
        var movieExtension = reader.Find(movie, "mvex");
        foreach (var track in reader.Children(movieExtension.Payload, movieExtension.End).Where(box => box.Type == "trex"))
            defaults.Add(reader.UInt32(track, 4), reader.UInt32(track, 12));
        var previousDecodeEnd = new Dictionary<uint, ulong>();
        double firstPresentation = double.PositiveInfinity;
        double lastPresentationEnd = double.NegativeInfinity;
        // Ignores spans with no length. Each endpoint is divided by its own track's timescale, so
        // tracks with different timescales compare in seconds.
        void addPresentation(double start, double end, uint timescale) {
            if (end <= start) return;
            firstPresentation = Math.Min(firstPresentation, start / timescale);
            lastPresentationEnd = Math.Max(lastPresentationEnd, end / timescale);
        }
        foreach (var fragment in root.Where(box => box.Type == "moof")) {
            readingFragment?.Invoke(fragment);
            foreach (var track in reader.Children(fragment.Payload, fragment.End).Where(box => box.Type == "traf")) {
                var header = reader.Require(track, "tfhd");
                uint trackId = reader.UInt32(header, 4);
                // Uses the low 24 tfhd flag bits. Flag 0x10000 marks an empty duration and skips
                // the track. With 0x08, the default duration follows optional fields, so flags
                // 0x0A read it at offset 12.
                uint flags = reader.UInt32(header, 0) & 0xffffff;
                if (!timescales.TryGetValue(trackId, out uint timescale) || (flags & 0x10000) != 0) continue;
                uint defaultDuration = (flags & 0x08) != 0
                    ? reader.UInt32(header, 8 + ((flags & 1) != 0 ? 8 : 0) + ((flags & 2) != 0 ? 4 : 0))
                    : defaults.GetValueOrDefault(trackId);
                var decodeBox = reader.Find(track, "tfdt");
                // Without tfdt, decoding continues where this track's previous fragment ended, or
                // at 0.
                ulong decodeTime = decodeBox == default
                    ? previousDecodeEnd.GetValueOrDefault(trackId)
                    : reader.Version(decodeBox) switch {
                        0 => reader.UInt32(decodeBox, 4),
                        1 => reader.UInt64(decodeBox, 4),
                        _ => throw new InvalidDataException("Unsupported fragment decode time.")
                    };
                foreach (var samples in reader.Children(track.Payload, track.End)
                    .Where(box => box.Type == "trun")) {
                    uint runFlags = reader.UInt32(samples, 0) & 0xffffff;
                    // Holds the offset of the first sample entry: 8, plus 4 for a data offset
                    // (0x1), plus 4 for first-sample flags (0x4). Flags 0x305 give 16 with 8-byte
                    // entries.
                    int firstSampleDuration = 8 + ((runFlags & 1) != 0 ? 4 : 0) + ((runFlags & 4) != 0 ? 4 : 0);
                    bool explicitDuration = (runFlags & 0x100) != 0, explicitCompositionOffset = (runFlags & 0x800) != 0;
                    int entrySize = (explicitDuration ? 4 : 0) + ((runFlags & 0x200) != 0 ? 4 : 0)
                        + ((runFlags & 0x400) != 0 ? 4 : 0) + (explicitCompositionOffset ? 4 : 0);
                    int count = reader.Count(samples, 4, firstSampleDuration, entrySize, 4_000_000);
                    if (!explicitDuration && !explicitCompositionOffset) {
                        // Every sample uses the default duration and no composition offset, so the run is one span.
                        ulong next = checked(decodeTime + (ulong)defaultDuration * (uint)count);
                        addPresentation(decodeTime, next, timescale);
                        decodeTime = next;
                        continue;
                    }
                    // Version 1 runs store signed composition offsets, read by reinterpreting the
                    // uint as int.
                    bool signedOffset = explicitCompositionOffset && reader.Version(samples) == 1;
                    for (int i = 0; i < count; i++) {
                        reader.CancellationToken.ThrowIfCancellationRequested();
                        long entry = firstSampleDuration + (long)i * entrySize;
                        uint duration = explicitDuration ? reader.UInt32(samples, entry) : defaultDuration;
                        uint offsetValue = explicitCompositionOffset ? reader.UInt32(samples, entry + entrySize - 4) : 0;
                        // Decode time 3000 plus offset 1000, with duration 1000 at timescale 1000,
                        // gives 4.0 to 5.0 seconds.
                        double start = decodeTime + (double)(signedOffset ? (int)offsetValue : offsetValue);
                        addPresentation(start, start + duration, timescale);
                        decodeTime = checked(decodeTime + duration);
                    }
                }
                // Saved for a later fragment of this track that lacks tfdt.
                previousDecodeEnd[trackId] = decodeTime;
            }
        }
        // With no spans the difference is negative infinity and clamps to 0. Spans from 0.5 to
        // 10.5 seconds give 10.0.
        return Math.Max(0, lastPresentationEnd - firstPresentation);
    }
}

/// <summary>
/// Passes the verified staged video, the original's fingerprint and the recovered prefix's
/// fingerprint from staging to publish and rollback.
/// </summary>
internal sealed record StagedRecordingRecovery(
    FinalizedRecordingFile Video,
    ProjectFileFingerprint Source,
    ProjectFileFingerprint Recovered);
