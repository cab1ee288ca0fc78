namespace fenrator.Models;


/// <summary>
/// Same fields as DriverHeadingInfo, but named course and FenraTorVersion instead.
/// </summary>
public class Location
{
    public double latitude { get; set; }
    public double longitude { get; set; }
    public double course { get; set; }
    public double speed { get; set; }
    public string? phonenumber { get; set; }
    public string? uuid { get; set; }
    public string? FenraTorVersion { get; set; }
    public DateTime Timestamp { get; set; }

}
