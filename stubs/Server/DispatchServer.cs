// Stand-in for the remote dispatch service, which can't be had here. It answers the methods the
// app calls at POST /ServiceMobileJson.asmx/{method}, always with HTTP 200 and the envelope
// {"d":{"Result":...,"ErrorMessage":...,"ErrorTitle":...}}, keeping its data in memory from a seed file.
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace fenrator.Stubs.Server;

public static class Program
{
    public static void Main(string[] args)
    {
        var seedIndex = Array.IndexOf(args, "--seed");
        var seedPath = seedIndex >= 0 ? args[seedIndex + 1] : Path.Combine(AppContext.BaseDirectory, "seed.json");
        DispatchServer.Create(args, JObject.Parse(File.ReadAllText(seedPath))).App.Run();
    }
}

public class DispatchServer
{
    private DispatchServer(WebApplication app, DispatchState state)
    {
        App = app;
        State = state;
    }

    public WebApplication App { get; }

    public DispatchState State { get; }

    public static JObject DefaultSeed() => JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));

    public static DispatchServer Create(string[] args, JObject seed)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.ClearProviders();
        var app = builder.Build();
        var state = new DispatchState(seed);
        app.MapGet("/", () => "dispatch service stand-in");
        app.MapPost("/{**path}", async context =>
        {
            var method = context.Request.Path.Value!.Split('/', StringSplitOptions.RemoveEmptyEntries).LastOrDefault() ?? "";
            var text = await new StreamReader(context.Request.Body).ReadToEndAsync();
            var serviceUrl = $"{context.Request.Scheme}://{context.Request.Host}/ServiceMobileJson.asmx";
            var (result, error, title) = state.Call(method, ParseBody(text), serviceUrl);
            context.Response.ContentType = "application/json; charset=utf-8";
            var envelope = new JObject { ["d"] = new JObject { ["Result"] = result, ["ErrorMessage"] = error, ["ErrorTitle"] = title } };
            await context.Response.WriteAsync(envelope.ToString(Formatting.None));
        });
        return new DispatchServer(app, state);
    }

    /// <summary>Starts on the address given (127.0.0.1 with a free port when it ends in :0).</summary>
    public static async Task<DispatchServer> StartAsync(string url, JObject seed)
    {
        var server = Create(new[] { "--urls", url }, seed);
        await server.App.StartAsync();
        return server;
    }

    public string Url => App.Urls.First();

    private static JObject ParseBody(string text)
    {
        try
        {
            var token = string.IsNullOrWhiteSpace(text) ? new JObject() : JToken.Parse(text);
            if (token.Type == JTokenType.String)
            {
                token = JToken.Parse((string)token);
            }

            return token as JObject ?? new JObject();
        }
        catch (JsonException)
        {
            return new JObject();
        }
    }
}

/// <summary>
/// The service's data and the work each method does on it. Calls are served one at a time.
/// </summary>
public class DispatchState
{
    public const string ExpiredTokenMessage = "Session expired: an exception occurred that has caused the default value to be returned.";

    private readonly object gate = new();
    private readonly Dictionary<string, JObject> sessions = new();
    private readonly string latestAppVersion;

    public DispatchState(JObject seed)
    {
        latestAppVersion = (string)seed["LatestAppVersion"];
        Companies = Items(seed, "Companies");
        Vehicles = Items(seed, "Vehicles");
        Drivers = Items(seed, "Drivers");
        Assignments = Items(seed, "Assignments");
        Trips = Items(seed, "Trips");
        Punches = Items(seed, "Punches").Select(p => new JObject
        {
            ["DriverID"] = p["DriverID"],
            ["TimeUtc"] = DateTime.Today.AddDays((int)p["Day"]).Add(TimeSpan.Parse((string)p["Time"])).ToUniversalTime(),
            ["Type"] = p["Type"]
        }).ToList();
        Checklists = Items(seed, "Checklists");
    }

    public List<JObject> Companies { get; }
    public List<JObject> Vehicles { get; }
    public List<JObject> Drivers { get; }
    public List<JObject> Assignments { get; }
    public List<JObject> Trips { get; }
    public List<JObject> Punches { get; }
    public List<JObject> Checklists { get; }
    public List<JObject> StatusEvents { get; } = new();
    public List<JObject> Signatures { get; } = new();
    public List<JObject> OdometerReadings { get; } = new();
    public List<JObject> Positions { get; } = new();
    public List<string> Calls { get; } = new();

    /// <summary>Ends every session, as the service does when tokens expire.</summary>
    public void ExpireSessions()
    {
        lock (gate)
        {
            sessions.Clear();
        }
    }

    public (JToken Result, string Error, string Title) Call(string method, JObject body, string serviceUrl)
    {
        lock (gate)
        {
            Calls.Add(method);
            return method switch
            {
                "AuthenticateCompany" => (CompanyJson(Company((string)Get(body, "companyCode")), serviceUrl), null, null),
                "AuthenticateDriver" => AuthenticateDriver(body),
                "CheckVersion" => (IsOlder((string)Get(body, "deviceVersion")), null, null),
                "GetDriverByMobileNum" => (DriverByMobile(body), null, null),
                "GetDriverList" => (new JArray(Drivers.Where(d => Same(d["Company"], Get(body, "companyCode")))
                    .OrderBy(d => (string)d["LastName"]).Select(DriverJson)), null, null),
                "TestConnection" => (true, null, null),
                _ => WithSession(method, body)
            };
        }
    }

    private (JToken, string, string) WithSession(string method, JObject body)
    {
        var token = (string)(Get(body, "token") ?? Get(body, "authToken") ?? Get(body, "AuthCode"));
        if (token == null || !sessions.TryGetValue(token, out var driver))
        {
            return (null, ExpiredTokenMessage, "Session expired");
        }

        var vehicle = Vehicles.FirstOrDefault(v => (int)v["ID"] == (int?)driver["VehicleID"]);
        var trip = Trips.FirstOrDefault(t => (int)t["ID"] == ((int?)Get(body, "tripID") ?? 0) && Same(t["Company"], driver["Company"]));
        switch (method)
        {
            case "GetDriver":
                return (DriverJson(driver), null, null);
            case "GetDriverPermissions":
                return (new JObject { ["CanDispatchTrips"] = (bool?)driver["CanDispatchTrips"] ?? false }, null, null);
            case "IsDriverCurrentlyWorking":
                return (TripsOf(driver, 0).Any(t => (int)t["Status"] is >= 2 and <= 5), null, null);
            case "GetOdometerReading":
                return (vehicle?["Odometer"] ?? 0, null, null);
            case "HasVehicleChecklistEntries":
                var today = Checklists.Where(c => (int?)c["VehicleID"] == (int?)vehicle?["ID"] && (DateTime)c["Date"] == DateTime.Today).ToList();
                var pre = today.Any(c => (int)c["PostTrip"] == 0);
                var post = today.Any(c => (int)c["PostTrip"] == 1);
                return (pre ? (post ? 2 : 1) : (post ? 3 : 0), null, null);
            case "GetVehicleChecklist":
                return (Company((string)driver["Company"])["ChecklistItems"], null, null);
            case "LogVehicleCheckListEntries_v2":
                var entries = body.Properties().Select(p => p.Value).OfType<JArray>().FirstOrDefault() ?? new JArray();
                Checklists.Add(new JObject
                {
                    ["DriverID"] = driver["ID"], ["VehicleID"] = vehicle?["ID"], ["Date"] = DateTime.Today,
                    ["PostTrip"] = entries.FirstOrDefault()?["postTrip"] ?? 0, ["Entries"] = entries
                });
                return (true, null, null);
            case "SetOdometerReading":
            case "SetTripOdometerReading":
                var reading = decimal.Parse(Get(body, "odometer").ToString(), CultureInfo.InvariantCulture);
                OdometerReadings.Add(new JObject
                {
                    ["DriverID"] = driver["ID"], ["VehicleID"] = vehicle?["ID"], ["Reading"] = reading,
                    ["TripID"] = Get(body, "tripID"), ["StopType"] = Get(body, "stopType"), ["AtUtc"] = DateTime.UtcNow
                });
                if (vehicle != null)
                {
                    vehicle["Odometer"] = Math.Max((decimal)vehicle["Odometer"], reading);
                }

                return (true, null, null);
            case "GetTripList":
                var mode = (int)Get(body, "mode");
                var canDispatch = (bool?)driver["CanDispatchTrips"] == true;
                var list = mode switch
                {
                    0 => TripsOf(driver, 0),
                    1 => Unassigned(driver, 0).Where(t => (int)t["Status"] == 8),
                    2 => Unassigned(driver, 0).Where(t => (int)t["Status"] != 8),
                    3 => TripsOf(driver, 1),
                    4 or 5 when canDispatch => Trips.Where(t => Same(t["Company"], driver["Company"]) && (int)t["Day"] == mode - 4),
                    _ => Enumerable.Empty<JObject>()
                };
                return (new JArray(list.OrderBy(t => (string)t["PickupTime"]).Select(TripJson)), null, null);
            case "GetTrip":
                return (trip == null ? null : TripJson(trip), null, null);
            case "UpdateTripStatus":
                if (trip == null || (int?)trip["DriverID"] != (int)driver["ID"])
                {
                    return (false, $"Trip {Get(body, "tripID")} is not assigned to you.", "Trip not assigned");
                }

                trip["Status"] = Get(body, "status");
                StatusEvents.Add(new JObject
                {
                    ["TripID"] = trip["ID"], ["Status"] = trip["Status"], ["DriverID"] = driver["ID"], ["AtUtc"] = DateTime.UtcNow,
                    ["Latitude"] = body["deviceInfo"]?["latitude"], ["Longitude"] = body["deviceInfo"]?["longitude"]
                });
                return (true, null, null);
            case "TakeTrip":
                if (trip == null || trip["DriverID"]?.Type is JTokenType.Integer)
                {
                    return (false, "The trip has already been assigned.", "Trip not available");
                }

                trip["DriverID"] = driver["ID"];
                return (true, null, null);
            case "RejectTrip":
                var deadline = (DateTime?)trip?["LastPossibleTimeOfRejection"];
                if (trip == null || (int?)trip["DriverID"] != (int)driver["ID"] || (int)trip["Status"] > 1 || deadline < DateTime.Now)
                {
                    return (false, "The trip can no longer be rejected.", "Cannot reject trip");
                }

                trip["DriverID"] = null;
                trip["AssignmentID"] = null;
                trip["Status"] = 0;
                return (true, null, null);
            case "LogClientSignature":
            case "LogDriverSignature":
                var kind = method == "LogClientSignature" ? "Client" : "Driver";
                Signatures.Add(new JObject
                {
                    ["Kind"] = kind, ["DriverID"] = driver["ID"], ["TripID"] = Get(body, "tripID"), ["Mode"] = Get(body, "mode"),
                    ["VehicleID"] = Get(body, "vehicleID"), ["Image"] = Get(body, "encodedImage"), ["AtUtc"] = DateTime.UtcNow
                });
                if (trip != null)
                {
                    trip[$"Has{kind}Signature"] = true;
                }

                return (true, null, null);
            case "LogCurrentPosition":
                Positions.Add(new JObject
                {
                    ["DriverID"] = driver["ID"], ["Latitude"] = Get(body, "latitude"), ["Longitude"] = Get(body, "longitude"),
                    ["Action"] = Get(body, "action"), ["AtUtc"] = DateTime.UtcNow
                });
                return (true, null, null);
            case "GetAssignments":
                var day = ((DateTime?)Get(body, "date"))?.Date.Subtract(DateTime.Today).Days ?? 0;
                var assignments = Assignments.Where(a => Same(a["Company"], driver["Company"]) && (int)a["Day"] == day).Select(AssignmentJson);
                return (new JArray(assignments.Prepend(new JObject { ["ID"] = 0, ["Name"] = "Unassigned" })), null, null);
            case "UpdateAssignment":
                if ((bool?)driver["CanDispatchTrips"] != true || trip == null)
                {
                    return (false, "You are not allowed to change this trip's assignment.", "Not allowed");
                }

                var assignment = Assignments.FirstOrDefault(a => (int)a["ID"] == (int)Get(body, "assignmentID"));
                trip["AssignmentID"] = assignment?["ID"];
                trip["DriverID"] = assignment?["DriverID"];
                return (true, null, null);
            case "GetPunches":
                return (new JArray(PunchesOf(driver).Select(p => new JObject { ["PunchTime"] = p["TimeUtc"], ["Type"] = p["Type"] })), null, null);
            case "LogPunch":
                var punchType = (int)Get(body, "punchType") == 1 ? "I" : "O";
                var clockedIn = (string)PunchesOf(driver).LastOrDefault()?["Type"] == "I";
                if (clockedIn == (punchType == "I"))
                {
                    return (false, clockedIn ? "You are already clocked in." : "You are not clocked in.", "Punch refused");
                }

                Punches.Add(new JObject { ["DriverID"] = driver["ID"], ["TimeUtc"] = ((DateTime)Get(body, "timeUtc")).ToUniversalTime(), ["Type"] = punchType });
                return (true, null, null);
            case "GetCurrentOrNextShift":
                var shift = Assignments.Where(a => (int?)a["DriverID"] == (int)driver["ID"])
                    .Select(a => (Assignment: a, End: Time(a, "End"), Start: Time(a, "Start")))
                    .Where(a => a.End > DateTime.Now).OrderBy(a => a.Start).FirstOrDefault();
                return (new JObject
                {
                    ["AssignmentID"] = shift.Assignment?["ID"], ["WorkTaskID"] = null,
                    ["TimeStart"] = shift.Assignment == null ? null : Local(shift.Start), ["TimeEnd"] = shift.Assignment == null ? null : Local(shift.End)
                }, null, null);
            default:
                return (null, $"Unknown method {method}.", "Unknown method");
        }
    }

    private (JToken, string, string) AuthenticateDriver(JObject body)
    {
        var driver = Drivers.FirstOrDefault(d => (int)d["ID"] == ((int?)Get(body, "driverID") ?? 0)
            && Same(d["Company"], Get(body, "companyCode")) && (string)d["Pin"] == (string)Get(body, "driverPin"));
        if (driver == null)
        {
            return (null, "The PIN is not valid for this driver.", "Login failed");
        }

        var token = Guid.NewGuid().ToString("N");
        sessions[token] = driver;
        return (token, null, null);
    }

    private JToken DriverByMobile(JObject body)
    {
        string LastTen(object number) => new string((number?.ToString() ?? "").Where(char.IsDigit).ToArray()) is var digits && digits.Length >= 10 ? digits[^10..] : null;
        var mobile = LastTen(Get(body, "mobileNum"));
        var driver = Drivers.FirstOrDefault(d => Same(d["Company"], Get(body, "companyCode")) && mobile != null && LastTen(d["Mobile"]) == mobile);
        return driver == null ? null : DriverJson(driver);
    }

    private JToken IsOlder(string deviceVersion) =>
        Version.TryParse(deviceVersion, out var device) && Version.TryParse(latestAppVersion, out var latest) && device < latest;

    private JObject Company(string code) => Companies.FirstOrDefault(c => Same(c["Code"], code));

    private JToken CompanyJson(JObject company, string serviceUrl)
    {
        if (company == null)
        {
            return null;
        }

        var json = (JObject)company.DeepClone();
        json.Remove("ChecklistItems");
        json["ServiceUrl"] = serviceUrl;
        return json;
    }

    private JObject DriverJson(JObject driver)
    {
        var vehicle = Vehicles.FirstOrDefault(v => (int)v["ID"] == (int?)driver["VehicleID"]);
        return new JObject
        {
            ["ID"] = driver["ID"], ["FirstName"] = driver["FirstName"], ["LastName"] = driver["LastName"],
            ["AttendantFirstName"] = driver["AttendantFirstName"], ["AttendantLastName"] = driver["AttendantLastName"],
            ["VehicleID"] = vehicle?["ID"] ?? 0, ["VehicleName"] = vehicle?["Name"], ["IsDriver"] = driver["IsDriver"]
        };
    }

    private IEnumerable<JObject> TripsOf(JObject driver, int day) =>
        Trips.Where(t => (int?)t["DriverID"] == (int)driver["ID"] && (int)t["Day"] == day);

    private IEnumerable<JObject> Unassigned(JObject driver, int day) =>
        Trips.Where(t => Same(t["Company"], driver["Company"]) && t["DriverID"]?.Type is not JTokenType.Integer && (int)t["Day"] == day);

    private IEnumerable<JObject> PunchesOf(JObject driver) =>
        Punches.Where(p => (int)p["DriverID"] == (int)driver["ID"] && ((DateTime)p["TimeUtc"]).ToLocalTime().Date == DateTime.Today)
            .OrderBy(p => (DateTime)p["TimeUtc"]);

    private JObject TripJson(JObject trip)
    {
        var driver = Drivers.FirstOrDefault(d => (int)d["ID"] == (int?)trip["DriverID"]);
        var vehicle = Vehicles.FirstOrDefault(v => (int)v["ID"] == (int?)driver?["VehicleID"]);
        var assignment = Assignments.FirstOrDefault(a => (int)a["ID"] == (int?)trip["AssignmentID"]);
        var json = new JObject
        {
            ["ID"] = trip["ID"],
            ["Date"] = Local(DateTime.Today.AddDays((int)trip["Day"])),
            ["Status"] = trip["Status"],
            ["StopType"] = "",
            ["ClientID"] = (int)trip["ID"] + 8000,
            ["ClientName"] = trip["ClientName"],
            ["ClientPhone"] = trip["Phone"],
            ["PhoneNumbersByType"] = new JArray(new JObject { ["Item1"] = "Client", ["Item2"] = trip["Phone"] }),
            ["AssignedToDriver"] = driver != null,
            ["AssignmentID"] = assignment?["ID"],
            ["AssignmentName"] = assignment?["Name"],
            ["RunName"] = assignment?["Name"],
            ["VehicleID"] = vehicle?["ID"],
            ["VehicleName"] = vehicle?["Name"],
            ["Notes"] = trip["Notes"],
            ["SignatureMode"] = trip["SignatureMode"] ?? 0,
            ["HasClientSignature"] = trip["HasClientSignature"] ?? false,
            ["HasDriverSignature"] = trip["HasDriverSignature"] ?? false,
            ["LastPossibleTimeOfRejection"] = trip["LastPossibleTimeOfRejection"],
            ["DriverAttestationMessage"] = trip["DriverAttestationMessage"]
        };
        foreach (var stop in new[] { "Pickup", "Dropoff" })
        {
            var address = (JArray)trip[stop];
            json[stop + "Time"] = new JObject { ["Ticks"] = TimeSpan.Parse((string)trip[stop + "Time"]).Ticks };
            json[stop + "Address"] = address[0];
            json[stop + "AddressName"] = address[1];
            json[stop + "Unit"] = "";
            json[stop + "City"] = address[2];
            json[stop + "Region"] = address[3];
            json[stop + "PostalCode"] = address[4];
            json[stop + "Geocode"] = address[5];
            json[stop + "Phone"] = trip["Phone"];
        }

        return json;
    }

    private JObject AssignmentJson(JObject assignment)
    {
        var driver = Drivers.FirstOrDefault(d => (int)d["ID"] == (int?)assignment["DriverID"]);
        var vehicle = Vehicles.FirstOrDefault(v => (int)v["ID"] == (int?)assignment["VehicleID"]);
        return new JObject
        {
            ["ID"] = assignment["ID"], ["Name"] = assignment["Name"],
            ["DriverName"] = driver == null ? null : $"{driver["FirstName"]} {driver["LastName"]}", ["VehicleName"] = vehicle?["Name"],
            ["TimeStart"] = Local(Time(assignment, "Start")), ["TimeEnd"] = Local(Time(assignment, "End"))
        };
    }

    private static DateTime Time(JObject item, string name) => DateTime.Today.AddDays((int)item["Day"]).Add(TimeSpan.Parse((string)item[name]));

    /// <summary>Local time without an offset, as the app reads dates and shift times.</summary>
    private static string Local(DateTime time) => time.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

    private static List<JObject> Items(JObject seed, string name) => (seed[name] as JArray ?? new JArray()).Cast<JObject>().Select(o => (JObject)o.DeepClone()).ToList();

    private static JToken Get(JObject body, string name) => body.GetValue(name, StringComparison.OrdinalIgnoreCase);

    private static bool Same(JToken a, object b) => string.Equals(a?.ToString(), b?.ToString(), StringComparison.OrdinalIgnoreCase) && a != null;
}
