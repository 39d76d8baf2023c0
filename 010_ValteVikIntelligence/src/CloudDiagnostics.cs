namespace ValteVik.Intelligence;

/// <summary>
/// Client-side cloud activity diagnostics. Only request outcomes are recorded.
/// </summary>
public sealed record CloudDiagnosticEntry(
    DateTimeOffset CompletedAt,
    CloudOperation Operation,
    CloudRequestOutcome Outcome,
    long Milliseconds,
    int? HttpStatus = null,
    int VisualSamples = 0);

/// <summary>
/// Total is derived. With Succeeded 3 and Failed 1, Total is 4.
/// </summary>
public sealed record CloudUsageCount(int Succeeded = 0, int Failed = 0)
{
    public int Total => Succeeded + Failed;
}

/// <summary>Diagnostics shown for plan refinement and an on-demand connection test.</summary>
public sealed record CloudDiagnosticsSnapshot(
    CloudUsageCount Planning,
    CloudUsageCount Connection,
    DateTimeOffset? LastUsedAt,
    CloudDiagnosticEntry[] Entries,
    int VisualSamples = 0)
{
    /// <summary>
    /// Zero counts for both categories, no last-use time, no entries, and zero visual samples.
    /// </summary>
    internal static CloudDiagnosticsSnapshot Empty => new(
        new CloudUsageCount(),
        new CloudUsageCount(),
        LastUsedAt: null,
        []);
}

public sealed partial class CloudDiagnostics
{
    /// <summary>
    /// Loads the saved snapshot; a missing, unreadable or damaged file starts empty.
    /// </summary>
    private CloudDiagnosticsSnapshot Read()
    {
        try
        {
            using var file = File.OpenRead(_path);
            var snapshot = System.Text.Json.JsonSerializer.Deserialize<CloudDiagnosticsSnapshot>(file, ValteVik.Contracts.ManifestJson.Options);
            return snapshot is { Planning: not null, Connection: not null }
                ? snapshot with { Entries = snapshot.Entries ?? [] }
                : CloudDiagnosticsSnapshot.Empty;
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or System.Text.Json.JsonException)
        {
            return CloudDiagnosticsSnapshot.Empty;
        }
    }
}
