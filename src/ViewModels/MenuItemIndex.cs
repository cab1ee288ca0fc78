namespace fenrator.ViewModels;

/// <summary>
/// Positions in NavigationMenuViewModel.MenuItems, in the order PopulateMenuItems builds them.
/// </summary>
public enum MenuItemIndex
{
    TripListToday,
    UnassignedToday,
    UnassignedWillCall,
    ToggleDispatchToday,
    RoutePriorityToday,
    ToggleDispatchTomorrow,
    MyTripsTomorrow,
    Checklist,
    Punches
}
