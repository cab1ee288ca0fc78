/*
 * Runs the app's Android launcher activity. OnCreate switches from the splash theme to the main
 * theme, locks phones to portrait, sends Serilog output to the Android log, hooks three global
 * exception sources and registers two notification channels. The lifecycle overrides track whether
 * the app is in the background and keep logging alive: OnStop closes and flushes the logger, and
 * OnRestart configures it again. An intent delivered through OnNewIntent is held until
 * OnPostResume, which routes to a notified trip, to the trip list (or a pre-assignment checklist
 * or signature page) when an auth setting exists, to driver selection when a company code is set,
 * or else to company selection, and then clears the intent. Each exception hook ends in
 * LogUnhandledException, which reports to App, writes the crash to a file and logs it.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using MauiIcons.Core;
using MauiIcons.FontAwesome.Solid;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Plugin.Maui.Audio;
using fenrator.Constants;
using fenrator.Models;
using fenrator.Services;
using fenrator.Services.Device;
using fenrator.Services.Navigation;
using fenrator.Services.Storage;
using SkiaSharp.Views.Maui.Controls.Hosting;
using Platform = Microsoft.Maui.ApplicationModel.Platform;
using System.Threading.Tasks;
using Serilog;

namespace fenrator
{
    [Activity(
        Label = "@string/app_name",
        Theme = "@style/MainTheme.Splash",
        MainLauncher = true,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation,
        ResizeableActivity = false,
        LaunchMode = LaunchMode.SingleTop
    )]
    public class MainActivity : MauiAppCompatActivity
    {
        /// <summary>
        /// Set to true in OnPause and false in OnResume; it is static so other code can read it
        /// without an activity instance.
        /// </summary>
        public static bool IsBackground { get; private set; }
        /// <summary>
        /// Masks ScreenLayout down to its size bits, so a large or xlarge screen counts as a tablet
        /// and a normal-size phone does not.
        /// </summary>
        public static bool IsPad(Context context) => (context.Resources.Configuration.ScreenLayout & ScreenLayout.SizeMask) >= ScreenLayout.SizeLarge;

        /// <summary>
        /// These IDs are registered as channels in OnCreate, so notifications posted to them need
        /// these exact strings.
        /// </summary>
        public const string BACKGROUND_CHANNEL = "com.sytevex.routingbox.mobile.background";
        public const string TRIPUPDATE_CHANNEL = "com.sytevex.routingbox.mobile.tripupdates";
        /// <summary>
        /// Holds the intent from OnNewIntent until OnPostResume consumes it; it is kept apart from
        /// the Activity.Intent property.
        /// </summary>
        private Intent? intent;


        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {

            // Hands results to MAUI so its pending permission requests complete, then lets the
            // base activity handle them.
            Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnCreate(Bundle? savedInstanceState)
        {
            // Must run before base.OnCreate so the views inflate with the main theme instead of
            // the splash theme from the attribute.
            SetTheme(Resource.Style.MainTheme);
            base.OnCreate(savedInstanceState);

            // Only non-tablets are forced to portrait; rotation does not recreate the activity
            // because ConfigurationChanges includes Orientation.
            if (!IsPad(this))
                RequestedOrientation = ScreenOrientation.Portrait;
            // OnStop closes this logger, so OnRestart repeats the same configuration.
            App.ConfigureLogging(x => x.WriteTo.AndroidLog());
            StatusBar.Activity = this;

            // These are static events that outlive the activity, so OnDestroy removes the same
            // handlers to avoid stacking duplicates when the activity is recreated.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;
            AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironmentOnUnhandledException;

            // Set up custom notification channels for background service and trip updates
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var backgroundNotificationChannel = new NotificationChannel(
    BACKGROUND_CHANNEL, "Background Notifications", NotificationImportance.Default);
                var backgroundNotificationManager = (NotificationManager)GetSystemService(NotificationService);
                // Without a manager no channel is created; this is the last step of OnCreate, so
                // nothing else is skipped.
                if (backgroundNotificationManager is null)
                    return;
                backgroundNotificationManager.CreateNotificationChannel(backgroundNotificationChannel);
                // Android keeps an existing channel with the same ID, so registering again on each
                // OnCreate is harmless.
                var tripUpdateNotificationChannel = new NotificationChannel(TRIPUPDATE_CHANNEL, "Trip Update Notifications", NotificationImportance.Default);
                backgroundNotificationManager.CreateNotificationChannel(tripUpdateNotificationChannel);
            }
        }

        protected override void OnDestroy()
        {
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomainOnUnhandledException;
            TaskScheduler.UnobservedTaskException -= TaskSchedulerOnUnobservedTaskException;
            AndroidEnvironment.UnhandledExceptionRaiser -= AndroidEnvironmentOnUnhandledException;
            try
            {
                base.OnDestroy();
            }
            catch (Java.Lang.IllegalStateException ex)
            {
                // A second destroy raises IllegalStateException, which is logged at debug level
                // and not treated as a crash.
                Log.Debug($"{nameof(MainActivity)}.{nameof(OnDestroy)}", ex, "The activity was destroyed twice");
            }
        }

        protected override void OnNewIntent(Intent? intent)
        {
            try
            {
                base.OnNewIntent(intent);
                // Stored only after the base call succeeds; if that call throws, nothing is kept
                // and the exception is logged.
                this.intent = intent;
            }
            catch (Exception ex)
            {
                LogUnhandledException(ex);
            }
        }

        protected override void OnPause()
        {
            IsBackground = true;
            base.OnPause();
        }

        protected override void OnPostResume()
        {
            try
            {
                base.OnPostResume();
                // Only intents from OnNewIntent are stored in this field, so a plain resume does
                // no routing.
                if (intent is null)
                    return;
                // A missing extra gives 0, which skips the trip branch and falls through to the
                // login checks.
                var tripID = intent.GetIntExtra("tripID", 0);
                var navigationService = new NavigationService();
                var storageService = new StorageService();
                var authSetting = storageService.GetSetting(CodeSettingKey.AuthCodeKey);

                // Opening trip from notification
                if (tripID > 0)
                {
                    // If two trips share the ID, SingleOrDefault throws, and the catch below logs
                    // it without navigating.
                    var tripItem = App.TripListViewModel.AllAvailableTrips.SingleOrDefault(x => x.ID == tripID);
                    var tripModel = tripItem?.Model;
                    // A trip ID that matches nothing navigates nowhere; it does not fall back to
                    // the login branches.
                    if (tripModel is not null)
                    {
                        var page = TripListAndDetailPage.GetInstance();
                        page.OnTripDetailSelected(tripModel, tripItem.ColocatedTrips);
                        navigationService.NavigateToContentPage(page);
                    }
                }
                // Auto-login
                else if (authSetting is not null)
                {
                    var odometerSettings = new ChecklistOdometerSettings(storageService);
                    var signatureSettings = new SignatureSettings(storageService);
                    // The pre-assignment checklist comes before the signature, and the trip list
                    // opens only when neither is pending.
                    if (odometerSettings.VehicleChecklistRequired(VehicleChecklistType.PreAssignment) && !storageService.GetBooleanSetting(EmptyTripListSettingKey.PreChecklistCompleteKey))
                    {
                        var checklistPage = new ChecklistPage(VehicleChecklistType.PreAssignment);
                        navigationService.NavigateToContentPage(checklistPage);
                    }
                    else if (signatureSettings.DriverSignatureRequired(SignatureType.PreAssignment) && !storageService.GetBooleanSetting(EmptyTripListSettingKey.PreChecklistSignedKey))
                    {
                        var signaturePage = new TripSignaturePage(SignatureType.PreAssignment, TripListAndDetailPage.GetInstance());
                        navigationService.NavigateToContentPage(signaturePage);
                    }
                    else
                    {
                        var page = TripListAndDetailPage.GetInstance();
                        navigationService.NavigateToContentPage(page);
                    }
                }
                else if (!string.IsNullOrEmpty(App.Current.Company?.Code))
                {
                    // The company's login mode decides which driver-selection page opens, either
                    // the alternate grid or the standard one.
                    navigationService.NavigateToContentPage(App.Current.Company?.LoginMode == CompanyLoginModeValue.UseAlternateGrid ? SelectDriverPageAlternate.GetInstance() : SelectDriverPage.GetInstance());
                }
                // onboarding
                else
                {
                    navigationService.NavigateToContentPage(new SelectCompanyPage());
                }
            }
            catch (Exception ex)
            {
                LogUnhandledException(ex);
            }
            finally
            {
                //reset to avoid doing it again
                intent = null;
                // Both the field and the activity's own Intent are cleared in finally, so a failed
                // or later resume does not replay the same routing.
                Intent = null;
            }
        }

        protected override void OnResume()
        {
            try
            {
                // Set before base.OnResume, so the flag is cleared even when the base call throws.
                IsBackground = false;
                base.OnResume();
            }
            catch (Exception ex)
            {
                LogUnhandledException(ex);
            }
        }

        protected override void OnStop()
        {
            base.OnStop();

            // This flushes buffered Serilog events on every stop, since the process may be killed
            // while in the background. It closes the logger, which OnRestart sets up again.
            Serilog.Log.CloseAndFlush();
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            // Reopens the logger that OnStop closed.
            App.ConfigureLogging(x => x.WriteTo.AndroidLog());
        }

        static void CurrentDomainOnUnhandledException(object sender, System.UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            // Wraps the raw exception object; if it is not an Exception, the inner exception is
            // null.
            MainActivity.LogUnhandledException(new Exception("CurrentDomainOnUnhandledException", unhandledExceptionEventArgs.ExceptionObject as Exception));
        }

        static void LogUnhandledException(Exception exception)
        {
            if (exception is null)
                return;
            try
            {
                App.OnUnhandledException(exception);
                var time = DateTime.UtcNow;
                var stackTrace = exception.ToString();
                // WriteAllText overwrites the file, so only the latest crash is kept there.
                var filePath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "fenrator.unhandledexception.log");
                var errorMessage = $"Time: {time}\r\nError: Unhandled Exception\r\n{stackTrace}";

                // Creating an existing directory does nothing, so this only guards a first run.
                System.IO.Directory.CreateDirectory(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments));
                System.IO.File.WriteAllText(filePath, errorMessage);
                Serilog.Log.Fatal(errorMessage);
                Serilog.Log.Error("Crash Report", errorMessage);
            }
            catch (Exception ex)
            {
                // Any failure while reporting goes to the console, so the handler itself never
                // throws.
                System.Console.WriteLine(ex.Message);
            }
        }

        static void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
        {
            // The wrapper message records which hook caught the exception; the task's exception is
            // the inner one.
            MainActivity.LogUnhandledException(new Exception("TaskSchedulerOnUnobservedTaskException", unobservedTaskExceptionEventArgs.Exception));
        }

        void AndroidEnvironmentOnUnhandledException(object sender, RaiseThrowableEventArgs e)
        {
            // Passes the exception on unwrapped and leaves Handled unset, so the runtime's default
            // handling still goes ahead.
            MainActivity.LogUnhandledException(e.Exception);
        }
    }
}
