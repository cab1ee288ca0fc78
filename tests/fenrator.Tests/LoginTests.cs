/*
 * Drives the app through its company code, driver selection and PIN screens using text commands on
 * a harness, then checks the rendered screen text, stored settings and the calls the fake server
 * recorded. Most tests start from the default seed. Some first change a company record through
 * Company, or pass a device phone number, to reach the alternate driver grid and the phone lookup
 * paths. The session tests log in, expire the server's sessions and rerun the trip list job, then
 * check whether the token is renewed or the driver is logged out.
 */
using Newtonsoft.Json.Linq;

namespace fenrator.Tests;

public class LoginTests
{
    /// <summary>
    /// Finds the seeded company whose Code equals the given code and sets one property on it. First
    /// throws if no company has that code, so the test fails before the app starts.
    /// </summary>
    private static void Company(JObject seed, string code, string name, object value) =>
        seed["Companies"]!.First(c => (string)c["Code"]! == code)[name] = JToken.FromObject(value);

    [Fact]
    public void CompanyCodeIsConfirmedStoredAndLeadsToTheDriverList()
    {
        using var app = Harness.Start();
        // A three-letter code leaves Continue disabled; the full code DEMO is typed in the next
        // step.
        app.Do("type Entry DEM");
        Assert.Contains("[Button] Continue (disabled)", app.Screen);

        // The output gathers everything the commands produced, including the confirmation alert
        // that the next step answers.
        var output = app.Do("type Entry DEMO", "tap Continue");
        Assert.Contains("Verify Company Code: Is Demo Transit the company you wanted?", output);
        app.Do("answer Yes");

        Assert.StartsWith("SelectDriverPage", app.Screen);
        Assert.Contains("Dana Quinn", app.Screen);
        Assert.Contains("AuthenticateCompany", app.State.Calls);
    }

    [Fact]
    public void WrongCompanyCodeIsRefused()
    {
        using var app = Harness.Start();

        // NOPE matches no seeded company, so the app stays on company selection and shows the
        // error.
        app.Do("type Entry NOPE", "tap Continue");

        Assert.Contains("Please enter a valid company code and try again.", app.Screen);
        Assert.StartsWith("SelectCompanyPage", app.Screen);
    }

    [Fact]
    public void PrivacyPolicyLinkOpensTheBrowser()
    {
        using var app = Harness.Start();

        Assert.Contains("[open] https://www.velrevo.example/privacypolicy/", app.Do("tap Privacy Policy"));
    }

    [Fact]
    public void PinLoginStoresTheTokenAndOpensTheTripList()
    {
        using var app = Harness.Start();
        // With no arguments, LogIn uses the harness's default driver and PIN.
        app.LogIn();

        // The trip list loads asynchronously, so WaitFor polls the screen. On failure, the
        // transcript and log become the assertion message.
        Assert.True(app.WaitFor("TripListAndDetailPage: ASSIGNED TODAY"), app.Transcript + app.Log);
        Assert.Contains("JORDAN SMITH", app.Screen);
        // The token issued by the server is stored under AuthCode and is expected to be 32
        // characters long.
        Assert.Equal(32, app.Setting("AuthCode")?.Length);
        Assert.Equal("Van 12", app.Setting("VehicleName"));
        Assert.Equal("True", app.Setting("AllowVehicleChecklist"));
        Assert.Contains("Please complete your vehicle checklist", app.Screen);
    }

    [Fact]
    public void WrongPinIsRefused()
    {
        using var app = Harness.Start();
        app.LogIn(pin: "9999");

        Assert.Contains("The pin you entered is incorrect.", app.Screen);
        Assert.StartsWith("DriverPinPage", app.Screen);
        // A refused PIN must leave no token behind.
        Assert.True(string.IsNullOrEmpty(app.Setting("AuthCode")));
    }

    [Fact]
    public void DriverWithoutVehicleGoesStraightToTheTripList()
    {
        using var app = Harness.Start();
        app.LogIn("Bob Ortiz", "2222");

        // The PIN 2222 driver has no vehicle, so the list opens without a checklist prompt and the
        // vehicle name is stored as a placeholder.
        Assert.True(app.WaitFor("You do not have a vehicle assigned."), app.Transcript + app.Log);
        Assert.Equal("No Vehicle Assigned", app.Setting("VehicleName"));
    }

    [Fact]
    public void NonDriverLandsOnTheBlankPage()
    {
        using var app = Harness.Start();
        app.LogIn("Carol Price", "3333");

        Assert.True(app.WaitFor("BlankPage"), app.Transcript + app.Log);
    }

    [Fact]
    public void NonDriverLandsOnPunchesWhenTheCompanyHasTimekeeping()
    {
        // This is the same user as the previous test; only the company's timekeeping flag differs,
        // and that moves the landing page from the blank page to punches.
        using var app = Harness.Start(seed => Company(seed, "DEMO", "TimekeepingEnabled", true));
        app.LogIn("Carol Price", "3333");

        Assert.True(app.WaitFor("PunchesView"), app.Transcript + app.Log);
    }

    [Fact]
    public void CancelOnThePinPageGoesBackToTheDriverList()
    {
        using var app = Harness.Start();
        // BackButton on the PIN page returns to the driver list, not to company selection.
        app.Do("type Entry DEMO", "tap Continue", "answer Yes", "tap Bob Ortiz", "tap BackButton");

        Assert.StartsWith("SelectDriverPage", app.Screen);
    }

    [Fact]
    public void AlternateLoginModeShowsTheDriverGrid()
    {
        // RestrictToDriver set to 1 on the PINX company makes driver selection use the alternate
        // grid page.
        using var app = Harness.Start(seed => Company(seed, "PINX", "RestrictToDriver", 1));
        app.Do("type Entry PINX", "tap Continue", "answer Yes");

        Assert.Contains("SelectDriverPageAlternate", app.Screen);
        Assert.Contains("Evan Ross", app.Screen);
    }

    [Fact]
    public void DriverIsFoundByThePhonesNumberOnARestrictedCompany()
    {
        // The harness reports this number as the device phone. On PINX it matches a driver, so the
        // app skips the list and opens that driver's PIN page.
        using var app = Harness.Start(phone: "15555215554");
        app.Do("type Entry PINX", "tap Continue", "answer Yes");

        Assert.StartsWith("DriverPinPage", app.Screen);
        Assert.Contains("Evan Ross", app.Screen);
    }

    [Fact]
    public void CancelOnThePhonesPinPageListsTheCompanysDrivers()
    {
        using var app = Harness.Start(phone: "15555215554");
        app.Do("type Entry PINX", "tap Continue", "answer Yes", "tap BackButton");

        // Cancelling here loads the company's driver list, which may arrive after the tap, so the
        // test waits for it.
        Assert.True(app.WaitFor("Evan Ross"), app.Transcript + app.Log);
        Assert.StartsWith("SelectDriverPage", app.Screen);
    }

    [Fact]
    public void UnknownPhoneNumberFallsBackToTheDriverGrid()
    {
        // A number that matches no driver falls back to the alternate grid instead of a PIN page.
        using var app = Harness.Start(phone: "5559990000");
        app.Do("type Entry PINX", "tap Continue", "answer Yes");

        Assert.StartsWith("SelectDriverPageAlternate", app.Screen);
    }

    [Fact]
    public void DriverStillWorkingIsLoggedInWithoutAPin()
    {
        using var app = Harness.Start();
        app.LogIn();
        // Waiting for the list makes sure the login has finished before the restart.
        app.WaitFor("JORDAN SMITH");

        // Restart relaunches on the same stored settings. The app asks the server whether the
        // driver is still working and skips the PIN.
        app.Restart();

        Assert.True(app.WaitFor("TripListAndDetailPage: ASSIGNED TODAY"), app.Transcript + app.Log);
        Assert.Contains("IsDriverCurrentlyWorking", app.State.Calls);
    }

    [Fact]
    public void OutdatedAppIsOfferedTheUpdate()
    {
        // A latest version of 2.0 is above the v1.0 the app reports, so the update prompt appears
        // once a driver is picked.
        using var app = Harness.Start(seed => seed["LatestAppVersion"] = "2.0");
        var output = app.Do("type Entry DEMO", "tap Continue", "answer Yes", "tap Alice Ng");

        Assert.Contains("Check App Version: You do not have the updated version.", output);
        Assert.Contains("[open] https://play.google.com/store/apps/details?id=com.sytevex.velrevo.mobile&hl=en", app.Do("answer Yes"));
    }

    [Fact]
    public void ExpiredTokenIsRenewedWithTheStoredPin()
    {
        using var app = Harness.Start();
        app.LogIn();
        app.WaitFor("JORDAN SMITH");
        // The token is kept so the test can show it changes after renewal.
        var token = app.Setting("AuthCode");

        // This invalidates the server sessions, so the next request with the old token is refused
        // and the app has to renew.
        app.State.ExpireSessions();
        app.Do("run UpdateTripList");

        Assert.NotEqual(token, app.Setting("AuthCode"));
        Assert.Contains("JORDAN SMITH", app.Screen);
    }

    [Fact]
    public void RenewedTokenReachesTheMobileDataService()
    {
        // The checklist is turned off so the PIN 4444 login opens its list without a prompt.
        using var app = Harness.Start(seed => seed["Companies"]![0]!["AllowVehicleChecklist"] = false);
        app.LogIn("Dana Quinn", "4444");
        app.WaitFor("QUINN ADAMS");

        app.State.ExpireSessions();
        // The trip is opened after the expiry, so the assignment lookup that follows must also
        // carry the renewed token.
        app.Do("run UpdateTripList", "tap QUINN ADAMS", "tap Select Assignment");

        Assert.True(app.WaitFor("AM-12 Run"), app.Transcript + app.Log);
    }

    [Fact]
    public void ExpiredTokenWithoutTodaysPinLogsTheDriverOut()
    {
        using var app = Harness.Start();
        app.LogIn();
        app.WaitFor("JORDAN SMITH");
        // Overwriting the stored PIN hash means renewal can't reuse today's PIN, so the expiry
        // should end the session instead.
        app.SetSetting("StoredDriverPinHash", "stale");

        app.State.ExpireSessions();
        app.Do("run UpdateTripList");

        Assert.True(app.WaitFor("SelectDriverPage"), app.Transcript + app.Log);
        Assert.True(string.IsNullOrEmpty(app.Setting("AuthCode")));
    }
}
