/*
 * Holds the names of remote service operations as public static strings, one per operation. They
 * cover company and driver authentication, driver and trip lookup, odometer readings, vehicle
 * checklists, signatures, position logging, trip status changes, connection tests and version
 * checks.
 */
namespace fenrator.Constants
{
  public static class ApiEndPoint
  {
    public static string AuthenticateCompany = "AuthenticateCompany";
    public static string AuthenticateDriver = "AuthenticateDriver";
    public static string GetDriver = "GetDriver";
    public static string GetDriverByMobileNum = "GetDriverByMobileNum";
    public static string GetDriverList = "GetDriverList";
    public static string GetOdometerReading = "GetOdometerReading";
    public static string GetTrip = "GetTrip";
    public static string GetTripList = "GetTripList";
    public static string GetVehicleChecklist = "GetVehicleChecklist";
    public static string HasClientSignature = "HasClientSignature";
    public static string HasDriverSignature = "HasDriverSignature";
    public static string HasVehicleChecklistEntries = "HasVehicleChecklistEntries";
    public static string IsDriverCurrentlyWorking = "IsDriverCurrentlyWorking";
    public static string LogClientSignature = "LogClientSignature";
    public static string LogCurrentPosition = "LogCurrentPosition";
    public static string LogDriverSignature = "LogDriverSignature";
    /// <summary>
    /// Unlike every other field here, this value is not the field's own name: it spells CheckList
    /// with a capital L and adds a _v2 suffix. It cannot be rebuilt from nameof.
    /// </summary>
    public static string LogVehicleChecklistEntries = "LogVehicleCheckListEntries_v2";
    public static string RejectTrip = "RejectTrip";
    public static string SetOdometerReading = "SetOdometerReading";
    public static string SetTripOdometerReading = "SetTripOdometerReading";
    public static string TakeTrip = "TakeTrip";
    public static string TestConnection = "TestConnection";
    public static string UpdateTripStatus = "UpdateTripStatus";
    public static string CheckVersion = "CheckVersion";
  }
}
