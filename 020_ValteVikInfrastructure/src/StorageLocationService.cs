/*
 * Builds the app's storage paths under the user's local application data folder once, in the
 * constructor, and returns that same StorageLocations instance on every call.
 * EnsureDirectoriesExist creates those folders, so callers should run it before writing captures,
 * thumbnails or logs.
 */
using ValteVik.Core.Models;
using ValteVik.Core.Services;

namespace ValteVik.Infrastructure;

/// <summary>
/// Resolves ValteVik's local-first storage tree under %LOCALAPPDATA%.
/// </summary>
public sealed class StorageLocationService : IStorageLocationService
{
    private readonly StorageLocations _locations;

    public StorageLocationService()
    {
        // Every other path is derived from this root, so changing it moves the whole storage tree.
        string dataDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "ValteVik");

        string capturesDirectory = Path.Combine(dataDirectory, "captures");
        string thumbnailsDirectory = Path.Combine(dataDirectory, "thumbnails");
        string logsDirectory = Path.Combine(dataDirectory, "logs");
        string dbPath = Path.Combine(dataDirectory, "valtevik.db");

        // The database path is a file inside the root, not a folder, so EnsureDirectoriesExist
        // does not create it.
        _locations = new StorageLocations(
            dataDirectory,
            capturesDirectory,
            thumbnailsDirectory,
            logsDirectory,
            dbPath);
    }

    public StorageLocations GetLocations()
    {
        return _locations;
    }

    public void EnsureDirectoriesExist()
    {
        // CreateDirectory also creates missing parent folders and does nothing when a folder
        // already exists, so repeated calls are harmless.
        Directory.CreateDirectory(_locations.DataDirectory);
        Directory.CreateDirectory(_locations.CapturesDirectory);
        Directory.CreateDirectory(_locations.ThumbnailsDirectory);
        Directory.CreateDirectory(_locations.GuideAssetsDirectory);
        Directory.CreateDirectory(_locations.LogsDirectory);
    }
}
