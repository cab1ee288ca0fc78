using Android.App;
using Android.Content;
using Android.Provider;
using fenrator.PlatformSpecificInterfaces;
using Android.Telephony;
using Android.Content.PM;

namespace fenrator.Services;

/// <summary>
/// Dependency Injection Call for all android hardware functionality
/// </summary>
public class DependencyImplementation : ITelephony
{
    /// <summary>
    /// Get Telephony UUID
    /// </summary>
    public string GetUUID()
    {
        // Returns an empty string when no activity is available yet, for example during startup.
        if (Platform.CurrentActivity is null) return string.Empty;
        return Settings.Secure.GetString(Platform.CurrentActivity.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
    }

    /// <summary>
    /// Gets the Phone Number From the Telephony
    /// </summary>
    public string GetPhoneNumber()
    {
        try
        {
            TelephonyManager telephonyManager = (TelephonyManager)Android.App.Application.Context.GetSystemService(Context.TelephonyService);
#pragma warning disable CA1416 // Validate platform compatibility
            if (OperatingSystem.IsAndroidVersionAtLeast(33))
            {
                // GetLine1Number is deprecated as of Android API level 33 https://developer.android.com/reference/android/telephony/TelephonyManager#getLine1Number()
                return string.Empty;
            }
#pragma warning restore CA1416 // Validate platform compatibility
            // Normalises null or empty to an empty string; this read needs phone permissions and
            // throws without them, which the catch turns into an empty string.
            return string.IsNullOrEmpty(telephonyManager.Line1Number) ? string.Empty : telephonyManager.Line1Number;
        }
        catch
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Opens the device info settings screen; NewTask is required because this starts from the
    /// application context rather than an activity.
    /// </summary>
    public void GetSettingsPhoneNumber()
    {
        Intent intent = new Intent(Android.Provider.Settings.ActionDeviceInfoSettings);
        intent.AddFlags(ActivityFlags.NewTask);
        Android.App.Application.Context.StartActivity(intent);
    }

    /// <summary>
    /// Get the Version Number
    /// </summary>
    public string GetVersionNumber()
    {
        // Returns null if the context or package info cannot be read.
        var context = Android.App.Application.Context?.ApplicationContext;
        return context?.PackageManager?.GetPackageInfo(context.PackageName, 0)?.VersionName;
    }
}
