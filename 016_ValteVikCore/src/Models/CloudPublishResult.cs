/*
 * Immutable record holding a published share's identifier, public URL, publication time and
 * revision.
 */
namespace ValteVik.Core.Models;

public sealed record CloudPublishResult(
    string ShareId,
    string PublicUrl,
    DateTimeOffset PublishedAtUtc,
    int Revision);
