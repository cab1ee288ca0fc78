/*
 * Builds structured-logging message templates: each helper appends lines holding named
 * placeholders such as {UTC} to a message and, for every placeholder, adds one value to the
 * caller's properties list, so that template and list can be passed to a logger together. The
 * helpers chain by taking the previous text as message and extending the same list, and
 * placeholders bind to values in the order the values were added. The device and exception paths
 * put the basics (time, company, shortened auth token) first and then their own section. The
 * storage, permission and device services are static instances shared by every call. A separate
 * routine collects plain text lines about background timers and outbound requests.
 */
using Microsoft.Extensions.Logging;
using Plugin.Maui.Audio;
using fenrator.Constants;
using fenrator.Models;
using fenrator.Models.Requests;
using fenrator.Services.Device;
using fenrator.Services.Storage;
using fenrator.ShinyServices;
using System.Text;

namespace fenrator.Services
{
    public static class LogDetailHelper
    {
        /// <summary>
        /// These instances are created once and reused by every helper, except GetTimerDebugInfo,
        /// which makes its own StorageService.
        /// </summary>
        private static readonly StorageService storageService = new StorageService();
        private static readonly PermissionHelper permissionHelper = new PermissionHelper();
        private static readonly DeviceService deviceService = new DeviceService();
        /// <summary>
        /// Reported verbatim as Additional Details by GetTimerDebugInfo; it reads "None" until
        /// other code assigns it, and being static it is one value for the whole process.
        /// </summary>
        public static string outboundMessage = "None";

        /// <summary>
        /// Adds the UTC, CompanyCode and AuthToken placeholders and their values in that order. The
        /// caller's list is changed in place, so calling this twice on one list adds the basics
        /// twice.
        /// </summary>
        public static string AppendBasicsToMessage(List<object> properties, string message = null)
        {
            if (properties is null)
            {
                throw new ArgumentNullException("properties");
            }

            string unknownCompany = "Unknown (Company not in storage)";
            string companyCode = storageService.GetCompany()?.Code ?? unknownCompany;

            var sb = new StringBuilder();
            if (message is not null)
            {
                sb.AppendLine(message);
            }
            sb.AppendLine(@"UTC: {UTC}");
            // Each placeholder line is followed by exactly one Add, which keeps every value at the
            // same index as its placeholder in the finished template.
            properties.Add(DateTime.UtcNow);

            sb.AppendLine(@"CompanyCode: {CompanyCode}");
            properties.Add(companyCode);

            sb.AppendLine(@"Auth Token: {AuthToken}");
            string authToken = storageService.GetStringSetting(CodeSettingKey.AuthCodeKey) ?? "";
            // Only a prefix is logged: a 10-character token becomes its first 6 characters plus
            // "...", tokens of 7 characters or fewer are added as they are, and a missing token
            // becomes empty text.
            if (!string.IsNullOrEmpty(authToken) && authToken.Length > 7)
            {
                authToken = authToken.Substring(0, 6) + "...";
            }

            properties.Add(authToken);

            return sb.ToString();
        }

        /// <summary>
        /// The argument is evaluated first, so the basics are added before the device section.
        /// Passing true lets the private method finish without awaiting, so GetResult reads an
        /// already completed task.
        /// </summary>
        public static string AppendDeviceDetailToMessage(List<object> properties, string message = null)
        {

            return AppendDeviceDetailToMessageAsync(properties, true, message: AppendBasicsToMessage(properties, message)).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Same sections as the synchronous version, but the permission query is awaited, so the
        /// returned task may complete later.
        /// </summary>
        public static Task<string> AppendDeviceDetailToMessageAsync(List<object> properties, string message = null)
        {
            return AppendDeviceDetailToMessageAsync(properties, false, message: AppendBasicsToMessage(properties, message));
        }

        public static string AppendDeviceAndExceptionDetailToMessage(Exception ex, List<object> properties, string message = null)
        {

            // AppendExceptionDetailToMessage adds the basics itself, except for a null exception.
            var m = ex is null ? AppendBasicsToMessage(properties, message) : AppendExceptionDetailToMessage(ex, properties, message);
            // As in AppendDeviceDetailToMessage, true means the private task is complete by the
            // time GetResult reads it.
            return AppendDeviceDetailToMessageAsync(properties, true, message: m).GetAwaiter().GetResult();
        }

        public static Task<string> AppendDeviceAndExceptionDetailToMessageAsync(Exception ex, List<object> properties, string message = null)
        {
            var m = ex is null ? AppendBasicsToMessage(properties, message) : AppendExceptionDetailToMessage(ex, properties, message);
            return AppendDeviceDetailToMessageAsync(properties, false, message: m);
        }

        /// <summary>
        /// A null exception returns the message unchanged and adds no properties. Otherwise basics
        /// are appended here, so callers must not add them first.
        /// </summary>
        public static string AppendExceptionDetailToMessage(Exception ex, List<object> properties, string message = null)
        {
            if (ex is null)
            {
                return message;
            }
            if (properties is null)
            {
                throw new ArgumentNullException("properties");
            }
            // The basics are written before the trace placeholder, so UTC, CompanyCode and
            // AuthToken precede the trace in the list.
            message = AppendBasicsToMessage(properties, message);

            var sb = new StringBuilder();
            // The text from AppendBasicsToMessage already ends with a line break, so AppendLine
            // leaves an empty line before the trace section.
            if (message != null)
            {
                sb.AppendLine(message);
            }
            // The outer and inner traces travel as one property under one placeholder. Only the
            // first inner exception is included, and an exception that was never thrown has no
            // trace and contributes empty text.
            var stackTrace = new StringBuilder(ex.StackTrace);
            if (ex.InnerException != null)
            {
                stackTrace.AppendLine();
                stackTrace.AppendLine("Inner Stack Trace:");
                stackTrace.AppendLine(ex.InnerException.StackTrace);
            }

            sb.AppendLine(@"Exception Stack Trace: {ExceptionStackTrace}");
            properties.Add(stackTrace.ToString());

            return sb.ToString();

        }

        /// <summary>
        /// A null location returns the message unchanged and adds nothing, so the list grows only
        /// when the text does. Otherwise five placeholders and five values are appended, and no
        /// basics are added.
        /// </summary>
        public static string AppendLocationDetailToMessage(Microsoft.Maui.Devices.Sensors.Location location, List<object> properties, string message = null)
        {
            if (location is null)
            {
                return message;
            }
            if (properties is null)
            {
                throw new ArgumentNullException("properties");
            }

            var sb = new StringBuilder();
            if (message != null)
            {
                sb.AppendLine(message);
            }

            sb.AppendLine(@"Latitude Value: {LatitudeValue}");
            properties.Add(location.Latitude);

            sb.AppendLine(@"Longitude Value: {LongitudeValue}");
            properties.Add(location.Longitude);

            sb.AppendLine(@"Speed Value: {Speed}");
            // An unknown speed is logged as -1, so this value is never null.
            properties.Add(location.Speed ?? -1);

            sb.AppendLine(@"Reduced Accuracy: {ReducedAccuracy}");
            properties.Add(location.ReducedAccuracy ? "Yes" : "No");

            sb.AppendLine(@"Timestamp Value: {TimestampValue}");
            // UtcDateTime puts the fix time on the same UTC basis as the line from
            // AppendBasicsToMessage.
            properties.Add(location.Timestamp.UtcDateTime);

            return sb.ToString();
        }

        /// <summary>
        /// When a location is passed in, the stored lookup is skipped. At least one placeholder is
        /// always added: either the found or not-found flag, or the exception text when the lookup
        /// throws.
        /// </summary>
        public static string AppendGeolocatorDetailsToMessage(List<object> properties, string message = null, GeolocationListeningFailedEventArgs failure = null, Microsoft.Maui.Devices.Sensors.Location lastKnownLocation = null)
        {
            if (properties is null)
            {
                throw new ArgumentNullException("properties");
            }

            var sb = new StringBuilder();
            if (message != null)
            {
                sb.AppendLine(message);
            }

            try
            {
                // Both the service lookup and App.GetLastPosition run inside the try, so a failure
                // in either is logged as a value instead of reaching the caller.
                var locationStateService = DependencyService.Get<BackgroundLocationStateService>();
                if (lastKnownLocation is null)
                {
                    lastKnownLocation = App.GetLastPosition(locationStateService, storageService);
                }

                sb.AppendLine(@"Last Known Location: {LastKnownLocation}");
                properties.Add(lastKnownLocation is not null ? "Found" : "Not Found");

                // The property count varies with the outcome: one value when no location is found,
                // four when one is.
                if (lastKnownLocation is not null)
                {
                    sb.AppendLine(@"Last Known Latitude: {LastKnownLatitude}");
                    properties.Add(lastKnownLocation.Latitude);

                    sb.AppendLine(@"Last Known Longitude: {LastKnownLongitude}");
                    properties.Add(lastKnownLocation.Longitude);

                    sb.AppendLine(@"Last Known Timestamp: {LastKnownTimestamp}");
                    properties.Add(lastKnownLocation.Timestamp.UtcDateTime);
                }
            }
            catch (Exception ex)
            {
                sb.AppendLine("Last Known Location Exception: {LastKnownLocationException}");
                properties.Add(ex.Message);
            }

            if (failure is not null)
            {
                sb.AppendLine("GeolocationListeningFailedEventArgs: {GeolocationListeningFailedEventArgs}");
                properties.Add(failure.Error.ToString());
            }

            return sb.ToString();

        }

        /// <summary>
        /// Reads device info, company, driver and location permissions, then appends nine
        /// placeholders with one value each. Absent data becomes fixed Unknown text, or -1 for the
        /// two sizes, so every placeholder still gets a value. With completeSynchronously true no
        /// await is reached, and the task is complete on return.
        /// </summary>
        private static async Task<string> AppendDeviceDetailToMessageAsync(List<object> properties, bool completeSynchronously = true, string message = null)
        {

            if (properties is null)
            {
                throw new ArgumentNullException("properties");
            }

            var deviceInfo = deviceService.GetDeviceInfo();

            // If deviceInfo is null then return generic text
            var unknownCompany = "Unknown (Company not in storage)";
            var unknownDriver = "Unknown (Driver not in storage)";
            var unknownDevice = "Unknown (Error getting device info)";
            // RequireLocation is logged as its text, True or False, and an absent company yields
            // the unknown-company text instead.
            var requireLocation = storageService.GetCompany()?.RequireLocation.ToString() ?? unknownCompany;
            var driverName = storageService.GetDriver()?.FullName ?? unknownDriver;

            (PermissionStatus status, PermissionStatus backgroundStatus) permissions;
            // This is the only place the method can await. The synchronous callers rely on the
            // true branch so that they never block on a pending task.
            if (completeSynchronously)
            {
                permissions = permissionHelper.GetLocationPermissionStatus();
            }
            else
            {
                permissions = await permissionHelper.GetLocationPermissionStatusAsync();
            }

            var os = deviceInfo?.OSVersion ?? unknownDevice;
            var model = deviceInfo?.Model ?? unknownDevice;
            var deviceId = deviceInfo?.UniqueID ?? unknownDevice;

            var sb = new StringBuilder();
            if (message != null)
            {
                sb.AppendLine(message);
            }

            sb.AppendLine(@"Require Location: {RequireLocation}");
            properties.Add(requireLocation);

            sb.AppendLine(@"Driver Name: {DriverName}");
            properties.Add(driverName);

            sb.AppendLine(@"Location When In Use: {LocationWhenInUse}");
            properties.Add(permissions.status);

            sb.AppendLine(@"Location Always: {LocationAlways}");
            properties.Add(permissions.backgroundStatus);

            sb.AppendLine(@"OS Version: {OSVersion}");
            properties.Add(os);

            sb.AppendLine(@"Device Model: {DeviceModel}");
            properties.Add(model);

            sb.AppendLine(@"Device ID: {DeviceID}");
            properties.Add(deviceId);

            sb.AppendLine(@"Local DB Size: {LocalDBSize} KB");
            properties.Add(deviceInfo?.LocalDBSizeKB ?? -1d);

            sb.AppendLine(@"Free Space: {FreeSpace} KB");
            properties.Add(deviceInfo?.FreeSpaceKB ?? -1d);

            return sb.ToString();
        }

        /// <summary>
        /// Returns plain readable lines, not a template. Times use the 12-hour hh:mm:ss tt format
        /// with no date, so 14:05:09 UTC appears as 02:05:09 followed by the culture's PM
        /// designator. Any exception ends collection silently, and the lines gathered so far are
        /// returned.
        /// </summary>
        public static List<string> GetTimerDebugInfo()
        {
            List<string> propertyValues = new List<string>();

            try
            {
                propertyValues.Add("Current UTC: " + DateTime.UtcNow.ToString("hh:mm:ss tt"));

                BackgroundUpdateTripListStateService updateTripListStateService =
                    DependencyService.Get<BackgroundUpdateTripListStateService>();
                propertyValues.Add("Trip List Update Last Run: " + updateTripListStateService.LastAttemptedRun.ToString("hh:mm:ss tt"));
                propertyValues.Add("Trip List Update Success: " + updateTripListStateService.LastSuccessfulRun.ToString("hh:mm:ss tt"));

                BackgroundOfflineDataSyncStateService backgroundOfflineDataSyncStateService =
                    DependencyService.Get<BackgroundOfflineDataSyncStateService>();
                propertyValues.Add("Data Sync Last Run: " + backgroundOfflineDataSyncStateService.LastAttemptedRun.ToString("hh:mm:ss tt"));
                propertyValues.Add("Data Sync Success: " + backgroundOfflineDataSyncStateService.LastSuccessfulRun.ToString("hh:mm:ss tt"));

                BackgroundLocationStateService backgroundLocationStateService =
                    DependencyService.Get<BackgroundLocationStateService>();
                propertyValues.Add("Location Ping Last Run: " + backgroundLocationStateService.LastAttemptedRun.ToString("hh:mm:ss tt"));
                propertyValues.Add("Location Ping Success: " + backgroundLocationStateService.LastSuccessfulRun.ToString("hh:mm:ss tt"));
                // When there is no last location, the null-conditional leaves an empty value after
                // the label instead of throwing.
                propertyValues.Add($"Last Location Lat: {backgroundLocationStateService.LastLocation?.Latitude}");
                propertyValues.Add($"Last Location Long: {backgroundLocationStateService.LastLocation?.Longitude}");

                // This local shadows the static storageService field.
                StorageService storageService = new StorageService();
                var totalOutbound = storageService.GetAllOutboundRequests().Count;
                var unsentOutbound = storageService.GetUnsentOutboundRequests().Count;
                // The sent count is derived, not stored: 10 total with 3 unsent is reported as 7 /
                // 3.
                var sentOutbound = totalOutbound - unsentOutbound;
                var errorOutboundCount = storageService.GetOutboundErrors().Count;
                propertyValues.Add($"Total Outbound Requests: {totalOutbound}");
                propertyValues.Add($"Sent / Unsent Counts: {sentOutbound} / {unsentOutbound}");
                propertyValues.Add($"Number of errors: {errorOutboundCount}");
                propertyValues.Add("Additional Details: " + LogDetailHelper.outboundMessage);
            }
            catch (System.Exception)
            {

            }

            return propertyValues;
        }
    }
}
