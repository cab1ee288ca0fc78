// Stand-in for Shiny.Locations: the GPS manager starts and stops a listener and hands the
// device's readings to the registered delegate, which honours its minimum time and distance.
using Microsoft.Extensions.Logging;

namespace Shiny.Locations
{
    public record Position(double Latitude, double Longitude);

    public record GpsReading(
        Position Position,
        double PositionAccuracy,
        DateTimeOffset Timestamp,
        double Heading,
        double Altitude,
        double Speed);

    public record GpsRequest(bool Background)
    {
        public static GpsRequest Realtime(bool background) => new(background);
    }

    public class Distance
    {
        Distance(double meters) => TotalMeters = meters;

        public double TotalMeters { get; }

        public static Distance FromMeters(double meters) => new(meters);

        /// <summary>The great-circle distance between two positions.</summary>
        public static Distance Between(Position a, Position b)
        {
            const double earthRadiusMeters = 6371000;
            double Radians(double degrees) => degrees * Math.PI / 180;
            var dLat = Radians(b.Latitude - a.Latitude);
            var dLon = Radians(b.Longitude - a.Longitude);
            var h = Math.Pow(Math.Sin(dLat / 2), 2)
                + Math.Cos(Radians(a.Latitude)) * Math.Cos(Radians(b.Latitude)) * Math.Pow(Math.Sin(dLon / 2), 2);
            return new(2 * earthRadiusMeters * Math.Asin(Math.Min(1, Math.Sqrt(h))));
        }
    }

    public abstract class GpsDelegate
    {
        GpsReading lastDelivered;

        protected GpsDelegate(ILogger logger) => Logger = logger;

        protected ILogger Logger { get; }

        /// <summary>A reading nearer than this to the last one delivered is not delivered.</summary>
        public Distance MinimumDistance { get; set; }

        /// <summary>A reading sooner than this after the last one delivered is not delivered.</summary>
        public TimeSpan? MinimumTime { get; set; }

        internal void ListenerStarted() => lastDelivered = null;

        internal Task Deliver(GpsReading reading)
        {
            if (lastDelivered is { } last
                && ((MinimumTime is { } time && reading.Timestamp - last.Timestamp < time)
                    || (MinimumDistance is { } distance && Distance.Between(last.Position, reading.Position).TotalMeters < distance.TotalMeters)))
            {
                return Task.CompletedTask;
            }

            lastDelivered = reading;
            return OnGpsReading(reading);
        }

        protected abstract Task OnGpsReading(GpsReading reading);
    }

    public interface IGpsManager
    {
        GpsRequest CurrentListener { get; }
        Task<AccessState> RequestAccess(GpsRequest request);
        Task StartListener(GpsRequest request);
        Task StopListener();
    }

    public class GpsManager : IGpsManager
    {
        const int ForegroundNotificationId = 1001;
        readonly IServiceProvider services;

        public GpsManager(IServiceProvider services) => this.services = services;

        public GpsRequest CurrentListener { get; private set; }

        /// <summary>The device grants location access.</summary>
        public Task<AccessState> RequestAccess(GpsRequest request) => Task.FromResult(AccessState.Available);

        /// <summary>
        /// Here StartListener only records the request and, for a background request, posts the
        /// delegate's notification; it starts no location updates from the device, so readings
        /// arrive only through Report, whereas Shiny's manager starts the platform's location
        /// provider.
        /// </summary>
        public Task StartListener(GpsRequest request)
        {
            CurrentListener = request;
            foreach (var gpsDelegate in services.GetServices<GpsDelegate>())
            {
                gpsDelegate.ListenerStarted();
                if (request.Background && gpsDelegate is IAndroidForegroundServiceDelegate foreground)
                {
                    // A background listener runs in a foreground service, which shows a notification.
                    var context = Android.App.Application.Context;
                    var builder = new AndroidX.Core.App.NotificationCompat.Builder(context, "shiny_gps");
                    foreground.Configure(builder);
                    ((Android.App.NotificationManager)context.GetSystemService(Android.Content.Context.NotificationService))
                        .Notify(ForegroundNotificationId, builder.Build());
                }
            }

            return Task.CompletedTask;
        }

        public Task StopListener()
        {
            CurrentListener = null;
            Android.App.NotificationManager.Cancel(ForegroundNotificationId);
            return Task.CompletedTask;
        }

        /// <summary>A reading from the device's location provider; delivered only while listening.</summary>
        public async Task Report(GpsReading reading)
        {
            if (CurrentListener == null)
            {
                return;
            }

            foreach (var gpsDelegate in services.GetServices<GpsDelegate>())
            {
                await gpsDelegate.Deliver(reading);
            }
        }
    }
}
