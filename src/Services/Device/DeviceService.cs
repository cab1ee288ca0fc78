/*
 * Gathers facts about the phone and the app into a DeviceInfo record, builds a DriverHeadingInfo
 * from that record plus the last known background position, and derives PBKDF2 hashes.
 * GetDriverHeadingInfo calls GetDeviceInfo and copies its phone number, ID and app version, so a
 * null from GetDeviceInfo leaves those fields unset rather than failing the heading. Both builders
 * log and swallow any exception and return null instead of throwing.
 */
using fenrator.Models;
using fenrator.PlatformSpecificInterfaces;
using fenrator.Services.Storage;
using fenrator.ShinyServices;
using System.Security.Cryptography;
using System.Text;

namespace fenrator.Services.Device
{
    public class DeviceService
    {
        /// <summary>
        /// Set once in the constructor; if creating the storage service throws, the error is logged
        /// and the field stays null.
        /// </summary>
        private readonly StorageService _storageService;

        public DeviceService()
        {
            try
            {
                _storageService = new StorageService();
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
            }
        }

        public Models.DeviceInfo GetDeviceInfo()
        {
            try
            {
                string phoneNumber = string.Empty;
                string version = Microsoft.Maui.Devices.DeviceInfo.Current.Platform + " " + Microsoft.Maui.Devices.DeviceInfo.Current.Version;
                // Strips every trailing ".0", so "Android 14.0.0" becomes "Android 14" and
                // "Android 10.0" becomes "Android 10", while "Android 10" is left alone.
                while (version.EndsWith(".0"))
                {
                    version = version[..^2];
                }
                try
                {
                    phoneNumber = DependencyService.Get<ITelephony>().GetPhoneNumber();
                }
                catch (Exception)
                {
                    // dont worry about it, we usually dont have permission to read the phone state, just let it be blank
                }
                // Unlike the phone number lookup, a failure here is not caught locally, so it
                // drops to the outer catch and the whole method returns null.
                var uniqueID = DependencyService.Get<ITelephony>().GetUUID();
                // InternetConnection is true only for full Internet access, not for local or
                // constrained access.
                return new Models.DeviceInfo
                {
                    OSVersion = version,
                    InternetConnection = (Connectivity.NetworkAccess == NetworkAccess.Internet),
                    PhoneNumber = phoneNumber,
                    Model = Microsoft.Maui.Devices.DeviceInfo.Current.Model,
                    FenraTorVersion = DependencyService.Get<ITelephony>()?.GetVersionNumber(),
                    UniqueID = uniqueID,
                    LocalDBSizeKB = App.Database.GetLocalDBSizeKB(),
                    FreeSpaceKB = DependencyService.Get<IDeviceStorageService>()?.GetRemainingStorageSpaceKB() ?? -1 // -1 signifies error state
                };
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
            }
            // Reached only after a logged failure, so callers get null rather than a partly filled
            // record.
            return null;
        }

        public DriverHeadingInfo GetDriverHeadingInfo()
        {
            try
            {
                var driverHeadingInfo = new DriverHeadingInfo();
                var deviceInfo = GetDeviceInfo();
                if (deviceInfo != null)
                {
                    driverHeadingInfo.phonenumber = deviceInfo.PhoneNumber;
                    driverHeadingInfo.uuid = deviceInfo.UniqueID;
                    driverHeadingInfo.appversion = deviceInfo.FenraTorVersion;
                }
                // The timestamp is set even when device or position data is missing, so a returned
                // record carries the time it was built.
                driverHeadingInfo.Timestamp = DateTime.UtcNow;
                var backgroundLocationStateService = DependencyService.Get<BackgroundLocationStateService>();
                var storageService = new StorageService();
                var lastBackgroundPosition = App.GetLastPosition(backgroundLocationStateService, storageService);
                if (lastBackgroundPosition != null)
                {
                    // A missing course or speed becomes 0; with no last position at all,
                    // direction, coordinates and speed keep their defaults.
                    driverHeadingInfo.direction = lastBackgroundPosition.Course ?? 0;
                    driverHeadingInfo.latitude = lastBackgroundPosition.Latitude;
                    driverHeadingInfo.longitude = lastBackgroundPosition.Longitude;
                    driverHeadingInfo.speed = lastBackgroundPosition.Speed ?? 0;
                }
                return driverHeadingInfo;
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogDetailAndCatch(ex))
            {
            }
            return null;
        }

        /// <summary>
        /// This is a one-way PBKDF2 (SHA-512, 210,000 iterations) hash of clearText with salt, not
        /// encryption. The Base64 output is always 88 characters. The same input and salt always give
        /// the same result.
        /// </summary>
        public string Hash(string clearText, string salt)
        {
            return Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(clearText), Encoding.UTF8.GetBytes(salt), 210000, HashAlgorithmName.SHA512, 64));
        }
    }
}
