namespace ValteVik.Core.Models;

/// <summary>
/// Portable publish payload. It contains all local Guide data but no OS-specific types.
/// </summary>
public sealed record GuidePublishPackage(
    Guid LocalGuideId,
    string Title,
    string? Description,
    DateTimeOffset UpdatedAtUtc,
    string LocalRevision,
    int ExpectedCloudRevision,
    IReadOnlyList<GuidePublishStep> Steps,
    IReadOnlyList<GuidePublishAsset> Assets);
