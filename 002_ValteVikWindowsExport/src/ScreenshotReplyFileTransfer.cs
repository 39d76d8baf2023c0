namespace ValteVik.Windows.Export;

/// Stages preview-only exports until a recipient accepts a paste.
public sealed class ScreenshotReplyFileTransfer : IDisposable
{
    private readonly object _gate = new();
    private readonly Dictionary<string, DirectoryInfo> _pending = new(StringComparer.OrdinalIgnoreCase);
    private DirectoryInfo? _workspace;
    private bool _disposed;
    private int _writesInProgress;

    /// Renders the PNG only after its owning preview is confirmed present.
    public async Task<string> StageAsync(
        ScreenshotReplyDelivery delivery,
        Func<ExportEntitlement> currentEntitlement,
        CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        if (delivery.Target is null)
        {
            throw new InvalidDataException("A preview file must belong to one screenshot.");
        }
        delivery.RequireCurrentSources();

        string path;
        lock (_gate)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            // The workspace is created on first use. Each staging gets its own GUID subdirectory,
            // so every file can keep the same name "ValteVik.png" without collisions, and
            // discarding it removes the whole subdirectory.
            _workspace ??= Directory.CreateTempSubdirectory("ValteVik-Screenshots-");
            var directory = _workspace.CreateSubdirectory(Guid.NewGuid().ToString("N"));
            path = Path.Combine(directory.FullName, "ValteVik.png");
            _pending.Add(path, directory);
            // Counts unfinished saves so that Dispose during the await below leaves the workspace
            // in place; the last save to finish cleans up in its finally block.
            _writesInProgress++;
        }

        try
        {
            await delivery.SaveAsync(
                path,
                null,
                ScreenshotReplyFormat.Png,
                currentEntitlement,
                token).ConfigureAwait(false);
            token.ThrowIfCancellationRequested();
            // Sources are checked again because the screenshot may have changed while the PNG was
            // being written.
            delivery.RequireCurrentSources();
            lock (_gate)
            {
                // A path is never returned after disposal. Throwing here sends the path through
                // Discard.
                ObjectDisposedException.ThrowIf(_disposed, this);
            }
            return path;
        }
        catch
        {
            Discard(path);
            throw;
        }
        finally
        {
            lock (_gate)
            {
                _writesInProgress--;
                RemoveClosedWorkspace();
            }
        }
    }

    /// Removes a path when the system paste was cancelled or refused.
    public void Discard(string path)
    {
        lock (_gate)
        {
            if (_pending.Remove(path, out var directory))
            {
                Remove(directory);
            }
        }
    }

    /// Keeps the exact completed file whose ownership the system accepted.
    public void KeepForRecipient(string path)
    {
        lock (_gate)
        {
            // The path leaves _pending without being deleted, so disposal never removes a file the
            // recipient accepted.
            _pending.Remove(path);
        }
    }

    public void Dispose()
    {
        lock (_gate)
        {
            _disposed = true;
            RemoveClosedWorkspace();
        }
    }

    private void RemoveClosedWorkspace()
    {
        if (!_disposed || _writesInProgress > 0 || _workspace is null)
        {
            return;
        }
        foreach (var directory in _pending.Values)
        {
            Remove(directory);
        }
        _pending.Clear();
        // Non-recursive, so the delete fails quietly while kept files remain inside the workspace.
        Remove(_workspace, recursive: false);
        _workspace = null;
    }

    private static void Remove(DirectoryInfo directory, bool recursive = true)
    {
        try
        {
            directory.Delete(recursive);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // A recipient may still hold its path.
        }
    }
}
