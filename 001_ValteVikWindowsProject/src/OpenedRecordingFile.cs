namespace ValteVik.Windows.Project;

/// <summary>
/// A recording pinned for an editor: its captured version and content hash, with a read handle
/// held open (deletion still allowed) until the editor closes it. Closed is cancelled on dispose.
/// </summary>
public sealed class OpenedRecordingFile : IDisposable, IAsyncDisposable
{
    private readonly FileStream _pin;
    private readonly CancellationTokenSource _closed = new();

    private OpenedRecordingFile(FileStream pin, RecordingMediaFile file, ProjectFileFingerprint fingerprint)
    {
        _pin = pin;
        File = file;
        Fingerprint = fingerprint;
        Closed = _closed.Token;
    }

    public RecordingMediaFile File { get; }
    public ProjectFileFingerprint Fingerprint { get; }
    public CancellationToken Closed { get; }

    /// <summary>Opens and hashes the file; a fingerprint that differs from the expected one fails.</summary>
    public static async Task<OpenedRecordingFile> OpenAsync(string path, ProjectFileFingerprint? expected,
        CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        var full = Path.GetFullPath(path);
        var version = ProjectMediaVersion.Read(full) ?? throw new ProjectFileContentChangedException();
        if (expected is not null && expected.Version != version) throw new ProjectFileContentChangedException();
        var pin = ProjectFileFingerprint.OpenRead(full, version,
            FileOptions.SequentialScan | FileOptions.Asynchronous, FileShare.Read | FileShare.Delete);
        try
        {
            var fingerprint = await ProjectFileFingerprint.CaptureAsync(pin, version, token).ConfigureAwait(false);
            if (expected is not null && fingerprint != expected) throw new ProjectFileContentChangedException();
            return new OpenedRecordingFile(pin, new RecordingMediaFile(full, version), fingerprint);
        }
        catch
        {
            await pin.DisposeAsync().ConfigureAwait(false);
            throw;
        }
    }

    public bool Matches(string path) => string.Equals(Path.GetFullPath(path), File.Path,
        OperatingSystem.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);

    public void RequireCurrent()
    {
        if (_closed.IsCancellationRequested || !File.IsCurrent) throw new ProjectFileContentChangedException();
    }

    /// <summary>Opens a new read stream on the pinned version.</summary>
    public Task<FileStream> OpenReadAsync(CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        RequireCurrent();
        return Task.FromResult(ProjectFileFingerprint.OpenRead(File.Path, File.Version,
            FileOptions.SequentialScan | FileOptions.Asynchronous, FileShare.Read | FileShare.Delete));
    }

    public void Dispose()
    {
        if (_closed.IsCancellationRequested) return;
        _closed.Cancel();
        _pin.Dispose();
    }

    public ValueTask DisposeAsync()
    {
        Dispose();
        return ValueTask.CompletedTask;
    }
}

internal static class FileShareProbe
{
    /// <summary>Opens an existing file for asynchronous reading while others may still write or delete it.</summary>
    internal static Task<FileStream> OpenForReadAsync(string path) => Task.FromResult(new FileStream(path,
        FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete, 65536, FileOptions.Asynchronous));
}
