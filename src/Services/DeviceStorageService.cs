using fenrator.PlatformSpecificInterfaces;
using Android.OS;
using Android.App;

namespace fenrator.Services
{
    public class DeviceStorageService : IDeviceStorageService
    {

        public double GetRemainingStorageSpaceKB()
        {
            // Measures free space on the system root partition, not app storage, in KB.
            var usableSpace = (double)Android.OS.Environment.RootDirectory.UsableSpace / 1024;
            return usableSpace;
        }
    }
}
