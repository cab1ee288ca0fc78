/*
 * Tests status changes on a shared ride, where two trips at one stop go through the multiload page
 * that lists both riders. OnSharedRide clones the first seeded trip into trip 1009 with a later
 * pickup and another client, and gives both the requested status. It then logs in, waits for the
 * grouped row's count and opens the row. Status reads the server's stored copy of a trip, so the
 * assertions check what was saved rather than what is shown.
 */
using Newtonsoft.Json.Linq;

namespace fenrator.Tests;

public class SharedRideTests
{
    /// <summary>Alice with trips 1001 and 1009 at one stop, in the status given, the shared row open.</summary>
    private static Harness OnSharedRide(int status, Action<JObject> company = null)
    {
        var app = Harness.Start(seed =>
        {
            var demo = (JObject)seed["Companies"]![0]!;
            demo["AllowVehicleChecklist"] = false;
            company?.Invoke(demo);
            var first = seed["Trips"]![0]!;
            first["Status"] = status;
            // The clone keeps the first trip's stop and status, which is what lets the app group
            // the two trips.
            var second = (JObject)first.DeepClone();
            second["ID"] = 1009;
            second["PickupTime"] = "08:35";
            second["ClientName"] = "Drew Hall";
            ((JArray)seed["Trips"]!).Add(second);
        });
        app.LogIn();
        // Waits for the grouped row, whose label counts two trips.
        Assert.True(app.WaitFor("2 ▼"), app.Transcript + app.Log);
        app.Do("tap JORDAN SMITH");
        return app;
    }

    private static int Status(Harness app, int id) => (int)app.Trip(id)["Status"]!;

    [Fact]
    public void StatusChangeAppliesToTheRidersTicked()
    {
        using var app = OnSharedRide(0);

        app.Do("pick TripStatusPicker Received");
        Assert.StartsWith("MultiloadPage", app.Screen);
        Assert.Contains("Update trip status to Received  for the selected clients:", app.Screen);
        // Unticking the second rider leaves only trip 1001 to move from 0 to Received (1).
        app.Do("tap row MultiloadEntriesListView 1 chkSelected", "tap SubmitButton");

        Assert.Equal((1, 0), (Status(app, 1001), Status(app, 1009)));
    }

    [Fact]
    public void RidersNotOnBoardBecomeNoShow()
    {
        using var app = OnSharedRide(3);

        // Starting from 3, riders left unticked are marked No Show. After confirmation, 1001 goes
        // to 4 and 1009 to 7.
        app.Do("pick TripStatusPicker Enroute to Dropoff", "tap row MultiloadEntriesListView 1 chkSelected");
        Assert.Contains("(No Show)", app.Screen);
        Assert.Contains("Verify No Show Trip", app.Do("tap SubmitButton"));
        app.Do("answer Yes");

        Assert.Equal((4, 7), (Status(app, 1001), Status(app, 1009)));
    }

    [Fact]
    public void RiderAndDriverSignaturesAreCollectedBeforeTheChange()
    {
        using var app = OnSharedRide(3, company =>
        {
            // With en-route off and client signatures required, Submit asks for one signature per
            // rider before the drop-off arrival is saved.
            company["AllowEnRoute"] = false;
            company["ClientSignatureRequired"] = true;
        });
        app.Do("pick TripStatusPicker Arrived at Dropoff");

        Assert.Contains("Missing Required Signatures: Client signatures are required.", app.Do("tap SubmitButton"));
        app.Do("answer Ok");
        // Each rider's icon opens a pad that offers only the client clear button.
        app.Do("tap row MultiloadEntriesListView 0 signature_icon.png");
        Assert.Contains("#ClearClientSignatureButton", app.Screen);
        Assert.DoesNotContain("#ClearDriverSignatureButton", app.Screen);
        app.Do("draw ClientSignaturePadView", "tap SubmitButton");
        app.Do("tap row MultiloadEntriesListView 1 signature_icon.png", "draw ClientSignaturePadView", "tap SubmitButton");

        // One driver signature covers both trips and is stored as a record for each trip.
        app.Do("tap Driver Signature", "draw DriverSignaturePadView", "tap SubmitButton");
        Assert.StartsWith("MultiloadPage", app.Screen);
        // Signatures are queued, so the sync job runs before the server state is checked.
        app.Do("tap SubmitButton", "run OfflineDataSync");

        Assert.Equal((5, 5), (Status(app, 1001), Status(app, 1009)));
        Assert.Equal(new[] { "Client 1001", "Client 1009", "Driver 1001", "Driver 1009" },
            app.State.Signatures.Select(s => $"{s["Kind"]} {s["TripID"]}").OrderBy(s => s).ToArray());
    }
}
