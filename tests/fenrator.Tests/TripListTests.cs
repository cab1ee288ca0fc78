/*
 * Exercises the trip list screen end to end through Harness, which logs in against seeded data,
 * drives the app with text commands such as taps, pulls and typing, and exposes the rendered
 * screen as text. Each test may edit the JSON seed before login, then acts and asserts on labels
 * in that screen text or on backend calls recorded in app.State.Calls. Every test disposes its own
 * app.
 */
using Newtonsoft.Json.Linq;

namespace fenrator.Tests;

public class TripListTests
{
    [Fact]
    public void ListShowsTheDriversTripsForToday()
    {
        // The third seeded trip's pickup moves to 13:05, so the list must show it in 12-hour form
        // as 1:05 PM. Client names in rows appear upper-cased, while van and driver labels keep
        // their case.
        using var app = Harness.LoggedIn(seed => seed["Trips"]![2]!["PickupTime"] = "13:05");

        var screen = app.Screen;
        Assert.Contains("TripListAndDetailPage: ASSIGNED TODAY", screen);
        Assert.Contains("[Label] Van 12", screen);
        Assert.Contains("[Label] Sam Lee", screen);
        Assert.Contains("[Label] RILEY JONES", screen);
        Assert.Contains("[Label] RECEIVED", screen);
        Assert.Contains("[Label] 9:15 AM", screen);
        Assert.Contains("[Label] 1:05 PM", screen);
        Assert.Contains("[Label] 40 Elm St, Springfield, IL 62701", screen);
        Assert.DoesNotContain("MORGAN LEE", screen);
        Assert.DoesNotContain("AVERY KING", screen);
    }

    [Fact]
    public void UnassignedTripUnderWayShowsItsStatus()
    {
        // Status 2 on the fifth seeded trip must render as IN PROGRESS right after the client's
        // name on the Unassigned Trips page.
        using var app = Harness.LoggedIn(seed => seed["Trips"]![4]!["Status"] = 2);

        app.Do("tap menu", "tap Unassigned Trips");

        Assert.Matches(@"TAYLOR GREEN\s+\[Label\] IN PROGRESS", app.Screen);
    }

    [Fact]
    public void ToolbarRefreshFetchesTheListAgain()
    {
        using var app = Harness.LoggedIn();
        // The name changes only after login, so it can appear only if the refresh fetches the list
        // again.
        app.Trip(1001)["ClientName"] = "Jordan Smythe";

        app.Do("tap undo_icon.png");

        Assert.Contains("JORDAN SMYTHE", app.Screen);
    }

    [Fact]
    public void PullingTheListRefreshesIt()
    {
        using var app = Harness.LoggedIn();
        app.Trip(1001)["ClientName"] = "Jordan Smythe";

        // Root names the element that the pull gesture targets.
        app.Do("pull Root");

        Assert.Contains("JORDAN SMYTHE", app.Screen);
        Assert.Contains("[RefreshView]  #Root", app.Screen);
    }

    [Fact]
    public void SearchNarrowsTheList()
    {
        using var app = Harness.LoggedIn();

        app.Do("type SearchBar riley");

        Assert.Contains("RILEY JONES", app.Screen);
        Assert.DoesNotContain("JORDAN SMITH", app.Screen);
    }

    [Fact]
    public void CompletedTripsShowOnlyWhenAskedFor()
    {
        using var app = Harness.LoggedIn();

        app.Do("tap Show Completed Trips");

        Assert.Contains("MORGAN LEE", app.Screen);
        Assert.Contains("[CheckBox] checked", app.Screen);
    }

    [Fact]
    public void RowOpensTheTripAndBackReturnsToTheList()
    {
        using var app = Harness.LoggedIn();

        app.Do("tap RILEY JONES");
        Assert.Contains("[Label] Riley Jones", app.Screen);
        Assert.Contains("#TripStatusPicker", app.Screen);

        app.Do("back");
        Assert.Contains("RILEY JONES", app.Screen);
        Assert.DoesNotContain("#TripStatusPicker", app.Screen);
    }

    [Fact]
    public void EmptyListSaysWhyAndRefreshesWhenTapped()
    {
        using var app = Harness.Start();
        // This user gets the empty list and its no-vehicle message instead of trips.
        app.LogIn("Bob Ortiz", "2222");
        Assert.True(app.WaitFor("You do not have a vehicle assigned."), app.Transcript + app.Log);
        // Counting earlier GetTripList calls lets the final check prove that the tap caused at
        // least one more fetch.
        var calls = app.State.Calls.Count(c => c == "GetTripList");

        app.Do("tap You do not have a vehicle assigned.");

        Assert.True(app.State.Calls.Count(c => c == "GetTripList") > calls);
    }

    [Fact]
    public void ChecklistWarningOpensTheChecklist()
    {
        using var app = Harness.LoggedIn();

        app.Do("tap Please complete your vehicle checklist");

        Assert.StartsWith("ChecklistPage: Pre-Assignment Checklist", app.Screen);
    }

    [Fact]
    public void TripsAtOneStopAreGroupedAndExpand()
    {
        using var app = Harness.LoggedIn(seed =>
        {
            // The clone keeps the first trip's stop but gets a new ID and time, so the list folds
            // both trips into one row with a count of 2 and an arrow toggle.
            var second = (JObject)seed["Trips"]![0]!.DeepClone();
            second["ID"] = 1009;
            second["PickupTime"] = "08:35";
            second["ClientName"] = "Drew Hall";
            ((JArray)seed["Trips"]!).Add(second);
        });

        Assert.Contains("[Label] 2 ▼", app.Screen);
        Assert.DoesNotContain("DREW HALL", app.Screen);

        app.Do("tap 2 ▼");
        Assert.Contains("DREW HALL", app.Screen);
        Assert.Contains("[Label] 2 ▲", app.Screen);

        app.Do("tap DREW HALL");
        Assert.Contains("[Label] Drew Hall", app.Screen);
        // Back must land on the still-expanded group, since the tap on 2 ▲ then collapses it.
        app.Do("back", "tap 2 ▲");
        Assert.DoesNotContain("DREW HALL", app.Screen);
    }
}
