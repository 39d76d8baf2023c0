/*
 * Ties a step to a relation kind, with an optional related step ID.
 */
namespace ValteVik.Contracts;

public sealed record StepFlowRelation
{
    public required StepFlowRelationKind Kind { get; init; }

    public Guid? RelatedStepID { get; init; }
}
