/*
 * Defines immutable records that describe one step: its action kind, optional pause, scroll,
 * typing, shortcut and drag details, the target element's app, window, role, label and state
 * flags, and an outcome with its evidence. Required properties must be set in the object
 * initializer; every other property may stay null.
 */
namespace ValteVik.Contracts;

public sealed record IntelligenceRequestStep
{
    public required Guid Id { get; init; }
    public required ActionKind Kind { get; init; }
    public string? PauseBefore { get; init; }
    public bool? SequenceBreak { get; init; }
    public ScrollDirection? ScrollDirection { get; init; }
    public string? ScrollDistance { get; init; }
    public TypingIntent? TypingIntent { get; init; }
    public string? KeyboardShortcut { get; init; }
    public IntelligenceDragSummary? Drag { get; init; }
    public required string Title { get; init; }
    public string? App { get; init; }
    public string? Window { get; init; }
    public string? Role { get; init; }
    public string? RoleDescription { get; init; }
    public string? Subrole { get; init; }
    public string? Label { get; init; }
    public string? Identifier { get; init; }
    public string? Help { get; init; }
    /// <summary>
    /// Nullable flags distinguish an unknown state (null) from a known false.
    /// </summary>
    public bool? IsEnabled { get; init; }
    public bool? IsSelected { get; init; }
    public bool? IsExpanded { get; init; }
    /// <summary>
    /// Required only means it must be assigned; it may still be empty. Record equality compares
    /// this list by reference, so two steps with identical ancestry entries in different list
    /// instances are unequal.
    /// </summary>
    public required List<string> Ancestry { get; init; }
    public IntelligenceOutcome? Outcome { get; init; }
    public IntelligenceResultEvidence? ResultEvidence { get; init; }
    /// <summary>
    /// Required even when Outcome is null, so each step states this flag explicitly.
    /// </summary>
    public required bool UnchangedOutcomeConfirmed { get; init; }
    public string? ConfirmedNoOp { get; init; }
    public required List<IntelligenceEvidenceSource> AvailableEvidenceSources { get; init; }
}

public sealed record IntelligenceDragSummary
{
    /// <summary>
    /// Direction is a free string here, unlike the step's ScrollDirection enum.
    /// </summary>
    public required string Direction { get; init; }
    public required string Distance { get; init; }
}

/// <summary>
/// Repeats a subset of the step's element fields, each optional.
/// </summary>
public sealed record IntelligenceOutcome
{
    public string? App { get; init; }
    public string? Window { get; init; }
    public string? Role { get; init; }
    public string? Label { get; init; }
    public string? Identifier { get; init; }
    public bool? IsEnabled { get; init; }
    public bool? IsSelected { get; init; }
    public bool? IsExpanded { get; init; }
}
