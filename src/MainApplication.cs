/*
 * Android entry point for the MAUI app: the constructor pins the app to light mode, and app
 * creation hands MauiProgram a callback that registers the Android implementations of the platform
 * interfaces as singletons.
 */
using System;
using fenrator.PlatformSpecificInterfaces;
using Android.App;
using Android.Content;
using Android.Runtime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Hosting;

namespace fenrator
{
    [Application]
    public class MainApplication : MauiApplication
    {
        public MainApplication(IntPtr handle, JniHandleOwnership ownership)
            : base(handle, ownership)
        {
            // Night mode is always off, whatever the device theme is.
            AndroidX.AppCompat.App.AppCompatDelegate.DefaultNightMode = AndroidX.AppCompat.App.AppCompatDelegate.ModeNightNo;
        }

        protected override MauiApp CreateMauiApp()
        {
            return MauiProgram.CreateMauiApp(x => {
                // Each is one shared instance for the app; StatusBar also needs its static
                // Activity assigned before use.
                x.Services.AddSingleton<IStatusBar, StatusBar>();
                x.Services.AddSingleton<IFileHelper, FileHelper>();
                x.Services.AddSingleton<ITelephony, Services.DependencyImplementation>();
                x.Services.AddSingleton<IPlatformSettingsHelper, Services.PlatformSettingsService>();
                x.Services.AddSingleton<IMediaService, Services.MediaService>();
            });
        }
    }
}
