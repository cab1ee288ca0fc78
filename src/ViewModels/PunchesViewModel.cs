/*
 * Backs a punch-clock screen: a refresh fetches the punch list and the current or next shift from
 * the mobile data service, then rebuilds the in/out pair rows, the punched-in flag and the hour
 * totals. Punching sends a new punch stamped with the current UTC time, shows any failure text,
 * then reruns the refresh command so the screen follows what the service holds. Both commands set
 * IsBusy on entry and clear it on the main thread when they end. ErrorMessage and HasErrorMessage
 * read a plain field, so every change to it raises their notifications by hand.
 */
using CommunityToolkit.Mvvm.Input;
using fenrator.Models;
using fenrator.Services;
using Serilog;
using System.Collections.ObjectModel;
using CSharpFunctionalExtensions;
using Microsoft.Maui.ApplicationModel;

namespace fenrator.ViewModels;

public partial class PunchesViewModel : ViewModelBase
{
    /// <summary>
    /// Null until the first successful shift fetch, and ShiftMessage returns an empty string until
    /// then.
    /// </summary>
    private Shift currentShift;
    private string errorMessage;
    private readonly ILogger logger;
    private readonly IMobileDataService mobileDataService;
    private bool punchedIn;
    private double? workingHours;
    private double? breakHours;
    private double? totalHours;
    private bool isBusy;

    public PunchesViewModel(IMobileDataService mobileDataService)
    {
        logger = Log.Logger;
        this.mobileDataService = mobileDataService;

        Punches = new();
    }

    public string ErrorMessage => errorMessage;
    public bool HasErrorMessage => !string.IsNullOrEmpty(errorMessage);

    public bool IsBusy
    {
        get => isBusy;
        set => SetProperty(ref isBusy, value);
    }

    public bool PunchedIn
    {
        get => punchedIn;
        set
        {
            // SetProperty returns true only when the value actually changes, so PunchStatus is
            // re-notified only then.
            if (SetProperty(ref punchedIn, value))
                OnPropertyChanged(nameof(PunchStatus));
        }
    }

    public string PunchStatus => PunchedIn ? "In" : "Out";

    public ObservableCollection<PunchItemViewModel> Punches { get; }

    public string ShiftMessage
    {
        get
        {
            if (currentShift is null)
                return "";

            // A shift with both times null stands for nothing scheduled.
            if (currentShift.TimeStart is null && currentShift.TimeEnd is null)
                return "You are currently not scheduled for today or tomorrow.";

            var now = DateTime.Now;

            if (now >= currentShift.TimeEnd)
                return "You have no more shifts for today and are not currently scheduled for tomorrow.";

            var shiftKind = now >= currentShift.TimeStart ? "current" : "next";
            // A start before midnight tonight counts as today; at 22:00, a shift starting 06:00
            // the next day gives "next" and "tomorrow".
            var shiftDay = currentShift.TimeStart < now.Date.AddDays(1) ? "today" : "tomorrow";

            return $"Your {shiftKind} shift is {shiftDay} at {currentShift.TimeStart.Value:hh:mm tt} to {currentShift.TimeEnd.Value:hh:mm tt}.";
        }
    }

    public double? WorkingHours
    {
        get => workingHours;
        private set => SetProperty(ref workingHours, value);
    }

    public double? BreakHours
    {
        get => breakHours;
        private set => SetProperty(ref breakHours, value);
    }

    public double? TotalHours
    {
        get => totalHours;
        private set => SetProperty(ref totalHours, value);
    }

    [RelayCommand]
    private async Task RefreshAsync()
    {
        try
        {
            IsBusy = true;

            var getPunches = await mobileDataService.GetPunches(DateTime.MinValue);

            // Runs only when the fetch succeeds; a failure leaves the previous rows and hours on
            // screen and is logged.
            getPunches.OnSuccessTry(p =>
            {
                var punches = p.ToArray();
                PopulatePunches(punches);
                SetPunchedIn(punches);
                CalculateHours(punches);
            }).TapError(error => logger.Error("{Source}: {Error}", nameof(PunchesViewModel), error));

            var getCurrentShift = await mobileDataService.GetCurrentOrNextShift();

            // A failed shift fetch is not logged and leaves the previous shift message in place.
            getCurrentShift.OnSuccessTry(shift =>
            {
                currentShift = shift;
                OnPropertyChanged(nameof(ShiftMessage));
            });
        }
        catch (Exception ex)
        {
            logger.Error(ex, nameof(PunchesViewModel));
        }
        finally
        {
            // Marshals the reset onto the UI thread, whatever thread the awaits resumed on.
            MainThread.BeginInvokeOnMainThread(() => IsBusy = false);
        }
    }

    [RelayCommand]
    private async Task PunchInOrOutAsync(PunchType punchType)
    {
        try
        {
            IsBusy = true;
            errorMessage = null;
            OnPropertyChanged(nameof(HasErrorMessage));

            var logPunchResponse =  await mobileDataService.LogPunch(new Punch
            {
                TimeUtc = DateTime.UtcNow,
                Type = punchType
            });

            if (logPunchResponse.IsFailure)
            {
                errorMessage = logPunchResponse.Error;
                OnPropertyChanged(nameof(HasErrorMessage));
                OnPropertyChanged(nameof(ErrorMessage));
            }

            // Runs even after a failed punch, so the rows reflect the service; the nested refresh
            // also sets and clears IsBusy.
            await RefreshCommand.ExecuteAsync(null);
        }
        catch (Exception ex)
        {
            logger.Error(ex, nameof(PunchesViewModel));
        }
        finally
        {
            MainThread.BeginInvokeOnMainThread(() => IsBusy = false);
        }
    }

    private void PopulatePunches(Punch[] punches)
    {
        Punches.Clear();

        // Punches are read two at a time as in/out pairs; five punches give rows (0,1), (2,3) and
        // (4, none), the last with no out time.
        for (var i = 0; i < punches.Length; i += 2)
        {
            var punchIn = GetPunchTime(punches, i);
            var punchOut = GetPunchTime(punches, i + 1);

            // True for the last pair, whether it is closed or still open.
            var isCurrentPunch = i >= punches.Length - 2;

            var punch = new PunchItemViewModel(punchIn, punchOut, isCurrentPunch);

            Punches.Add(punch);
        }
    }

    private void SetPunchedIn(Punch[] punches)
    {
        // The latest punch that has a time decides the flag; if none has one, PunchedIn keeps its
        // previous value.
        var latestPunch = punches.LastOrDefault(p => p.TimeUtc is not null);

        if (latestPunch is not null)
            PunchedIn = latestPunch.Type == PunchType.In;
    }

    private void CalculateHours(Punch[] punches)
    {
        WorkingHours = PunchMath.WorkingHours(punches);
        BreakHours = PunchMath.BreakHours(punches);

        // TotalHours is null only when both parts are null; otherwise a missing part counts as
        // zero, so 7.5 working and null break give 7.5.
        if (WorkingHours is null && BreakHours is null)
        {
            TotalHours = null;

            return;
        }

        TotalHours = (WorkingHours ?? 0.0) + (BreakHours ?? 0.0);
    }

    private TimeSpan? GetPunchTime(Punch[] punches, int index)
    {
        // An odd punch count leaves the final out slot past the end, which shows as null.
        if (index > punches.Length - 1)
            return null;

        var punch = punches[index];

        if (punch.TimeUtc is null)
            return null;

        // Only the local time of day is kept, so a pair spanning midnight shows as, say, 22:00 to
        // 02:00.
        return punch.TimeUtc.Value.ToLocalTime().TimeOfDay;
    }
}
