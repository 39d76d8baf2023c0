/*
 * Remembers, for each project, the fingerprint of the interrupted draft the user dismissed, so the
 * notice comes back once the step count or last step changes. The map is read lazily from a JSON
 * file on first use and then cached. Each dismissal writes the full merged map to a temporary file
 * and moves it over the old one.
 */
using System.Text.Json;
using ValteVik.Windows.Storage;

namespace ValteVik.Windows.Settings;

public readonly record struct InterruptedDraftFingerprint(int StepCount, Guid? LastStepId);

public sealed class InterruptedDraftNotices(string? root = null)
{
    private readonly string _path = Path.Combine(root ?? AppStoragePaths.Root, "interrupted-drafts.json");
    private Dictionary<Guid, InterruptedDraftFingerprint>? _dismissed;

    /// <summary>
    /// Record struct equality compares both StepCount and LastStepId.
    /// </summary>
    public bool ShouldShow(Guid project, InterruptedDraftFingerprint draft) =>
        !Dismissed.TryGetValue(project, out var dismissed) || dismissed != draft;

    public async Task DismissAsync(
        IEnumerable<KeyValuePair<Guid, InterruptedDraftFingerprint>> drafts,
        CancellationToken token = default)
    {
        var next = new Dictionary<Guid, InterruptedDraftFingerprint>(Dismissed);
        foreach (var draft in drafts) next[draft.Key] = draft.Value;
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);

        var temporary = _path + $".{Guid.NewGuid():N}.saving";
        try
        {
            await File.WriteAllBytesAsync(temporary, JsonSerializer.SerializeToUtf8Bytes(next), token).ConfigureAwait(false);
            // Checked after the write so that a cancellation leaves both the stored file and the
            // cache at their old values.
            token.ThrowIfCancellationRequested();
            File.Move(temporary, _path, overwrite: true);
            _dismissed = next;
        }
        finally
        {
            File.Delete(temporary);
        }
    }

    private Dictionary<Guid, InterruptedDraftFingerprint> Dismissed =>
        _dismissed ??= Load();

    private Dictionary<Guid, InterruptedDraftFingerprint> Load()
    {
        try
        {
            using var input = File.OpenRead(_path);
            return JsonSerializer.Deserialize<Dictionary<Guid, InterruptedDraftFingerprint>>(input) ?? [];
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or JsonException)
        {
            // A missing, unreadable or corrupt file counts as nothing dismissed.
            return [];
        }
    }
}
