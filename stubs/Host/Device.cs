// Part of the host stand-in (stubs/Host): the phone as MAUI Essentials sees it (an Android phone on
// the Internet, the app's data folder), and the apps it hands off to (browser, dialer, maps), which
// only say what they would open.
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace fenrator.Stubs.Host;

internal sealed class Device : IDeviceInfo, IAppInfo, IFileSystem, IConnectivity, IDeviceDisplay, ILauncher, IMap
{
    private readonly string dataFolder;
    private readonly Action<string> output;
    private NetworkAccess networkAccess = NetworkAccess.Internet;

    public Device(string dataFolder, Action<string> output)
    {
        this.dataFolder = dataFolder;
        this.output = output;
    }

    public void Install()
    {
        void Set(Type type, string method, object value) =>
            type.GetMethod(method, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)!.Invoke(null, new[] { value });
        Set(typeof(DeviceInfo), "SetCurrent", this);
        Set(typeof(AppInfo), "SetCurrent", this);
        Set(typeof(FileSystem), "SetCurrent", this);
        Set(typeof(Connectivity), "SetCurrent", this);
        Set(typeof(DeviceDisplay), "SetCurrent", this);
        Set(typeof(Launcher), "SetDefault", this);
        Set(typeof(Map), "SetDefault", this);
        Microsoft.Maui.Controls.DependencyService.Register<Microsoft.Maui.Controls.Internals.IFontNamedSizeService, FontNamedSizes>();
    }

    // Device
    public string Model => "Host Phone";
    public string Manufacturer => "fenrator";
    public string Name => "host";
    public string VersionString => "14";
    public Version Version => new(14, 0);
    public DevicePlatform Platform => DevicePlatform.Android;
    public DeviceIdiom Idiom => DeviceIdiom.Phone;
    public DeviceType DeviceType => DeviceType.Physical;

    // App
    public string PackageName => "fenrator";
    string IAppInfo.Name => "fenrator";
    string IAppInfo.VersionString => Android.Content.PM.PackageManager.InstalledVersionName;
    Version IAppInfo.Version => Version.Parse(Android.Content.PM.PackageManager.InstalledVersionName);
    public string BuildString => "1";
    public void ShowSettingsUI() => output("[settings] app settings");
    /// <summary>
    /// Always light, whereas on Android MAUI reports the system's light or dark setting.
    /// </summary>
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;

    // Storage
    public string CacheDirectory => Path.Combine(dataFolder, "cache");
    public string AppDataDirectory => dataFolder;
    /// <summary>
    /// Files are read from the program's own folder, whereas on Android they come from the assets
    /// packed in the app.
    /// </summary>
    public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));

    // Network
    public NetworkAccess NetworkAccess => networkAccess;
    public IEnumerable<ConnectionProfile> ConnectionProfiles => new[] { ConnectionProfile.WiFi };
    public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

    public void SetNetworkAccess(NetworkAccess access)
    {
        networkAccess = access;
        ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(access, ConnectionProfiles));
    }

    // Display: a phone held upright
    public bool KeepScreenOn { get; set; }
    public DisplayInfo MainDisplayInfo => new(1080, 2340, 2.75, DisplayOrientation.Portrait, DisplayRotation.Rotation0);
    /// <summary>
    /// Handlers are dropped and the event is never raised, whereas on a phone it fires when the
    /// display changes, such as on rotation.
    /// </summary>
    public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged { add { } remove { } }

    // Apps the phone hands off to
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
    public Task<bool> OpenAsync(Uri uri) => Open(uri.ToString());
    public Task<bool> OpenAsync(OpenFileRequest request) => Open(request.File.FullPath);
    public Task<bool> TryOpenAsync(Uri uri) => Open(uri.ToString());
    public Task OpenAsync(double latitude, double longitude, MapLaunchOptions options) => Open($"map {latitude},{longitude}");
    public Task OpenAsync(Placemark placemark, MapLaunchOptions options) =>
        Open($"map {placemark.Thoroughfare}, {placemark.Locality}, {placemark.AdminArea} {placemark.PostalCode}");
    public Task<bool> TryOpenAsync(double latitude, double longitude, MapLaunchOptions options) => Open($"map {latitude},{longitude}");
    public Task<bool> TryOpenAsync(Placemark placemark, MapLaunchOptions options) => OpenAsync(placemark, options).ContinueWith(_ => true);

    private Task<bool> Open(string what)
    {
        output($"[open] {what}");
        return Task.FromResult(true);
    }
}

/// <summary>Android's named font sizes, in device-independent units.</summary>
internal sealed class FontNamedSizes : Microsoft.Maui.Controls.Internals.IFontNamedSizeService
{
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10,
        NamedSize.Small or NamedSize.Caption => 12,
        NamedSize.Medium => 17,
        NamedSize.Large => 22,
        NamedSize.Title => 24,
        NamedSize.Subtitle or NamedSize.Body => 16,
        _ => 14
    };
}
