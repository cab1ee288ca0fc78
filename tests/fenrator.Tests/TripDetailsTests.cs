/*
 * Works through a single trip's detail page: status steps, confirmations for completed and no-show
 * trips, and the signature and odometer requirements. It also covers stepping the status back,
 * calls and maps, rejecting or taking trips, dispatcher reassignment, and distance checks against
 * the device position. OnTrip seeds the first company without a vehicle checklist, applies any
 * further company change, logs in, waits for the given trip row and opens it. Statuses lists, in
 * order, the status codes the server recorded for a trip, and app.Trip reads the server's stored
 * trip.
 */
using Newtonsoft.Json.Linq;

namespace fenrator.Tests;

public class TripDetailsTests
{
    /// <summary>Alice logged in on a company without a vehicle checklist, with trip 1001 open.</summary>
    private static Harness OnTrip(Action<JObject> company = null, string trip = "JORDAN SMITH")
    {
        var app = Harness.Start(seed =>
        {
            var demo = (JObject)seed["Companies"]![0]!;
            demo["AllowVehicleChecklist"] = false;
            company?.Invoke(demo);
        });
        app.LogIn();
        Assert.True(app.WaitFor(trip), app.Transcript + app.Log);
        app.Do("tap " + trip);
        return app;
    }

    /// <summary>
    /// Returns an empty array when nothing was sent, which tests use to show a change was held
    /// back.
    /// </summary>
    private static int[] Statuses(Harness app, int id) =>
        app.State.StatusEvents.Where(e => (int)e["TripID"]! == id).Select(e => (int)e["Status"]!).ToArray();

    [Fact]
    public void EachStatusUpToTheDropoffReachesTheServer()
    {
        using var app = OnTrip();

        // Next moves the trip to 1, and the picks then step it through 2 to 5.
        app.Do("tap Next", "pick TripStatusPicker Enroute to Pickup", "pick TripStatusPicker Arrived at Pickup",
            "pick TripStatusPicker Enroute to Dropoff", "pick TripStatusPicker Arrived at Dropoff");

        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, Statuses(app, 1001));
        Assert.Contains("[Picker] Arrived at Dropoff of", app.Screen);
    }

    [Fact]
    public void CompletingIsConfirmedFirst()
    {
        using var app = OnTrip();

        var output = app.Do("pick TripStatusPicker Completed");
        Assert.Contains("Verify Completed Trip: Are you sure you want to complete this trip?", output);
        app.Do("answer Yes");

        Assert.Equal(6, (int)app.Trip(1001)["Status"]!);
    }

    [Fact]
    public void CompletingWaitsForARequiredSignature()
    {
        using var app = OnTrip(company => company["ClientSignatureRequired"] = true);

        // With a client signature required, confirming Completed leads to the signature page with
        // Submit disabled, and no status reaches the server.
        app.Do("pick TripStatusPicker Completed", "answer Yes", "back");

        Assert.StartsWith("TripSignaturePage", app.Screen);
        Assert.Contains("[Button] Submit (disabled)", app.Screen);
        Assert.Empty(Statuses(app, 1001));
    }

    [Fact]
    public void NoShowIsConfirmedFirst()
    {
        using var app = OnTrip();

        Assert.Contains("Verify No Show Trip", app.Do("pick TripStatusPicker No Show"));
        app.Do("answer Yes");

        Assert.Equal(7, (int)app.Trip(1001)["Status"]!);
    }

    [Fact]
    public void RefusedChangePutsThePickerBackOnTheTripsStatus()
    {
        // With an odometer reading required, Completed is refused and the picker returns to
        // Pending.
        using var app = OnTrip(company => company["RequireTripOdometerReading"] = true);

        Assert.Contains("prior to completing this trip.", app.Do("pick TripStatusPicker Completed", "answer OK"));
        Assert.Contains("[Picker] Pending of", app.Screen);

        // Next still works and sends only 1.
        app.Do("tap Next");
        Assert.Equal(new[] { 1 }, Statuses(app, 1001));

        app.Trip(1001)["Status"] = 0; // the local status holds over the server's for a while
        // After the refresh the row still shows RECEIVED even though the server now says 0.
        app.Do("run UpdateTripList", "back");
        Assert.Matches(@"JORDAN SMITH\s+\[Label\] RECEIVED", app.Screen);
    }

    [Fact]
    public void StatusCanGoBack()
    {
        using var app = OnTrip();

        // Stepping backwards is allowed, and each pick sends its own status.
        app.Do("pick TripStatusPicker Arrived at Pickup", "pick TripStatusPicker Enroute to Dropoff", "pick TripStatusPicker Arrived at Pickup");
        app.Do("pick TripStatusPicker Arrived at Dropoff", "pick TripStatusPicker Completed", "answer Yes", "pick TripStatusPicker Arrived at Dropoff");
        app.Do("pick TripStatusPicker Pending");

        // Every pick is recorded in order, including Completed (6) back to 5 and then Pending as
        // 0.
        Assert.Equal(new[] { 3, 4, 3, 5, 6, 5, 0 }, Statuses(app, 1001));
    }

    [Fact]
    public void CallingAPickupNumberDialsIt()
    {
        using var app = OnTrip();

        Assert.Contains("Make call to:", app.Do("tap Call Pickup"));
        // Choosing the client's number opens a tel: link: (555) 010-0001 becomes +15550100001.
        Assert.Contains("[open] tel:+15550100001", app.Do("answer Client - (555) 010-0001"));
    }

    [Fact]
    public void MappingTheDropoffOpensMaps()
    {
        using var app = OnTrip();

        Assert.Contains("[open] map 800 E Carpenter St, Springfield, IL 62781", app.Do("tap Map Dropoff"));
    }

    [Fact]
    public void RejectedTripLeavesTheServersListAndTheApp()
    {
        using var app = OnTrip();

        app.Do("tap Reject Trip");

        // Rejecting clears DriverID on the server, and the row stays gone after a refresh.
        Assert.Null((int?)app.Trip(1001)["DriverID"]);
        Assert.DoesNotContain("JORDAN SMITH", app.Screen);
        app.Do("run UpdateTripList");
        Assert.DoesNotContain("JORDAN SMITH", app.Screen);
    }

    [Fact]
    public void RejectingAfterTheDeadlineIsRefused()
    {
        using var app = Harness.Start(seed =>
        {
            seed["Companies"]![0]!["AllowVehicleChecklist"] = false;
            // A rejection deadline one hour in the past makes the reject refused, so driver 101
            // keeps the trip.
            seed["Trips"]![0]!["LastPossibleTimeOfRejection"] = DateTime.Now.AddHours(-1);
        });
        app.LogIn();
        app.WaitFor("JORDAN SMITH");
        app.Do("tap JORDAN SMITH");

        Assert.Contains("Cannot reject trip: The ability to reject this trip has expired.", app.Do("tap Reject Trip"));
        Assert.Equal(101, (int?)app.Trip(1001)["DriverID"]);
    }

    [Fact]
    public void UnassignedTripIsTaken()
    {
        using var app = OnTrip();
        app.Do("back", "tap menu", "tap Unassigned Trips");
        Assert.True(app.WaitFor("TAYLOR GREEN"), app.Screen);

        // Taking the unassigned trip 1005 assigns it to driver 101 on the server.
        app.Do("tap TAYLOR GREEN", "tap TakeTripButton", "answer Yes");

        Assert.Equal(101, (int?)app.Trip(1005)["DriverID"]);
    }

    [Fact]
    public void DispatcherMovesATripToAnotherAssignment()
    {
        using var app = Harness.Start(seed => seed["Companies"]![0]!["AllowVehicleChecklist"] = false);
        app.LogIn("Dana Quinn", "4444");
        app.WaitFor("QUINN ADAMS");
        app.Do("tap QUINN ADAMS", "tap Select Assignment");
        Assert.StartsWith("SelectAssignmentView", app.Screen);

        // The lower-case search still finds AM-12 Run. Confirming moves trip 1008 to assignment 1
        // and driver 101.
        app.Do("type SearchBar am-12", "tap AM-12 Run", "answer Yes");

        Assert.Equal(1, (int?)app.Trip(1008)["AssignmentID"]);
        Assert.Equal(101, (int?)app.Trip(1008)["DriverID"]);
    }

    [Fact]
    public void ArrivingFarFromTheStopIsRefusedInStrictMode()
    {
        using var app = OnTrip(company =>
        {
            // With a 500-foot threshold, strict mode turns the far-arrival check into a refusal;
            // the next test shows the question asked without it.
            company["NotAtStopNotificationThreshold"] = 500;
            company["ArrivedAtLocationStrict"] = true;
        });
        // This position is more than 500 feet from the pickup, as the alert states.
        app.Do("gps 40.5 -89.0");

        Assert.Contains("Too far from pick up: You are more than 500 feet", app.Do("pick TripStatusPicker Arrived at Pickup"));
        app.Do("answer OK");
        Assert.Empty(Statuses(app, 1001));
    }

    [Fact]
    public void ArrivingFarFromTheStopAsksOtherwise()
    {
        using var app = OnTrip(company => company["NotAtStopNotificationThreshold"] = 500);
        app.Do("gps 40.5 -89.0");

        Assert.Contains("Are you sure you have arrived?", app.Do("pick TripStatusPicker Arrived at Pickup"));
        app.Do("answer Yes");
        Assert.Equal(new[] { 3 }, Statuses(app, 1001));
    }

    [Fact]
    public void NoShowFarFromThePickupIsRefused()
    {
        // NoShowDistanceTolerance alone blocks No Show by distance; the refusal appears on screen
        // and no status is sent.
        using var app = OnTrip(company => company["NoShowDistanceTolerance"] = 500);
        app.Do("gps 40.5 -89.0");

        app.Do("pick TripStatusPicker No Show");

        Assert.Contains("You are more than 500 feet from the pickup location. Please move to the pickup location to mark this trip No Show.", app.Screen);
        Assert.Empty(Statuses(app, 1001));
    }

    [Fact]
    public void ArrivalPromptNearTheNextStopMarksTheArrival()
    {
        using var app = OnTrip(company => company["ArrivedAtLocationEnabled"] = true);
        // The test returns to the list and refreshes it before moving the device.
        app.Do("back", "run UpdateTripList");

        // This position puts the device at the next stop, so the prompt names that stop's address
        // and client.
        app.Do("gps 39.7990 -89.6440 0");
        Assert.Contains("You have arrived at 12 Main St to pickup Jordan Smith.", app.Screen);
        app.Do("tap Arrived at Pickup");

        // Marking the arrival sends 3 and asks whether the client is on board; choosing Enroute to
        // Dropoff then sends 4.
        Assert.True(app.WaitFor("Is Client On Board?"), app.Screen);
        Assert.Equal(new[] { 3 }, Statuses(app, 1001));
        app.Do("tap Enroute to Dropoff");
        Assert.Equal(new[] { 3, 4 }, Statuses(app, 1001));
    }
}
