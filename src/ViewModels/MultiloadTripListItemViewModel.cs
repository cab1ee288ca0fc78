using System.Collections.ObjectModel;

namespace fenrator.ViewModels;

/// <summary>
/// One row for trips that share a stop: collapsed it shows the first trip and how many there are;
/// expanded it lists each trip, the last of which collapses it again.
/// </summary>
public class MultiloadTripListItemViewModel : TripListItemViewModel
{
    public MultiloadTripListItemViewModel(TripListItemViewModel first, IList<ITripListItemViewModel> members, bool isExpanded)
        : base(first.Model, first.ColocatedTrips, false, false)
    {
        ViewModels = new ObservableCollection<ITripListItemViewModel>(members);
        Count = members.Count;
        IsNew = members.Any(m => m.IsNew);
        IsChanged = members.Any(m => m.IsChanged);
        IsExpanded = isExpanded;
        ToggleIsExpandedCommand = new Command(() =>
        {
            IsExpanded = !IsExpanded;
            OnPropertyChanged(nameof(IsExpanded));
        });

        foreach (var member in members)
        {
            member.IsGrouped = true;
            member.Count = Count;
            member.IsLastInGroup = member == members[^1];
            member.ToggleIsExpandedCommand = ToggleIsExpandedCommand;
        }
    }
}
