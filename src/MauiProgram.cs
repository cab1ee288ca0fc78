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

namespace fenrator;

public static class MauiProgram
{
    public static bool IsDebug => false;

    /// <summary>
    /// Background state services are singletons so the jobs and the UI share the same instances.
    /// </summary>
    private static MauiAppBuilder RegisterShinyServices(this MauiAppBuilder builder)
    {
        var services = builder.Services;
        services.AddSingleton<BackgroundJobManagerService>();
        services.AddSingleton<BackgroundUpdateTripListStateService>();
        services.AddSingleton<BackgroundOfflineDataSyncStateService>();
        services.AddSingleton<BackgroundLocationStateService>();
        services.AddSingleton<BackgroundLocationDelegate>();

        return builder;
    }

    /// <summary>
    /// Job definitions come from static fields on BackgroundJobManagerService, so changing a job's
    /// settings is done there.
    /// </summary>
    private static MauiAppBuilder RegisterShinyJobs(this MauiAppBuilder builder)
    {
        var services = builder.Services;
        services.AddJob(BackgroundJobManagerService.dataSyncJobInfo);
        services.AddJob(BackgroundJobManagerService.locationPingJobInfo);
        services.AddJob(BackgroundJobManagerService.updateTripListJobInfo);
        return builder;
    }
}
