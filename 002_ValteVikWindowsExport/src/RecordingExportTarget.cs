/*
 * Records the destination of a recording export and what was there before, so later steps can
 * prove that neither the source nor the destination changed. CaptureAsync resolves the path and
 * confirms the source. If a file already exists there, it hashes that file as the version that may
 * be replaced. RequireCurrent and VerifyReplacementAsync compare against that snapshot, and
 * SetPublishedFile records the result.
 */
using System.IO;
using System.Security.Cryptography;
using ValteVik.Windows.Project;

namespace ValteVik.Windows.Export;

public sealed class RecordingExportTarget
{
    private readonly RecordingExportSource _source;
    /// <summary>
    /// Hash and version of the file that was at the destination at capture time, or null when there
    /// was none.
    /// </summary>
    private readonly RecordingExportedFile? _previous;

    private RecordingExportTarget(RecordingExportSource source, string path, RecordingExportedFile? previous)
    {
        _source = source;
        Path = path;
        _previous = previous;
    }

    public string Path { get; }
    public RecordingExportedFile? PublishedFile { get; private set; }
    /// <summary>
    /// True only when a file existed at the destination during capture.
    /// </summary>
    internal bool ReplaceExisting => _previous is not null;
    internal bool TracksSpeechCaptions => _source.TracksSpeechCaptions;
    internal bool UsesUnsavedStandardCanvas => _source.UsesUnsavedStandardCanvas;
    internal CancellationToken EditorClosed => _source.EditorClosed;

    public static async Task<RecordingExportTarget> CaptureAsync(
        RecordingExportSource source,
        string destination,
        string extension,
        CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        (_, string path) = EditedRecordingFiles.GetPaths(source.Path, destination, extension);
        await source.ConfirmContentsAsync(token).ConfigureAwait(false);

        RecordingExportedFile? previous = null;
        // Null means nothing exists at the path; a directory, a link or an unreadable file throws.
        ProjectMediaVersion? original = ReadDestination(path);
        if (original is { } version)
        {
            try
            {
                // The existing file is hashed at its own path, so later checks compare it against
                // its own earlier state.
                previous = await RecordingExportedFile.CaptureAsync(path, path, version, token)
                    .ConfigureAwait(false);
            }
            catch (Exception exception) when (exception is RecordingExportResultChangedException
                or FileNotFoundException or DirectoryNotFoundException)
            {
                // A file that vanishes or changes while it is being hashed counts as a changed
                // destination.
                throw new RecordingExportDestinationChangedException();
            }
        }

        RecordingExportTarget target = new(source, path, previous);
        // Checked once right away, so a target is never returned already stale.
        target.RequireCurrent(source.Path, path);
        return target;
    }

    internal void RequireCurrent(string source, string destination)
    {
        // Paths are compared case-insensitively; a mismatch is a caller error, not a changed file.
        if (!string.Equals(source, _source.Path, StringComparison.OrdinalIgnoreCase) ||
            !string.Equals(destination, Path, StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException("The recording export does not match the confirmed source and destination.");
        }

        _source.RequireCurrent();
        ProjectMediaVersion? current = ReadDestination(Path);
        ProjectMediaVersion? confirmed = _previous?.Version;
        // Two nulls (the destination is still absent) pass. A file that appears, disappears or
        // changes version throws.
        if (current != confirmed) throw new RecordingExportDestinationChangedException();
    }

    internal Task<IDisposable> OpenConfirmedSourceAsync(CancellationToken token) =>
        _source.OpenConfirmedContentsAsync(token);

    internal Task<IDisposable> OpenConfirmedMediaAsync(CancellationToken token) =>
        _source.OpenConfirmedMediaAsync(token);

    internal Task<IDisposable> OpenConfirmedEditStateAsync(CancellationToken token) =>
        _source.OpenConfirmedEditStateAsync(token);

    internal async Task VerifySourceContentsAsync(CancellationToken token)
    {
        // Opening the confirmation is the check itself; it is released at once.
        using var confirmation = await OpenConfirmedSourceAsync(token).ConfigureAwait(false);
    }

    internal async Task VerifyReplacementAsync(CancellationToken token)
    {
        // Without a previous file there is nothing to verify.
        if (_previous is null) return;
        try
        {
            await using FileStream _ = await _previous.OpenVerifiedAsync(token).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is RecordingExportResultChangedException
            or FileNotFoundException or DirectoryNotFoundException)
        {
            throw new RecordingExportDestinationChangedException();
        }
    }

    internal void SetPublishedFile(RecordingExportedFile file) => PublishedFile = file;

    private static ProjectMediaVersion? ReadDestination(string path)
    {
        var info = new FileInfo(path);
        // A directory or a link at the destination is refused outright.
        if (Directory.Exists(path) || info.LinkTarget is not null)
            throw new RecordingExportDestinationChangedException();
        ProjectMediaVersion? version = ProjectMediaVersion.Read(path);
        // An existing file whose version cannot be read is treated as changed.
        if (info.Exists && version is null) throw new RecordingExportDestinationChangedException();
        return version;
    }
}

public sealed class RecordingExportDestinationChangedException : IOException
{
    public RecordingExportDestinationChangedException()
        : base("The selected recording export destination changed.")
    {
    }
}
