/*
 * Finds trips that can be grouped with a given trip, and checks multiload status steps.
 * GetGeocodedTrips parses each trip's geocodes so GetColocatedTrips can filter candidates by ID
 * kind, status, time and distance. It compares pickups or dropoffs depending on stop mode and
 * status, and returns null for any group under two trips.
 */
using fenrator.Models;

namespace fenrator.Services;

public class MultiloadHelper
{
    private const int MinimumTrips = 2;

    // Suggest trips with nearby pickups/dropoffs
    public static IList<Trip> GetColocatedTrips(Trip trip, IEnumerable<GeocodedTrip> geocodedTrips, bool allowReceived, double thresholdMinutes, double toleranceMiles, bool isStopMode)
    {
        // A negative threshold, no candidates, or a trip already at DropoffEnroute or later gives
        // null.
        if (thresholdMinutes < 0 || geocodedTrips == null || trip.Status >= TripStatus.DropoffEnroute)
        {
            return null;
        }

        // && binds before ||: in stop mode trips with a positive ID match on pickup, otherwise
        // trips up to Received do; all others match on dropoff.
        var isStopTrip = isStopMode && trip.ID > 0 || !isStopMode && trip.Status <= TripStatus.Received;
        var sameTypeTrips = geocodedTrips.Where(t => t.Trip.ID > 0 == trip.ID > 0);
        if (allowReceived)
        {
            var isPrimaryTripPending = trip.Status == TripStatus.Pending;
            sameTypeTrips = sameTypeTrips.Where(t => isPrimaryTripPending == (t.Trip.Status == TripStatus.Pending));
        }
        // Pickup matching takes candidates at or below the trip's status; dropoff matching needs
        // the same status.
        var eligibleTrips = isStopTrip ? sameTypeTrips.Where(g => g.Trip.Status <= trip.Status).ToList() : sameTypeTrips.Where(g => g.Trip.Status == trip.Status).ToList();

        if (eligibleTrips.Count() < MinimumTrips)
        {
            return null;
        }

        // The trip itself must pass the filters above, because its geocodes are the point each
        // candidate is measured from.
        var tripToCheck = eligibleTrips.FirstOrDefault(t => t.Trip == trip);

        if (tripToCheck == null)
        {
            return null;
        }

        // Example: threshold 10 and tolerance 0.5 keep a candidate whose pickup time is 8 minutes
        // off and whose pickup lies 0.3 miles from the trip's.
        var selectedTrips = isStopTrip
            ? eligibleTrips.Where(g => Math.Abs(g.Trip.PickupTime.Subtract(trip.PickupTime).TotalMinutes) <= thresholdMinutes
                                  && g.Pickup.ComputeLinearDistance(tripToCheck.Pickup, MeasurementType.Imperial) <= toleranceMiles).Select(g => g.Trip).ToList()
            : eligibleTrips.Where(g => Math.Abs(g.Trip.DropoffTime.Subtract(trip.DropoffTime).TotalMinutes) <= thresholdMinutes
                                    && g.Dropoff.ComputeLinearDistance(tripToCheck.Dropoff, MeasurementType.Imperial) <= toleranceMiles).Select(g => g.Trip).ToList();

        if (selectedTrips.Count() < MinimumTrips)
        {
            return null;
        }

        return selectedTrips;
    }

    public static IList<GeocodedTrip> GetGeocodedTrips(IEnumerable<Trip> trips)
    {
        return trips.Select(t => new GeocodedTrip(t)).ToList();
    }

    // Confirm ascending status order according to stop mode: normal vs. manual/special stop
    public static bool IsNextMultiloadStatus(TripStatus fromStatus, TripStatus toStatus, bool allowReceived, bool allowEnRoute)
    {
        // Allows the next enum value below DropoffEnroute, plus skips. Without allowReceived,
        // Pending may jump to PickupEnroute, or to PickupArrived if en-route is also off. Without
        // allowEnRoute, Received goes to PickupArrived and PickupArrived goes to DropoffArrived.
        return (fromStatus < TripStatus.DropoffEnroute && toStatus == fromStatus + 1)
               || (!allowReceived && fromStatus == TripStatus.Pending && toStatus == TripStatus.PickupEnroute)
               || (!allowReceived && !allowEnRoute && fromStatus == TripStatus.Pending && toStatus == TripStatus.PickupArrived)
               || (!allowEnRoute && fromStatus == TripStatus.Received && toStatus == TripStatus.PickupArrived)
               || (!allowEnRoute && fromStatus == TripStatus.PickupArrived && toStatus == TripStatus.DropoffArrived);
    }
}
