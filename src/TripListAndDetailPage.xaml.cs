using fenrator.Models;
using fenrator.Services.API;
using fenrator.Services.Navigation;
using fenrator.Services.Storage;
using fenrator.ViewModels;
using Microsoft.Maui.Devices;
using fenrator.Constants;
using fenrator.ShinyServices;

namespace fenrator;

public partial class TripListAndDetailPage : ContentPage
{
    static TripListAndDetailPage instance;

    readonly IStorageService storageService;
    readonly APIService<Driver> driverApiService;
    readonly NavigationService navigationService;

    bool firstAppearance = true;

    TripListAndDetailPage()
    {
        try
        {
            InitializeComponent();
            storageService = new StorageService();
            navigationService = new NavigationService();
            driverApiService = new APIService<Driver>();

            App.TripListViewModel.OnTripListSelectedEvent += OnTripDetailSelected;

            BindingContext = App.TripListAndDetailViewModel;
        }
        catch (Exception exc) when (ExceptionFilterUtility.LogAndCatch(exc))
        {
        }
    }

    public static TripListAndDetailPage GetInstance(bool freshInstance = false)
    {
        if (instance is null || freshInstance)
        {
            if (instance is not null)
            {
                // Detach the previous instance's handler before replacing it. Otherwise the old
                // page would keep receiving trip selections and keep its TripDetailsView updated.
                App.TripListViewModel.OnTripListSelectedEvent -= instance.OnTripDetailSelected;
            }

            instance = new TripListAndDetailPage();
        }

        return instance;
    }

    public void OnTripDetailSelected(Trip? trip, IList<Trip>? colocatedTrips)
    {
        // A null trip leaves the current selection and the details pane unchanged.
        if (trip == null)
            return;

        try
        {
            // Selection can be raised from background work, and bindings must change on the main
            // thread.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                App.TripListAndDetailViewModel.SelectedTripDetail = new TripDetailsViewModel
                (
                    trip, colocatedTrips
                );
                // even when pane is not visible in portrait mode, set the TripDetailBindingContext just to keep it sync with TripListView
                TripDetailsView.LoadingNewTrip = true;

                TripDetailsView.Content.BindingContext = App.TripListAndDetailViewModel.SelectedTripDetail;

                TripDetailsView.LoadingNewTrip = false;
            });
        }
        catch (Exception exc) when (ExceptionFilterUtility.LogAndCatch(exc))
        {
        }
    }

    /// <summary>
    /// Show the TripList pane. 
    /// </summary>
    public bool ShowTripList()
    {
        try
        {
            App.TripListAndDetailViewModel.IsTripListVisible = true;
            App.TripListAndDetailViewModel.IsTripDetailVisible = false;

            return true;
        }
        catch (Exception exc) when (ExceptionFilterUtility.LogAndCatch(exc))
        {
            return false;
        }
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        try
        {
            // The orientation setup, the trip-list job and the GPS listener start once per page
            // instance, not on every return to the page.
            if (firstAppearance)
            {
                App.TripListAndDetailViewModel.IsLandscape =
                    DeviceDisplay.Current.MainDisplayInfo.Orientation == DisplayOrientation.Landscape;

                // This is a hack to make sure that the BindingContext is set before the UI is rendered.
                OnBindingContextChanged();

                firstAppearance = false;

                BackgroundJobManagerService backgroundJobManagerService = DependencyService.Get<BackgroundJobManagerService>();
                backgroundJobManagerService.RunJob(BackgroundJobManagerService.updateTripListJobInfo);
                // Keeps the location listener running in the background. 
                await backgroundJobManagerService.StartGPSListener();
            }

            // Marks the nav item for the stored trip-list mode as active.
            MessageCenterArg messageCenterArg = new()
            {
                IsEnabled = true,
                Screen = storageService.GetInt32Setting(AppSettingKey.TripListScreenModeKey)
            };

            navigationService.ToggleNavItemActive(messageCenterArg);

            // These subscriptions are registered on every appearance and removed in
            // OnDisappearing, so the page reacts to alerts only while it is visible.
            MessagingCenter.Subscribe<ArrivedAtLocationPopup, int>(this, "ArrivedAtLocation", async (_, tripId) =>
            {
                await HandleArrivedAtLocationMessageAsync(tripId);
            });

            MessagingCenter.Subscribe<VarianceAlertPopup, int>(this, "ViewVariance", async (_, tripId) =>
            {
                // Received is recorded before the trip is opened, so the details show the updated
                // status.
                await HandleTripReceivedAsync(tripId);
                await HandleViewTripMessageAsync(tripId);
            });

            MessagingCenter.Subscribe<VarianceAlertPopup, int>(this, "CloseVariance", async (_, tripId) =>
            {
                await HandleTripReceivedAsync(tripId);
            });
        }
        catch (Exception exc) when (ExceptionFilterUtility.LogAndCatch(exc))
        {
        }
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        if (BindingContext is TripListAndDetailViewModel vm)
        {
            // can't do this in C# only XAML, issa work-around; removed first so a second call
            // does not attach it twice
            vm.PropertyChanged -= OnViewModelPropertyChanged;
            vm.PropertyChanged += OnViewModelPropertyChanged;
        }
    }

    /// <summary>
    /// Sets the WideModeConfiguration of TwoPaneView based on trip visibility.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Ignores events from any view model other than the current BindingContext. This applies
        // when the handler is still attached to an earlier one.
        if (sender != BindingContext)
        {
            return;
        }

        if (e.PropertyName == "SelectedTripDetail")
        {
            // The detail pane is shown side by side only in wide mode, and only once a trip is
            // selected. With no selection, the list keeps the whole width.
            twoPaneView.WideModeConfiguration =
                (BindingContext as TripListAndDetailViewModel)?.SelectedTripDetail is not null
                ? Microsoft.Maui.Controls.Foldable.TwoPaneViewWideModeConfiguration.LeftRight
                : Microsoft.Maui.Controls.Foldable.TwoPaneViewWideModeConfiguration.SinglePane;
        }
    }

    /// <summary>
    /// Sets trip status to 'Received' when requested.
    /// Applies to Google Play users only, where the Variance Alert pop-up presents the option to
    /// be taken directly to the trip screen from a driver notification.
    /// 
    /// In Google Play, it still passes through Receive, until we can solve for immediate posting of the alert
    /// upon arrival where autoComplete is on.  This way, if a driver never receives a notification, we'll at least
    /// have the Received stamp.  (It would be a larger effort to do the same for iOS notifications.)
    /// </summary>
    /// <param name="tripId"></param>
    /// <returns></returns>
    private async Task HandleTripReceivedAsync(int tripId)
    {
        // Only applies to Google Play
        if (!App.MobileDriverReceivedNotification) return;

        // SingleOrDefault throws if two trips share an ID, so trip IDs must be unique in
        // AllAvailableTrips.
        ITripListItemViewModel? tripViewModel = App.TripListViewModel
            .AllAvailableTrips
            .SingleOrDefault(x => x.ID == tripId);

        if (tripViewModel is null) return;
        // Only an Assigned trip moves to Received. A trip already further along is never set back,
        // and a repeated message posts nothing.
        if (tripViewModel.TripStatus != TripStatus.Pending) return;

        // The local status changes before the post, so the list reflects it even while the request
        // is pending.
        tripViewModel.TripStatus = TripStatus.Received;

        // Post trip status to 'Received'
        await driverApiService.UpdateStatusAsync(tripId, TripStatus.Received);
    }

    private async Task HandleArrivedAtLocationMessageAsync(int tripId)
    {
        // Switches to today's trips before the lookup, since the trip may only be listed in that
        // mode.
        await SwitchToMyTripsTodayAsync();

        ITripListItemViewModel? tripViewModel = App.TripListViewModel
            .AllAvailableTrips
            .SingleOrDefault(x => x.ID == tripId);

        if (tripViewModel is null)
            return;

        tripViewModel.IsChanged = false;
        tripViewModel.IsNew = false;

        Trip? trip = tripViewModel.Model;

        // Updates the status to the Arrived (while respecting completion if already passed)
        await driverApiService.UpdateStatusAsync(tripId, trip.Status < TripStatus.PickupArrived
                                                         ? TripStatus.PickupArrived
                                                         : TripStatus.Completed);

        OnTripDetailSelected(trip, tripViewModel.ColocatedTrips);
    }

    /// <summary>
    /// Display Trip details and mark the item as viewed, turning off the New and Updated flags.
    /// 
    /// To reliably get the trip, a delay of a few ms is needed after changing screen modes,
    /// and the search is successively retried at other a pre-determined interval.
    /// </summary>
    /// <param name="tripId"></param>
    /// <returns></returns>
    private async Task HandleViewTripMessageAsync(int tripId)
    {
        await SwitchToMyTripsTodayAsync();

        // Gives the trip list time to reload after the screen-mode switch before searching it.
        await Task.Delay(500);

        ITripListItemViewModel? tripViewModel = await GetSingleTripListItemViewModelAsync(tripId);

        if (tripViewModel is null)
            return;

        tripViewModel.IsChanged = false;
        tripViewModel.IsNew = false;

        Trip? trip = tripViewModel.Model;

        OnTripDetailSelected(trip, tripViewModel.ColocatedTrips);
    }

    /// <summary>
    /// Recurses until the trip appears or attemptsRemaining drops below zero. With the defaults (3,
    /// 200 ms) that is at most four lookups and three 200 ms waits, so about 600 ms. Added to the
    /// 500 ms delay in HandleViewTripMessageAsync, the wait is about 1.1 s before giving up with
    /// null.
    /// </summary>
    private async Task<ITripListItemViewModel?> GetSingleTripListItemViewModelAsync(int tripId, int attemptsRemaining = 3, int retryInterval = 200)
    {
        if (attemptsRemaining < 0) return null;

        ITripListItemViewModel? tripViewModel = App.TripListViewModel
            .AllAvailableTrips
            .SingleOrDefault(x => x.ID == tripId);

        if (tripViewModel is null)
        {
            await Task.Delay(retryInterval);

            tripViewModel = await GetSingleTripListItemViewModelAsync(tripId, attemptsRemaining - 1, retryInterval);
        }

        return tripViewModel;
    }

    private async Task SwitchToMyTripsTodayAsync()
    {
        // Already in today's mode, so there is no reload and no navigation.
        if (storageService.GetInt32Setting(AppSettingKey.TripListScreenModeKey)
              == (int)TripCategory.AssignedToday)
            return;

        // The mode is stored as a string of the enum's integer value, matching what
        // GetInt32Setting reads back.
        storageService.SetProperty(AppSettingKey.TripListScreenModeKey,
            ((int)TripCategory.AssignedToday).ToString());

        BackgroundJobManagerService backgroundJobManagerService = DependencyService.Get<BackgroundJobManagerService>();
        backgroundJobManagerService.RunJob(BackgroundJobManagerService.updateTripListJobInfo);

        TripListAndDetailPage tripListAndDetailPage = GetInstance();
        tripListAndDetailPage.ShowTripList();

        // Switch to MyTripsToday

        navigationService.NavigateToContentPage(tripListAndDetailPage);
    }

    protected override bool OnBackButtonPressed()
    {
        // Trips are updated before the list pane is shown again. The return value tells the
        // platform whether the back press was handled.
        App.TripListViewModel.UpdateTrips(null);

        return ShowTripList();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        try
        {
            MessagingCenter.Unsubscribe<ArrivedAtLocationPopup, int>(this, "ArrivedAtLocation");
            MessagingCenter.Unsubscribe<VarianceAlertPopup, int>(this, "ViewVariance");
            MessagingCenter.Unsubscribe<VarianceAlertPopup, int>(this, "CloseVariance");
        }
        catch (Exception exc) when (ExceptionFilterUtility.LogAndCatch(exc))
        {
        }
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        try
        {
            base.OnSizeAllocated(width, height);

            // IsLandscape is re-read on every size change so that rotating or unfolding the device
            // updates the view model.
            bool isLandscape = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape;

            App.TripListAndDetailViewModel.IsLandscape = isLandscape;

            //We add an extra 1, along with making it the larger (minWidth vs. minHeight) to be sure that the RenderMode is Wide when the top is up.
            //Don't know why it is showing up in tall mode when you pop the top up on Fold 3, but this seems to work.
            var minDimension = Math.Min(width, height) + 1;

            twoPaneView.MinWideModeWidth = minDimension;

            twoPaneView.MinTallModeHeight = minDimension;

        }
        catch (Exception exc) when (ExceptionFilterUtility.LogAndCatch(exc))
        {
        }
    }

    async void OnRefreshTripListClicked(object sender, EventArgs e)
    {
        try
        {
            // Disable refresh if updating. 
            if (App.IsUpdating == false)
            {
                await App.TripListViewModel.RefreshAsync();
            }
        }
        catch (Exception exc) when (ExceptionFilterUtility.LogAndCatch(exc))
        {
        }
    }
}
