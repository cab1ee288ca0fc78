/*
 * Refreshes the trip list in the background. Each run fetches the selected category from the API,
 * and also today's assigned trips when another category is shown. It compares the fetched trips
 * with the copies the previous run stored, replaces the stored and displayed lists, sets the next
 * stop and alerts the user to added, removed or changed trips. Run holds a static lock for the
 * whole refresh and opens an executing context whose disposal clears the switching flag and
 * records FirstRun and PreviousTripListMode. The comparison depends on state kept in the shared
 * state service, so its outcome turns on what the last run stored and which mode it ran in.
 */
using CommunityToolkit.Mvvm.Messaging;
using Nito.AsyncEx;
using Plugin.Maui.Audio;
using fenrator.Constants;
using fenrator.Extensions;
using fenrator.Models;
using fenrator.PlatformSpecificInterfaces;
using fenrator.Services.API;
using fenrator.Services.Storage;
using fenrator.ShinyServices;
using fenrator.Utilities;
using fenrator.ViewModels;
using Shiny.Jobs;

namespace fenrator.BackgroundJobs;

public class BackgroundUpdateTripListJob : Job
{
    /// <summary>
    /// Static, so runs of every job instance are serialized even when two runs pass the
    /// JobIsRunning check at the same moment.
    /// </summary>
    private static readonly AsyncLock ExecutingLock = new();
    private static IAudioPlayer? dingPlayer;
    private BackgroundUpdateTripListStateService _stateService;

    /// <summary>
    /// Created lazily from the embedded alert.wav resource on first access; if the resource stream
    /// is missing this returns null and tries again on the next access.
    /// </summary>
    private static IAudioPlayer? DingPlayer
    {
        get
        {
            if (dingPlayer == null)
            {
                var audioStream = App.Assembly.GetManifestResourceStream($"{App.AssemblyName}.Resources.Audio.alert.wav");
                if (audioStream != null)
                {
                    dingPlayer = AudioManager.Current.CreatePlayer(audioStream);
                }
            }
            return dingPlayer;
        }
    }

    public BackgroundUpdateTripListJob(Microsoft.Extensions.Logging.ILogger<BackgroundUpdateTripListJob> logger) : base(logger)
    {
        // The running flag, run timestamps, FirstRun and the previous mode are kept in this
        // service rather than in the job itself.
        _stateService = DependencyService.Get<BackgroundUpdateTripListStateService>();
        MinimumTime = TimeSpan.FromSeconds(0);
    }

    protected override async Task Run(CancellationToken cancelToken)
    {
        // Returns without doing anything when signed out or when a run is already in progress;
        // LastAttemptedRun is stamped only after this check passes.
        if (!App.IsAuthenticated || _stateService.JobIsRunning)
        {
            return;
        }
        _stateService.LastAttemptedRun = DateTime.UtcNow;
        try
        {
            // Set before waiting on the lock so that further triggers return early instead of
            // queueing behind it; the finally block clears it on every exit path.
            _stateService.JobIsRunning = true;
            using (await ExecutingLock.LockAsync(cancelToken))
            {
                var storageService = new StorageService();
                // The mode is the category saved as an integer setting for the trip list screen.
                var tripListMode = (TripCategory)storageService.GetInt32Setting(AppSettingKey.TripListScreenModeKey);
                // Disposed when the lock block exits, even after a failed fetch, so FirstRun
                // becomes false and PreviousTripListMode becomes this mode whether or not the
                // refresh succeeds.
                await using var _ = await GetExecutingContextAsync(tripListMode);
                // Both local lists are read before anything is fetched or stored; they are the
                // previous run's copies that IdentifyVariances compares against.
                var localList = storageService.GetTrips(tripListMode)?.ToList();
                var todaysAssignedLocalList = storageService.GetTrips(TripCategory.AssignedToday)?.ToList();
                // A null result means both fetch attempts failed, and the whole update is skipped,
                // so the stored trips and the display stay as they were.
                var newTripsList = await GetTripListAsync(tripListMode);
                if (newTripsList != null)
                {
                    // If there are any negative IDs in the list, then it's a trip event view and we don't allow editing
                    var stopView = newTripsList.Any(t => t.ID < 0);
                    // Saved as a setting so that IdentifyVariances can read it back when ordering
                    // alerts and filtering removed trips.
                    storageService.SetProperty("StopView", stopView.ToString());
                    List<Trip>? todaysAssignedTrips = null;
                    // In AssignedToday mode the main fetch already is the assigned list, so
                    // todaysAssignedTrips stays null.
                    if (tripListMode != TripCategory.AssignedToday)
                    {
                        todaysAssignedTrips = await GetTripListAsync(TripCategory.AssignedToday);
                    }

                    List<VarianceAlert>? changes = null;
                    // Alerts come from the displayed list only when the user stayed on
                    // AssignedToday and this is not the first run; after switching into
                    // AssignedToday, changes stays null, so the newly loaded list raises no
                    // alerts. In any other mode the two assigned lists are compared instead, so
                    // changes to today's assignments are still reported while another category is
                    // on screen.
                    if (_stateService.PreviousTripListMode == tripListMode && tripListMode == TripCategory.AssignedToday && !_stateService.FirstRun)
                    {
                        changes = IdentifyVariances(localList, newTripsList);
                    }
                    else if (tripListMode != TripCategory.AssignedToday && todaysAssignedTrips != null)
                    {
                        changes = IdentifyVariances(todaysAssignedLocalList, todaysAssignedTrips);
                    }

                    // What was fetched becomes the local copy that the next run compares against.
                    storageService.DropAllTrips();
                    // IdentifyVariances has already copied or reset the hit statuses on these
                    // incoming trips, so the stored copies keep them for the next comparison.
                    storageService.SetTrips(newTripsList, tripListMode);
                    storageService.SetTrips(todaysAssignedTrips, TripCategory.AssignedToday);

                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        // Replace all existing trips with the new list
                        App.TripListViewModel.UpdateTrips(newTripsList);

                        // I need to mark individual trips with indicators that show if they've changed or are new
                        // based on info from when was compared to the previous retrieval
                        foreach (var vm in App.TripListViewModel.AllAvailableTrips)
                        {
                            // Alert IDs are absolute values, so a pickup row with a positive ID
                            // and its dropoff row with the negative ID both match the same alert.
                            var varianceAlert = changes?
                                .Where(v => v.ID == Math.Abs(vm.ID))
                                .FirstOrDefault();
                            if (varianceAlert != null)
                            {
                                // A variance alert of any type also means that it's a change.
                                vm.IsChanged = vm.IsChanged || tripListMode == _stateService.PreviousTripListMode;
                                // PreviousTripListMode still holds the last run's mode at this
                                // point, so flags are set only when the same category was shown
                                // last time; both use OR, so a flag that is already set stays set.
                                vm.IsNew = vm.IsNew || (tripListMode == _stateService.PreviousTripListMode && varianceAlert.AddedTrip);
                            }
                        }

                        // With arrival detection disabled, the next stop is not recomputed and
                        // App.NextPendingLocationInfo keeps its previous value.
                        if (!storageService.GetBooleanSetting(CompanySettingKey.ArrivedAtLocationEnabled))
                        {
                            return;
                        }

                        // Trip Arrived
                        // Find the next stop
                        var nextStopTimeToSet = TimeSpan.MaxValue;
                        string? nextStop = null;
                        Trip? nextStopTrip = null;
                        bool isPickup = false;
                        // if I'm currently viewing, use the assigned trips so that I don't create an active trip;
                        // another category whose assigned fetch failed has no next stop
                        foreach (var currentTrip in todaysAssignedTrips ?? (tripListMode == TripCategory.AssignedToday ? newTripsList : new List<Trip>()))
                        {
                            // The ranges rely on the numeric order of TripStatus: trips not yet
                            // picked up compete on pickup time, trips on board compete on dropoff
                            // time, and other statuses are ignored. The earliest time wins, and on
                            // a tie the first trip seen is kept; for example, a pending pickup at
                            // 09:30 and an on-board dropoff at 09:10 make the dropoff the next
                            // stop, with isPickup false.
                            switch (currentTrip.Status)
                            {
                                case >= TripStatus.Pending and < TripStatus.PickupArrived:
                                    {
                                        if (currentTrip.PickupTime < nextStopTimeToSet)
                                        {
                                            nextStop = currentTrip.PickupGeocode;
                                            nextStopTrip = currentTrip;
                                            isPickup = true;
                                            nextStopTimeToSet = currentTrip.PickupTime;
                                        }
                                    }
                                    continue;
                                case >= TripStatus.PickupArrived and <= TripStatus.DropoffEnroute:
                                    {
                                        if (currentTrip.DropoffTime < nextStopTimeToSet)
                                        {
                                            nextStop = currentTrip.DropoffGeocode;
                                            nextStopTrip = currentTrip;
                                            isPickup = false;
                                            nextStopTimeToSet = currentTrip.DropoffTime;
                                        }
                                    }
                                    continue;
                            }
                        }

                        double newLat = 0;
                        double newLon = 0;
                        var geoArray = nextStop?.Split(',');
                        // The geocode must be exactly "latitude,longitude" with both parts parsing
                        // as doubles; anything else, including having no candidate trip, clears
                        // the next pending location.
                        if (geoArray?.Length == 2 && double.TryParse(geoArray[0], out newLat) && double.TryParse(geoArray[1], out newLon))
                        {
                            App.NextPendingLocationInfo = new LocationInfo
                            {
                                ClientName = nextStopTrip.ClientName,
                                GeographicCoordinate = new GeographicCoordinate
                                {
                                    Latitude = newLat,
                                    Longitude = newLon
                                },
                                IsPickup = isPickup,
                                StreetAddress = isPickup ? nextStopTrip.PickupAddress : nextStopTrip.DropoffAddress,
                                TripId = nextStopTrip.ID
                            };
                        }
                        else
                        {
                            App.NextPendingLocationInfo = null;
                        }
                    });

                    // Update Shell Properties (to check for things like No Shows or Completed trips)
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        // Items are read from a ToList snapshot taken while the collection object
                        // itself is locked; other code excludes this loop only if it locks the
                        // same object.
                        lock (App.TripListViewModel.AllAvailableTrips)
                        {
                            foreach (var vm in App.TripListViewModel.AllAvailableTrips.ToList())
                            {
                                // A status saved under the trip's ID string overrides the status
                                // on the item; -1 means no override is saved.
                                var tripStatus = storageService.GetInt32SettingOrDefault(vm.ID.ToString(), -1);
                                if (tripStatus != -1)
                                {
                                    vm.TripStatus = (TripStatus)tripStatus;
                                }

                                // Hit flags follow the status: on board sets the pickup flag only,
                                // DropoffArrived adds the dropoff flag, and Completed sets all
                                // three; other statuses leave the flags untouched.
                                if (vm.TripStatus >= TripStatus.PickupArrived && vm.TripStatus <= TripStatus.DropoffEnroute)
                                {
                                    vm.Model.PickupArrivedStatusHit = true;
                                    vm.Model.DropOffArrivedStatusHit = false;
                                    vm.Model.CompletedStatusHit = false;
                                }
                                else if (vm.TripStatus == TripStatus.DropoffArrived)
                                {
                                    vm.Model.PickupArrivedStatusHit = true;
                                    vm.Model.DropOffArrivedStatusHit = true;
                                    vm.Model.CompletedStatusHit = false;
                                }
                                else if (vm.TripStatus == TripStatus.Completed)
                                {
                                    vm.Model.PickupArrivedStatusHit = true;
                                    vm.Model.DropOffArrivedStatusHit = true;
                                    vm.Model.CompletedStatusHit = true;
                                }

                                var tripTime = vm.ID + "time";
                                // The override's timestamp is stored under the ID followed by
                                // "time"; once it is more than 45 seconds old the override is
                                // cleared, after being applied one last time in this pass. For
                                // example, an override saved at 10:00:00 and checked at 10:00:50
                                // is cleared.
                                if (DateTime.TryParse(storageService.GetStringSetting(tripTime), out DateTime tripSetTime) && (DateTime.Now - tripSetTime) > new TimeSpan(0, 0, 45))
                                {
                                    storageService.SetProperty(vm.ID.ToString(), null);
                                }
                            }
                        }
                    });

                    // Tell the user that something has changed.
                    if (changes != null && changes.Any() && !_stateService.FirstRun)
                    {
                        // FirstRun still holds its value from before this run, because the
                        // executing context clears it only on disposal, so the first run never
                        // notifies.
                        await NotifyUserOfChangesAsync(storageService, changes);
                    }

                    // Updated only after the change flags above were computed against the previous
                    // mode.
                    _stateService.PreviousTripListMode = tripListMode;
                    _stateService.LastSuccessfulRun = DateTime.UtcNow;
                    // Error rows are added on top of the trip list built above.
                    await PopulateErrorListAsync();
                }
            }
        }
        catch (Exception ex) when (ex.LogAndCatch())
        {
            // Exceptions that LogAndCatch accepts end the run quietly, and LastSuccessfulRun keeps
            // its old value.
            return;
        }
        finally
        {
            _stateService.JobIsRunning = false;
        }
    }

    /// <summary>
    /// Sets App.IsUpdating and, when the mode changed, empties the displayed list and sets the
    /// switching flag; the returned disposable clears those flags and records the mode.
    /// </summary>
    private async Task<IAsyncDisposable> GetExecutingContextAsync(TripCategory tripListMode)
    {
        App.IsUpdating = true;

        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            if (_stateService.PreviousTripListMode != tripListMode)
            {
                App.TripListViewModel.IsSwitchingLists = true;
                App.TripListViewModel.AllAvailableTrips.Clear();
            }
        });

        return new AsyncDisposeAction(() => OnLeaveExecutingContextAsync(tripListMode));
    }

    /// <summary>
    /// Compares the previous local copy with fresh data and returns at most one alert per absolute
    /// trip ID, with the latest pickup first. It also writes hit statuses onto the incoming trips,
    /// so it must run before they are stored. Null lists count as empty.
    /// </summary>
    private List<VarianceAlert> IdentifyVariances(List<Trip> localTrips, List<Trip> incomingUpdates)
    {
        var alerts = new List<VarianceAlert>();

        if (localTrips == null)
        {
            localTrips = new List<Trip>(0);
        }

        if (incomingUpdates == null)
        {
            incomingUpdates = new List<Trip>(0);
        }

        var storageService = new StorageService();
        // Are we stopped on a specific trip?
        var stopView = storageService.GetBooleanSetting("StopView");

        if (incomingUpdates.Any())
        {
            foreach (var updatedTrip in incomingUpdates)
            {
                // Local IDs must be unique here, because SingleOrDefault throws on duplicates.
                var localTrip = localTrips.SingleOrDefault(x => x.ID == updatedTrip.ID);
                if (localTrip != null)
                {
                    var variances = localTrip.GetDifferences(updatedTrip).ToList();
                    // The first trip with a given absolute ID wins, so a pickup and its dropoff
                    // that both differ produce a single alert, and IsPickup comes from the sign of
                    // that first trip's ID.
                    if (variances.Count > 0 && alerts.Where(v => v.ID == Math.Abs(localTrip.ID)).FirstOrDefault() == null)
                    {
                        alerts.Add(new VarianceAlert
                        {
                            ID = Math.Abs(localTrip.ID),
                            AddedTrip = false,
                            RemovedTrip = false,
                            IsPickup = localTrip.ID > 0,
                            ClientName = localTrip.ClientName,
                            PickupTime = localTrip.PickupTime,
                            Variances = variances
                        });
                    }

                    // If the status is changing back to assigned, reset hit statuses.
                    if (localTrip.Status != updatedTrip.Status && updatedTrip.Status == TripStatus.Pending)
                    {
                        // A trip moved back to Pending starts over with no arrival flags.
                        updatedTrip.PickupArrivedStatusHit = false;
                        updatedTrip.DropOffArrivedStatusHit = false;
                        updatedTrip.CompletedStatusHit = false;
                    }
                    else
                    {
                        // Carry over the local hit statuses so that the "arrived" logic still works.
                        updatedTrip.PickupArrivedStatusHit = localTrip.PickupArrivedStatusHit;
                        updatedTrip.DropOffArrivedStatusHit = localTrip.DropOffArrivedStatusHit;
                        updatedTrip.CompletedStatusHit = localTrip.CompletedStatusHit;
                    }
                }
            }
        }

        var isStopView = storageService.GetBooleanSetting("StopView");
        // Added and removed trips are matched by exact signed ID, unlike the alerts, which use
        // absolute IDs.
        var addedTrips = incomingUpdates.Where(t1 => !localTrips.Any(t2 => t1.ID == t2.ID)).ToList();
        var removedTrips = localTrips.Where(t1 => !incomingUpdates.Any(t2 => t1.ID == t2.ID)).ToList();

        // Additions and removals raise alerts only when the state service asks for them;
        // differences on trips present in both lists are always reported.
        if (_stateService.AlertUserToChanges)
        {
            foreach (var toAdd in addedTrips)
            {
                // It's possible that we've added a trip that has a variance, need to filter that out. Shouldn't be the case with updates though.
                if (alerts.FirstOrDefault(v => v.ID == Math.Abs(toAdd.ID)) == null)
                {
                    alerts.Add(new VarianceAlert
                    {
                        ID = Math.Abs(toAdd.ID),
                        AddedTrip = true,
                        RemovedTrip = false,
                        IsPickup = toAdd.ID > 0,
                        ClientName = toAdd.ClientName,
                        PickupTime = toAdd.PickupTime,
                        Variances = new List<Variance>()
                    });
                }
            }

            foreach (var toRemove in removedTrips)
            {
                // Removed trips that ExcludeFromDifferences rejects for the current stop-view flag
                // raise no alert.
                if (!toRemove.ExcludeFromDifferences(isStopView)
                    && alerts.FirstOrDefault(v => v.ID == Math.Abs(toRemove.ID)) == null)
                {
                    alerts.Add(new VarianceAlert
                    {
                        ID = Math.Abs(toRemove.ID),
                        AddedTrip = false,
                        RemovedTrip = true,
                        IsPickup = toRemove.ID > 0,
                        ClientName = toRemove.ClientName,
                        PickupTime = toRemove.PickupTime,
                        Variances = new List<Variance>()
                    });
                }
            }
        }

        // Sort if necessary
        if (alerts.Count > 0)
        {
            if (stopView)
            {
                // Pickup times are parsed from FormattedPickUpTime, and in stop view ties are
                // broken by descending ID. After Reverse the latest pickup comes first: alerts at
                // 08:00 and 10:00 end up as 10:00 then 08:00, and in stop view equal times run by
                // ascending ID.
                alerts = alerts.OrderBy(x => DateTime.Parse(x.FormattedPickUpTime)).ThenByDescending(x => x.ID).ToList();
            }
            else
            {
                alerts = alerts.OrderBy(x => DateTime.Parse(x.FormattedPickUpTime)).ToList();
            }

            alerts.Reverse();
        }
        return alerts;
    }

    /// <summary>
    /// Plays the alert sound unless notifications are muted, then shows one popup per alert while
    /// in the foreground, or one status bar notification per alert otherwise.
    /// </summary>
    private async Task NotifyUserOfChangesAsync(StorageService storageService, List<VarianceAlert> varianceAlerts)
    {
        if (!storageService.GetBooleanSetting(AppSettingKey.MuteNotificationKey))
        {
            DingPlayer.Play();
        }

        if (App.IsForeground)
        {
            bool firstPopup = true;
            // Display a popup per trip variance.
            foreach (var varianceAlert in varianceAlerts)
            {
                // Trips in RecentlyCompletedTripIds get no popup; the background branch does not
                // apply this filter.
                if (!App.RecentlyCompletedTripIds.Contains(Math.Abs(varianceAlert.ID)))
                {
                    // Copied on each iteration so that each queued popup sees its own value; only
                    // the first popup shown gets true.
                    var isFirstPopup = firstPopup;
                    // Popups are started on the thread pool and not awaited, so this method
                    // returns before they appear.
                    _ = Task.Run(() => new VarianceAlertPopup(varianceAlert, isFirstPopup).ShowPopupAsync());

                    firstPopup = false;
                }
            }
        }
        else
        {

            foreach (var alert in varianceAlerts)
            {
                DependencyService.Get<IStatusBar>().AddTripUpdateNotification(alert);
            }
        }
    }

    /// <summary>
    /// Returns null when both attempts yield null or when an exception accepted by LogAndCatch ends
    /// the call.
    /// </summary>
    private async Task<List<Trip>?> GetTripListAsync(TripCategory mode)
    {
        try
        {
            var result = await APIServiceShortcuts.GetTripListAsync(mode);
            if (result == null)
            {
                // A null first result gets exactly one retry after 500 ms.
                await Task.Delay(TimeSpan.FromMilliseconds(500));
                result = await APIServiceShortcuts.GetTripListAsync(mode);
            }
            return result;
        }
        catch (Exception ex) when (ex.LogAndCatch())
        {
            return null;
        }
    }

    /// <summary>
    /// Runs when the executing context is disposed, whether the refresh succeeded or not.
    /// </summary>
    private async Task OnLeaveExecutingContextAsync(TripCategory tripListMode)
    {
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            App.TripListViewModel.IsSwitchingLists = false;
        });

        App.IsUpdating = false;
        _stateService.FirstRun = false;
        _stateService.PreviousTripListMode = tripListMode;
    }

    /// <summary>
    /// Adds a row at the top of the list for each stored outbound error that has a trip ID; errors
    /// without a trip ID are skipped, and exceptions accepted by LogAndCatch are swallowed so that
    /// they do not fail the run.
    /// </summary>
    private async Task PopulateErrorListAsync()
    {
        try
        {
            var storageService = new StorageService();
            var errorsAndWarnings = storageService.GetOutboundErrors();

            if (errorsAndWarnings != null && errorsAndWarnings.Count > 0)
            {
                foreach (var error in errorsAndWarnings)
                {
                    if (error.TripId != null)
                    {
                        await MainThread.InvokeOnMainThreadAsync(() =>
                        {
                            // Each row is inserted at index 0, so later errors end up above
                            // earlier ones; the rows carry ID 0 and IsTrip false rather than a
                            // real trip.
                            App.TripListViewModel.AllAvailableTrips.Insert(0, new TripListItemViewModel(new Trip
                            {
                                ID = 0,
                                Status = TripStatus.Error,
                                DropoffTime = DateTime.Now.TimeOfDay,
                                PickupTime = DateTime.Now.TimeOfDay
                            })
                            {
                                ErrorId = error.ID,
                                ErrorTitle = $"Trip ID {error.TripId} Save Failed: \"{error.ErrorTitle}\". Tap for details.",
                                ErrorTripId = error.TripId,
                                ErrorMessage = error.ErrorMessage,
                                IsTrip = false,
                                IsChanged = false,
                                TripStatus = TripStatus.Error
                            });
                        });
                    }
                }
            }
        }
        catch (Exception ex) when (ex.LogAndCatch())
        {
        }
    }
}
