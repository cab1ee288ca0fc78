/*
 * Holds a driver's company code, optional ID, PIN, uuid and phone number.
 */
namespace fenrator.Models;

public class DriverPost
{
    public string? companyCode { get; set; }
    public int? driverID { get; set; }
    public string? driverPin { get; set; }
    public string? uuid { get; set; }
    public string? phoneNum { get; set; }
}
