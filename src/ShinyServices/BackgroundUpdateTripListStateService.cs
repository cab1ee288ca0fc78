using Shiny;
using System;
using fenrator.Models;

namespace fenrator.ShinyServices;

/// <summary>
/// When a job runs in the background, it doesn't have access to injected constructor parameters. This class can house any state the job needs to track. This also will clean up the job class
/// </summary>
public class BackgroundUpdateTripListStateService : NotifyPropertyChanged
{
    private DateTime _lastAttemptedRun;

    private DateTime _lastSuccessfulRun;

    private bool _alertUserToChanges;

    private TripCategory _previousTripListMode;

    private bool _firstRun;

    private bool _jobIsRunning;

    /// <summary>
    /// Both timestamps stay DateTime.MinValue until a run records them.
    /// </summary>
    public DateTime LastAttemptedRun
    {
        get => _lastAttemptedRun;
        set => Set(ref _lastAttemptedRun, value);
    }

    public DateTime LastSuccessfulRun
    {
        get => _lastSuccessfulRun;
        set => Set(ref _lastSuccessfulRun, value);
    }

    public bool AlertUserToChanges
    {
        get => _alertUserToChanges;
        set => Set(ref _alertUserToChanges, value);
    }

    /// <summary>
    /// This holds the trip list mode from earlier and starts as AssignedToday until a run stores
    /// another.
    /// </summary>
    public TripCategory PreviousTripListMode
    {
        get => _previousTripListMode;
        set => Set(ref _previousTripListMode, value);
    }

    /// <summary>
    /// If we get an exception on the first run of the Tasks/Loads Syncer, we don't want to show the red background which signifies the user may not see updated trips.
    /// This is because if there were multiple root causes, one being a database issue, we need the database to have data before we show the user trips.
    /// </summary>
    public bool FirstRun
    {
        get => _firstRun;
        set => Set(ref _firstRun, value);
    }

    public bool JobIsRunning
    {
        get => _jobIsRunning;
        set => Set(ref _jobIsRunning, value);
    }

    /// <summary>
    /// New instances alert the user to changes, start in AssignedToday mode and treat the next run
    /// as the first. FirstRun stays true until something sets it false, so first-run handling keeps
    /// applying until then.
    /// </summary>
    public BackgroundUpdateTripListStateService()
    {
        AlertUserToChanges = true;

        PreviousTripListMode = TripCategory.AssignedToday;

        FirstRun = true;

        JobIsRunning = false;
    }
}
