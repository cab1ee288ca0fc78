/*
 * String keys for app settings, held as public static fields. The string values, not the field
 * names, are the keys. Several values differ from their names, such as DriverLongitudeKey holding
 * DriverLongitudeString, and fields without a Key suffix are keys too.
 */
namespace fenrator.Constants
{
    public static class AppSettingKey
    {
        public static string AutoRefreshKey = "AutoRefresh";
        public static string AutoRefreshIntervalKey = "AutoRefreshInterval";
        public static string LocationPostTimeoutKey = "LocationPostTimeoutKey";
        public static string TestConnectionIntervalKey = "TestConnectionIntervalKey";
        public static string TripListScreenModeKey = "TripListScreenMode";
        public static string DriverLatitudeKey = "DriverLatKey";
        public static string DriverLongitudeKey = "DriverLongitudeString";
        public static string GeoLocationAccuracyKey = "GeoLocationAccuracyKey";
        public static string IsAPIReachable = "IsAPIReachable";
        public static string MuteNotificationKey = "MuteNotification";
        public static string StoredDriverPin = "StoredDriverPin";
        public static string StoredDriverPinHash = "StoredDriverPinHash";
        public static string ZeroZeroGpsState = "ZeroZeroGpsState";
        public static string ShowPunches = "ShowPunches";

    }
}
