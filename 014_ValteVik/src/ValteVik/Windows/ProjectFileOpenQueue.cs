/*
 * Queues project files handed over by Windows so they open one at a time. Offer wraps each
 * activation in a QueuedProjectFile whose preparation task holds one of three things: an accepted
 * source, a captured source-changed error, or the caller's prepare call. StartNext moves the head
 * into the single active slot, and FinishAsync clears that slot, requeuing or pausing as the open
 * result requires. Snapshot and Matches let callers detect changes made while they were awaiting.
 */
using System.Runtime.ExceptionServices;
using ValteVik.Windows.Project;

namespace ValteVik.Windows;

/// One selected project path, with its pending preparation while the app is still launching.
internal sealed record ProjectFileActivation(string Path, ProjectFileOpenSource? Accepted = null, bool HoldUntilRequested = false, bool SourceUnavailable = false)
{
    public static ProjectFileActivation FromRestart(ProjectFileRestartRequest request)
        => new(request.Path, request.Source, request.HoldUntilRequested, request.Source is null);
}

/// Completed or pending preparation for a selected project path.
internal sealed record QueuedProjectFile(
    string Path,
    Task<(ProjectFileOpenSource? Source, ExceptionDispatchInfo? PreparationError)> Preparation)
{
    public async Task<ProjectFileOpenSource?> GetSourceAsync()
    {
        // Preparation errors are carried in the task result instead of faulting the task, so they
        // are rethrown here with their original stack trace.
        var (source, error) = await Preparation.ConfigureAwait(true);
        error?.Throw();
        return source;
    }
}

/// Ordered project files that are supplied by Windows but not necessarily shown yet.
internal sealed class ProjectFileOpenQueue
{
    private readonly List<QueuedProjectFile> _pending = [];
    private QueuedProjectFile? _active;

    public int Count => _pending.Count;
    public bool IsOpening => _active is not null;
    public bool IsPaused { get; private set; }
    public long RequestRevision { get; private set; }

    public bool Offer(
        IEnumerable<ProjectFileActivation> files,
        Func<string, Task<(ProjectFileOpenSource? Source, ExceptionDispatchInfo? PreparationError)>> prepare)
    {
        var changed = false;
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var selected in files)
        {
            string path;
            // Paths are normalized so that later comparisons ignore case. Paths that cannot be
            // normalized are skipped without error, and a repeat within one offer keeps only the
            // first occurrence.
            try { path = Path.GetFullPath(selected.Path); }
            catch (Exception exception) when (exception is ArgumentException or NotSupportedException or IOException) { continue; }
            if (!seen.Add(path)) continue;

            var isActive = string.Equals(_active?.Path, path, StringComparison.OrdinalIgnoreCase);
            // A re-offer of the file being opened is ignored when it carries an accepted source
            // with the same contents as the active file's completed preparation and no newer copy
            // is pending.
            if (isActive && selected.Accepted is { } accepted
                && _active!.Preparation.IsCompletedSuccessfully
                && _active.Preparation.Result.Source is { } activeSource
                && activeSource.MatchesContents(accepted)
                && FindPending(path) is null)
            {
                continue;
            }
            // An accepted source needs no preparation, and an activation marked source-unavailable
            // fails later, in GetSourceAsync. Only the remaining activations call prepare.
            var preparation = selected.Accepted is { } selectedSource
                ? Task.FromResult<(ProjectFileOpenSource? Source, ExceptionDispatchInfo? PreparationError)>((selectedSource, null))
                : selected.SourceUnavailable
                    ? Task.FromResult<(ProjectFileOpenSource? Source, ExceptionDispatchInfo? PreparationError)>(
                        (null, ExceptionDispatchInfo.Capture(new ProjectPackageSourceChangedException())))
                    : prepare(path);
            var file = new QueuedProjectFile(path, preparation);
            var index = _pending.FindIndex(item => string.Equals(item.Path, path, StringComparison.OrdinalIgnoreCase));
            // A pending entry for the same path is replaced in place, keeping its position. A new
            // copy of the active file goes first so it opens next, and anything else joins the
            // end.
            if (index >= 0) _pending[index] = file; else if (isActive) _pending.Insert(0, file); else _pending.Add(file);
            // One held activation pauses the whole queue; later offers never unpause it.
            IsPaused |= selected.HoldUntilRequested;
            changed = true;
        }
        if (changed) RequestRevision++;
        return changed;
    }

    public QueuedProjectFile? StartNext()
    {
        // Returns null while paused, while another file is active, or when nothing is pending.
        if (IsPaused || _active is not null || _pending.Count == 0) return null;
        _active = _pending[0];
        _pending.RemoveAt(0);
        return _active;
    }

    public async Task FinishAsync(ProjectOpenResult result)
    {
        var file = _active;
        if (file is null) return;
        try
        {
            // PauseAndKeep puts the file back at the head unless a newer entry for its path was
            // queued meanwhile. Pause leaves the queue unpaused if nothing is pending.
            if (result == ProjectOpenResult.PauseAndKeep && FindPending(file.Path) is null)
            {
                _pending.Insert(0, file);
            }
            if (result is ProjectOpenResult.Cancelled or ProjectOpenResult.PauseAndKeep) Pause();
            if (result == ProjectOpenResult.Opened)
            {
                // After a successful open, a pending copy with identical contents is dropped so
                // the same file does not open twice.
                var (source, _) = await file.Preparation.ConfigureAwait(true);
                if (source is not null) await RemovePendingDuplicateAsync(source).ConfigureAwait(true);
            }
        }
        finally
        {
            _active = null;
        }
    }

    public void Pause() => IsPaused = _pending.Count > 0;

    public QueuedProjectFile? FindPending(string path) => _pending.FirstOrDefault(file => string.Equals(file.Path, path, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// True when a newer copy of the active request's path was queued during its open.
    /// </summary>
    public bool IsSuperseded(QueuedProjectFile request)
        => ReferenceEquals(request, _active) && FindPending(request.Path) is not null;

    public void RemovePending(QueuedProjectFile? file)
    {
        if (file is not null) _pending.Remove(file);
        if (_pending.Count == 0) IsPaused = false;
    }

    public async Task RemovePendingDuplicateAsync(ProjectFileOpenSource source)
    {
        QueuedProjectFile? file;
        ProjectFileOpenSource? fileSource;
        do
        {
            file = FindPending(source.Path);
            if (file is null) return;
            fileSource = (await file.Preparation.ConfigureAwait(true)).Source;
        } while (!ReferenceEquals(FindPending(source.Path), file));
        if (fileSource is not null && source.MatchesContents(fileSource)) RemovePending(file);
    }

    public void DeferFirst(ProjectFileOpenSource source, bool preferPending = false)
    {
        var existing = FindPending(source.Path);
        RemovePending(existing);
        // With preferPending the existing pending entry is kept. Otherwise a completed entry
        // holding source is used. The queue is paused either way, even if RemovePending just
        // cleared the flag.
        _pending.Insert(0, preferPending && existing is not null ? existing : new QueuedProjectFile(source.Path, Task.FromResult<(ProjectFileOpenSource?, ExceptionDispatchInfo?)>((source, null))));
        IsPaused = true;
    }
    public void Resume() => IsPaused = false;
    public void Clear() { _pending.Clear(); IsPaused = false; }
    public QueuedProjectFile[] Snapshot() => [.. _pending];
    /// <summary>
    /// Record equality compares each entry's path and its preparation task reference, so a replaced
    /// entry counts as a change.
    /// </summary>
    public bool Matches(QueuedProjectFile[] snapshot, bool paused) => paused == IsPaused && snapshot.SequenceEqual(_pending);

    /// Caller-supplied project files outrank launch-only options. A restarted
    /// single-instance process receives those same paths plus the new file.
    public async Task<string?> CaptureRestartArgumentsAsync()
    {
        if (IsOpening) return null;
        var snapshot = Snapshot();
        var wasPaused = IsPaused;
        var requests = new List<ProjectFileRestartRequest>(snapshot.Length);
        foreach (var item in snapshot)
        {
            var (source, error) = await item.Preparation.ConfigureAwait(true);
            // Only cancellation is rethrown. Other preparation errors are recorded as a null
            // source.
            if (error?.SourceException is OperationCanceledException) error.Throw();
            requests.Add(new ProjectFileRestartRequest(item.Path, source, wasPaused));
        }

        // Arguments are returned only if no open started during the awaits, the queue and pause
        // state are unchanged, and the restart arguments can be built.
        return !IsOpening
            && Matches(snapshot, wasPaused)
            && ProjectFileOpenSource.TryCreateRestartQueueArguments(requests, out var arguments)
                ? arguments
                : null;
    }
}
