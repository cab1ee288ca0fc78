/*
 * Tests location tracking and the offline request queue by driving the app through Harness
 * commands and then reading its stored settings, its screen and what the dispatch server recorded.
 * Each test logs in through a seed that turns off the vehicle checklist for the first company
 * before the app starts. GPS readings, job runs and network changes are issued in order with Do.
 */
using Newtonsoft.Json.Linq;

namespace fenrator.Tests;

public class BackgroundTests
{
    private const string Banner = "Your app is not reporting a location.";

    private static Harness LoggedIn() => Harness.LoggedIn(seed => seed["Companies"]![0]!["AllowVehicleChecklist"] = false);

    [Fact]
    public void GpsReadingIsStoredAsThePosition()
    {
        using var app = LoggedIn();
        Assert.Contains("[notification] VelreVo: Keeping your trip details and location up to date. Logout to stop.", app.Transcript);

        app.Do("gps 39.79 -89.64 12");

        // Latitude, longitude and speed are kept exactly as typed, as strings in the Setting
        // table.
        Assert.Equal(("39.79", "-89.64", "12"), (app.Setting("Latitude"), app.Setting("Longitude"), app.Setting("Speed")));
        Assert.NotNull(app.Setting("LocationTimestamp"));
    }

    [Fact]
    public void FiveInvalidReadingsInARowShowTheBannerUntilAValidOne()
    {
        using var app = LoggedIn();

        // Four zero readings are checked on their own so the test pins the threshold at exactly
        // five in a row.
        app.Do("gps 0 0", "gps 0 0", "gps 0 0", "gps 0 0");
        Assert.DoesNotContain(Banner, app.Screen);
        app.Do("gps 0 0");
        Assert.Contains(Banner, app.Screen);

        app.Do("gps 39.79 -89.64");
        Assert.DoesNotContain(Banner, app.Screen);
    }

    [Fact]
    public void PingSendsTheLastPosition()
    {
        using var app = LoggedIn();
        app.Do("gps 39.79 -89.64");

        app.Do("run LocationPing");

        // The ping is the server's newest position, and it must match the last GPS reading.
        var ping = app.State.Positions.Last();
        Assert.Equal((39.79, -89.64), ((double)ping["Latitude"]!, (double)ping["Longitude"]!));
    }

    [Fact]
    public void QueuedRequestsWaitForTheServiceAndGoInOrderWithARenewedToken()
    {
        using var app = LoggedIn();
        var token = app.Setting("AuthCode");
        // With the network off, the taps and the signature submit can only be queued on the
        // device, so the server lists are still empty.
        app.Do("network off", "tap JORDAN SMITH", "tap Next", "tap Next", "tap Signature", "draw DriverSignaturePadView", "tap SubmitButton");
        Assert.Empty(app.State.StatusEvents);
        Assert.Empty(app.State.Signatures);

        // Expiring the server sessions makes the replay depend on getting a new AuthCode before
        // the queued requests go out.
        app.State.ExpireSessions();
        app.Do("network on", "run OfflineDataSync");

        // Statuses arrive as 1 then 2, the order they were queued in.
        Assert.Equal(new[] { 1, 2 }, app.State.StatusEvents.Select(e => (int)e["Status"]!).ToArray());
        Assert.Single(app.State.Signatures);
        Assert.NotEqual(token, app.Setting("AuthCode"));
    }
}
