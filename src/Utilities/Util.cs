/*
 * Static helpers for blank checks on strings, arrays, database nulls and INullable values, for
 * unit conversion, for great-circle distance in feet, and for running an action on the main
 * thread. The distance overloads for coordinate types unpack latitude and longitude into the
 * numeric overload, which converts degrees to radians and applies the haversine formula.
 */
using System;
using System.Data.SqlTypes;
using System.Threading.Tasks;
using fenrator.Models;

namespace fenrator.Utilities;

public static class Util
{
    #region Constants

    private const int EarthRadiusMiles = 3956;
    private const double FeetPerMeter = 3.281;
    private const int FeetPerMile = 5280;
    private const double MilesPerHourPerMetersPerSecond = 2.23694;

    #endregion Constants

    #region Methods

    /// <summary>
    /// Null and zero-length arrays are blank. With checkArrayItems set, an array counts as blank
    /// only when every item passes the object overload of IsNullOrBlank, so { null, "", " " }
    /// returns true.
    /// </summary>
    public static bool ArrayIsNullOrEmpty(Array array, bool checkArrayItems = false)
    {
        if (array == null)
        {
            return true;
        }

        if (array.Length == 0)
        {
            return true;
        }

        if (!checkArrayItems)
        {
            return false;
        }

        // check if array items are all IsNullOrBlank
        foreach (var item in array)
        {
            // if we find an item that's not IsNullOrBlank, return false
            if (!IsNullOrBlank(item))
            {
                return false;
            }
        }

        // if we get to here, then all array items are IsNullOrBlank
        return true;
    }

    /// <summary>Indicates whether a specified (Nullable) string is null or empty.</summary>
    public static bool IsNullOrBlank(string str)
    {
        if (str == null || str.Length == 0)
        {
            return true;
        }

        // Whitespace-only text such as "  " also counts as blank.
        return string.IsNullOrWhiteSpace(str);
    }

    public static bool IsNullOrBlank(object o)
    {
        if (o == null)
        {
            return true;
        }

        // INullable is tested before DBNull so SQL types report their own IsNull; anything else
        // falls back to its ToString text.
        if (o is INullable value)
        {
            return IsNullOrBlank(value);
        }

        if (o == DBNull.Value)
        {
            return true;
        }

        var str = o.ToString();
        return IsNullOrBlank(str);
    }

    public static bool IsNullOrBlank(INullable o)
    {
        if (o == null)
        {
            return true;
        }

        if (o.IsNull)
        {
            return true;
        }

        // A non-null INullable whose text is empty or whitespace still counts as blank.
        var str = o.ToString();

        if (IsNullOrBlank(str))
        {
            return true;
        }

        return false;
    }

    public static double GetFeetFromMeters(double meters)
    {
        return meters * FeetPerMeter;
    }

    // https://www.daftlogic.com/projects-google-maps-distance-calculator.htm
    public static double GetLinearDistanceFeet(GeographicCoordinate location1, GeographicCoordinate location2)
    {
        return GetLinearDistanceFeet(location1.Latitude, location1.Longitude, location2.Latitude, location2.Longitude);
    }

    // https://www.daftlogic.com/projects-google-maps-distance-calculator.htm
    public static double GetLinearDistanceFeet(Microsoft.Maui.Devices.Sensors.Location location1, Microsoft.Maui.Devices.Sensors.Location location2)
    {
        return GetLinearDistanceFeet(location1.Latitude, location1.Longitude, location2.Latitude, location2.Longitude);
    }

    /// <summary>
    /// Haversine distance on a sphere of radius 3956 miles. For one degree of latitude at equal
    /// longitude, the half-angle sine is about 0.0087266, giving 7912 × 0.0087266 ≈ 69.05 miles ≈
    /// 364,600 feet.
    /// </summary>
    public static double GetLinearDistanceFeet(double latitude1, double longitude1, double latitude2, double longitude2)
    {
        var lat1 = GetRadiansFromDegrees(latitude1);
        var long1 = GetRadiansFromDegrees(longitude1);
        var lat2 = GetRadiansFromDegrees(latitude2);
        var long2 = GetRadiansFromDegrees(longitude2);

        var aDiameter = EarthRadiusMiles * 2;
        var sinAdjustedLat = Math.Sin((lat2 - lat1) / 2);
        var sinAdjustedLong = Math.Sin((long2 - long1) / 2);

        var calcSqrt = Math.Pow(sinAdjustedLat, 2) + (Math.Cos(lat1) * Math.Cos(lat2) * Math.Pow(sinAdjustedLong, 2));
        // Math.Min keeps rounding error from pushing the Asin argument above 1, which would yield
        // NaN for nearly antipodal points.
        var arcSin = Math.Asin(Math.Min(1, Math.Sqrt(calcSqrt)));

        var result = aDiameter * arcSin;

        return result * FeetPerMile;
    }

    /// <summary>
    /// For example, 10 m/s becomes 22.3694 mph.
    /// </summary>
    public static double GetMilesPerHourFromMetersPerSecond(double metersPerSecond)
    {
        return metersPerSecond * MilesPerHourPerMetersPerSecond;
    }

    public static double GetRadiansFromDegrees(double degrees)
    {
        return degrees * (Math.PI / 180);
    }

    /// <summary>
    /// Copied from Xamarin.Essentials 1.7.0 (the installed version doesn't have this method on android, and we can't update the installation due to .Net 8 requirement)
    /// </summary>
    public static async Task SafeInvokeAsync(Action action, string id)
    {
        // Already on the main thread, the action runs synchronously instead of being queued, so
        // the returned task is already complete.
        if (Microsoft.Maui.ApplicationModel.MainThread.IsMainThread)
        {
            action();
        }
        else
        {
            await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(action);
        }
    }

    #endregion Methods
}
