using System.Text.Json;

namespace ValteVik.Windows.Update;

public sealed record UpdateCheckState(
    string Publisher,
    string LatestVersion,
    string? PackageUri,
    bool SupportsManualHandoff,
    DateTimeOffset LastCheckedAt);

/// <summary>Keeps the last update check result in a JSON file under local app data.</summary>
public sealed class UpdateCheckStateStore
{
    /// <summary>
    /// Web defaults write camelCase names and read property names case-insensitively.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    private readonly string _path;

    public UpdateCheckStateStore() : this(Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ValteVik", "update-check.json"))
    {
    }

    public UpdateCheckStateStore(string path) => _path = path;

    /// <summary>Null when nothing is stored. A damaged file throws JsonException or InvalidDataException.</summary>
    public async Task<UpdateCheckState?> LoadAsync(CancellationToken token)
    {
        if (!File.Exists(_path)) return null;
        await using var stream = File.OpenRead(_path);
        var state = await JsonSerializer.DeserializeAsync<UpdateCheckState>(stream, Json, token).ConfigureAwait(false);
        // A file that parses to null, or has no publisher, an unparseable version, or a package
        // URI that is not absolute, counts as damaged.
        if (state is null || string.IsNullOrEmpty(state.Publisher) || !Version.TryParse(state.LatestVersion, out _)
            || state.PackageUri is not null && !Uri.IsWellFormedUriString(state.PackageUri, UriKind.Absolute))
            throw new InvalidDataException("The stored update check is damaged.");
        return state;
    }

    public async Task SaveAsync(UpdateCheckResult result, CancellationToken token)
    {
        // The version is stored as text in the same format that LoadAsync parses back with
        // Version.TryParse.
        var state = new UpdateCheckState(result.Publisher, result.LatestVersion.ToString(),
            result.PackageUri?.AbsoluteUri, result.SupportsManualHandoff, result.CheckedAt);
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        // Writing to a temporary file and then replacing the target leaves the previous file
        // intact if serialization fails or is cancelled. A leftover .tmp file is overwritten by
        // the next save.
        var temporary = _path + ".tmp";
        await using (var stream = File.Create(temporary))
            await JsonSerializer.SerializeAsync(stream, state, Json, token).ConfigureAwait(false);
        File.Move(temporary, _path, true);
    }
}
