/*
 * Covers the punches view for a user who doesn't drive, on a company with timekeeping enabled:
 * today's shift and punches, clocking in and out, and a refused punch. Punches seeds the flag,
 * applies any extra seed change, logs in with PIN 3333 and waits for the view. ServerPunches reads
 * back the punch types the fake server stored for driver 103.
 */
using Newtonsoft.Json.Linq;

namespace fenrator.Tests;

public class PunchesTests
{
    /// <summary>Carol, who doesn't drive, logged in where the company pays for timekeeping.</summary>
    private static Harness Punches(Action<JObject> seed = null)
    {
        var app = Harness.Start(data =>
        {
            data["Companies"]![0]!["TimekeepingEnabled"] = true;
            seed?.Invoke(data);
        });
        app.LogIn("Carol Price", "3333");
        Assert.True(app.WaitFor("TODAY'S TIMES"), app.Transcript + app.Log);
        return app;
    }

    /// <summary>
    /// Returns that driver's punch types in the order the server holds them, so tests can compare
    /// exact sequences.
    /// </summary>
    private static string[] ServerPunches(Harness app) =>
        app.State.Punches.Where(p => (int)p["DriverID"]! == 103).Select(p => (string)p["Type"]!).ToArray();

    [Fact]
    public void TodaysPunchesAndShiftAreShown()
    {
        // Adds an all-day assignment for driver 103 on day 0, which the view reports as today's
        // shift from 12:00 AM to 11:59 PM.
        using var app = Punches(seed => ((JArray)seed["Assignments"]!).Add(JObject.Parse(
            "{ 'ID': 3, 'Company': 'DEMO', 'Name': 'Office', 'DriverID': 103, 'Day': 0, 'Start': '00:00', 'End': '23:59' }")));

        var screen = app.Screen;
        Assert.Contains("Your current shift is today at 12:00 AM to 11:59 PM.", screen);
        // The seed already holds an in punch at 6:02 AM with no out punch. Line endings are
        // normalised so the match can span the stacked labels.
        Assert.Contains("[Label] In:\n       [Label] 6:02 AM\n       [Label] Out:\n       [Label] --:--", screen.ReplaceLineEndings("\n"));
        Assert.Contains("[Label] In  #PunchInStatusLabel", screen);
    }

    [Fact]
    public void ClockInReachesTheServerAndTheList()
    {
        // Clearing the seeded punches makes the list start empty.
        using var app = Punches(seed => ((JArray)seed["Punches"]!).Clear());
        Assert.DoesNotContain("[row PunchesListView 0]", app.Screen);

        app.Do("tap CLOCK IN");

        Assert.Equal(new[] { "I" }, ServerPunches(app));
        Assert.Contains("[row PunchesListView 0]", app.Screen);
        Assert.DoesNotContain("[Label] MISSING", app.Screen);
        Assert.Contains("[Label] In  #PunchInStatusLabel", app.Screen);
    }

    [Fact]
    public void ClockOutReachesTheServerAndTotalsTheHours()
    {
        using var app = Punches();

        app.Do("tap CLOCK OUT");

        // The seeded in punch stays and the new out punch follows it, so the total is no longer
        // 0.00 hours.
        Assert.Equal(new[] { "I", "O" }, ServerPunches(app));
        Assert.DoesNotContain("[Label] MISSING", app.Screen);
        Assert.Contains("[Label] Out  #PunchInStatusLabel", app.Screen);
        Assert.DoesNotContain("[Label] 0.00 Hours", app.Screen);
    }

    [Fact]
    public void RefusedPunchShowsTheServersReason()
    {
        using var app = Punches();

        app.Do("tap CLOCK IN");

        // The seed already has an in punch, so the server refuses a second one. Its reason is
        // shown on screen and the server list keeps a single entry.
        Assert.Contains("[Label] You are already clocked in.", app.Screen);
        Assert.Equal(new[] { "I" }, ServerPunches(app));
    }
}
