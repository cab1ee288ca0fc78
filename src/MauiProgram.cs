/*
 * Composes the MAUI app. It registers toolkit, graphics and foldable support, Shiny with its
 * background state services and jobs, fonts, GPS and device storage. The caller's platform
 * callback then adds its registrations before the app is built. The built service provider is
 * handed to DependencyService, so lookups through it use the same container. The private
 * registration helpers return the builder so they fit in the fluent chain.
 */
using CommunityToolkit.Maui;
using Microsoft.Extensions.Logging;
using SkiaSharp.Views.Maui.Controls.Hosting;
using Microsoft.Extensions.DependencyInjection;
using fenrator.BackgroundJobs;
using fenrator.ShinyServices;
using Shiny;
using Microsoft.Maui.Controls;
using Microsoft.Maui.LifecycleEvents;
using Microsoft.Maui.Devices;
using Serilog;
using fenrator.Services;
using System.Runtime.ExceptionServices;
using Microsoft.Maui.Hosting;
using CommunityToolkit.Maui.Markup;
using Microsoft.Maui.Controls.Foldable;

namespace fenrator;

public static class MauiProgram
{
    /// <summary>
    /// This is fixed at false, so any code that checks it takes the non-debug path.
    /// </summary>
    public static bool IsDebug => false;

    /// <summary>
    /// Builds the app with its packages, fonts, background jobs and services, then the platform's
    /// own services, and makes the built services what DependencyService hands out.
    /// </summary>
    public static MauiApp CreateMauiApp(Action<MauiAppBuilder> platformServices)
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit()
            .UseMauiCommunityToolkitMarkup()
            .UseSkiaSharp()
            .UseFoldable()
            .UseShiny()
            .RegisterShinyServices()
            .RegisterShinyJobs()
            .ConfigureFonts(fonts =>
            {
                foreach (var font in new[] { "Montserrat-Regular", "Montserrat-Light", "Montserrat-Medium", "Montserrat-SemiBold", "Montserrat-Bold", "RobotoMono-Regular", "RobotoMono-Medium", "FontAwesome-Regular" })
                {
                    // Each font file is registered under its name without the extension. For
                    // example, Montserrat-Bold.ttf is referenced as Montserrat-Bold.
                    fonts.AddFont(font + ".ttf", font);
                }
            });
        builder.Services.AddGps<BackgroundLocationDelegate>();
        builder.Services.AddSingleton<IDeviceStorageService, DeviceStorageService>();
        // Platform registrations run after the shared ones and must come before Build.
        platformServices(builder);

        var app = builder.Build();
        // This must follow Build, because app.Services exists only once the app is built.
        DependencyService.ServiceProvider = app.Services;
        return app;
    }

    private static MauiAppBuilder RegisterShinyServices(this MauiAppBuilder builder)
    {
        var services = builder.Services;
        // All of these services are singletons, so background work and UI code share one instance
        // of each state service.
        services.AddSingleton<BackgroundJobManagerService>();
        services.AddSingleton<BackgroundUpdateTripListStateService>();
        services.AddSingleton<BackgroundOfflineDataSyncStateService>();
        services.AddSingleton<BackgroundLocationStateService>();
        services.AddSingleton<BackgroundLocationDelegate>();

        return builder;
    }

    private static MauiAppBuilder RegisterShinyJobs(this MauiAppBuilder builder)
    {
        var services = builder.Services;
        // Registers three background jobs whose definitions are kept as static fields on the job
        // manager service.
        services.AddJob(BackgroundJobManagerService.dataSyncJobInfo);
        services.AddJob(BackgroundJobManagerService.locationPingJobInfo);
        services.AddJob(BackgroundJobManagerService.updateTripListJobInfo);
        return builder;
    }
}
