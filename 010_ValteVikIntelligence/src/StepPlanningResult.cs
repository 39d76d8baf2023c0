/*
 * Holds the planning decision, confidence score and caption flag for one step, keyed by StepID.
 */
namespace ValteVik.Intelligence;

public sealed record StepPlanningResult(
    Guid StepID,
    PlanningDecision Decision,
    double Confidence,
    bool GeneratedCaption
);
