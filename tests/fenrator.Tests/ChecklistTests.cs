/*
 * Tests the vehicle checklist, odometer and signature flows from start to finish. Each test seeds
 * the dispatch server, logs in, and moves through the screens with host commands. It then runs
 * OfflineDataSync so the queued requests reach the server, and checks what the server received and
 * what settings the app stored. Start applies the company and seed edits before the app boots and
 * waits for the assigned-today list. FillIn and EnterOdometer only work once the checklist page is
 * open.
 */
using Newtonsoft.Json.Linq;

namespace fenrator.Tests;

public class ChecklistTests
{
    /// <summary>
    /// The company edit changes the first seeded company and the seed edit changes the whole data
    /// set, both before the server starts.
    /// </summary>
    private static Harness Start(Action<JObject> company = null, Action<JObject> seed = null)
    {
        var app = Harness.Start(data =>
        {
            company?.Invoke((JObject)data["Companies"]![0]!);
            seed?.Invoke(data);
        });
        app.LogIn();
        // On failure the message carries the transcript and device log, so a login that never
        // reached the list can be diagnosed.
        Assert.True(app.WaitFor("ASSIGNED TODAY"), app.Transcript + app.Log);
        return app;
    }

    /// <summary>Marks every item GOOD but the last, which is DEFECTIVE with a note.</summary>
    private static void FillIn(Harness app, int items)
    {
        // With items = 5, rows 0 to 3 get chkGood and row 4 gets chkDefect with its note, which is
        // the "0","0","0","0","1" pattern checked below.
        for (var i = 0; i < items - 1; i++)
        {
            app.Do($"tap row ChecklistEntriesListView {i} chkGood");
        }

        app.Do($"tap row ChecklistEntriesListView {items - 1} chkDefect", $"type row ChecklistEntriesListView {items - 1} DefectNoteEditor Missing bandages");
    }

    /// <summary>
    /// Opens the odometer entry from the checklist page, types the reading and submits it.
    /// </summary>
    private static void EnterOdometer(Harness app, string reading) =>
        app.Do("tap EnterReadingButton", "type OdometerEntry " + reading, "tap SubmitButton");

    [Fact]
    public void StartOfShiftChecklistIsSignedOffAndReachesTheServer()
    {
        using var app = Start();
        app.Do("tap Please complete your vehicle checklist");
        Assert.Contains("[Label] First aid kit", app.Screen);

        // The submit button checks in order: first that every item is answered, then that an
        // odometer reading is present, and only then moves on.
        Assert.Contains("Please confirm the checklist is complete", app.Do("tap SubmitChecklistButton"));
        app.Do("answer OK");
        FillIn(app, 5);
        Assert.Contains("Please enter an odometer reading", app.Do("tap SubmitChecklistButton"));
        app.Do("answer OK");
        EnterOdometer(app, "48300");
        app.Do("tap SubmitChecklistButton");
        Assert.StartsWith("TripSignaturePage", app.Screen);
        Assert.Contains("By signing, I certify that this vehicle inspection is accurate", app.Screen);
        app.Do("draw DriverSignaturePadView", "tap SubmitButton", "run OfflineDataSync");

        var checklist = app.State.Checklists.Single();
        // Good items are sent as "0" and the defective one as "1", in row order, and the note
        // stays on the fifth entry.
        Assert.Equal(new[] { "0", "0", "0", "0", "1" }, checklist["Entries"]!.Select(e => (string)e["responseString"]!).ToArray());
        Assert.Equal("Missing bandages", (string)checklist["Entries"]![4]!["defectNote"]!);
        Assert.Equal(48300m, (decimal)app.State.Vehicles.Single(v => (int)v["ID"]! == 501)["Odometer"]!);
        var signature = app.State.Signatures.Single();
        // Mode is 0 for this start-of-shift sign-off and 1 in the end-of-shift test, and TripID is
        // -1 rather than a trip's id.
        Assert.Equal(("Driver", 0, -1), ((string)signature["Kind"]!, (int)signature["Mode"]!, (int)signature["TripID"]!));
        Assert.DoesNotContain("Please complete your vehicle checklist", app.Screen);
        Assert.Equal("True", app.Setting("PreChecklistSigned"));
    }

    [Fact]
    public void RequiredSignOffHoldsTheChecklistUntilSigned()
    {
        using var app = Start(company => company["RequireChecklistSignature"] = true);
        app.Do("tap Please complete your vehicle checklist");
        FillIn(app, 5);
        EnterOdometer(app, "48300");

        // Going back without signing leaves nothing for the sync to send, so the checklist is
        // held.
        app.Do("tap SubmitChecklistButton", "back", "run OfflineDataSync");
        Assert.Empty(app.State.Checklists);

        app.Do("draw DriverSignaturePadView", "tap SubmitButton", "run OfflineDataSync");
        Assert.Single(app.State.Checklists);
    }

    [Fact]
    public void SignOffWithoutDriverSignaturesSendsTheChecklistAtOnce()
    {
        using var app = Start(company =>
        {
            company["RequireChecklistSignature"] = true;
            company["AllowDriverSignature"] = false;
        });
        app.Do("tap Please complete your vehicle checklist");
        FillIn(app, 5);
        EnterOdometer(app, "48300");

        // With sign-off required but driver signatures off, the submit skips the signature page
        // and the checklist goes out on the next sync.
        app.Do("tap SubmitChecklistButton", "run OfflineDataSync");

        Assert.Single(app.State.Checklists);
        // Settings are compared as the stored strings; this one is lowercase "true", while
        // PreChecklistSigned is "True".
        Assert.Equal("true", app.Setting("PreChecklistComplete"));
    }

    [Fact]
    public void StatusChangeBeforeTheChecklistOpensItWithItsItems()
    {
        using var app = Start();
        // The count is taken first, so the assertion below proves that exactly one new checklist
        // fetch happened.
        var loads = app.State.Calls.Count(c => c == "GetVehicleChecklist");

        // Picking a status before the checklist is done raises an alert, and answering OK opens
        // the checklist.
        app.Do("tap JORDAN SMITH", "pick TripStatusPicker Received", "answer OK");

        Assert.StartsWith("ChecklistPage: Pre-Assignment Checklist", app.Screen);
        Assert.Contains("[Label] First aid kit", app.Screen);
        Assert.Equal(loads + 1, app.State.Calls.Count(c => c == "GetVehicleChecklist"));
    }

    [Fact]
    public void OdometerBelowTheLastReadingOrTooHighIsRefused()
    {
        using var app = Start();
        app.Do("tap Please complete your vehicle checklist");
        Assert.Contains("[Label] 4", app.Screen);

        app.Do("tap EnterReadingButton", "type OdometerEntry 48000");
        // The message names the allowed range, 48210 to 999,999,999; 48000 is below it and
        // 1000000000 is one above the upper bound.
        Assert.Contains("The value you've entered is too low. Please enter a value between 48210 and 999,999,999", app.Do("tap SubmitButton"));
        app.Do("answer Ok", "type OdometerEntry 1000000000");
        Assert.Contains("too high", app.Do("tap SubmitButton"));
        app.Do("answer Ok");
        // After both refusals the entry page stays open for a new reading.
        Assert.StartsWith("OdometerEntryPage", app.Screen);
    }

    [Fact]
    public void EndOfShiftChecklistWaitsForTodaysTripsToBeComplete()
    {
        // A checklist row for vehicle 501, dated today with PostTrip 0, makes the menu offer the
        // end-of-shift checklist, which is refused while the driver's trips are still open.
        using var app = Start(seed: data => ((JArray)data["Checklists"]!).Add(new JObject { ["VehicleID"] = 501, ["Date"] = DateTime.Today, ["PostTrip"] = 0 }));

        Assert.Contains("Trips Not Completed", app.Do("tap menu", "tap Checklist"));
    }

    [Fact]
    public void EndOfShiftChecklistIsSignedOff()
    {
        using var app = Start(seed: data =>
        {
            ((JArray)data["Checklists"]!).Add(new JObject { ["VehicleID"] = 501, ["Date"] = DateTime.Today, ["PostTrip"] = 0 });
            // Setting Status 6 on each trip of driver 101 lets the menu open the post-assignment
            // checklist instead of the refusal above.
            foreach (var trip in data["Trips"]!.Where(t => (int?)t["DriverID"] == 101))
            {
                trip["Status"] = 6;
            }
        });
        app.Do("tap menu", "tap Checklist");
        Assert.StartsWith("ChecklistPage: Post-Assignment Checklist", app.Screen);
        FillIn(app, 5);
        EnterOdometer(app, "48300");

        app.Do("tap SubmitChecklistButton", "draw DriverSignaturePadView", "tap SubmitButton", "run OfflineDataSync");

        // Last is used because the seeded start-of-shift row is also in the server's list.
        Assert.Equal(1, (int)app.State.Checklists.Last()["PostTrip"]!);
        Assert.Equal(1, (int)app.State.Signatures.Single()["Mode"]!);
        Assert.Equal("True", app.Setting("PostChecklistComplete"));
    }

    [Fact]
    public void TripStopOdometerIsSentForThePickup()
    {
        using var app = Start(company =>
        {
            company["AllowVehicleChecklist"] = false;
            company["RequireTripOdometerReading"] = true;
        });
        // When a trip odometer is required, choosing Arrived at Pickup opens odometer entry before
        // the status is sent.
        app.Do("tap JORDAN SMITH", "pick TripStatusPicker Arrived at Pickup");
        Assert.StartsWith("OdometerEntryPage", app.Screen);

        app.Do("type OdometerEntry 48222", "tap SubmitButton", "run OfflineDataSync");

        var reading = app.State.OdometerReadings.Single();
        // The reading is tied to trip 1001 with stop type "P", and after the sync the trip's
        // status is 3.
        Assert.Equal((48222m, 1001, "P"), ((decimal)reading["Reading"]!, (int)reading["TripID"]!, (string)reading["StopType"]!));
        Assert.Equal(3, (int)app.Trip(1001)["Status"]!);
    }

    [Fact]
    public void TripSignaturesAreQueuedAndMarkedOnTheTrip()
    {
        using var app = Start(company => company["AllowVehicleChecklist"] = false);
        app.Do("tap JORDAN SMITH", "tap Signature");
        Assert.StartsWith("TripSignaturePage", app.Screen);

        // Clearing after drawing leaves the pad with 0 lines, so the unable-to-sign tap alone has
        // to count as the client's signature.
        app.Do("draw ClientSignaturePadView", "tap ClearClientSignatureButton");
        Assert.Contains("[DrawingView] 0 lines  #ClientSignaturePadView", app.Screen);
        app.Do("tap ClientUnableToSignButton", "draw DriverSignaturePadView", "tap SubmitButton", "run OfflineDataSync");

        var trip = app.Trip(1001);
        Assert.True((bool)trip["HasClientSignature"]! && (bool)trip["HasDriverSignature"]!);
        Assert.Equal(new[] { "Client", "Driver" }, app.State.Signatures.Select(s => (string)s["Kind"]!).OrderBy(k => k).ToArray());

        // After the list refreshes, the recorded client signature disables the unable-to-sign
        // button.
        app.Do("run UpdateTripList", "tap JORDAN SMITH", "tap Signature");
        Assert.Contains("(disabled)  #ClientUnableToSignButton", app.Screen);
    }

    [Fact]
    public void ResumingRoutesToThePendingChecklistOrDriverSelection()
    {
        using var app = Start();

        // Pausing and then opening the first notification acts as a resume: a pending checklist
        // wins, and without an AuthCode the app goes to driver selection instead.
        app.Do("pause", "notify 0");
        Assert.StartsWith("ChecklistPage: Pre-Assignment Checklist", app.Screen);

        app.DeleteSetting("AuthCode");
        app.Do("pause", "notify 0");
        Assert.StartsWith("SelectDriverPage", app.Screen);
    }
}
