namespace ValteVik.Contracts;

/// <summary>How generated guide text should read. OutputLanguage "source" means the recording's language.</summary>
public sealed record IntelligencePreferences
{
    public DocumentAudience Audience { get; init; } = DocumentAudience.General;
    public DocumentDetailLevel DetailLevel { get; init; } = DocumentDetailLevel.Balanced;
    public DocumentTone Tone { get; init; } = DocumentTone.Helpful;
    public string OutputLanguage { get; init; } = "source";
}

/// <summary>Wire request sent to the intelligence planner.</summary>
public sealed record IntelligenceRequest
{
    public required int ProtocolVersion { get; init; }
    public required string Language { get; init; }
    public required IntelligencePreferences Preferences { get; init; }
    public required List<IntelligenceRequestStep> Steps { get; init; }
}
