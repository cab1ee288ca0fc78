/*
 * Represents a point by latitude, longitude and altitude, and does great-circle math on it. The
 * two- and three-argument constructors round latitude and longitude to 13 decimals, while the
 * property setters store values unrounded. Add moves a point along a bearing on a sphere, and
 * ComputeLinearDistance returns the haversine distance in miles or kilometres. Equality compares
 * all three fields exactly, and the == and != operators handle nulls before calling Equals.
 */
using System;

using SQLite;

namespace fenrator.Models;

public class Geocode
{
    /// <summary>
    /// Add uses this meter radius, while ComputeLinearDistance uses the separate kilometre and mile
    /// radii below, so the two methods assume slightly different Earth sizes.
    /// </summary>
    private const double EarthRadiusMeters = 6371000d;
    private const float EarthRadiusKM = 6367f;
    private const float EarthRadiusMiles = 3956f;
    private const float KMMilesConversionFactor = 1.609344f;

    public Geocode()
    {
    }

    public Geocode(double latitude, double longitude) : this(latitude, longitude, 0d)
    {
    }

    public Geocode(double latitude, double longitude, double altitude)
    {
        // For example, 40.12345678901234 rounds to 40.1234567890123; altitude is kept unrounded.
        Latitude = Math.Round(latitude, 13, MidpointRounding.AwayFromZero);
        Longitude = Math.Round(longitude, 13, MidpointRounding.AwayFromZero);
        Altitude = altitude;
    }

    public double Latitude { get; set; }
 
    public double Longitude { get; set; }

    public double Altitude { get; set; }

    /// <summary>
    /// True only when all three values are zero, so a point at latitude 0, longitude 0 and altitude
    /// 0 counts as empty.
    /// </summary>
    public bool IsEmpty => Latitude == 0 && Longitude == 0 && Altitude == 0;

    /// <summary>
    /// Applies the spherical destination formula: the angular distance is meters divided by the
    /// radius, and the bearing is measured from north toward east. The result has altitude 0,
    /// because the two-argument constructor builds it.
    /// </summary>
    public Geocode Add(int meters, int directionDegrees)
    {
        var initialLatRad = ToRadian(Latitude);
        var initialLongRad = ToRadian(Longitude);
        var directionRad = ToRadian(directionDegrees);
        var latRad = Math.Asin((Math.Sin(initialLatRad) * Math.Cos(meters / EarthRadiusMeters)) +
                               (Math.Cos(initialLatRad) * Math.Sin(meters / EarthRadiusMeters) * Math.Cos(directionRad)));

        var longRad = initialLongRad + Math.Atan2(
            Math.Sin(directionRad) * Math.Sin(meters / EarthRadiusMeters) * Math.Cos(initialLatRad),
            Math.Cos(meters / EarthRadiusMeters) - (Math.Sin(initialLatRad) * Math.Sin(latRad)));

        return new Geocode(ToDegree(latRad), ToDegree(longRad));
    }

    public float ComputeLinearDistance(Geocode g, MeasurementType measurement)
    {
        var dist = 0f;
        // Uses the overloaded ==, so identical coordinates, altitude included, return zero without
        // any trigonometry.
        if (this == g)
        {
            return 0;
        }

        // Haversine angle in radians between the points; Math.Min clamps the square root at 1 so
        // rounding cannot push Asin outside its domain.
        dist = (float)(2 * Math.Asin(
                          Math.Min(
                              1,
                              Math.Sqrt(Math.Pow(Math.Sin(DiffRadian(Latitude, g.Latitude) / 2.0), 2) +
                                        (Math.Cos(ToRadian(Latitude)) * Math.Cos(ToRadian(g.Latitude)) *
                                         Math.Pow(Math.Sin(DiffRadian(Longitude, g.Longitude) / 2.0), 2))))));

        // The angle times the radius gives the distance, e.g. 0.001 radians is about 3.956 miles
        // or 6.367 km.
        if (measurement == MeasurementType.Imperial)
        {
            dist = dist * EarthRadiusMiles;
        }
        else
        {
            dist = dist * EarthRadiusKM;
        }

        return dist;
    }

    internal static float ConvertKMToMiles(float kilometers)
    {
        // Divides by 1.609344, so 16.09344 km gives 10 miles.
        return kilometers / KMMilesConversionFactor;
    }

    internal static double ConvertMilesToKM(double miles)
    {
        return miles * KMMilesConversionFactor;
    }

    internal static double DiffRadian(double val1, double val2)
    {
        // Returns the second value minus the first, in radians.
        return ToRadian(val2) - ToRadian(val1);
    }

    internal static double ToDegree(double val)
    {
        return val * (180.0 / Math.PI);
    }

    internal static double ToRadian(double val)
    {
        return val * (Math.PI / 180.0);
    }

    public bool Equals(Geocode obj)
    {
        // Calls the overloaded ==, which for a null obj returns true without calling back into
        // Equals, so there is no recursion.
        if (obj == (Geocode) null)
        {
            return false;
        }

        // Compares doubles exactly, so points that differ by any tiny amount are unequal.
        return Altitude == obj.Altitude && Latitude == obj.Latitude && Longitude == obj.Longitude;
    }

    public override bool Equals(object o)
    {
        if (o == null)
        {
            return false;
        }

        // An object of any other type is never equal.
        if (!(o is Geocode geo))
        {
            return false;
        }

        return Equals(geo);
    }

    public static bool operator ==(Geocode a, Geocode b)
    {
        // Two nulls are equal and a null left side alone is not; otherwise Equals handles a null
        // right side.
        if (a is null && b is null)
        {
            return true;
        }

        if (a is null)
        {
            return false;
        }

        return a.Equals(b);
    }

    public static bool operator !=(Geocode a, Geocode b)
    {
        if (a is null && b is null)
        {
            return false;
        }

        if (a is null)
        {
            return true;
        }

        return !a.Equals(b);
    }

    public override int GetHashCode()
    {
        // Altitude is left out, which still gives equal points equal hashes since they share
        // latitude and longitude.
        return ((int)((Longitude * 1.001E+10) + (Latitude * 1.00000001E+11)) + (int)(Latitude * 1E+10) &
                (int)(Longitude * 1.00001E+11)) + (int)(Latitude * 1E+11);
    }

    public override string ToString()
    {
        // An empty point prints Empty instead of its zero coordinates.
        if (IsEmpty)
        {
            return "Empty";
        }

        // Numbers format with the current culture, so a comma decimal separator can appear inside
        // each value.
        return Latitude + ", " + Longitude;
    }
}
