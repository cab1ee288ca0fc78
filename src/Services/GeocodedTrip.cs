/*
 * Pairs a trip with pickup and dropoff geocodes parsed once, in the constructor, from the trip's
 * comma-separated strings.
 */
using System.Globalization;
using fenrator.Models;

namespace fenrator.Services;

public class GeocodedTrip
{
    public GeocodedTrip(Trip trip)
    {
        Trip = trip;
        Pickup = GeocodeFromString(trip.PickupGeocode);
        Dropoff = GeocodeFromString(trip.DropoffGeocode);
    }

    public Trip Trip { get; set; }

    public Geocode Pickup { get; set; }

    public Geocode Dropoff { get; set; }

    public static Geocode GeocodeFromString(string s)
    {
        // Exactly two numbers are needed: "1.5,2.5" gives Geocode(1.5, 2.5), three parts give
        // null, and a part that isn't a number throws.
        var parts = s.Split(',').Select(part => double.Parse(part, CultureInfo.InvariantCulture)).ToArray();
        if (parts.Length != 2)
        {
            return null;
        }

        return new Geocode(parts[0], parts[1]);
    }
}
