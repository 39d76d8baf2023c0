/*
 * Optional filters and a sort order for capture library queries, plus a guide's id-and-title pair.
 */
namespace ValteVik.Core.Models;

public sealed record CaptureLibraryQuery(
    string? SearchText = null,
    Guid? GuideId = null,
    CaptureSortOrder SortOrder = CaptureSortOrder.NewestFirst);

public sealed record CaptureGuideOption(
    Guid Id,
    string Title);
