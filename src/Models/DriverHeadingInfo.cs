/*
 * Records one position fix with its latitude, longitude, direction and speed, plus the phone
 * number, uuid, app version and a timestamp.
 */
namespace fenrator.Models;



public class DriverHeadingInfo
{
    public double latitude { get; set; }
    public double longitude { get; set; }
    public double direction { get; set; }
    public double speed { get; set; }
    public string? phonenumber { get; set; }
    public string? uuid { get; set; }
    public string? appversion { get; set; }
    public DateTime Timestamp { get; set; }

}
