/*
 * Android status bar helper that reads the system status bar height and posts trip-change
 * notifications. Both methods go through the static Activity property, so it must be assigned
 * before either is called. The message text depends on whether the alert marks an added, removed
 * or changed trip, and a tap brings MainActivity forward. Any exception while building or posting
 * goes to LogAndCatch and is swallowed when that returns true.
 */
using System;
using System.Text;

using Android.App;
using Android.Content;
using Android.OS;

using AndroidX.Core.App;
using AndroidX.Core.Content;

using fenrator.Models;
using fenrator.PlatformSpecificInterfaces;
using static fenrator.ViewModels.Colors;


namespace fenrator
{
    class StatusBar : IStatusBar
    {
        public static Activity Activity {get;set;}

        public int GetHeight()
        {
            // Stays -1 when the platform has no status_bar_height dimension, so callers must
            // handle a negative height.
            var result = -1;

            var resourceId = Activity.Resources.GetIdentifier("status_bar_height", "dimen",
            "android");
            if (resourceId > 0)
            {
                result = Activity.Resources.GetDimensionPixelSize(resourceId);
            }
            return result;
        }

        public void AddTripUpdateNotification(VarianceAlert variance)
        {
            try
            {
                var messageBody = new StringBuilder();
                if (variance.AddedTrip)
                {
                    messageBody.Append($"Trip with {variance.FormattedPickUpTime} pickup added!");
                }
                else if(variance.RemovedTrip){
                    messageBody.Append($"Your {variance.FormattedPickUpTime} pickup has been removed!");
                }
                else
                {
                    messageBody.Append($"Your {variance.FormattedPickUpTime} pickup has changed!");
                }

                var intent = new Intent(Android.App.Application.Context, typeof(MainActivity));
                // ClearTop with SingleTop reuses a MainActivity already on the stack instead of
                // starting a new one on top.
                intent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
                // A removed trip has nothing to open, so it gets no tripID extra.
                if (!variance.RemovedTrip)
                {
                    intent.PutExtra("tripID", variance.ID);
                }
                // The trip id is the request code, so each trip's notification keeps its own
                // pending intent and a tap opens that trip.
                var pendingIntent = PendingIntent.GetActivity(Android.App.Application.Context, variance.ID, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

                NotificationCompat.Builder builder;
                // From NMr1 on, the builder is bound to the trip-update channel; older versions
                // use the plain builder and get an explicit title below.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.NMr1)
                {
                    builder = new NotificationCompat.Builder(Activity, MainActivity.TRIPUPDATE_CHANNEL);
                }
                else
                {
                    builder = new NotificationCompat.Builder(Activity);
                }
                // Drops the '#' and parses the rest as hex, e.g. "#1A2B3C" gives 1715004.
                var intColor = int.Parse(Color3.ToHex().Replace("#",string.Empty), System.Globalization.NumberStyles.HexNumber);
                builder.SetSmallIcon(Resource.Drawable.stat_sys_trip);
                builder.SetColor(intColor);
                builder.SetContentIntent(pendingIntent);
                builder.SetAutoCancel(true);
                builder.SetContentText(messageBody.ToString());
                var title = Android.App.Application.Context.Resources.GetString(Resource.String.app_full_name);
                if (Build.VERSION.SdkInt < BuildVersionCodes.NMr1)
                {
                    builder.SetContentTitle(title);
                }
                var notification = builder.Build();
                var manager = (NotificationManager)Activity.GetSystemService(Context.NotificationService);
                // The id comes from the clock, not the trip id, so a later alert is not posted
                // under the same id as an earlier one.
                long time = (DateTime.Now.Ticks / 1000L);
                int uniqueId = (int)time % int.MaxValue;
                manager.Notify(uniqueId, notification);
            }
            catch (System.Exception ex) when (ex.LogAndCatch())
            {

            }
        }
    }
}
