/*
 * Record describing one change by id and kind, with optional indices, changed-pixel ratio and
 * region.
 */
namespace ValteVik.Intelligence;

using ValteVik.Contracts;

public sealed record TutorialChange(
    string Id,
    TutorialChangeKind Kind,
    int? OldIndex = null,
    int? NewIndex = null,
    double? ChangedPixelRatio = null,
    LogicalRect? ChangedRegion = null);
