/*
 * Maps each TripStatus value to its display label; any value without a case, such as an undefined
 * cast integer, returns an empty string instead of throwing.
 */
namespace fenrator.Models;

public class TripStatusNames
{
    public static string GetStatusText(TripStatus status)
    {
        return status switch
        {
            TripStatus.Pending => "Pending",
            TripStatus.Received => "Received",
            TripStatus.PickupEnroute => "Enroute to Pickup",
            TripStatus.PickupArrived => "Arrived at Pickup",
            TripStatus.DropoffEnroute => "Enroute to Dropoff",
            TripStatus.DropoffArrived => "Arrived at Dropoff",
            TripStatus.Completed => "Completed",
            TripStatus.NoShow => "No Show",
            TripStatus.WillCall => "Will Call",
            TripStatus.Error => "Error",
            _ => string.Empty
        };
    }
}
