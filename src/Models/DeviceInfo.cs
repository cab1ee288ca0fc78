/*
 * Holds a device snapshot: app and OS version, model, phone number, connectivity, an ID, and local
 * database and free space in KB, both defaulting to zero.
 */
namespace fenrator.Models;

public class DeviceInfo
{
    public string? FenraTorVersion { get; set; }
    public string? OSVersion { get; set; }
    public string? Model { get; set; }
    public string? PhoneNumber { get; set; }
    public bool InternetConnection { get; set; }
    public string? UniqueID { get; set; }
    public double LocalDBSizeKB { get; set; } = 0;
    public double FreeSpaceKB { get; set; } = 0;
}
