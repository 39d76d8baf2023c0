/*
 * Declares init-only records for a structured response: an optional protocol version, title and
 * step list, where each step needs only its Guid and leaves every other field nullable, so readers
 * must handle any of them being absent.
 */
using System.Collections.Generic;

namespace ValteVik.Contracts;

/// <summary>
/// Unlike the response records, every member here is required, so an instance cannot be created
/// without all four values.
/// </summary>
public sealed record IntelligenceResultEvidence
{
    public required OutcomeEvidenceKind Kind { get; init; }
    public required double ChangedPixelRatio { get; init; }
    public required List<OutcomeEvidenceSource> Sources { get; init; }
    public required double Confidence { get; init; }
}

public sealed record IntelligenceResponse
{
    public int? ProtocolVersion { get; init; }
    public string? DocumentTitle { get; init; }
    public List<IntelligenceResponseStep>? Steps { get; init; }
}

public sealed record IntelligenceResponseStep
{
    public required System.Guid Id { get; init; }
    public string? Title { get; init; }
    public string? Caption { get; init; }
    public bool? Keep { get; init; }
    public double? Confidence { get; init; }
    public string? Reason { get; init; }
    public string? ActionTarget { get; init; }
    public string? ObservedResult { get; init; }
    public IntelligenceFlowRelation? FlowRelation { get; init; }
    public List<IntelligenceEvidenceSource>? EvidenceSources { get; init; }
}

public sealed record IntelligenceFlowRelation
{
    public required StepFlowRelationKind Kind { get; init; }
    /// <summary>
    /// Nullable, so a relation can carry its kind without naming another step.
    /// </summary>
    public System.Guid? RelatedStepID { get; init; }
}
