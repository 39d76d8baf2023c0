/*
 * Holds optional before, after and stable times plus a stable confidence.
 */
namespace ValteVik.Intelligence;

public readonly record struct TemporalEvidenceSelection(
    double? BeforeTime,
    double? AfterTime,
    double? StableTime,
    double StableConfidence);
