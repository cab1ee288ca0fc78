/*
 * Trip groupings by assignment and day, numbered 0 to 5 in declaration order.
 */
namespace fenrator.Models;

public enum TripCategory
{
    AssignedToday,
    WillCallToday,
    UnassignedToday,
    AssignedTomorrow,
    DispatchToday,
    DispatchTomorrow
}
