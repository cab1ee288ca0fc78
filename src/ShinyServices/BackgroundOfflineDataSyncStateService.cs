using Nito.AsyncEx;
using Shiny;
using System;
using System.Threading.Tasks;

namespace fenrator.ShinyServices;

/// <summary>
/// When a job runs in the background, it doesn't have access to injected constructor parameters. This class can house any state the job needs to track. This also will clean up the job class
/// </summary>
class BackgroundOfflineDataSyncStateService : NotifyPropertyChanged
{
    private DateTime _lastAttemptedRun;

    private DateTime _lastSuccessfulRun;

    /// <summary>
    /// Priority and non-priority sends each have their own lock, so holding one does not block the
    /// other.
    /// </summary>
    public readonly AsyncLock PriorityExecutingLock = new();
    public readonly AsyncLock NonPriorityExecutingLock = new();

    /// <summary>
    /// These are plain public fields, so assigning them raises no change notification, unlike the
    /// properties below.
    /// </summary>
    public Task<bool> prioritySendTask;
    public Task<bool> nonPrioritySendTask;

    private bool _jobIsRunning;

    private bool _sendPriorityOnRun;

    private bool _sendNonPriorityOnRun;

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

    public bool JobIsRunning
    {
        get => _jobIsRunning;
        set => Set(ref _jobIsRunning, value);
    }

    public bool SendPriorityOnRun
    {
        get => _sendPriorityOnRun;
        set => Set(ref _sendPriorityOnRun, value);
    }

    public bool SendNonPriorityOnRun
    {
        get => _sendNonPriorityOnRun;
        set => Set(ref _sendNonPriorityOnRun, value);
    }

    /// <summary>
    /// Both flags start true so the first run sends priority and non-priority data.
    /// </summary>
    public BackgroundOfflineDataSyncStateService()
    {
        SendNonPriorityOnRun = true;
        SendPriorityOnRun = true;

        JobIsRunning = false;
    }
}
