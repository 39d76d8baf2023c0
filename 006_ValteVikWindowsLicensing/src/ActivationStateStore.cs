using System.Text.Json;

namespace ValteVik.Windows.Licensing;

/// <summary>
/// Keeps the activation state as one JSON file, replaced whole on every save.
/// </summary>
public sealed class ActivationStateStore
{
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };
    private readonly string _path;

    public ActivationStateStore() : this(Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ValteVik", "Licensing", "activation.json"))
    {
    }

    internal ActivationStateStore(string path) => _path = path;

    public ActivationState? Load()
    {
        if (!File.Exists(_path)) return null;
        using FileStream stream = File.OpenRead(_path);
        return JsonSerializer.Deserialize<ActivationState>(stream, JsonOptions);
    }

    public void Save(ActivationState state)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        // A fresh staging name per save keeps concurrent saves apart, and the move over the target
        // means a reader sees the old file or the new one, never a partial write.
        string staging = _path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            File.WriteAllBytes(staging, JsonSerializer.SerializeToUtf8Bytes(state, JsonOptions));
            File.Move(staging, _path, overwrite: true);
        }
        finally
        {
            // Only a failed save leaves the staging file behind; after the move its name no longer
            // exists.
            File.Delete(staging);
        }
    }

    public void Remove()
    {
        if (File.Exists(_path)) File.Delete(_path);
    }
}
