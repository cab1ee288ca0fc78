/*
 * Keeps every trip-list row in AllAvailableTrips and derives TripsToDisplay from it. A rebuild
 * runs whenever that collection changes or the search text or completed toggle changes.
 * UpdateTrips replaces or refreshes the rows, computes each trip's colocated trips, then rebuilds
 * once at the end. The rebuild folds trips sharing a stop into one group row and keeps which
 * groups are expanded across rebuilds. Vehicle and attendant names arrive by message, and the
 * refresh commands run the background update job.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using fenrator.Constants;
using fenrator.Messaging;
using fenrator.Models;
using fenrator.Services;
using fenrator.Services.Navigation;
using fenrator.Services.Storage;
using fenrator.ShinyServices;

namespace fenrator.ViewModels;

/// <summary>
/// State of the trip list: every row for the current mode, the rows shown (filtered by search and
/// completion, with colocated trips grouped), and the list's banners and commands.
/// </summary>
public partial class TripListViewModel : ViewModelBase
{
    /// <summary>
    /// Holds the ids of the lead rows of expanded groups, so a rebuilt group row opens the way the
    /// driver left it.
    /// </summary>
    private readonly HashSet<int> expandedGroups = new();
    /// <summary>
    /// This is set while UpdateTrips clears and refills the rows. Each Clear and Add raises
    /// CollectionChanged, and without the flag every one of them would rebuild the shown list.
    /// </summary>
    private bool updatingTrips;
    private bool isChecklistWarningVisible;
    private bool isPullToRefreshAnimationVisible;
    private bool showCompletedTrips;
    private string tripSearchText;
    private string vehicleName;
    private string attendantName;
    /// <summary>
    /// The list starts empty, so the empty-list label shows before the first load.
    /// </summary>
    private IList<ITripListItemViewModel> tripsToDisplay = new List<ITripListItemViewModel>();

    /// <summary>
    /// Raised with the trip a row opens and its colocated trips.
    /// </summary>
    public Action<Trip, IList<Trip>> OnTripListSelectedEvent;

    public TripListViewModel()
    {
        AllAvailableTrips.CollectionChanged += (_, _) => UpdateTripsToDisplay();

        MessagingCenter.Subscribe<NavigationService, string>(this, Messages.UpdateVehicleName, (_, name) => VehicleName = name);
        WeakReferenceMessenger.Default.Register<AttendantNameChangedMessage>(this, (_, message) =>
            AttendantName = $"{message.FirstName} {message.LastName}".Trim());

        EmptyListTapCommand = new AsyncRelayCommand(RefreshAsync);
        PullToRefreshCommand = new AsyncRelayCommand(async () =>
        {
            // The flag shows the refresh animation only while the update job runs.
            IsPullToRefreshAnimationVisible = true;
            await RefreshAsync();
            IsPullToRefreshAnimationVisible = false;
        });
        TapDoChecklistCommand = new RelayCommand(() =>
            new NavigationService().NavigateToContentPage(new ChecklistPage(VehicleChecklistType.PreAssignment)));
        ToggleShowCompletedTripsCommand = new RelayCommand(() => ShowCompletedTrips = !ShowCompletedTrips);
    }

    public ObservableCollection<ITripListItemViewModel> AllAvailableTrips { get; } = new();

    public IList<ITripListItemViewModel> TripsToDisplay
    {
        get => tripsToDisplay;
        // The empty label, its text and the search bar all depend on the shown list, so their
        // notices are raised with it.
        private set
        {
            tripsToDisplay = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsEmptyListLabelVisible));
            OnPropertyChanged(nameof(EmptyListText));
            OnPropertyChanged(nameof(IsTripSearchVisible));
        }
    }

    public string AttendantName
    {
        get => attendantName;
        set
        {
            if (SetProperty(ref attendantName, value))
            {
                OnPropertyChanged(nameof(HasAttendant));
            }
        }
    }

    public bool HasAttendant => !string.IsNullOrWhiteSpace(AttendantName);

    public string VehicleName
    {
        get => vehicleName;
        set => SetProperty(ref vehicleName, value);
    }

    /// <summary>
    /// Without a vehicle the driver gets no trips, so the message says why the list is empty.
    /// </summary>
    public string EmptyListText => new StorageService().GetBooleanSetting(EmptyTripListSettingKey.HasAssignedVehicleKey)
        ? "There are no trips to show. Tap here to refresh."
        : "You do not have a vehicle assigned. Tap here to refresh.";

    public bool IsEmptyListLabelVisible => TripsToDisplay.Count == 0;

    public ICommand EmptyListTapCommand { get; }

    public bool IsChecklistWarningVisible
    {
        get => isChecklistWarningVisible;
        set => SetProperty(ref isChecklistWarningVisible, value);
    }

    public ICommand TapDoChecklistCommand { get; }

    public bool IsPullToRefreshAnimationVisible
    {
        get => isPullToRefreshAnimationVisible;
        set => SetProperty(ref isPullToRefreshAnimationVisible, value);
    }

    public ICommand PullToRefreshCommand { get; }

    /// <summary>
    /// True while the update job clears the list for a new mode.
    /// </summary>
    public bool IsSwitchingLists { get; set; }

    /// <summary>
    /// Search shows only when at least one row is a trip.
    /// </summary>
    public bool IsTripSearchVisible => AllAvailableTrips.Any(t => t.IsTrip);

    public string TripSearchText
    {
        get => tripSearchText;
        set
        {
            if (SetProperty(ref tripSearchText, value))
            {
                UpdateTripsToDisplay();
            }
        }
    }

    public bool ShowCompletedTrips
    {
        get => showCompletedTrips;
        set
        {
            if (SetProperty(ref showCompletedTrips, value))
            {
                UpdateTripsToDisplay();
            }
        }
    }

    public ICommand ToggleShowCompletedTripsCommand { get; }

    /// <summary>
    /// Runs the trip-list update job now.
    /// </summary>
    public Task RefreshAsync()
    {
        return DependencyService.Get<BackgroundJobManagerService>().RunJob(BackgroundJobManagerService.updateTripListJobInfo);
    }

    /// <summary>
    /// Replaces the rows with the given trips (keeping the new and changed marks of trips already
    /// listed), or with no trips given refreshes the rows already there; then works out which
    /// trips share a stop and rebuilds what is shown.
    /// </summary>
    public void UpdateTrips(IEnumerable<Trip> trips = null)
    {
        var storageService = new StorageService();
        var stopMode = storageService.GetBooleanSetting(CompanySettingKey.StopView);
        updatingTrips = true;
        try
        {
            if (trips != null)
            {
                // Marks are carried over by trip id. When two rows share an id, the first is kept,
                // so ToDictionary does not throw on the duplicate.
                var previous = AllAvailableTrips.Where(t => t.IsTrip).GroupBy(t => t.ID).ToDictionary(g => g.Key, g => g.First());
                var showLocationNames = storageService.GetBooleanSetting(CompanySettingKey.ShowLocationNames);
                AllAvailableTrips.Clear();
                foreach (var trip in trips)
                {
                    previous.TryGetValue(trip.ID, out var old);
                    // Colocated trips start null and are filled in by SetColocatedTrips below.
                    AllAvailableTrips.Add(new TripListItemViewModel(trip, null, showLocationNames, stopMode)
                    {
                        IsNew = old?.IsNew == true,
                        IsChanged = old?.IsChanged == true
                    });
                }
            }

            // This runs even when no trips are given, so existing rows get fresh colocated lists
            // from the current settings.
            SetColocatedTrips(storageService, stopMode);
        }
        finally
        {
            // The flag is cleared even if building the rows throws, so later changes still rebuild
            // the list.
            updatingTrips = false;
        }

        UpdateTripsToDisplay();
    }

    private void SetColocatedTrips(StorageService storageService, bool stopMode)
    {
        // Only trip rows of the concrete item type get colocated trips.
        var rows = AllAvailableTrips.OfType<TripListItemViewModel>().Where(t => t.IsTrip).ToList();
        var thresholdMinutes = storageService.GetDoubleSetting(CompanySettingKey.MultiloadTimeThreshold);
        IList<GeocodedTrip> geocodedTrips = null;
        try
        {
            // A negative threshold skips geocoding. Geocodes stay null then, and also when
            // geocoding fails and is logged.
            geocodedTrips = thresholdMinutes < 0 ? null : MultiloadHelper.GetGeocodedTrips(rows.Select(t => t.Model));
        }
        catch (Exception ex) when (ex.LogAndCatch())
        {
        }

        var allowReceived = storageService.GetCompany()?.AllowReceived == true;
        var toleranceMiles = storageService.GetDoubleSetting(CompanySettingKey.ImportAddressTolerance);
        foreach (var row in rows)
        {
            row.ColocatedTrips = MultiloadHelper.GetColocatedTrips(row.Model, geocodedTrips, allowReceived, thresholdMinutes, toleranceMiles, stopMode);
        }
    }

    /// <summary>
    /// Rows that match the search, with completed trips only when asked for. Trips sharing a stop
    /// are shown as one grouped row at the place of the first of them.
    /// </summary>
    private void UpdateTripsToDisplay()
    {
        if (updatingTrips)
        {
            return;
        }

        var shown = new List<ITripListItemViewModel>();
        // Holds the ids of trips already placed inside a group, so their own rows are not shown
        // again later.
        var grouped = new HashSet<int>();
        // The loop walks a snapshot of the collection.
        foreach (var row in AllAvailableTrips.ToList())
        {
            if (row.IsTrip && grouped.Contains(row.ID))
            {
                continue;
            }

            // A row stays hidden unless it is added to the shown list below.
            row.IsVisible = false;
            // Non-trip rows skip the search and completion filters. For a group, only the lead row
            // is checked.
            if (row.IsTrip && !IsShownByFilters(row))
            {
                continue;
            }

            row.IsGrouped = false;
            // Each colocated trip is matched to its row by reference, and trips without a row are
            // dropped. For example, if A is colocated with A and B, the members are rows A and B,
            // and B's id goes into grouped so B is skipped when it is reached.
            var members = row.ColocatedTrips?.Select(trip => AllAvailableTrips.FirstOrDefault(r => r.IsTrip && r.Model == trip)).Where(r => r != null).ToList();
            // One member means the trip only matched itself, so it is shown as a plain row.
            if (row.IsTrip && members?.Count > 1)
            {
                grouped.UnionWith(members.Select(m => m.ID));
                var group = new MultiloadTripListItemViewModel((TripListItemViewModel)row, members, expandedGroups.Contains(row.ID));
                group.PropertyChanged += (_, e) =>
                {
                    // The group keeps its state when the rows are rebuilt.
                    if (e.PropertyName == nameof(ITripListItemViewModel.IsExpanded))
                    {
                        // The add or remove result is discarded; only the set of ids matters.
                        _ = group.IsExpanded ? expandedGroups.Add(row.ID) : expandedGroups.Remove(row.ID);
                    }
                };
                // Members count as visible even though the group row stands in for them in the
                // list.
                members.ForEach(m => m.IsVisible = true);
                shown.Add(group);
            }
            else
            {
                row.IsVisible = true;
                shown.Add(row);
            }
        }

        TripsToDisplay = shown;
    }

    private bool IsShownByFilters(ITripListItemViewModel row)
    {
        // Completed and No Show trips are hidden unless the toggle is on.
        if (!ShowCompletedTrips && row.TripStatus is TripStatus.Completed or TripStatus.NoShow)
        {
            return false;
        }

        // Blank search matches every row. Name and addresses match case-insensitively, and the id
        // matches as a digit substring, e.g. "12" matches trip 3120.
        return string.IsNullOrWhiteSpace(TripSearchText)
            || row.ClientName.ContainsIgnoreCase(TripSearchText)
            || row.PickupAddress.ContainsIgnoreCase(TripSearchText)
            || row.DropoffAddress.ContainsIgnoreCase(TripSearchText)
            || row.ID.ToString().Contains(TripSearchText);
    }
}
