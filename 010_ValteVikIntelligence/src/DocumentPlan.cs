/*
 * Bundles a session manifest with its per-step planning results into one immutable record.
 */
using ValteVik.Contracts;

namespace ValteVik.Intelligence;

public sealed record DocumentPlan(
    SessionManifest Session,
    IReadOnlyList<StepPlanningResult> Results
);
