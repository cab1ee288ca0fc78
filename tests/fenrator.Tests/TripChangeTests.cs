/*
 * Checks how a trip list refresh reports changes. A changed pickup time brings a sound and a
 * popup, added and removed trips each get an alert, and an unchanged list stays silent. Muting
 * drops the sound, a paused app posts notifications instead, and a save the server refuses becomes
 * a tappable error row. Each test edits the fake server's trips directly and then runs the list
 * job by name.
 */
using Newtonsoft.Json.Linq;

namespace fenrator.Tests;

public class TripChangeTests
{
    [Fact]
    public void ChangedTripIsFlaggedWithASoundAndAPopupThatOpensIt()
    {
        using var app = Harness.LoggedIn();
        // The 9:15 AM pickup moves to 9:20, which the refresh reports as a change.
        app.Trip(1002)["PickupTime"] = "09:20";

        var output = app.Do("run UpdateTripList");

        Assert.Contains("[sound]", output);
        Assert.Contains("[popup] VarianceAlertPopup", output);
        Assert.Contains("Your 9:15 AM pickup has changed!", app.Screen);
        app.Do("tap View Trip");
        Assert.True(app.WaitFor("[Label] Riley Jones"), app.Screen);
    }

    [Fact]
    public void AddedAndRemovedTripsAreReported()
    {
        using var app = Harness.LoggedIn();
        // Assigning 1005 and unassigning 1001 give one added alert and one removed alert on the
        // same refresh.
        app.Trip(1005)["DriverID"] = 101;
        app.Trip(1001)["DriverID"] = null;

        app.Do("run UpdateTripList");

        // The two alerts open at once, so either may be on top.
        var alerts = app.Screen + app.Do("tap X") + app.Do("tap X");
        Assert.Contains("Your 8:30 AM pickup has been removed!", alerts);
        Assert.Contains("Trip with 11:30 AM pickup added!", alerts);
        Assert.Contains("TAYLOR GREEN", app.Screen);
        Assert.DoesNotContain("JORDAN SMITH", app.Screen);
    }

    [Fact]
    public void UnchangedListRaisesNoAlert()
    {
        using var app = Harness.LoggedIn();

        var output = app.Do("run UpdateTripList");

        Assert.DoesNotContain("[sound]", output);
        Assert.DoesNotContain("[popup]", output);
    }

    [Fact]
    public void MutedAppAlertsWithoutSound()
    {
        using var app = Harness.LoggedIn();
        // The second tap on menu closes it before the refresh runs.
        app.Do("tap menu", "toggle MuteNotificationsSwitch", "tap menu");
        app.Trip(1002)["PickupTime"] = "09:20";

        var output = app.Do("run UpdateTripList");

        Assert.Equal("True", app.Setting("MuteNotification"));
        Assert.DoesNotContain("[sound]", output);
        Assert.Contains("[popup] VarianceAlertPopup", output);
    }

    [Fact]
    public void InTheBackgroundChangesPostNotificationsThatOpenTheTrip()
    {
        using var app = Harness.LoggedIn();
        // Paused, the app reports changes as notifications rather than popups.
        app.Do("pause");
        app.Trip(1002)["PickupTime"] = "09:20";

        var output = app.Do("run UpdateTripList");

        Assert.Contains("[notification] Your 9:15 AM pickup has changed!", output);
        // Tapping that notification opens trip 1002.
        app.Do("notify 1002");
        Assert.Contains("[Label] Riley Jones", app.Screen);
    }

    [Fact]
    public void RefusedSaveShowsAnErrorRowThatOpensTheTrip()
    {
        using var app = Harness.LoggedIn(seed => seed["Companies"]![0]!["AllowVehicleChecklist"] = false);
        app.Do("tap JORDAN SMITH");
        // Reassigning 1001 on the server makes the pending Received change fail when the refresh
        // sends it.
        app.Trip(1001)["DriverID"] = 104;

        // X closes the alert and back returns to the list, where the error row is shown.
        app.Do("pick TripStatusPicker Received", "run UpdateTripList", "tap X", "back");

        Assert.Contains("Trip ID 1001 Save Failed: \"Trip not assigned\". Tap for details.", app.Screen);
        app.Do("tap Trip ID 1001 Save Failed");
        Assert.Contains("[Label] Trip 1001 is not assigned to you.", app.Screen);
        Assert.Contains("[Label] Jordan Smith", app.Screen);
    }
}
