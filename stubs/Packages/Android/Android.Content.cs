// Stand-in for the Android SDK binding (Mono.Android), namespaces Android.Content(.PM, .Res),
// Android.OS, Android.Provider, Android.Telephony, Android.Manifest, Java.*: the context,
// intent, resources and device-information members the app's Android code calls.
using System.Reflection;
using System.Xml.Linq;

namespace Android.Content
{
    using Android.Content.PM;
    using Android.Content.Res;

    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000, SingleTop = 0x20000000, ClearTop = 0x4000000 }

    public class ContentResolver { }

    public abstract class Context
    {
        public const string NotificationService = "notification";
        public const string TelephonyService = "phone";

        static readonly Android.App.NotificationManager notificationManager = new();

        public virtual Context ApplicationContext => Android.App.Application.Context ?? this;
        public ContentResolver ContentResolver { get; } = new();
        public PackageManager PackageManager { get; } = new();
        public string PackageName => PackageManager.PackageName;
        public Resources Resources { get; } = new();

        public object GetSystemService(string name) => name switch
        {
            NotificationService => notificationManager,
            TelephonyService => new Android.Telephony.TelephonyManager(),
            _ => null
        };

        /// <summary>Activities started by the app; the host shows what each would open.</summary>
        public static event Action<Intent> ActivityStarted;

        public void StartActivity(Intent intent) => ActivityStarted?.Invoke(intent);
    }

    public class ContextWrapper : Context { }

    public class Intent
    {
        readonly Dictionary<string, int> extras = new();

        public Intent(string action) => Action = action;

        public Intent(Context context, Type type) => Component = type;

        public string Action { get; }
        public Type Component { get; }
        public ActivityFlags Flags { get; private set; }

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent PutExtra(string name, int value) { extras[name] = value; return this; }
        public int GetIntExtra(string name, int defaultValue) => extras.TryGetValue(name, out var value) ? value : defaultValue;
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

    public enum LaunchMode { Multiple, SingleTop, SingleTask, SingleInstance }

    public enum Permission { Denied = -1, Granted = 0 }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

    public class PackageInfo
    {
        public string VersionName { get; init; }
    }

    public class PackageManager
    {
        /// <summary>The installed package's name and version, as the device reports them.</summary>
        public static string InstalledPackageName { get; set; } = "fenrator";
        public static string InstalledVersionName { get; set; } = "1.0";

        public string PackageName => InstalledPackageName;

        public PackageInfo GetPackageInfo(string packageName, int flags) =>
            packageName == InstalledPackageName ? new PackageInfo { VersionName = InstalledVersionName } : null;
    }
}

namespace Android.Content.Res
{
    [Flags]
    public enum ScreenLayout { SizeMask = 0x0f, SizeSmall = 1, SizeNormal = 2, SizeLarge = 3, SizeXlarge = 4 }

    public class Configuration
    {
        /// <summary>A phone: a normal-size screen.</summary>
        public ScreenLayout ScreenLayout { get; set; } = ScreenLayout.SizeNormal;
    }

    /// <summary>
    /// The app's resources: ids from the generated Resource class, values from the app's
    /// Resources/values/*.xml, which the build copies beside the app.
    /// </summary>
    public class Resources
    {
        static Dictionary<string, string> strings;

        public Configuration Configuration { get; } = new();

        public int GetIdentifier(string name, string defType, string defPackage) =>
            defPackage == "android" && defType == "dimen" && name == "status_bar_height" ? 0x01050000 : 0;

        public int GetDimensionPixelSize(int id) => id == 0x01050000 ? 24 : 0;

        public string GetString(int id)
        {
            var name = typeof(fenrator.Resource.String).GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(f => (int)f.GetValue(null) == id)?.Name
                ?? throw new InvalidOperationException($"No string resource with id 0x{id:x}");
            return Strings.TryGetValue(name, out var value) ? value : throw new InvalidOperationException($"String resource {name} has no value");
        }

        static Dictionary<string, string> Strings => strings ??= LoadStrings();

        static Dictionary<string, string> LoadStrings()
        {
            var folder = Path.Combine(AppContext.BaseDirectory, "Platforms", "Android", "Resources", "values");
            return Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*.xml").SelectMany(f => XDocument.Load(f).Root.Elements("string"))
                    .ToDictionary(e => (string)e.Attribute("name"), e => e.Value)
                : new Dictionary<string, string>();
        }
    }
}

namespace Android.OS
{
    public class Bundle { }

    public enum BuildVersionCodes { M = 23, N = 24, NMr1 = 25, O = 26, Tiramisu = 33, UpsideDownCake = 34 }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.UpsideDownCake;
        }
    }

    public static class Environment
    {
        public static Java.IO.File RootDirectory { get; } = new("/");

        /// <summary>The data partition: here, the folder the host gives as the phone's data.</summary>
        public static Java.IO.File DataDirectory => new(System.Environment.GetEnvironmentVariable("HOME") ?? "/");
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string path) => Path = path;

        public string Path { get; }

        public long UsableSpace => new DriveInfo(Path).AvailableFreeSpace;
    }
}

namespace Java.Lang
{
    public class IllegalStateException : Exception
    {
        public IllegalStateException() { }
        public IllegalStateException(string message) : base(message) { }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionDeviceInfoSettings = "android.settings.DEVICE_INFO_SETTINGS";
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";

        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>The device's secure settings; the host sets the device id.</summary>
            public static Dictionary<string, string> Values { get; } = new();

            public static string GetString(Android.Content.ContentResolver resolver, string name) =>
                Values.TryGetValue(name, out var value) ? value : null;
        }
    }
}

namespace Android.Telephony
{
    public class TelephonyManager
    {
        /// <summary>The SIM's phone number; empty when the device has none.</summary>
        public static string DeviceLine1Number { get; set; } = string.Empty;

        public string Line1Number => DeviceLine1Number;
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
        }
    }
}
