/*
 * Keeps a usage tally and a bounded log of cloud requests in one in-memory snapshot, guarded by a
 * lock, and writes it to a JSON file after each change. Each mutator passes a function to Update.
 * Update swaps the snapshot and persists it under the lock, then raises Changed. Persist writes a
 * uniquely named temp file and moves it over the target, so a failed write leaves the previous
 * file in place. IO and access errors are swallowed after the temp file is deleted.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using ValteVik.Contracts;

namespace ValteVik.Intelligence;

public sealed partial class CloudDiagnostics
{
    private const int Capacity = 100;
    private readonly string _path;
    private CloudDiagnosticsSnapshot _snapshot;
    private readonly object _gate = new();

    public CloudDiagnostics(string path)
    {
        _path = Path.GetFullPath(path);
        _snapshot = Read();
    }

    public event Action? Changed;

    public CloudDiagnosticsSnapshot Snapshot()
    {
        lock (_gate)
            return _snapshot with { Entries = [.. _snapshot.Entries] };
    }

    internal void Record(CloudDiagnosticEntry entry) => Update(snapshot =>
    {
        // Picks the counter for the entry's operation and adds one to Succeeded; any other outcome
        // adds one to Failed.
        var count = entry.Outcome == CloudRequestOutcome.Succeeded
            ? (entry.Operation == CloudOperation.Connection ? snapshot.Connection : snapshot.Planning) with
            {
                Succeeded = (entry.Operation == CloudOperation.Connection ? snapshot.Connection : snapshot.Planning).Succeeded + 1
            }
            : (entry.Operation == CloudOperation.Connection ? snapshot.Connection : snapshot.Planning) with
            {
                Failed = (entry.Operation == CloudOperation.Connection ? snapshot.Connection : snapshot.Planning).Failed + 1
            };

        return snapshot with
        {
            Connection = entry.Operation == CloudOperation.Connection ? count : snapshot.Connection,
            Planning = entry.Operation == CloudOperation.Planning ? count : snapshot.Planning,
            LastUsedAt = entry.CompletedAt,
            Entries = [.. snapshot.Entries.TakeLast(Capacity - 1), entry]
        };
    });

    internal void RecordVisualSamples(int count) => Update(snapshot => snapshot with
    {
        VisualSamples = snapshot.VisualSamples + count,
        LastUsedAt = DateTimeOffset.Now
    });

    public void ClearLog() => Update(snapshot => snapshot with { Entries = [] });

    public void ResetUsage() => Update(snapshot => snapshot with
    {
        Planning = new(0, 0),
        Connection = new(0, 0),
        VisualSamples = 0,
        LastUsedAt = null
    });

    private void Update(Func<CloudDiagnosticsSnapshot, CloudDiagnosticsSnapshot> update)
    {
        lock (_gate)
        {
            _snapshot = update(_snapshot);
            Persist();
        }

        // Raised after the lock is released, so handlers don't hold up updates from other threads.
        Changed?.Invoke();
    }

    private void Persist()
    {
        var temp = $"{_path}.{Guid.NewGuid():N}.tmp";

        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            using (var file = new FileStream(temp, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                JsonSerializer.Serialize(file, _snapshot, ManifestJson.Options);
            File.Move(temp, _path, overwrite: true);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            try { File.Delete(temp); } catch (Exception cleanup) when (cleanup is IOException or UnauthorizedAccessException) { }
        }
    }
}
