/*
 * Upgrades a version-1 project manifest to the version-2 shape and then parses it with
 * ManifestJson.Read. It fills absent or null fields with defaults and normalizes enum names. It
 * sets sourceVersion to 1 only when it performs this upgrade. Any other input goes to
 * ManifestJson.Read unchanged, with sourceVersion left null.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using ValteVik.Contracts;

namespace ValteVik.Windows.Project;

internal static class LegacyProjectPackageManifest
{
    internal static SessionManifest Read(string json) =>
        Read(json, DateTimeOffset.UtcNow, out _);

    internal static SessionManifest Read(
        string json,
        DateTimeOffset fallbackDate,
        out int? sourceVersion)
    {
        sourceVersion = null;
        using var document = JsonDocument.Parse(json);
        // A missing or null schemaVersion counts as 1. A non-object root or any other version,
        // such as 2, 1.5 or a string, skips the upgrade.
        if (document.RootElement.ValueKind != JsonValueKind.Object ||
            (document.RootElement.TryGetProperty("schemaVersion", out var version) &&
             version.ValueKind != JsonValueKind.Null &&
             (version.ValueKind != JsonValueKind.Number || !version.TryGetInt32(out var value) ||
              value != 1)))
            return ManifestJson.Read(json);

        sourceVersion = 1;
        var root = JsonNode.Parse(json)!.AsObject();
        // The date is cloned because a JsonNode can have only one parent. It then fills updatedAt
        // and each step's capturedAt through fresh clones.
        var date = root["createdAt"]?.DeepClone() ?? JsonValue.Create(fallbackDate);
        root["schemaVersion"] = 2;
        root["originPlatform"] = LegacyName(root["originPlatform"], CapturePlatform.Windows);
        // ??= assigns only when the property is missing or JSON null, so existing values survive.
        root["name"] ??= "Untitled Capture";
        root["createdAt"] ??= date;
        root["updatedAt"] ??= date.DeepClone();
        root["mode"] = LegacyName(root["mode"], CaptureMode.Steps);
        root["target"] = LegacyName(root["target"], CaptureTarget.Screen);
        root["sourceLanguage"] ??= "zh-Hans";
        root["tags"] ??= new JsonArray();
        root["isFinished"] ??= true;
        root["steps"] ??= new JsonArray();
        foreach (var node in root["steps"]!.AsArray())
        {
            if (node is not JsonObject step)
                throw new JsonException("A legacy project step must be an object.");
            step["kind"] = LegacyName(step["kind"], ActionKind.Other);
            step["target"] ??= new JsonObject();
            step["target"]!["ancestryLabels"] ??= new JsonArray();
            if (step["outcomeTarget"] is JsonObject outcome)
                outcome["ancestryLabels"] ??= new JsonArray();
            step["capturedAt"] ??= date.DeepClone();
            step["displayID"] ??= 0;
            step["displayFrame"] ??= new JsonArray(new JsonArray(0, 0), new JsonArray(0, 0));
            step["scaleFactor"] ??= 2;
            step["isOutcomeUnchangedConfirmed"] ??= false;
            step["title"] ??= "";
            step["caption"] ??= "";
            step["isSkipped"] ??= false;
            step["isFramed"] ??= true;
            step["framingTightness"] ??= 3;
            step["showsClickHighlight"] ??= true;
            step["annotations"] ??= new JsonArray();
        }
        return ManifestJson.Read(root.ToJsonString());
    }

    /// <summary>
    /// Parses case-insensitively, rejects numeric strings that name no member, uses the fallback
    /// otherwise, and writes camelCase: "SCREEN" gives "screen", and a missing value gives the
    /// fallback.
    /// </summary>
    private static string LegacyName<T>(JsonNode? node, T fallback) where T : struct, Enum =>
        JsonNamingPolicy.CamelCase.ConvertName(((
            Enum.TryParse<T>(node?.GetValue<string>(), ignoreCase: true, out var value) &&
            Enum.IsDefined(value)) ? value : fallback).ToString());
}
