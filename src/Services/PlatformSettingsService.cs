/*
 * Reports and requests Android location permission and opens the system location settings, always
 * working against the current activity.
 */
using Android.Content;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using MauiIcons.Core;
using Microsoft.Maui.ApplicationModel;
using fenrator.PlatformSpecificInterfaces;

namespace fenrator.Services
{
    public class PlatformSettingsService : IPlatformSettingsHelper
    {
        public PlatformSettingsService() { }

        /// <summary>
        /// Returns true when coarse or fine location is granted. Returns false when permission is
        /// denied but Android still wants a rationale shown. Returns null when no rationale is due,
        /// which covers both never having asked and a denial the user chose not to see again.
        /// </summary>
        public bool? HasLocationAuthorization()
        {
            var noPermissionRationaleToShow = !ActivityCompat.ShouldShowRequestPermissionRationale(Platform.CurrentActivity, Android.Manifest.Permission.AccessCoarseLocation);
            if (ContextCompat.CheckSelfPermission(Platform.CurrentActivity, Android.Manifest.Permission.AccessCoarseLocation) == Android.Content.PM.Permission.Granted ||
                ContextCompat.CheckSelfPermission(Platform.CurrentActivity, Android.Manifest.Permission.AccessFineLocation) == Android.Content.PM.Permission.Granted)
            {
                return true;
            }
            else if (!noPermissionRationaleToShow)
            {
                return false;
            }
            else
            {
                return null;
            }
        }

        public void NavigateToLocationSettings()
        {
            Intent intent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
            Platform.CurrentActivity.StartActivity(intent);
        }

        public bool? RequestLocationAuthorization()
        {
            // RequestPermissions only starts the system dialog and returns at once, so the check
            // below reports the state from before the user answers.
            ActivityCompat.RequestPermissions(Platform.CurrentActivity, [Android.Manifest.Permission.AccessCoarseLocation, Android.Manifest.Permission.AccessFineLocation], 0);
            return HasLocationAuthorization();
        }
    }
}
