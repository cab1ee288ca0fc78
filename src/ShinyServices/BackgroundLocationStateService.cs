using Shiny;
using System;
using Microsoft.Maui.Devices.Sensors;

namespace fenrator.ShinyServices;

/// <summary>
/// When a job runs in the background, it doesn't have access to injected constructor parameters. This class can house any state the job needs to track. This also will clean up the job class
/// </summary>
class BackgroundLocationStateService : NotifyPropertyChanged
{
    /// <summary>
    /// Fallback with every field zero. This is one shared mutable instance, so changing its fields
    /// changes it for every reader.
    /// </summary>
    public static readonly Location DefaultPosition = new()
    {
        Course = 0,
        Latitude = 0,
        Longitude = 0,
        Speed = 0
    };

    private DateTime _lastAttemptedRun;

    private DateTime _lastSuccessfulRun;

    private Location _lastLocation;

    private DateTime _lastSentPingTimestamp;

    private bool _jobIsRunning;

    /// <summary>
    /// DateTime values stay DateTime.MinValue until a run is recorded. Setters go through Set so
    /// observers are notified of changes.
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

    public Location LastLocation
    {
        get => _lastLocation;
        set => Set(ref _lastLocation, value);
    }

    public DateTime LastSentPingTimestamp
    {
        get => _lastSentPingTimestamp;
        set => Set(ref _lastSentPingTimestamp, value);
    }

    public bool JobIsRunning
    {
        get => _jobIsRunning;
        set => Set(ref _jobIsRunning, value);
    }

    /// <summary>
    /// LastLocation stays null until a location is stored.
    /// </summary>
    public BackgroundLocationStateService()
    {
        JobIsRunning = false;
    }
}
