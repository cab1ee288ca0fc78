// Stand-in for the AndroidX binding packages (AppCompat, Core): the notification builder,
// permission helpers and night-mode switch the app's Android code calls.
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Activity { }

    public static class AppCompatDelegate
    {
        public const int ModeNightNo = 1;
        public const int ModeNightYes = 2;

        public static int DefaultNightMode { get; set; } = -1;
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        /// <summary>Permissions the user has granted on this device.</summary>
        public static HashSet<string> Granted { get; } = new();

        /// <summary>
        /// This stub always returns false, while Android's answer depends on whether the user has
        /// denied the permission before.
        /// </summary>
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => false;

        /// <summary>
        /// This stub answers at once, with no dialog, by calling the activity's
        /// OnRequestPermissionsResult with verdicts from the Granted set; Android shows the request
        /// to the user and reports back later.
        /// </summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) =>
            activity?.OnRequestPermissionsResult(requestCode, permissions,
                permissions.Select(p => Granted.Contains(p) ? Permission.Granted : Permission.Denied).ToArray());
    }

    public class NotificationCompat
    {
        public class Builder
        {
            readonly string channelId;
            string title, text;
            int smallIcon, color;
            bool autoCancel;
            PendingIntent contentIntent;

            public Builder(Context context) { }

            public Builder(Context context, string channelId) => this.channelId = channelId;

            public Builder SetContentTitle(string value) { title = value; return this; }
            public Builder SetContentText(string value) { text = value; return this; }
            public Builder SetSmallIcon(int value) { smallIcon = value; return this; }
            public Builder SetColor(int value) { color = value; return this; }
            public Builder SetAutoCancel(bool value) { autoCancel = value; return this; }
            public Builder SetContentIntent(PendingIntent value) { contentIntent = value; return this; }

            public Notification Build() => new()
            {
                ChannelId = channelId,
                Title = title,
                Text = text,
                SmallIcon = smallIcon,
                Color = color,
                AutoCancel = autoCancel,
                ContentIntent = contentIntent
            };
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) =>
            AndroidX.Core.App.ActivityCompat.Granted.Contains(permission) ? Permission.Granted : Permission.Denied;
    }
}
