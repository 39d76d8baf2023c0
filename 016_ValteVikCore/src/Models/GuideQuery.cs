/*
 * Guide list query: optional search text, sorted by most recent update unless set otherwise.
 */
namespace ValteVik.Core.Models;

public sealed record GuideQuery(
    string? SearchText = null,
    GuideSortOrder SortOrder = GuideSortOrder.RecentlyUpdated);
