/*
 * The five menu screens copy their values from NavigationItemType. Trips is 7 and TripDetail is 8,
 * the values NavigationItemType gives DispatchLabel and DispatchToday, so a cast of Trips yields
 * DispatchLabel.
 */
namespace fenrator.Enums
{
    public enum Screen
    {
        Checklist = (int)Models.NavigationItemType.Checklist,
        MyTripsToday = (int)Models.NavigationItemType.MyTripsToday,
        MyTripsTomorrow = (int)Models.NavigationItemType.MyTripsTomorrow,
        UnassignedToday = (int)Models.NavigationItemType.UnassignedToday,
        UnassignedWillCall = (int)Models.NavigationItemType.UnassignedWillCall,
        Trips = 7,
        TripDetail = 8
    }
}
