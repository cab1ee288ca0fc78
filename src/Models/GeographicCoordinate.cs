/*
 * A mutable value type holding only latitude and longitude, without altitude.
 */
using SQLite;

namespace fenrator.Models;

public struct GeographicCoordinate
{
    public double Latitude { get; set; }
    public double Longitude { get; set; }
}
