/*
 * String keys for driver, vehicle, attendant and odometer details.
 */
namespace fenrator.Constants
{
    public static class DriverInfoKey
    {
        public static string DriverNameKey = "DriverName";
        public static string EmployeeIdKey = "EmployeeId";
        public static string VehicleNameKey = "VehicleName";
        public static string VehicleIDKey = "VehicleID";
        /// <summary>
        /// The two attendant keys are const, so unlike the static fields they can appear in switch
        /// cases and attribute arguments.
        /// </summary>
        public const string AttendantFirstNameKey = "AttendantFirstName";
        public const string AttendantLastNameKey = "AttendantLastName";
        public static string VehicleOdometer = "VehicleOdometer";
        public static string VehicleOdometerStart = "VehicleOdometerStart";
        public static string VehicleOdometerChecklistEntry = "VehicleOdometerChecklistEntry";
    }
}
