namespace ValteVik.Windows.Project;

/// <summary>A finished progressive MP4 from browser capture, pinned by its fingerprint.</summary>
public sealed class BrowserRecordingFile
{
    private BrowserRecordingFile(string path, double duration, ProjectFileFingerprint fingerprint) =>
        (Path, Duration, Fingerprint) = (path, duration, fingerprint);

    public string Path { get; }
    public double Duration { get; }
    public ProjectFileFingerprint Fingerprint { get; }

    /// <summary>Verifies a finished recording and captures its fingerprint.</summary>
    public static async Task<BrowserRecordingFile> ConfirmAsync(string path, CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        var full = System.IO.Path.GetFullPath(path);
        var version = ProjectMediaVersion.Read(full) ?? throw new ProjectFileContentChangedException();
        if (!System.IO.Path.GetExtension(full).Equals(".mp4", StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException("The browser recording must use an MP4 container.");
        await using var input = ProjectFileFingerprint.OpenRead(full, version,
            FileOptions.RandomAccess | FileOptions.Asynchronous);
        var duration = ReadProgressiveVideo(input, token);
        input.Position = 0;
        var fingerprint = await ProjectFileFingerprint.CaptureAsync(input, version, token).ConfigureAwait(false);
        return new BrowserRecordingFile(full, duration, fingerprint);
    }

    /// <summary>Reads the file again after its source may have changed.</summary>
    public Task<BrowserRecordingFile> ReconfirmAsync(CancellationToken token = default) => ConfirmAsync(Path, token);

    public async Task<FileStream> OpenVerifiedAsync(CancellationToken token = default)
    {
        return await Fingerprint.OpenVerifiedAsync(Path, token).ConfigureAwait(false);
    }

    /// <summary>The duration of a playable, non-fragmented MP4 or MOV with a movie index.</summary>
    public static double ReadProgressiveVideo(FileStream input, CancellationToken token)
    {
        var reader = new IsoMediaReader(input, token);
        var root = reader.Children(0, input.Length).ToArray();
        if (root.Any(box => box.Type == "moof"))
            throw new InvalidDataException("The recording is not a progressive video.");
        return RecordingFinalization.InspectMovie(reader, root)
            ?? throw new InvalidDataException("The recording has no duration.");
    }

    public static (string Path, double Duration) ReadProgressiveVideo(string path, string extension, CancellationToken token)
    {
        // The extension is the final file's; the path may be a staging file, and the container is checked by its brand.
        using var input = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 65536, FileOptions.RandomAccess);
        return (input.Name, ReadProgressiveVideo(input, token));
    }

    /// <summary>The playable duration of a finished MP4, fragmented or not.</summary>
    public static double ReadPlaybackDuration(string path, CancellationToken token)
    {
        using var input = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 65536, FileOptions.RandomAccess);
        var reader = new IsoMediaReader(input, token);
        return RecordingFinalization.InspectMovie(reader, reader.Children(0, input.Length).ToArray())
            ?? throw new InvalidDataException("The video has no duration.");
    }
}
