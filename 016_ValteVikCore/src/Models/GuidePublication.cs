/*
 * Immutable records for publishing a guide: the saved state of a guide's last publication, an
 * installation's id and secret, named binary assets with content types, and ordered steps whose
 * marker carries a position, visibility and a scale that defaults to 1.0.
 */
namespace ValteVik.Core.Models;

public sealed record GuidePublicationState(
    Guid GuideId,
    string? ShareId,
    string? PublicUrl,
    DateTimeOffset PublishedAtUtc,
    string LastPublishedLocalRevision,
    int CloudRevision);

public sealed record InstallationIdentity(
    Guid InstallationId,
    string Secret);

public sealed record GuidePublishAsset(
    string Name,
    string ContentType,
    byte[] Content);

public sealed record GuidePublishStep(
    int Position,
    string Title,
    string Description,
    string? ImageName,
    double MarkerX,
    double MarkerY,
    bool MarkerVisible,
    double MarkerScale = 1.0);
