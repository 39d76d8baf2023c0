using System.Text.Json.Serialization;

namespace ValteVik.Contracts;

/// <summary>
/// Optional readback about how ValteVik arrived at a guide step, kept separate from
/// the normalized action/result summary so a recording can carry both what happened and
/// why it happened.
/// </summary>
public sealed record StepIntelligence
{
    /// <summary>Origin of this snapshot.</summary>
    public required IntelligenceSource Source { get; init; }
    /// <summary>Normalized 0.0..1.0 confidence assigned to the snapshot.</summary>
    public required double Confidence { get; init; }
    /// <summary>Plain-English explanation of why this summary was chosen.</summary>
    public string? Reason { get; init; }
    /// <summary>Short human-readable description of the action's target.</summary>
    public string? ActionTarget { get; init; }
    /// <summary>Short human-readable description of the observed result.</summary>
    public string? ObservedResult { get; init; }
    /// <summary>Attribution inferred from the action-to-result relationship; see <see cref="StepFlowRelation"/>.</summary>
    public StepFlowRelation? FlowRelation { get; init; }
    /// <summary>Structured evidence that supports the summary. Mirrors (does not replace) <see cref="Reason"/>/<see cref="ActionTarget"/>/<see cref="ObservedResult"/>.</summary>
    public List<IntelligenceEvidenceSource> EvidenceSources { get; init; } = new();

    /// <summary>
    /// Returns a snapshot that keeps the target, result and flow relation of
    /// <paramref name="prior"/>, attributed to the author with full confidence and the given reason.
    /// </summary>
    public static StepIntelligence AttributedToAuthor(StepIntelligence? prior, string reason) =>
        new()
        {
            Source = IntelligenceSource.Author,
            Confidence = 1.0,
            Reason = reason,
            ActionTarget = prior?.ActionTarget,
            ObservedResult = prior?.ObservedResult,
            FlowRelation = prior?.FlowRelation,
            EvidenceSources = (prior?.EvidenceSources ?? new List<IntelligenceEvidenceSource>())
                .Append(IntelligenceEvidenceSource.Author)
                .Distinct()
                .ToList()
        };
}

/// <summary>
/// Sampled video frame used by ValteVik's local visual evidence pass.
/// </summary>
public sealed record VisualEvidenceFrame
{
    /// <summary>
    /// All four members are required. An object initializer that leaves one out fails to compile,
    /// and System.Text.Json rejects JSON that lacks any of them.
    /// </summary>
    public required string FileName { get; init; }
    public required double RecordingTime { get; init; }
    public required VisualEvidenceSource Source { get; init; }
    /// <summary>
    /// Normalized 0.0..1.0 confidence that this frame belongs to the nearby step.
    /// </summary>
    public required double Confidence { get; init; }
}

/// <summary>
/// One-to-three sampled additional frame evidence attached to a step snapshot.
/// </summary>
public sealed record StepVisualEvidence
{
    /// <summary>
    /// Each frame is optional on its own. Consumers must handle any of Before, After and Stable
    /// being null, including all three at once.
    /// </summary>
    public VisualEvidenceFrame? Before { get; init; }
    public VisualEvidenceFrame? After { get; init; }
    public VisualEvidenceFrame? Stable { get; init; }
}

/// <summary>
/// Optional screen-based evidence that a step appears to have produced a result.
/// </summary>
public sealed record StepOutcomeEvidence
{
    public required OutcomeEvidenceKind Kind { get; init; }
    /// <summary>
    /// This is nullable while ChangedPixelRatio is required, so a ratio can be reported without a
    /// located region.
    /// </summary>
    public LogicalRect? ChangedRegion { get; init; }
    public required double ChangedPixelRatio { get; init; }
    /// <summary>
    /// Being required only forces the list to be assigned; an empty list still satisfies it.
    /// </summary>
    public required List<OutcomeEvidenceSource> Sources { get; init; }
    public required double Confidence { get; init; }
}

/// <summary>
/// Structured accessibility/UI identity for an actionable element that received an action.
/// </summary>
public sealed record ActionTarget
{
    /// <summary>User-facing accessibility label, if one could be read.</summary>
    public string? Label { get; init; }
    /// <summary>Pre-normalization accessibility role, such as AXButton.</summary>
    public string? Role { get; init; }
    /// <summary>Human-readable accessibility role description, such as button.</summary>
    public string? RoleDescription { get; init; }
    /// <summary>Stable-ish accessibility identifier, if one could be read.</summary>
    public string? Identifier { get; init; }
    /// <summary>Accessibility help string, when available.</summary>
    public string? Help { get; init; }
    /// <summary>Pre-normalization accessibility subrole, such as AXCloseButton.</summary>
    public string? Subrole { get; init; }
    /// <summary>Whether the target element reported itself as enabled.</summary>
    public bool? IsEnabled { get; init; }
    /// <summary>Whether the target element reported itself as selected.</summary>
    public bool? IsSelected { get; init; }
    /// <summary>Whether the target element reported itself as expanded.</summary>
    public bool? IsExpanded { get; init; }
    /// <summary>Parent-chain labels from nearest parent to app root.</summary>
    public required List<string> AncestryLabels { get; init; }
    /// <summary>Application display name owning the element, if resolved.</summary>
    public string? AppName { get; init; }
    /// <summary>Application bundle identifier owning the element, if resolved.</summary>
    public string? BundleID { get; init; }
    /// <summary>Window title containing the element, if available.</summary>
    public string? WindowTitle { get; init; }
    /// <summary>Element frame in ValteVik logical recording coordinates, if available.</summary>
    public LogicalRect? ElementFrame { get; init; }
    /// <summary>
    /// System.Text.Json puts JSON properties that match no member into this dictionary and writes
    /// them back out when serializing. Fields from other writers therefore survive a
    /// read-and-rewrite cycle. Removing the attribute would silently drop them.
    /// </summary>
    [JsonExtensionData]
    public Dictionary<string, System.Text.Json.JsonElement>? ExtensionData { get; init; }
}
