// Stand-in for the Android SDK binding (Mono.Android), namespaces Android.App and Android.Runtime:
// the activity, application, notification and attribute types the app's Android code calls.
// Plain types: the host (stubs/Host) drives the activity lifecycle and shows the notifications.
using Android.Content;
using Android.OS;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer, TransferLocalRef, TransferGlobalRef }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception) => Exception = exception;

        public Exception Exception { get; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        /// <summary>Raises an exception the way the Android runtime reports an uncaught one.</summary>
        public static void RaiseThrowable(Exception exception) =>
            UnhandledExceptionRaiser?.Invoke(null, new RaiseThrowableEventArgs(exception));
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public bool ResizeableActivity { get; set; }
        public Content.PM.LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    public class Application : ContextWrapper
    {
        /// <summary>The running application, set when it is created.</summary>
        public static Context Context { get; protected set; }
    }

    public class Activity : ContextWrapper
    {
        public Intent Intent { get; set; }

        public Content.PM.ScreenOrientation RequestedOrientation { get; set; }

        public int ThemeId { get; private set; }

        public void SetTheme(int resId) => ThemeId = resId;

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Content.PM.Permission[] grantResults) { }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnResume() { }
        protected virtual void OnPostResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnRestart() { }
        protected virtual void OnDestroy() { }

        // The system's entry points into the lifecycle, as Android's instrumentation calls them.
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        public void PerformNewIntent(Intent intent) => OnNewIntent(intent);
        public void PerformResume() { OnResume(); OnPostResume(); }
        public void PerformPause() => OnPause();
        public void PerformStop() => OnStop();
        public void PerformRestart() => OnRestart();
        public void PerformDestroy() => OnDestroy();
    }

    public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4 }

    public class NotificationChannel
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
    }

    public class Notification
    {
        public string ChannelId { get; init; }
        public string Title { get; init; }
        public string Text { get; init; }
        public int SmallIcon { get; init; }
        public int Color { get; init; }
        public bool AutoCancel { get; init; }
        public bool Ongoing { get; init; }
        public PendingIntent ContentIntent { get; init; }
    }

    /// <summary>The notification shade: what is posted stays until it is tapped or cancelled.</summary>
    public class NotificationManager
    {
        static readonly object gate = new();
        static readonly Dictionary<int, Notification> posted = new();
        static readonly Dictionary<string, NotificationChannel> channels = new();

        public static event Action<int, Notification> Posted;

        public static IReadOnlyDictionary<int, Notification> Active
        {
            get { lock (gate) return new Dictionary<int, Notification>(posted); }
        }

        public static IReadOnlyCollection<NotificationChannel> Channels
        {
            get { lock (gate) return channels.Values.ToList(); }
        }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (gate) channels[channel.Id] = channel;
        }

        public void Notify(int id, Notification notification)
        {
            lock (gate) posted[id] = notification;
            Posted?.Invoke(id, notification);
        }

        public static void Cancel(int id)
        {
            lock (gate) posted.Remove(id);
        }

        public static void Reset()
        {
            lock (gate) { posted.Clear(); channels.Clear(); }
        }
    }

    [Flags]
    public enum PendingIntentFlags { OneShot = 1 << 30, NoCreate = 1 << 29, CancelCurrent = 1 << 28, UpdateCurrent = 1 << 27, Immutable = 1 << 26 }

    /// <summary>An intent to start an activity later, when a notification is tapped.</summary>
    public class PendingIntent
    {
        PendingIntent(Intent intent) => Intent = intent;

        public Intent Intent { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new(intent);
    }
}
