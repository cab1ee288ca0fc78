/*
 * A single query for the remaining device storage space, returned as a double.
 */
namespace fenrator.Services;

public interface IDeviceStorageService
{
    double GetRemainingStorageSpaceKB();
}
