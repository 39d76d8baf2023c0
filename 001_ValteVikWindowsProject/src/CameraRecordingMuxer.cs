/*
 * Adds a separately recorded camera video to a finished screen recording as a second video track.
 * AppendConfirmedAsync checks the arguments, then hands IsoTrackAppender.PublishAsync two
 * delegates: a writer, WriteAsync, and a check that the staged file ends with exactly two video
 * tracks. WriteAsync validates the camera file and works out where its frames fall on the screen
 * timeline. It then rebuilds the camera's trak box with an edit list and 64-bit chunk offsets that
 * point into a new mdat, and the appender writes that track and the copied camera media.
 * CountVideoTracks and IsVideoTrack recognise video tracks by their handler type.
 */
using System.Buffers.Binary;
using ValteVik.Intelligence;

namespace ValteVik.Windows.Project;

public static class CameraRecordingMuxer
{
    /// <summary>
    /// Reports only whether a fingerprint came back, and passes no original fingerprint.
    /// </summary>
    public static async Task<bool> AppendAsync(
        string screenPath,
        string cameraPath,
        TimeSpan cameraDelay,
        TimeSpan screenDuration,
        CancellationToken cancellationToken = default)
    {
        return await AppendConfirmedAsync(screenPath, cameraPath, cameraDelay, screenDuration, null, cancellationToken)
            .ConfigureAwait(false) is not null;
    }

    public static Task<ProjectFileFingerprint> AppendConfirmedAsync(
        string screenPath,
        string cameraPath,
        TimeSpan cameraDelay,
        TimeSpan screenDuration,
        ProjectFileFingerprint? original,
        CancellationToken cancellationToken = default)
    {
        // The camera must start at or after the screen start and strictly before its end. The two
        // paths may not resolve to the same file, compared case-insensitively. The camera path is
        // resolved once, so validation and writing both use the same full path.
        if (cameraDelay < TimeSpan.Zero || screenDuration <= cameraDelay)
            throw new ArgumentOutOfRangeException(nameof(cameraDelay), "Camera time must stay inside the screen recording.");
        var cameraSource = Path.GetFullPath(cameraPath);
        if (string.Equals(Path.GetFullPath(screenPath), cameraSource, StringComparison.OrdinalIgnoreCase))
            throw new IOException("The camera source must be a separate recording.");
        IsoTrackAppender.ValidateRegularFile(new FileInfo(cameraSource));
        return IsoTrackAppender.PublishAsync(screenPath, ".camera-track",
            (screen, staging, token) => WriteAsync(screen, cameraSource, staging, cameraDelay, screenDuration, token),
            (staging, token) => CountVideoTracks(staging, token) == 2, cancellationToken, original);
    }

    public static int CountVideoTracks(string path, CancellationToken cancellationToken = default)
    {
        using var source = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        var reader = new IsoMediaReader(source, cancellationToken);
        // Only the first moov box is inspected, and each of its trak children whose handler is
        // vide is counted.
        var movie = reader.Children(0, source.Length).FirstOrDefault(box => box.Type == "moov");
        return reader.Children(movie.Payload, movie.End).Count(track =>
            track.Type == "trak" && IsVideoTrack(reader, track));
    }

    /// <summary>
    /// Reads the handler type from the track's mdia/hdlr box; vide marks a video track.
    /// </summary>
    private static bool IsVideoTrack(IsoMediaReader reader, IsoMediaBox track) =>
        reader.FourCC(reader.Require(reader.Require(track, "mdia"), "hdlr"), 8) == "vide";

    private static async Task<bool> WriteAsync(
        FileStream screen, string cameraPath, string staging, TimeSpan delay, TimeSpan screenDuration,
        CancellationToken cancellationToken)
    {
        var appender = new IsoTrackAppender(screen, cancellationToken);
        var videoTracks = appender.Tracks.Count(track => IsVideoTrack(appender.Reader, track));
        // Two video tracks means the camera track is already present, so nothing is written and
        // false is returned; any count other than one or two is rejected.
        if (videoTracks == 2) return false;
        if (videoTracks != 1)
            throw new InvalidDataException("The original recording must have one screen video track.");
        await using var source = OpenRecording(cameraPath);
        var reader = new IsoMediaReader(source, cancellationToken);
        var boxes = reader.Children(0, source.Length).ToArray();
        var movies = boxes.Where(box => box.Type == "moov").ToArray();
        // Rejects fragmented files (any moof), files with zero or several moov boxes, and a moov
        // larger than 32 MiB.
        if (movies.Length != 1 || boxes.Any(box => box.Type == "moof") ||
            movies[0].Length > 32 * 1024 * 1024)
            throw new InvalidDataException("The camera must be a finalized, unfragmented recording.");
        var movie = movies[0];
        var cameraTracks = reader.Children(movie.Payload, movie.End).Where(box => box.Type == "trak").ToArray();
        if (cameraTracks.Length != 1 || !IsVideoTrack(reader, cameraTracks[0]))
            throw new InvalidDataException("The camera recording must contain exactly one video track.");
        var camera = cameraTracks[0];
        // Every non-empty mdat is kept in file order, and their payloads are later laid end to end
        // in one output mdat.
        var data = boxes.Where(box => box.Type == "mdat" && box.Length > 0).ToArray();
        if (data.Length == 0) throw new InvalidDataException("The camera recording has no media data.");
        var videoMedia = reader.Require(camera, "mdia");
        var mediaInfo = reader.Require(videoMedia, "minf");
        var samples = reader.Require(mediaInfo, "stbl");
        ValidateCameraSamples(reader, mediaInfo, samples, data);
        var cameraTiming = ReadCameraTiming(reader, camera,
            reader.Require(videoMedia, "mdhd"), reader.TimeScale(reader.Require(movie, "mvhd")));
        // Example: a delay of 2 s, a camera edit list that starts 0.5 s in, a camera duration of
        // 10 s and a screen of 8 s give start 2.5 s and duration min(10, 5.5) = 5.5 s. At a movie
        // scale of 1000 that is delayed 2500 and included 5500. The start is rounded, but the
        // duration is floored.
        var start = delay.TotalSeconds + cameraTiming.Start;
        var duration = Math.Min(cameraTiming.Duration, screenDuration.TotalSeconds - start);
        if (duration <= 0) throw new InvalidDataException("The camera has no frames inside the screen recording time range.");
        var delayed = checked((ulong)Math.Round(start * appender.MovieScale));
        var included = checked((ulong)Math.Floor(duration * appender.MovieScale));
        if (included == 0) throw new InvalidDataException("The camera track is too short.");
        var edit = BuildCameraEdit(delayed, included, cameraTiming.MediaStart);
        var header = BuildCameraHeader(reader, camera, appender.TrackID, checked(delayed + included));
        // The track is built twice. The first pass, with offsets based at 0, only measures the box
        // so the appender can report where the media will begin. All chunk offsets are written as
        // fixed-width co64 entries, so the second build has the same size. The +16 skips the
        // large-size mdat header written by CopyCameraDataAsync.
        var cue = BuildCameraTrack(reader, videoMedia, mediaInfo, samples, data, header, edit, 0);
        var mediaPosition = appender.MediaPosition(cue.Length);
        cue = BuildCameraTrack(reader, videoMedia, mediaInfo, samples, data, header, edit,
            checked((ulong)mediaPosition + 16));
        // The copy delegate reads from the open camera stream, which the await using keeps open
        // until this call completes.
        await appender.WriteAsync(staging, cue, (output, token) => CopyCameraDataAsync(source, output, data, token),
            cancellationToken).ConfigureAwait(false);
        return true;
    }

    private static FileStream OpenRecording(string path) => new(
        path, FileMode.Open, FileAccess.Read, FileShare.Read, 64 * 1024, FileOptions.Asynchronous);

    private static void ValidateCameraSamples(IsoMediaReader reader, IsoMediaBox mediaInfo,
        IsoMediaBox samples, IsoMediaBox[] data)
    {
        reader.RequireLocalDataReference(mediaInfo);
        if (!reader.HasProgressiveSamples(samples, data))
            throw new InvalidDataException("The camera recording did not contain frames.");
    }

    /// <summary>
    /// Start is the camera's presentation offset in seconds, MediaStart is the media time where
    /// playback begins in the camera's media timescale, and Duration is the played length in
    /// seconds.
    /// </summary>
    private readonly record struct CameraTiming(double Start, ulong MediaStart, double Duration);

    private static CameraTiming ReadCameraTiming(IsoMediaReader reader, IsoMediaBox camera,
        IsoMediaBox mediaHeader, uint movieScale)
    {
        var edits = reader.ReadTrackEdits(camera);
        // With no edit list the whole media plays from time 0, and its duration comes from mdhd in
        // the media timescale.
        if (edits is null)
            return new CameraTiming(0, 0,
                (double)reader.Duration(mediaHeader) / reader.TimeScale(mediaHeader));
        double start = 0;
        CameraTiming? media = null;
        // Empty edits (media time -1) before the single media edit push its start later. For
        // example, an empty 500-unit edit followed by a 9000-unit edit at movie scale 1000 gives
        // start 0.5 s and duration 9 s. A second media edit is rejected, and empty edits after the
        // media edit do not change the result.
        foreach (var edit in edits)
        {
            var duration = (double)edit.Duration / movieScale;
            if (edit.MediaStart == -1) start += duration;
            else
            {
                if (media is not null) throw new InvalidDataException("Unsupported camera edit timing.");
                media = new(start, unchecked((ulong)edit.MediaStart), duration);
            }
        }
        return media ?? throw new InvalidDataException("The camera recording contains only empty edits.");
    }

    private static byte[] BuildCameraHeader(IsoMediaReader reader, IsoMediaBox camera, uint trackID, ulong duration)
    {
        var header = reader.Require(camera, "tkhd");
        var value = IsoMediaRelocation.ReadBox(reader, header, true);
        // Version 0 stores the creation and modification times in 4 bytes each and version 1 in 8,
        // so the track ID sits 12 or 20 bytes into the payload, after the 4-byte version and
        // flags.
        int timeSize = reader.Version(header) switch
        {
            0 => 4,
            1 => 8,
            _ => throw new InvalidDataException("Unsupported camera track header version.")
        };
        var identifier = timeSize == 8 ? 20 : 12;
        IsoMediaRelocation.PutUInt32(value, identifier, trackID);
        // The duration follows the track ID and a 4-byte reserved field. It is set to delay plus
        // included length in movie timescale units, so it also covers the leading empty edit.
        IsoMediaRelocation.PutOffset(value, identifier + 8, timeSize, duration);
        // Past the duration come 8 reserved bytes and the 2-byte layer, so in the standard tkhd
        // layout this offset is the alternate group field, which is cleared to 0.
        var dimensions = identifier + 18 + timeSize;
        BinaryPrimitives.WriteUInt16BigEndian(value.AsSpan(dimensions), 0);
        return IsoMediaAtoms.Atom("tkhd", value);
    }

    /// <summary>
    /// Builds a version 1 elst with 64-bit segment durations and media times. When there is a
    /// delay, a leading empty edit (media time all ones, meaning -1) holds the track back before
    /// the camera media plays from sourceMediaStart. Each 1 &lt;&lt; 16 is a media rate of 1.0 in
    /// 16.16 form.
    /// </summary>
    private static byte[] BuildCameraEdit(ulong delay, ulong duration, ulong sourceMediaStart) =>
        IsoMediaAtoms.Atom("edts", delay == 0
            ? IsoMediaAtoms.Atom("elst",
                IsoMediaAtoms.U32(1 << 24, 1), IsoMediaAtoms.U64(duration, sourceMediaStart),
                IsoMediaAtoms.U32(1 << 16))
            : IsoMediaAtoms.Atom("elst",
                IsoMediaAtoms.U32(1 << 24, 2), IsoMediaAtoms.U64(delay, ulong.MaxValue), IsoMediaAtoms.U32(1 << 16),
                IsoMediaAtoms.U64(duration, sourceMediaStart), IsoMediaAtoms.U32(1 << 16)));

    private static byte[] BuildCameraTrack(IsoMediaReader reader, IsoMediaBox media,
        IsoMediaBox mediaInfo, IsoMediaBox samples, IsoMediaBox[] data, byte[] header,
        byte[] edit, ulong mediaStart)
    {
        // 32-bit stco offsets are rewritten as co64, so the new offsets can exceed 4 GiB and the
        // box size does not depend on their values.
        var chunks = reader.Find(samples, "co64");
        var width = chunks == default ? 4 : 8;
        if (width == 4) chunks = reader.Require(samples, "stco");
        var count = reader.Count(chunks, 4, 8, width, 4 * 1024 * 1024);
        if (count == 0) throw new InvalidDataException("The camera recording has no sample locations.");
        var destinations = new ulong[count];
        for (int index = 0; index < count; index++)
        {
            var source = IsoMediaRelocation.ReadUnsigned(reader, chunks, 8L + (long)index * width, width);
            destinations[index] = MapMediaOffset(data, source, mediaStart);
        }
        var payload = IsoMediaAtoms.Atom("co64", IsoMediaAtoms.U32(0, (uint)count), IsoMediaAtoms.U64(destinations));
        var stbl = IsoMediaRelocation.ReplaceBox(reader, samples, chunks, payload);
        var minf = IsoMediaRelocation.ReplaceBox(reader, mediaInfo, samples, stbl);
        var mdia = IsoMediaRelocation.ReplaceBox(reader, media, mediaInfo, minf);
        // The new trak holds only the rewritten header, the new edit list and the rebuilt mdia, so
        // other trak children of the camera track are not carried over.
        return IsoMediaAtoms.Atom("trak", header, edit, mdia);
    }

    /// <summary>
    /// Maps a camera file offset into the output by laying the mdat payloads end to end from
    /// destination. For example, with boxes of Length 100 and 200, an offset 10 bytes into the
    /// second payload maps to destination + 110. An offset outside every payload throws.
    /// </summary>
    private static ulong MapMediaOffset(IsoMediaBox[] data, ulong offset, ulong destination)
    {
        foreach (var box in data)
        {
            if (offset >= unchecked((ulong)box.Payload) && offset < unchecked((ulong)box.End))
                return checked(destination + offset - unchecked((ulong)box.Payload));
            destination += unchecked((ulong)box.Length);
        }
        throw new InvalidDataException("A camera chunk points outside its media data.");
    }

    private static async Task CopyCameraDataAsync(FileStream source, FileStream output,
        IsoMediaBox[] data, CancellationToken cancellationToken)
    {
        // The mdat header uses size 1 followed by a 64-bit size. That size counts the 16 header
        // bytes plus every box Length, matching the +16 used when the chunk offsets were placed.
        var length = checked((ulong)data.Sum(box => box.Length) + 16);
        await output.WriteAsync(IsoMediaAtoms.U32(1, IsoMediaAtoms.FourCC("mdat")), cancellationToken).ConfigureAwait(false);
        await output.WriteAsync(IsoMediaAtoms.U64(length), cancellationToken).ConfigureAwait(false);
        // One rented 1 MiB buffer serves every range copy and is returned even if a copy fails or
        // is cancelled.
        var buffer = System.Buffers.ArrayPool<byte>.Shared.Rent(1024 * 1024);
        try
        {
            foreach (var box in data)
                await IsoTrackAppender.CopyRangeAsync(source, output, box.Payload, box.End, buffer, cancellationToken)
                    .ConfigureAwait(false);
        }
        finally { System.Buffers.ArrayPool<byte>.Shared.Return(buffer); }
    }
}
