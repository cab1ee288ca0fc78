/*
 * Sets up the application object: it hooks process-wide handlers for unhandled exceptions, forces
 * the light theme, loads settings and builds the main page. It also holds static state that the
 * rest of the app reads, such as the view models, the lazily opened SQLite database and flags for
 * the update, logging and foreground state. ConfigureLogging sends Serilog output to Application
 * Insights through a disk-buffered channel, and OnSleep flushes that client. GetLastPosition uses
 * the background state service's last location first, then the coordinates saved in settings, and
 * only then a default position, which it logs as an error.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using CSharpFunctionalExtensions;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.ApplicationInsights.WindowsServer.TelemetryChannel;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Storage;
using fenrator.Constants;
using fenrator.Data;
using fenrator.Extensions;
using fenrator.Models;
using fenrator.PlatformSpecificInterfaces;
using fenrator.Services;
using fenrator.Services.Storage;
using fenrator.ShinyServices;
using fenrator.Utilities;
using fenrator.ViewModels;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Location = Microsoft.Maui.Devices.Sensors.Location;

namespace fenrator;

public partial class App
{
    const string appInsightsInstrumentationKey = "<app-insights-instrumentation-key>";
    static RBDatabase database;
    readonly StorageService storageService;
    static TelemetryClient telemetryClient;
    
    public static Assembly Assembly { get; } = typeof(App).Assembly;
    public static string AssemblyName { get; } = Assembly.GetName().Name;
    public static App Instance { get; set; }
    public static IMobileDataService MobileDataService { get; } = new MobileDataService();
    /// <summary>
    /// A set, so adding a trip id that is already present has no effect.
    /// </summary>
    public static HashSet<int> RecentlyCompletedTripIds { get; } = new();
    public static TripListAndDetailViewModel TripListAndDetailViewModel { get; } = new();
    public static TripListViewModel TripListViewModel { get; } = new();

    public bool IsLocationWarningBannerVisible
    {
        get => isLocationWarningBannerVisible.Get();
        // PropertyChanged is raised only when TrySet reports that it applied the value, so
        // bindings are not notified on writes it rejects.
        set
        {
            if (isLocationWarningBannerVisible.TrySet(value))
            {
               OnPropertyChanged(); 
            }
        }
    }
    
    public AtomicInteger InvalidLocationCount { get; } = new(0);
    
    readonly AtomicBoolean isLocationWarningBannerVisible = new(false); 
    
    public App()
    {
        // Both handlers are attached before InitializeComponent, so failures while the page and
        // resources are built are still logged.
        AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
        TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;
        Current.UserAppTheme = AppTheme.Light;
        // Resets the theme to Light whenever the system theme changes, so the app never follows
        // the system into dark mode.
        RequestedThemeChanged += (_, _) => { Current.UserAppTheme = AppTheme.Light; };
        
        InitializeComponent();

        ResourceManager.Initialize();
        IsUpdating = false;
        LogPosition = false;
        IsDisabled = false;        
        storageService = new StorageService();
        storageService.InitSettings();
        // Instance is assigned before MainPage is built, so code that reads App.Instance while the
        // page is being constructed finds this object.
        Instance = this;
        MainPage = new MainPage();
    }

    public Company Company
    {
        get => storageService.GetCompany();
        set
        {
            storageService.SetCompany(value);
            // Subscribers to "CompanyChanged" get the new value only after it has been stored, so
            // a read of Company from a handler returns the updated company.
            MessagingCenter.Send(this, "CompanyChanged", value);
        }
    }

    public static string CompanyName { get; set;}

    public static new App Current => Microsoft.Maui.Controls.Application.Current as App;

    public static RBDatabase Database
    {
        get
        {
            try
            {
                // The database is opened on the first successful read and reused after that. If no
                // IFileHelper is registered, the getter returns null and tries again on the next
                // read.
                if (database != null) return database;
                IFileHelper fileHelper = DependencyService.Get<IFileHelper>();
                if (fileHelper == null)
                {
                    return null;
                }

                database = new RBDatabase(fileHelper.GetLocalFilePath("RBDSQLite.db3"));
                return database;
            }
            catch (Exception ex) when (ex.LogAndCatch())
            {
                // Logs the exception and returns whatever the field holds, which is null if
                // construction failed.
                return database;
            }
        }
    }

    public static bool IsAuthenticated
    {
        get
        {
            // A new StorageService is created on each read; the user counts as authenticated when
            // the stored auth code is neither null nor empty.
            return !string.IsNullOrEmpty(new StorageService().GetStringSetting(CodeSettingKey.AuthCodeKey));
        }
    }

    public static bool IsDisabled { get; set; }

    public static bool IsForeground { get; private set; }

    public static bool IsLandscape => DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape;

    public static bool IsUpdating { get; set; }

    public static bool LogPosition { get; set; }

    public static bool MobileDriverReceivedNotification { get; set; }
    
    public static LocationInfo? NextPendingLocationInfo { get; set; }

    public static bool RequireLocation { get; set; }

    public static void ConfigureLogging(Func<LoggerConfiguration, LoggerConfiguration> applyPlatformSpecificConfiguration)
    {
        string channelPath = Path.Combine(FileSystem.AppDataDirectory, "app-insights");
        // CreateDirectory does nothing if the folder already exists, so calling this again does
        // not fail here.
        Directory.CreateDirectory(channelPath);
        ServerTelemetryChannel channel = new()
        {
            StorageFolder = channelPath
        };
        TelemetryConfiguration configuration = TelemetryConfiguration.CreateDefault();
        configuration.ConnectionString = $"InstrumentationKey={appInsightsInstrumentationKey}";
        configuration.TelemetryChannel = channel;
        // The channel is initialized with the same configuration the client uses, so its buffered
        // telemetry is stored in the app-data folder set above.
        channel.Initialize(configuration);
        telemetryClient = new TelemetryClient(configuration);
        LoggerConfiguration loggerConfiguration = new LoggerConfiguration()
            .Enrich.WithProperty("AppName", AppInfo.Name)
            .Enrich.WithProperty("AppVersion", AppInfo.VersionString)
            .Enrich.FromLogContext()
            .WriteTo.ApplicationInsights(telemetryClient, TelemetryConverter.Traces);
        // The platform callback receives the shared configuration and can add sinks or settings.
        // Whatever it returns is the configuration that becomes the global logger.
        loggerConfiguration = applyPlatformSpecificConfiguration.Invoke(loggerConfiguration);
        Log.Logger = loggerConfiguration.CreateLogger();
    }

    internal static Location GetLastPosition(BackgroundLocationStateService stateService, IStorageService storageService)
    {
        Location currentPosition = null;
        try
        {
            // The state service is checked first. Exceptions from either source are logged and
            // swallowed, so the method still reaches the default-position branch.
            currentPosition = GetLastPositionFromStateService(stateService) ??
                              GetLastPositionFromStorage(new StorageService());
        }
        catch (Exception ex) when (ex.LogAndCatch())
        {
        }

        if (currentPosition is null)
        {
            currentPosition = BackgroundLocationStateService.DefaultPosition;
            List<object> arguments = [];
            // The arguments list is filled while the message template is built, so the template
            // placeholders and the values passed to Error stay in step.
            string message = LogDetailHelper.AppendDeviceDetailToMessage(arguments, "LocationPingIssue DefaultLocationUsed");
            message = LogDetailHelper.AppendGeolocatorDetailsToMessage(arguments, message, null, currentPosition);
            Log.Logger.Error(message, arguments.ToArray());
        }
            
        return currentPosition;
    }

    static Location GetLastPositionFromStorage(IStorageService storageService)
    {
        Location currentPosition = new()
        {
            Course = storageService.GetDoubleSetting(DriverLocationKey.Heading),
            Latitude = storageService.GetDoubleSetting(DriverLocationKey.Latitude),
            Longitude = storageService.GetDoubleSetting(DriverLocationKey.Longitude),
            Speed = storageService.GetDoubleSetting(DriverLocationKey.Speed)
        };

        // Coordinates read back from settings that fail IsValid are treated as having no stored
        // position.
        if (!currentPosition.IsValid())
        {
            return null;
        }

        return currentPosition;
    }

    static Location GetLastPositionFromStateService(BackgroundLocationStateService stateService)
    {
        Location currentPosition = stateService.LastLocation;
        var isValid = currentPosition?.IsValid();
        // isValid is null when there is no last location, and false when the location is invalid.
        // Either case returns null, so the caller falls back to storage.
        return isValid == null || !isValid.Value ? null
            : currentPosition;
    }

    public static void OnUnhandledException(Exception ex)
    {
        // A null exception is ignored instead of being passed to LogAndCatch.
        if (ex == null)
        {
            return;
        }
        
        ex.LogAndCatch();
    }

    protected override void OnResume()
    {
        IsForeground = true;
    }

    protected override void OnSleep()
    {
        IsForeground = false;
        try
        {
            // Flushing when the app sleeps pushes pending telemetry toward the disk-backed
            // channel. The null check covers the case where ConfigureLogging never ran.
            telemetryClient?.Flush();
        }
        catch (Exception ex) when (ex.LogAndCatch())
        {
        }
    }

    protected override void OnStart()
    {
        IsForeground = true;
    }

    void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        // ExceptionObject is not always an Exception, and values of other types are ignored.
        Exception ex = e.ExceptionObject as Exception;
        if (ex == null)
        {
            return;
        }
        
        OnUnhandledException(ex);
    }

    void OnTapGestureRecognizerTapped(object sender, TappedEventArgs args)
    {
        DebugInfoAlert info = new DebugInfoAlert
        {
            debugInfoItems = LogDetailHelper.GetTimerDebugInfo()
        };

        DebugInfoAlertPopup popup = new DebugInfoAlertPopup(info, true);
        // The popup task is not awaited, so the tap handler returns at once.
        popup.ShowPopupAsync();
    }
    
    void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
    {
        // Unobserved task exceptions are logged through the same path as domain-level ones.
        OnUnhandledException(e.Exception);
    }
}
