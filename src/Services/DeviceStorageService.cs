using fenrator.PlatformSpecificInterfaces;
using Android.OS;
using Android.App;

namespace fenrator.Services
{
    public class DeviceStorageService : IDeviceStorageService
    {

        public double GetRemainingStorageSpaceKB()
        {
            // Measures free space on the data partition, where the app stores its data, in KB.
            return (double)Android.OS.Environment.DataDirectory.UsableSpace / 1024;
        }
    }
}
