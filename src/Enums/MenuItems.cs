/*
 * Each member copies its value from NavigationItemType, so a cast either way keeps the item. For
 * example, Checklist is 4 and MyTripsToday is 0.
 */
namespace fenrator.Enums
{
    public enum MenuItems
    {
        Checklist = (int)Models.NavigationItemType.Checklist,
        MyTripsToday = (int)Models.NavigationItemType.MyTripsToday,
        MyTripsTomorrow = (int)Models.NavigationItemType.MyTripsTomorrow,
        UnassignedToday = (int)Models.NavigationItemType.UnassignedToday,
        UnassignedWillCall = (int)Models.NavigationItemType.UnassignedWillCall
    }
}
