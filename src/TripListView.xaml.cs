/*
 * Shows the trip list, bound to the app-wide trip list view model, and turns row taps into a trip
 * selection. On construction it enables the navigation controls and marks the item active for the
 * screen mode saved in settings. The tap handler stores the chosen trip and its colocated trips in
 * fields, and the list's selection handler later passes those stored values to the view model's
 * callback. Error rows are resolved to a trip, either from the loaded list or through the API, and
 * are then removed from the list and from storage. Each handler's body runs inside a catch
 * filtered by LogAndCatch.
 */
using fenrator.Models;
using fenrator.Utilities;
using fenrator.ViewModels;
using fenrator.Services.API;
using fenrator.Services.Navigation;
using fenrator.Services.Storage;
using fenrator.Constants;

using Serilog;

namespace fenrator;

public partial class TripListView : ContentView
{
    private RefreshView Root;
    private CollectionView TripsListView;
    /// <summary>
    /// Starts as an empty Trip so the selection handler can read an ID before any row has been
    /// tapped.
    /// </summary>
    private Trip selectedTrip = new();
    /// <summary>
    /// Stays null for a trip fetched online, because no colocated list was built for it.
    /// </summary>
    private IList<Trip>? selectedColocatedTrips;
    private readonly StorageService storageService;

    public TripListView()
	{
        try
        {
            InitializeComponent();

            storageService = new StorageService();

            NavigationService navigationService = new();
            // The Screen value comes from the stored TripListScreenModeKey setting, so the view
            // opens with that nav item active.
            navigationService.ToggleNavControls(true);
            MessageCenterArg messageCenterArg = new()
            {
                Screen = storageService.GetInt32Setting(AppSettingKey.TripListScreenModeKey),
                IsEnabled = true,
            };
            navigationService.ToggleNavItemActive(messageCenterArg);

            // Binding to the shared App.TripListViewModel means this view reads the same trip
            // collection and callback as the rest of the app.
            Root.BindingContext = App.TripListViewModel;
        }
        catch (Exception ex) when (ex.LogAndCatch())
        {
        }
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        try
        {
            base.OnSizeAllocated(width, height);
        }
        catch (Exception ex) when (ex.LogAndCatch())
        {
        }
    }

    private void TripListViewListSelectedEvent(object sender, EventArgs args)
    {
        try
        {
            // Does nothing unless a callback has been registered.
            if (App.TripListViewModel.OnTripListSelectedEvent is not null)
            {
                // make sure trip is visible
                ITripListItemViewModel? selectedItem = App.TripListViewModel.AllAvailableTrips.SingleOrDefault(x => x.ID == selectedTrip.ID);
                // Raises the callback only when exactly one item has the stored ID and that item
                // is visible. SingleOrDefault throws if two items share the ID, and the catch
                // filter then handles the exception.
                if (selectedItem is not null && selectedItem.IsVisible)
                {
                    App.TripListViewModel.OnTripListSelectedEvent(selectedTrip, selectedColocatedTrips);
                }
                // A matching item that is hidden is skipped without logging. Only a missing item
                // is logged.
                if (selectedItem is null)
                {
                    Log.Logger.Error("Missing selected trip ({0})", selectedTrip.ID);
                }
            }
        }
        catch (Exception ex) when (ex.LogAndCatch())
        {
        }
    }

    private async void TripsListViewItemTapped(object sender, EventArgs e)
    {
        try
        {
            StackLayout? itemLayout = sender as StackLayout;

            ITripListItemViewModel? itemViewModel = itemLayout?.BindingContext as ITripListItemViewModel;
            // The sender must be a StackLayout bound to an item view model, and the row must be
            // visible, or the tap is ignored.
            if (itemViewModel is null) return;
            if (! itemViewModel.IsVisible) return;

            // row clicked is a trip
            if (itemViewModel.IsTrip)
            {
                // Trip rows only record the selection here; the callback is raised by the
                // selection handler.
                selectedTrip = itemViewModel.Model;
                selectedColocatedTrips = itemViewModel.ColocatedTrips;

                // Okay to clear these fields if applicable
                itemViewModel.IsChanged = false;
                itemViewModel.IsNew = false;
                return;
            }

            // row clicked is an error and either the trip exists locally or online
            if (itemViewModel.IsError)
            {
                // first try active trips...
                ITripListItemViewModel? activeItemViewModel = App.TripListViewModel.AllAvailableTrips.FirstOrDefault(x => x.ID == itemViewModel.ErrorTripId);
                // An error row that points at a loaded trip reuses that item's model and colocated
                // trips.
                if (activeItemViewModel is not null)
                {
                    selectedTrip = activeItemViewModel.Model;
                    selectedColocatedTrips = activeItemViewModel.ColocatedTrips;
                }
                else
                {
                    // ...then get trip online; an error without a trip id opens no trip
                    selectedTrip = null;
                    // A null or non-positive ErrorTripId leaves selectedTrip null, so the error is
                    // shown as an alert instead of opening a trip.
                    if (itemViewModel is { ErrorTripId: > 0 })
                    {
                        int errorTripId = itemViewModel.ErrorTripId.Value;
                        selectedTrip = await APIServiceShortcuts.GetTripAsync(errorTripId);
                        selectedColocatedTrips = null; // not previously generated, so clear
                    }
                }

                // raise the event
                if (selectedTrip is not null)
                {
                    // Copies the error text onto the trip so the receiver of the callback can show
                    // it.
                    selectedTrip.ErrorMessage = itemViewModel.ErrorMessage;
                    App.TripListViewModel.OnTripListSelectedEvent?.Invoke(selectedTrip, selectedColocatedTrips);
                }
                else
                {
                    // The alert needs a main page. Opened or alerted, the error row is then
                    // removed from the list and its stored record deleted, so each error is
                    // handled once.
                    if (Application.Current?.MainPage != null)
                    {
                        await Application.Current.MainPage.DisplayAlert(itemViewModel.ErrorTitle, itemViewModel.ErrorMessage, "OK");
                    }
                }
                
                // Remove from the active collection
                App.TripListViewModel.AllAvailableTrips.Remove(itemViewModel);

                // ...and delete from storage
                storageService.DeleteOutboundError(itemViewModel.ErrorId);
            }
        }
        catch (Exception ex) when (ex.LogAndCatch())
        {
        }
    }
}
