// Stand-in for the Android-only surface of .NET MAUI (Microsoft.Maui on net10.0-android), which a
// plain net10.0 build lacks: MauiApplication, MauiAppCompatActivity, Platform.CurrentActivity and
// Platform.OnRequestPermissionsResult, and the Compatibility EntryRenderer.
using Android.Content;
using Android.Runtime;

namespace Microsoft.Maui
{
    /// <summary>The Android application: creates the MauiApp when the process starts.</summary>
    public abstract class MauiApplication : Android.App.Application
    {
        protected MauiApplication(IntPtr handle, JniHandleOwnership ownership) { }

        public static MauiApplication Current { get; private set; }

        public IServiceProvider Services { get; private set; }

        public Microsoft.Maui.IApplication Application { get; internal set; }

        protected abstract Microsoft.Maui.Hosting.MauiApp CreateMauiApp();

        /// <summary>Creates the MauiApp and, from its services, the app's Application.</summary>
        public virtual void OnCreate()
        {
            Current = this;
            Context = this;
            Services = CreateMauiApp().Services;
            Application = Services.GetRequiredService<Microsoft.Maui.IApplication>();
        }
    }

    /// <summary>The activity that hosts MAUI's window; the current activity while it lives.</summary>
    public class MauiAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        protected override void OnCreate(Android.OS.Bundle savedInstanceState) => AndroidPlatform.Running = this;

        protected override void OnDestroy()
        {
            if (AndroidPlatform.Running == this)
            {
                AndroidPlatform.Running = null;
            }
        }
    }
}

namespace Android.Content
{
    using Android.App;
    using Android.Content.PM;

    /// <summary>MAUI's Android members of Microsoft.Maui.ApplicationModel.Platform.</summary>
    public static class AndroidPlatform
    {
        internal static Activity Running { get; set; }

        extension(Microsoft.Maui.ApplicationModel.Platform)
        {
            public static Activity CurrentActivity => Running;

            public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        }
    }
}

namespace Microsoft.Maui.Controls.Compatibility.Platform.Android
{
    using Microsoft.Maui.Controls.Platform;

    /// <summary>The Xamarin.Forms-style renderer for an Entry, wrapping an Android EditText.</summary>
    public class EntryRenderer
    {
        public EntryRenderer(Context context) { }

        public global::Android.Widget.EditText Control { get; } = new();

        protected virtual void OnElementChanged(ElementChangedEventArgs<Entry> e) { }
    }
}
