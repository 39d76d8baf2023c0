/*
 * Keeps a library of at most 12 named canvas styles as one JSON array file under a storage root.
 * LoadAsync reads and checks the whole file, and one bad entry rejects the library instead of
 * being skipped. SaveAsync and DeleteAsync both go through UpdateAsync. Under a process-wide gate,
 * UpdateAsync reloads the file, applies a change to the list, writes the result to a uniquely
 * named staging file and moves it over the library. The caller's canEdit callback is checked
 * before waiting, after entering the gate and again just before the move.
 */
using ValteVik.Windows.Storage;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ValteVik.Windows.Project;

public sealed class RecordingStylePresetStore
{
    /// <summary>
    /// Name lengths are counted in text elements, so a letter followed by a combining accent counts
    /// as one.
    /// </summary>
    private const int MaximumPresets = 12, MaximumNameElements = 60, MaximumFileBytes = 36 * 1024 * 1024;
    /// <summary>
    /// The gate is static, so it orders writes across every instance in this process, even
    /// instances with different roots.
    /// </summary>
    private static readonly SemaphoreSlim WriteGate = new(1);
    private static readonly JsonSerializerOptions JsonOptions = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    private readonly string _path;

    public RecordingStylePresetStore(string? root = null)
    {
        _path = Path.Combine(root ?? AppStoragePaths.Root, "VideoStylePresets.json");
    }

    public async Task<IReadOnlyList<RecordingStylePreset>> LoadAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // A missing file or parent directory reads as an empty library, while a linked directory
        // or a non-regular file throws.
        if (!CheckFile()) return [];
        await using var file = new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete,
            8192, FileOptions.Asynchronous | FileOptions.SequentialScan);
        // The size is checked before parsing, so an oversized file is never read into memory.
        if (file.Length > MaximumFileBytes)
            throw new InvalidDataException("The recording style preset library exceeds its size limit.");
        using var document = await JsonDocument.ParseAsync(file, cancellationToken: cancellationToken)
                                                .ConfigureAwait(false);
        if (document.RootElement.ValueKind != JsonValueKind.Array ||
            document.RootElement.GetArrayLength() > MaximumPresets)
            throw new InvalidDataException("The recording style preset library has an invalid format.");
        var presets = new List<RecordingStylePreset>();
        var identifiers = new HashSet<Guid>();
        var names = new HashSet<string>(StringComparer.Ordinal);
        foreach (var value in document.RootElement.EnumerateArray())
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Ids must be non-empty and unique. Names are compared after NFC normalization, so a
            // composed and a decomposed spelling of the same name count as duplicates.
            if (value.ValueKind != JsonValueKind.Object ||
                !value.TryGetProperty("id", out var id) || id.ValueKind != JsonValueKind.String ||
                !id.TryGetGuid(out var identifier) || identifier == Guid.Empty || !identifiers.Add(identifier) ||
                !value.TryGetProperty("name", out var name) || name.ValueKind != JsonValueKind.String ||
                name.GetString() is not { } title || string.IsNullOrWhiteSpace(title) ||
                new StringInfo(title).LengthInTextElements > MaximumNameElements || !names.Add(NameKey(title)))
                throw new InvalidDataException("The recording style preset library contains an invalid entry.");
            presets.Add(new(identifier, title, RecordingCanvas.Read(value)));
        }
        return presets.AsReadOnly();
    }

    public Task<IReadOnlyList<RecordingStylePreset>> SaveAsync(string name, RecordingCanvas canvas,
        Func<bool> canEdit, CancellationToken cancellationToken = default)
    {
        // The name is trimmed and cut to 60 text elements, so a blank name becomes empty and is
        // rejected.
        var title = NormalizeName(name);
        if (title.Length == 0) throw new ArgumentException("A style preset must have a name.", nameof(name));
        if (!canvas.IsValid) throw new InvalidDataException("The preset cannot use the requested canvas style.");
        // The lambda returns false when nothing changed, which tells UpdateAsync to skip the write
        // and return the current list.
        return UpdateAsync(canEdit, presets =>
        {
            var key = NameKey(title);
            // A match by normalized name keeps the stored id and spelling and replaces only the
            // canvas.
            var index = presets.FindIndex(preset => NameKey(preset.Name) == key);
            if (index >= 0)
            {
                if (presets[index].Canvas == canvas) return false;
                presets[index] = presets[index] with { Canvas = canvas };
            }
            else
            {
                // The limit applies only to additions, so at 12 presets an existing name can still
                // be updated.
                if (presets.Count == MaximumPresets) throw new RecordingStylePresetLimitException();
                presets.Add(new(Guid.NewGuid(), title, canvas));
            }
            return true;
        }, cancellationToken);
    }

    public Task<IReadOnlyList<RecordingStylePreset>> DeleteAsync(Guid id, Func<bool> canEdit,
        CancellationToken cancellationToken = default) =>
        UpdateAsync(canEdit, presets => presets.RemoveAll(preset => preset.Id == id) > 0, cancellationToken);

    private static string NormalizeName(string name)
    {
        ArgumentNullException.ThrowIfNull(name);
        var value = new StringInfo(name.Trim());
        // Math.Min keeps the substring in range when the name is shorter than 60 elements.
        return value.SubstringByTextElements(0, Math.Min(value.LengthInTextElements, MaximumNameElements));
    }

    private static string NameKey(string name) => name.Normalize(NormalizationForm.FormC);

    private async Task<IReadOnlyList<RecordingStylePreset>> UpdateAsync(Func<bool> canEdit,
        Func<List<RecordingStylePreset>, bool> update, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(canEdit);
        cancellationToken.ThrowIfCancellationRequested();
        // The first check fails fast before waiting on the gate; the check after entering repeats
        // it because editing rights may change while waiting.
        RequireEditing(canEdit);
        await WriteGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        // A fresh GUID in the staging name, combined with CreateNew, keeps concurrent or leftover
        // staging files from colliding.
        var staging = _path + $".{Guid.NewGuid():N}.saving";
        try
        {
            RequireEditing(canEdit);
            // The list is reloaded inside the gate so the change applies to the latest file. A
            // library that fails validation blocks every edit.
            var presets = (await LoadAsync(cancellationToken).ConfigureAwait(false)).ToList();
            if (!update(presets)) return presets.AsReadOnly();
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            // Only the exception matters here; the returned existence flag is not needed.
            CheckFile();
            await using (var file = new FileStream(staging, FileMode.CreateNew, FileAccess.Write,
                FileShare.None, 8192, FileOptions.Asynchronous | FileOptions.WriteThrough))
            {
                await JsonSerializer.SerializeAsync(file, presets.Select(ToJson).ToArray(), JsonOptions,
                    cancellationToken).ConfigureAwait(false);
                // Output larger than LoadAsync accepts is rejected before it can replace the
                // library.
                if (file.Length > MaximumFileBytes) throw new RecordingStylePresetLimitException();
                await file.FlushAsync(cancellationToken).ConfigureAwait(false);
                // FlushAsync empties the stream buffer to the OS, and Flush(true) then asks the OS
                // to write the data to disk before the move.
                file.Flush(flushToDisk: true);
            }
            CheckFile();
            RequireEditing(canEdit);
            cancellationToken.ThrowIfCancellationRequested();
            // The move with overwrite swaps the staged file in as a single step, so readers see
            // either the old library or the new one.
            File.Move(staging, _path, overwrite: true);
            return presets.AsReadOnly();
        }
        finally
        {
            // The staging file remains only if a step before the move failed. The nested finally
            // releases the gate even if the delete throws.
            try { if (File.Exists(staging)) File.Delete(staging); }
            finally { WriteGate.Release(); }
        }
    }

    private bool CheckFile()
    {
        var directory = new DirectoryInfo(Path.GetDirectoryName(_path)!);
        // This rejects a directory that is a symbolic link or that carries the reparse-point
        // attribute.
        if (directory.LinkTarget is not null ||
            directory.Exists && directory.Attributes.HasFlag(FileAttributes.ReparsePoint))
            throw new IOException("The recording style preset directory must be a regular directory.");
        try
        {
            if ((File.GetAttributes(_path) & (FileAttributes.Directory | FileAttributes.ReparsePoint)) != 0)
                throw new IOException("The recording style preset library must be a regular file.");
            return true;
        }
        catch (FileNotFoundException)
        {
            return false;
        }
        catch (DirectoryNotFoundException)
        {
            return false;
        }
    }

    private static JsonObject ToJson(RecordingStylePreset preset)
    {
        var value = new JsonObject();
        // The canvas writes its own properties into a nested "style" object.
        preset.Canvas.Write(value);
        return new()
        {
            ["id"] = preset.Id.ToString(),
            ["name"] = preset.Name,
            ["style"] = value
        };
    }

    private static void RequireEditing(Func<bool> canEdit)
    {
        if (!canEdit()) throw new RecordingEditAccessException();
    }
}
