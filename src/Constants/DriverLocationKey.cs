/*
 * String keys for the parts of a stored driver position: coordinates, speed, heading and
 * timestamp.
 */
namespace fenrator.Constants
{
    public static class DriverLocationKey
    {
        public static string Latitude = "Latitude";
        public static string Longitude = "Longitude";
        public static string Speed = "Speed";
        public static string Heading = "Heading";
        public static string LocationTimestamp = "LocationTimestamp";
    }
}
