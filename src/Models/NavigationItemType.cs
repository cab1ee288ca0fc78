/*
 * Members take implicit values 0 to 11 in declaration order. MenuItems and Screen copy some of
 * these values, so reordering members here changes theirs too.
 */
namespace fenrator.Models
{
    public enum NavigationItemType
    {
        MyTripsToday,
        UnassignedWillCall,
        UnassignedToday,
        MyTripsTomorrow,
        Checklist,
        MyTripsLabel,
        UnassignedLabel,
        DispatchLabel,
        DispatchToday,
        DispatchTomorrow,
        Punches,
        DispatchPriority
    }
}
