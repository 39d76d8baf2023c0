using System.IO;

namespace ValteVik.Windows.Project;

/// <summary>Copies a media file only while it still has the reference version.</summary>
public readonly record struct RecordingMediaFile(string Path, ProjectMediaVersion Version)
{
    /// <summary>Captures a project-local media file.</summary>
    public static RecordingMediaFile Capture(string path) =>
        ProjectMediaVersion.Read(path) is { Length: > 0 } version
            ? new(path, version)
            : throw new InvalidDataException("A project asset is missing, empty, or linked.");

    /// <summary>Whether the file still has the captured version.</summary>
    public bool IsCurrent => ProjectMediaVersion.Read(Path) == Version;

    /// <summary>Throws if the media has changed.</summary>
    public void RequireCurrent()
    {
        if (!IsCurrent)
            throw new RecordingMediaChangedException();
    }

    /// <summary>Streams an unchanged media file through the captured byte length.</summary>
    public async Task CopyToAsync(Stream destination, long maximumLength, CancellationToken token)
    {
        // Cancellation is checked before any file access.
        token.ThrowIfCancellationRequested();
        RequireCurrent();
        // The limit is checked against the captured length before the file is opened.
        if (Version.Length > maximumLength)
            throw new InvalidDataException("The media file exceeds the supported size.");
        // Other handles may only read while the copy runs.
        await using var source = new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.Read, 64 * 1024,
            true);
        // A size that differs from the captured length means the file was replaced.
        if (source.Length != Version.Length)
            throw new RecordingMediaChangedException();
        var buffer = new byte[64 * 1024];
        for (var remaining = Version.Length; remaining > 0;)
        {
            // The cast is exact because the block never exceeds the 64 KiB buffer.
            var block = buffer.AsMemory(0, (int)Math.Min(remaining, buffer.Length));
            // Throws if the file shrinks during the copy.
            await source.ReadExactlyAsync(block, token).ConfigureAwait(false);
            await destination.WriteAsync(block, token).ConfigureAwait(false);
            remaining -= block.Length;
        }
        // Any extra byte means the file grew.
        if (source.ReadByte() != -1)
            throw new RecordingMediaChangedException();
        // Rechecked after copying, to catch changes made during the copy.
        RequireCurrent();
    }
}

/// <summary>Reports replacement of project media while work is running.</summary>
public sealed class RecordingMediaChangedException : IOException
{
    public RecordingMediaChangedException() : base("A project media file changed.") { }
}
