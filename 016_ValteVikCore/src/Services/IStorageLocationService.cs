/*
 * Reports the storage locations and makes sure their directories exist.
 */
using ValteVik.Core.Models;

namespace ValteVik.Core.Services;

public interface IStorageLocationService
{
    StorageLocations GetLocations();

    void EnsureDirectoriesExist();
}
