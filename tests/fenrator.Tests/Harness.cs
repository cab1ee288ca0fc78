using System.Reflection;
using System.Runtime.Loader;
using fenrator.Stubs.Server;
using Newtonsoft.Json.Linq;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace fenrator.Tests;

/// <summary>
/// The dispatch-service stand-in on a free port, and the app started through the host as a fresh
/// process would: its assemblies load anew for each test, so no static state carries over.
/// </summary>
public sealed class Harness : IDisposable
{
    private static int count;
    private readonly StringWriter log = new();
    private readonly TextWriter standardError = Console.Error;
    private readonly string phone;
    private object host;
    private Type hostType;
    private Assembly hostAssembly;

    private Harness(DispatchServer server, string dataFolder, string phone)
    {
        Server = server;
        DataFolder = dataFolder;
        this.phone = phone;
        Console.SetError(log);
        Boot();
    }

    /// <summary>What the app wrote to the device log.</summary>
    public string Log => log.ToString();

    public DispatchServer Server { get; }

    public DispatchState State => Server.State;

    public string DataFolder { get; }

    public string DatabasePath => Path.Combine(DataFolder, "RBDSQLite.db3");

    /// <summary>Starts the server with the default seed, changed by the test if it likes, and the app.</summary>
    public static Harness Start(Action<JObject> seed = null, string phone = "")
    {
        var data = DispatchServer.DefaultSeed();
        seed?.Invoke(data);
        var server = DispatchServer.StartAsync("http://127.0.0.1:0", data).GetAwaiter().GetResult();
        Environment.SetEnvironmentVariable("FENRATOR_SERVICE_URL", server.Url + "/ServiceMobileJson.asmx/");
        var dataFolder = Path.Combine(Path.GetTempPath(), "fenrator-tests", Guid.NewGuid().ToString("N"));
        return new Harness(server, dataFolder, phone);
    }

    /// <summary>Starts as <see cref="Start"/> and logs Alice in, her trip list on screen.</summary>
    public static Harness LoggedIn(Action<JObject> seed = null)
    {
        var app = Start(seed);
        app.LogIn();
        Assert.True(app.WaitFor("JORDAN SMITH"), app.Transcript + app.Log);
        return app;
    }

    /// <summary>The server's copy of the trip.</summary>
    public JObject Trip(int id) => State.Trips.Single(t => (int)t["ID"]! == id);

    /// <summary>Stops the app and starts it again on the same data, as a new process would.</summary>
    public void Restart()
    {
        ((IDisposable)host).Dispose();
        Boot();
    }

    /// <summary>Calls a static method of a type in the running app's assemblies.</summary>
    public object InApp(string assembly, string type, string method, params object[] arguments)
    {
        var loaded = AssemblyLoadContext.GetLoadContext(hostAssembly)!.LoadFromAssemblyName(new AssemblyName(assembly));
        return loaded.GetType(type, true)!.GetMethod(method)!.Invoke(null, arguments);
    }

    private void Boot()
    {
        var context = new AppContextLoader($"app{Interlocked.Increment(ref count)}");
        hostAssembly = context.LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, "fenrator.Stubs.Host.dll"));
        var optionsType = hostAssembly.GetType("fenrator.Stubs.Host.HostOptions")!;
        var options = Activator.CreateInstance(optionsType)!;
        optionsType.GetProperty("DataFolder")!.SetValue(options, DataFolder);
        optionsType.GetProperty("PhoneNumber")!.SetValue(options, phone);
        optionsType.GetProperty("JobInterval")!.SetValue(options, TimeSpan.Zero);
        optionsType.GetProperty("Output")!.SetValue(options, null);
        host = hostAssembly.GetType("fenrator.Stubs.Host.AppHost")!.GetMethod("Start")!.Invoke(null, new[] { options })!;
        hostType = host.GetType();
    }

    /// <summary>Carries out a host command and returns what the host printed.</summary>
    public string Do(string command) => (string)hostType.GetMethod("Execute")!.Invoke(host, new object[] { command })!;

    /// <summary>Carries out the commands in order and returns what the host printed.</summary>
    public string Do(params string[] commands) => string.Join(Environment.NewLine, commands.Select(Do));

    public string Screen => (string)hostType.GetMethod("ScreenText")!.Invoke(host, null)!;

    public string Transcript => (string)hostType.GetProperty("Transcript")!.GetValue(host)!;

    public bool WaitFor(string text, double seconds = 10) => (bool)hostType.GetMethod("WaitFor")!.Invoke(host, new object[] { text, seconds })!;

    /// <summary>A setting as the app stored it, or null.</summary>
    public string Setting(string name)
    {
        using var db = new SQLite.SQLiteConnection(DatabasePath);
        return db.ExecuteScalar<string>("SELECT Value FROM Setting WHERE Name = ?", name);
    }

    /// <summary>Changes a setting in the app's store, as if the app had written it.</summary>
    public void SetSetting(string name, string value)
    {
        using var db = new SQLite.SQLiteConnection(DatabasePath);
        db.Execute("INSERT OR REPLACE INTO Setting (Name, Value) VALUES (?, ?)", name, value);
    }

    /// <summary>Removes a setting from the app's store.</summary>
    public void DeleteSetting(string name)
    {
        using var db = new SQLite.SQLiteConnection(DatabasePath);
        db.Execute("DELETE FROM Setting WHERE Name = ?", name);
    }

    /// <summary>Picks the company and logs in as the driver with the PIN.</summary>
    public void LogIn(string driver = "Alice Ng", string pin = "1234", string company = "DEMO")
    {
        Do("type Entry " + company, "tap Continue", "answer Yes", "tap " + driver, "type DriverPinEntry " + pin, "tap LoginButton");
    }

    public void Dispose()
    {
        ((IDisposable)host).Dispose();
        Server.App.StopAsync().GetAwaiter().GetResult();
        Console.SetError(standardError);
    }

    /// <summary>Loads the app and its libraries from the test's folder, apart from the framework's.</summary>
    private sealed class AppContextLoader : AssemblyLoadContext
    {
        public AppContextLoader(string name) : base(name, isCollectible: false)
        {
        }

        protected override Assembly Load(AssemblyName name)
        {
            var path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
            return File.Exists(path) && !name.Name!.StartsWith("xunit") ? LoadFromAssemblyPath(path) : null;
        }
    }
}
