/*
 * Exercises the navigation menu after a login: list modes, dispatcher views, the checklist and
 * punches entries, the auto-refresh and mute switches, the connection lights, both logout paths
 * and the debug popup. MenuOpen builds the common start. It seeds the first company without a
 * vehicle checklist, lets a test change that company further, logs in, waits for the assigned list
 * and opens the menu. Tests then read the screen, the stored settings and the fake server's
 * recorded state. They run named background jobs by hand so that timing stays under the test's
 * control.
 */
using Newtonsoft.Json.Linq;

namespace fenrator.Tests;

public class MenuTests
{
    /// <summary>Logged in with the menu open; the company keeps no vehicle checklist unless told.</summary>
    private static Harness MenuOpen(Action<JObject> company = null, string driver = "Alice Ng", string pin = "1234")
    {
        // The checklist is turned off before the caller's change runs, so a test can turn it back
        // on.
        var app = Harness.Start(seed =>
        {
            var demo = (JObject)seed["Companies"]![0]!;
            demo["AllowVehicleChecklist"] = false;
            company?.Invoke(demo);
        });
        app.LogIn(driver, pin);
        // Fails here, with the transcript and log, if the login never reaches the assigned list.
        Assert.True(app.WaitFor("ASSIGNED TODAY"), app.Transcript + app.Log);
        app.Do("tap menu");
        return app;
    }

    [Fact]
    public void MenuShowsTheDriverVehicleAndDeviceAndCloses()
    {
        using var app = MenuOpen();

        var menu = app.Screen;
        Assert.StartsWith("NavigationMenuPage: Menu", menu);
        Assert.Contains("[Label] Hello, Alice Ng", menu);
        Assert.Contains("[Label] Van 12", menu);
        Assert.Contains("[Label] Android 14", menu);
        Assert.Contains("[Label] v1.0", menu);
        // The default driver sees no dispatch entries; the PIN 4444 login is used where they are
        // needed.
        Assert.DoesNotContain("Dispatch Today", menu);
        app.Do("tap X");
        Assert.StartsWith("TripListAndDetailPage: ASSIGNED TODAY", app.Screen);
    }

    [Fact]
    public void ListModesReloadTheListFromTheServer()
    {
        using var app = MenuOpen();

        // Each mode replaces the list with the server's trips for that mode, so rows from the
        // previous mode disappear.
        app.Do("tap Unassigned Trips");
        Assert.StartsWith("TripListAndDetailPage: UNASSIGNED TODAY", app.Screen);
        Assert.Contains("TAYLOR GREEN", app.Screen);
        Assert.DoesNotContain("JORDAN SMITH", app.Screen);

        app.Do("tap menu", "tap Will Call");
        Assert.StartsWith("TripListAndDetailPage: WILLCALL TODAY", app.Screen);
        Assert.Contains("JAMIE WHITE", app.Screen);

        app.Do("tap menu", "tap Trips Today");
        Assert.StartsWith("TripListAndDetailPage: ASSIGNED TODAY", app.Screen);
        Assert.Contains("JORDAN SMITH", app.Screen);
    }

    [Fact]
    public void DispatchersSeeTheCompanysTripsForTodayAndTomorrow()
    {
        using var app = MenuOpen(driver: "Dana Quinn", pin: "4444");

        app.Do("tap Dispatch Today");
        Assert.Contains("JORDAN SMITH", app.Screen);
        Assert.Contains("TAYLOR GREEN", app.Screen);
        // Today's dispatch view leaves out tomorrow's trip, and tomorrow's view leaves out today's
        // trips.
        Assert.DoesNotContain("AVERY KING", app.Screen);

        app.Do("tap menu", "tap Dispatch Tomorrow");
        Assert.Contains("AVERY KING", app.Screen);
        Assert.DoesNotContain("JORDAN SMITH", app.Screen);
    }

    [Fact]
    public void ChecklistEntryAnswersWhatIsLeftToDo()
    {
        // Three fresh apps cover the three outcomes: no vehicle, a vehicle with no checklist
        // items, and a company that requires the checklist.
        using (var app = MenuOpen(driver: "Bob Ortiz", pin: "2222"))
        {
            Assert.Contains("No Vehicle Assigned", app.Do("tap Checklist"));
        }

        using (var app = MenuOpen())
        {
            Assert.Contains("Error: No checklist items to complete.", app.Do("tap Checklist"));
        }

        using (var app = MenuOpen(company => company["AllowVehicleChecklist"] = true))
        {
            app.Do("tap Checklist");
            Assert.StartsWith("ChecklistPage: Pre-Assignment Checklist", app.Screen);
        }
    }

    [Fact]
    public void PunchesStayBehindTheTimekeepingTier()
    {
        using var app = Harness.Start();
        // Storing ShowPunches before the restart puts the Punches entry in the menu, but the
        // company has no timekeeping, so tapping it only warns.
        app.SetSetting("ShowPunches", "True");
        app.Restart();
        app.LogIn();
        Assert.True(app.WaitFor("ASSIGNED TODAY"), app.Transcript + app.Log);
        app.Do("tap menu");

        Assert.Contains("Timekeeping Not Enabled", app.Do("tap Punches"));
    }

    [Fact]
    public void AutoRefreshSwitchStopsAndStartsTheListJob()
    {
        using var app = MenuOpen();

        // Switching auto-refresh off unregisters the list job, so running it by name reports it
        // missing, and the choice is saved as AutoRefresh.
        app.Do("toggle AutoRefreshSwitch");
        Assert.Contains("job BackgroundUpdateTripList is not registered", app.Do("run UpdateTripList"));
        Assert.Equal("False", app.Setting("AutoRefresh"));

        app.Do("toggle AutoRefreshSwitch");
        // Switching it back on registers the job again.
        Assert.DoesNotContain("not registered", app.Do("run UpdateTripList"));
    }

    [Fact]
    public void CompanyLocksTheSwitches()
    {
        using var app = MenuOpen(company =>
        {
            // These company flags force both switches on and disabled, and the mute state is still
            // written to settings.
            company["LockAutoRefresh"] = true;
            company["MuteNotifications"] = true;
        });

        Assert.Contains("[Switch] on (disabled)  #AutoRefreshSwitch", app.Screen);
        Assert.Contains("[Switch] on (disabled)  #MuteNotificationsSwitch", app.Screen);
        Assert.Equal("True", app.Setting("MuteNotification"));
    }

    [Fact]
    public void LightsFollowTheNetworkAndTheService()
    {
        using var app = MenuOpen();
        // These are the colours the two canvases render for a working and a failed connection.
        const string on = "#1CBEAC", off = "#EC5656";
        Assert.Contains($"[Canvas] {on}  #InternetConnectionCanvasView", app.Screen);
        Assert.Contains($"[Canvas] {on}  #VelreVoConnectionCanvasView", app.Screen);

        app.Do("network off");
        Assert.Contains($"[Canvas] {off}  #InternetConnectionCanvasView", app.Screen);
        Assert.Contains($"[Canvas] {off}  #VelreVoConnectionCanvasView", app.Screen);

        // The fake server is stopped before the network returns. The internet light then recovers
        // while the service light stays off, which shows the two are tracked separately.
        app.Server.App.StopAsync().GetAwaiter().GetResult();
        app.Do("network on");
        Assert.Contains($"[Canvas] {on}  #InternetConnectionCanvasView", app.Screen);
        Assert.Contains($"[Canvas] {off}  #VelreVoConnectionCanvasView", app.Screen);
    }

    [Fact]
    public void LogoutWaitsForQueuedRequestsAndReturnsToDriverSelection()
    {
        using var app = MenuOpen();
        // Submitting a driver signature queues a request that is not sent yet.
        app.Do("tap X", "tap JORDAN SMITH", "tap Signature", "draw DriverSignaturePadView", "tap SubmitButton", "tap menu");

        Assert.Contains("Are you sure that you'd like to Log out?", app.Do("tap LogoutLabel"));
        app.Do("answer Yes");
        // After Yes the menu stays open and the server has no signature yet, because logout waits
        // for the queue.
        Assert.StartsWith("NavigationMenuPage", app.Screen);
        Assert.Empty(app.State.Signatures);

        // Running the sync job sends the queued signature; logout then completes and clears
        // AuthCode.
        app.Do("run OfflineDataSync");
        Assert.True(app.WaitFor("Select your name"), app.Transcript);
        Assert.Single(app.State.Signatures);
        Assert.Null(app.Setting("AuthCode"));
    }

    [Fact]
    public void LogoutIsRefusedWhileTheStartOfShiftChecklistIsPending()
    {
        // With the checklist required and not yet done, logout is refused and the token stays
        // stored.
        using var app = MenuOpen(company => company["AllowVehicleChecklist"] = true);

        app.Do("tap LogoutLabel", "answer Yes");

        Assert.Contains("You cannot Log out from the system until you've Completed your Start of Shift Checklist.", app.Transcript);
        Assert.NotNull(app.Setting("AuthCode"));
    }

    [Fact]
    public void CompanyLogoutAndTheHiddenResetReturnToCompanySelection()
    {
        using (var app = MenuOpen())
        {
            Assert.Contains("This will clear ALL company info", app.Do("tap LogoutCompanyLabel"));
            app.Do("answer Yes");
            Assert.StartsWith("SelectCompanyPage", app.Screen);
        }

        using (var app = MenuOpen())
        {
            // Five taps on the internet light open the same company reset. That reset then asks
            // for the logout confirmation as a second step.
            var output = app.Do(Enumerable.Repeat("tap InternetConnectionCanvasView", 5).ToArray());
            Assert.Contains("This will clear ALL company info", output);
            Assert.Contains("Are you sure that you'd like to Log out?", app.Do("answer Yes"));
            app.Do("answer Yes");
            Assert.StartsWith("SelectCompanyPage", app.Screen);
        }
    }

    [Fact]
    public void DebugPopupShowsTheJobsAndTheQueue()
    {
        using var app = MenuOpen();

        // After the sync job runs, its success time no longer reads 12:00:00 AM, while the
        // location ping job, which is not run here, still does.
        app.Do("run OfflineDataSync");

        var output = app.Do("tap VersionLabel");

        Assert.Contains("[popup] DebugInfoAlertPopup", output);
        Assert.DoesNotContain("Data Sync Success: 12:00:00 AM", output);
        Assert.Contains("Location Ping Success: 12:00:00 AM", output);
        Assert.Contains("Sent / Unsent Counts: 0 / 0", output);
        app.Do("tap Close");
        Assert.StartsWith("NavigationMenuPage", app.Screen);
    }
}
