using System.Text.Json;
using System.Text.Json.Serialization;

namespace ValteVik.Contracts;

/// <summary>
/// The JSON form of project manifests: camelCase names, enums as camelCase strings, geometry as arrays,
/// absent optionals left out.
/// </summary>
public static class ManifestJson
{
    public static JsonSerializerOptions Options { get; } = CreateOptions();

    private static JsonSerializerOptions CreateOptions()
    {
        var options = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, allowIntegerValues: false) }
        };
        options.MakeReadOnly(populateMissingResolver: true);
        return options;
    }

    public static SessionManifest Read(string json) =>
        JsonSerializer.Deserialize<SessionManifest>(json, Options)
        ?? throw new JsonException("The project manifest is empty.");
}
