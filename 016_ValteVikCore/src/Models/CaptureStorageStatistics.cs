/*
 * Immutable screenshot count with the total size of those screenshots in bytes, compared by value.
 */
namespace ValteVik.Core.Models;

public sealed record CaptureStorageStatistics(int ScreenshotCount, long TotalSizeBytes);
