/*
 * Immutable set of directory and database paths used for storage.
 */
namespace ValteVik.Core.Models;

public sealed record StorageLocations(
    string DataDirectory,
    string CapturesDirectory,
    string ThumbnailsDirectory,
    string LogsDirectory,
    string DatabasePath)
{
    /// <summary>
    /// Recomputed on each access as the "guide-assets" folder under DataDirectory, so it is not a
    /// constructor parameter.
    /// </summary>
    public string GuideAssetsDirectory => Path.Combine(DataDirectory, "guide-assets");
}
