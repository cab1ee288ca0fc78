using Microsoft.Maui.Controls;
using fenrator.ViewModels;

namespace fenrator;

public partial class TripDetailsView : ContentView
{
    /// <summary>
    /// Matches a list entry to the trip shown here by model ID only.
    /// </summary>
    private bool TripListItem_WHERE(ITripListItemViewModel t)
    {
        return t.Model.ID == this.ViewModel.Model.ID;
    }
}
