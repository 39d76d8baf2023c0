/*
 * Holds a saved capture session as an immutable JSON record and keeps any JSON properties it does
 * not recognise, so they survive a round trip.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ValteVik.Contracts;

public sealed record SessionManifest
{
    /// <summary>
    /// Nothing in this record compares this value with SchemaVersion, so callers must do that check
    /// themselves.
    /// </summary>
    public const int CurrentSchemaVersion = 2;

    /// <summary>
    /// Every required member must be set when the record is created.
    /// </summary>
    public required int SchemaVersion { get; init; }
    public required CapturePlatform OriginPlatform { get; init; }

    public required Guid Id { get; init; }
    public required string Name { get; init; }
    public required DateTimeOffset CreatedAt { get; init; }
    public required DateTimeOffset UpdatedAt { get; init; }
    public required CaptureMode Mode { get; init; }
    public required CaptureTarget Target { get; init; }

    public LogicalRect? RegionRect { get; init; }

    public required string SourceLanguage { get; init; }

    public IntelligenceSource? NameIntelligenceSource { get; init; }

    public string? RecordingFile { get; init; }
    public double? RecordingDuration { get; init; }

    public required List<CaptureStep> Steps { get; init; }
    public required List<string> Tags { get; init; }
    public bool IsPinned { get; init; }

    public required bool IsFinished { get; init; }

    /// <summary>
    /// System.Text.Json stores unmatched JSON properties here when reading and writes them back out
    /// when writing.
    /// </summary>
    [JsonExtensionData]
    public Dictionary<string, JsonElement>? ExtensionData { get; init; }
}
