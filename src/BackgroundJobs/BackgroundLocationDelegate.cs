/*
 * Receives background GPS readings, keeps the latest valid position in memory and storage, and
 * shows an arrival popup when the device is both close to and slow near the next pending stop.
 * Each reading stamps lastGpsReading, and a one-minute dispatcher timer checks that stamp to
 * restart the listener after five silent minutes. Invalid readings also restart the listener
 * through the job manager, and an invalid streak of five or more raises the location warning
 * banner and logs device details. The three lastPending fields limit the popup to one showing per
 * pending stop until App reports a different trip or pickup flag.
 */
using Android.Graphics;
using AndroidX.Core.App;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Devices.Sensors;
using Polly;
using fenrator.Models;
using fenrator.ShinyServices;
using fenrator.Utilities;
using Shiny;
using Shiny.Locations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using fenrator.Services.Storage;
using fenrator.Services;
using fenrator.Services.API;
using NotificationCompat = AndroidX.Core.App.NotificationCompat;
using Formatting = Newtonsoft.Json.Formatting;

namespace fenrator.BackgroundJobs
{
    public class BackgroundLocationDelegate : GpsDelegate, IAndroidForegroundServiceDelegate
    {
        /// <summary>
        /// Passed to the base GpsDelegate as MinimumTime, together with a one-meter
        /// MinimumDistance.
        /// </summary>
        private static readonly TimeSpan StorageLocationInterval = TimeSpan.FromSeconds(5);

        private readonly BackgroundLocationStateService stateService;
        private readonly BackgroundJobManagerService backgroundJobManagerService;
        private readonly Microsoft.Maui.Dispatching.IDispatcherTimer checkGpsTimer;
        private readonly StorageService storageService;

        /// <summary>
        /// These fields record which pending stop the arrival check last ran for. When
        /// App.NextPendingLocationInfo names a different trip id or pickup flag,
        /// wasNearLastPendingLocation is cleared so the popup can show again.
        /// </summary>
        private int lastPendingLocationTripId;
        private bool lastPendingLocationIsPickup;
        private bool wasNearLastPendingLocation;
        /// <summary>
        /// Starts at MinValue, so if no reading has arrived, the first timer tick one minute after
        /// construction already sees more than five minutes and restarts the listener.
        /// </summary>
        private DateTimeOffset lastGpsReading = DateTimeOffset.MinValue;

        public BackgroundLocationDelegate(ILogger<BackgroundLocationDelegate> logger) : base(logger)
        {
            stateService = DependencyService.Get<BackgroundLocationStateService>();
            backgroundJobManagerService = DependencyService.Get<BackgroundJobManagerService>();

            this.storageService = new StorageService();
            this.MinimumDistance = Distance.FromMeters(1);
            this.MinimumTime = StorageLocationInterval;

            // Application.Current can be null; then no timer exists and the stall check never
            // runs.
            checkGpsTimer = Microsoft.Maui.Controls.Application.Current?.Dispatcher.CreateTimer();

            if (checkGpsTimer != null)
            {
                checkGpsTimer.Interval = TimeSpan.FromMinutes(1);
                checkGpsTimer.IsRepeating = true;
                checkGpsTimer.Tick += async (_, _) => await CheckGpsAsync();
                checkGpsTimer.Start();
            }

        }

        private async Task CheckGpsAsync()
        {
            // Example: with the last reading 5 minutes 30 seconds ago the listener restarts, while
            // at 4 minutes 59 seconds nothing happens. While readings stay absent, each further
            // tick restarts it again.
            if (DateTimeOffset.Now - lastGpsReading > TimeSpan.FromMinutes(5))
            {
                await RestartGpsListener();
            }
        }

        protected override async Task OnGpsReading(GpsReading reading)
        {
            // The stamp is set before the login and LogPosition checks, so the stall timer treats
            // the listener as alive even while readings are being ignored.
            lastGpsReading = DateTimeOffset.Now;

            if (!App.IsAuthenticated || !App.LogPosition)
            {
                return;
            }

            try
            {
                var newPosition = GpsReadingToLocation(reading);

                if (!newPosition.IsValid())
                {
                    // The counter lives on App and is reset only by a valid reading. Once it
                    // reports five or more, each further invalid reading shows the banner and
                    // writes the error log again.
                    if (App.Instance.InvalidLocationCount.Increment() >= 5)
                    {
                        App.Instance.IsLocationWarningBannerVisible = true;

                        var properties = new List<object>();

                        var message = "ShowingLocationWarning-UpdatePositionAsyc";

                        message = await LogDetailHelper.AppendDeviceDetailToMessageAsync(properties, message);
                        message = LogDetailHelper.AppendLocationDetailToMessage(newPosition, properties, message);
                        message = LogDetailHelper.AppendGeolocatorDetailsToMessage(properties, message);
                        Serilog.Log.Logger.Error(message, properties.ToArray());
                    }

                    // Every invalid reading restarts the listener, whether or not the banner
                    // threshold was reached.
                    await RestartGpsListener();

                    return;
                }

                // A valid reading ends the invalid streak and hides the banner. The position is
                // then cached in the state service and persisted through storage.
                App.Instance.InvalidLocationCount.Set(0);
                App.Instance.IsLocationWarningBannerVisible = false;
                stateService.LastLocation = newPosition;
                storageService.SetPosition(newPosition);

                var nextPendingLocation = App.NextPendingLocationInfo;
                if (!nextPendingLocation.HasValue)
                {
                    return;
                }

                // A different trip id or pickup flag means a new target stop, so the near flag
                // resets. For the same stop, once it was found near, later readings return here
                // and the popup is not repeated.
                if (nextPendingLocation.Value.TripId != lastPendingLocationTripId
                || nextPendingLocation.Value.IsPickup != lastPendingLocationIsPickup)
                {
                    lastPendingLocationTripId = nextPendingLocation.Value.TripId;
                    lastPendingLocationIsPickup = nextPendingLocation.Value.IsPickup;
                    wasNearLastPendingLocation = false;
                }
                else
                {
                    if (wasNearLastPendingLocation)
                    {
                        return;
                    }
                }

                // The stored company settings switch the arrival check on or off and also supply
                // both thresholds.
                var company = storageService.GetCompany();
                if (!company.ArrivedAtLocationEnabled)
                {
                    return;
                }

                // The reported accuracy is subtracted from the straight-line distance, the result
                // is clamped at zero and then truncated to int. Example: a distance of 250.7 with
                // accuracy converting to 50 gives 200, and an accuracy larger than the distance
                // gives 0. A missing accuracy counts as 0.
                var minDistanceFeet = 0d;
                var distanceFeet = (int)Math.Max(
                    minDistanceFeet,
                    Util.GetLinearDistanceFeet(
                        new GeographicCoordinate
                        {
                            Latitude = newPosition.Latitude,
                            Longitude = newPosition.Longitude
                        },
                        nextPendingLocation.Value.GeographicCoordinate)
                    - Util.GetFeetFromMeters(newPosition.Accuracy ?? 0));

                var mph = Util.GetMilesPerHourFromMetersPerSecond(newPosition.Speed ?? 0);
                var distanceThreshold = company.ArrivedAtLocationDistanceThreshold;
                var speedThreshold = company.ArrivedAtLocationSpeedThreshold;
                // Both limits are inclusive, so a distance or speed exactly at its threshold still
                // triggers the popup. A missing speed counts as 0 mph.
                if (distanceFeet <= distanceThreshold && mph <= speedThreshold)
                {
                    // The flag is set before the popup is awaited, so readings that arrive while
                    // it is open return early instead of opening another popup.
                    wasNearLastPendingLocation = true;
                    await new ArrivedAtLocationPopup(company, nextPendingLocation.Value).ShowPopupAsync();
                }
            }
            catch (Exception ex) when (ex.LogAndCatch())
            {
            }
        }

        /// <summary>
        /// Converts the <see cref="GpsReading"/> to a standard MAUI <see cref="Microsoft.Maui.Devices.Sensors.Location"/>.
        /// </summary>
        public static Microsoft.Maui.Devices.Sensors.Location GpsReadingToLocation(GpsReading gpsReading)
        {
            // A null reading maps to the state service's DefaultPosition, which OnGpsReading then
            // tests with IsValid.
            if (gpsReading == null)
            {
                return BackgroundLocationStateService.DefaultPosition;  
            }

            return new Microsoft.Maui.Devices.Sensors.Location
            {
                Latitude = gpsReading.Position.Latitude,
                Longitude = gpsReading.Position.Longitude,
                Timestamp = gpsReading.Timestamp,
                Altitude = gpsReading.Altitude,
                Accuracy = gpsReading.PositionAccuracy,
                Speed = System.Math.Round(gpsReading.Speed, 2),
                Course = gpsReading.Heading,
                ReducedAccuracy = false,
            };
        }

        private async Task RestartGpsListener()
        {
            // The listener is stopped before being started again, and both calls go through the
            // shared job manager.
            await backgroundJobManagerService.StopGPSListener();
            await backgroundJobManagerService.StartGPSListener();
        }

        /// <summary>
        /// Sets the title, text and small icon of the notification shown for the foreground
        /// location service.
        /// </summary>
        public void Configure(NotificationCompat.Builder builder)
        {
            builder
                .SetContentTitle("VelreVo")
                .SetContentText("Keeping your trip details and location up to date. Logout to stop.")
                .SetSmallIcon(Resource.Drawable.RouteLink_Logo);
        }
    }
}
