/*
 * Carries a planned session with its cloud status. Disposition is Applied only for CloudApplied,
 * otherwise Fallback. StaleVisualSources runs every check and returns the ids whose check returns
 * false.
 */
using ValteVik.Contracts;

namespace ValteVik.Intelligence;

public sealed record CloudPlanningResult(SessionManifest Session, CloudPlanningStatus Status, string? DegradedReason = null)
{
    public CloudPlanningDisposition Disposition { init; get; } = Status == CloudPlanningStatus.CloudApplied
        ? CloudPlanningDisposition.Applied
        : CloudPlanningDisposition.Fallback;

    public IReadOnlyDictionary<Guid, Func<bool>> VisualSourceChecks { init; get; }
        = new Dictionary<Guid, Func<bool>>();

    public static HashSet<Guid> StaleVisualSources(IReadOnlyDictionary<Guid, Func<bool>> checks) =>
        [.. checks.Where(check => !check.Value()).Select(check => check.Key)];
}
