/*
 * Value type tying a client name, street address and coordinate to a trip ID and a pickup flag.
 */
namespace fenrator.Models;

public struct LocationInfo
{
    public string ClientName { get; set; }
    public GeographicCoordinate GeographicCoordinate { get; set; }
    public bool IsPickup { get; set; }
    public string StreetAddress { get; set; }
    public int TripId { get; set; }
}
