/*
 * Reads and requests device permissions through MAUI's Permissions API. Location counts as granted
 * only when both the when-in-use and the always permission are granted. Phone uses the same shared
 * flow: check the status, stop if it is granted or if iOS reports Denied, show the rationale alert
 * when the platform asks for one, then request. Exceptions the filter catches while reading status
 * become Unknown.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;

namespace fenrator.Services;

public class PermissionHelper
{
    /// <summary>
    /// Shown for both location requests; the text asks for 'Allow all the time' because the always
    /// permission must be Granted as well.
    /// </summary>
    private const string LocationRationale =
        "The Driver App collects location data to enable real-time location reporting to your dispatcher and to validate your location when picking up and dropping off passengers even when the app is closed or not in use. Please select 'Allow all the time' from the location permission options.";

    private const string PhoneRationale =
        "The Driver App uses the phone to allow you to call phone numbers associated with trips.";

    public (PermissionStatus whenInUse, PermissionStatus always) GetLocationPermissionStatus()
    {
        try
        {
            // Each check runs on a thread-pool thread, and the caller blocks until it completes; a
            // failure in either check yields Unknown for both.
            var whenInUseStatus = Task.Run(() => Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>()).GetAwaiter().GetResult();
            var locationAlwaysStatus = Task.Run(() => Permissions.CheckStatusAsync<Permissions.LocationAlways>()).GetAwaiter().GetResult();
            return (whenInUseStatus, locationAlwaysStatus);
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {
            return (PermissionStatus.Unknown, PermissionStatus.Unknown);
        }
    }

    public async Task<(PermissionStatus whenInUse, PermissionStatus always)> GetLocationPermissionStatusAsync()
    {
        try
        {
            var whenInUseStatus = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            var locationAlwaysStatus = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();
            return (whenInUseStatus, locationAlwaysStatus);
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {
            return (PermissionStatus.Unknown, PermissionStatus.Unknown);
        }
    }

    public async Task<bool> LocationPermissionGrantedAsync()
    {
        // When-in-use is requested before always, and both requests run even if the first is
        // refused.
        var whenInUseResult = await CheckAndRequestLocationWhenInUsePermissionAsync();
        var locationAlwaysResult = await CheckAndRequestLocationAlwaysPermissionAsync();
        return whenInUseResult == PermissionStatus.Granted && locationAlwaysResult == PermissionStatus.Granted;
    }

    public async Task<bool> PhonePermissionGrantedAsync()
    {
        var phoneResult = await CheckAndRequestPermissionAsync<Permissions.Phone>(PhoneRationale);
        return phoneResult == PermissionStatus.Granted;
    }

    private async Task<PermissionStatus> CheckAndRequestLocationWhenInUsePermissionAsync()
    {
        return await CheckAndRequestPermissionAsync<Permissions.LocationWhenInUse>(LocationRationale);
    }

    private async Task<PermissionStatus> CheckAndRequestLocationAlwaysPermissionAsync()
    {
        return await CheckAndRequestPermissionAsync<Permissions.LocationAlways>(LocationRationale);
    }

    private async Task<PermissionStatus> CheckAndRequestPermissionAsync<TPermission>(string rationale) where TPermission : Permissions.BasePermission, new()
    {
        PermissionStatus status;
        try
        {
            status = await Permissions.CheckStatusAsync<TPermission>();
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {
            // A platform that cannot tell reads as not granted, as the status readers above do.
            return PermissionStatus.Unknown;
        }

        // In case the permission is already granted, return
        if (status == PermissionStatus.Granted)
        {
            return status;
        }

        // If the permission is denied and this is an iOS device, return without requesting - the user has to manually go to settings
        if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
        {
            return status;
        }

        // If we should explain the rational and an Alert can be presented, do it
        if (Permissions.ShouldShowRationale<TPermission>())
        {
            // With no current application or main page, the await falls through to a completed
            // task and the request still follows; otherwise it waits for the alert to be
            // dismissed.
            await (Application.Current?.MainPage?.DisplayAlert("Permission Requested", rationale, "OK") ?? Task.CompletedTask);
        }

        // Finally request the permission - return the granted status
        status = await RequestPermissionAsync<TPermission>();
        // This may be Denied or another status; the public callers treat anything other than
        // Granted as refused.
        return status;
    }

    private async Task<PermissionStatus> RequestPermissionAsync<TPermission>() where TPermission : Permissions.BasePermission, new()
    {
        // On iOS 14 and later the request task is started but not awaited. Instead the status is
        // polled every 50 ms until it is no longer Unknown, and that status is returned.
        if (DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Version.Major >= 14)
        {
            Permissions.RequestAsync<TPermission>(); 

            PermissionStatus status;
            while ((status = await Permissions.CheckStatusAsync<TPermission>()) == PermissionStatus.Unknown)
            {
                await Task.Delay(50);
            }
            return status;
        }

        // Other platforms and older iOS versions return the request's own result.
        return await Permissions.RequestAsync<TPermission>();            
    }
}
