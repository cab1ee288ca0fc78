using fenrator.Constants;
using fenrator.Models;
using fenrator.Services.Storage;
using Serilog;

namespace fenrator.Services;

/// <summary>
/// Tracks runs of 0,0 GPS readings to raise and clear a stored bad-GPS flag; the counter is shared
/// process-wide state.
/// </summary>
public static class ZeroZeroGpsHelper
{
    private static int consecutiveZeroZeros = 0;

    public static readonly StorageService storageService = new StorageService();
    public static readonly PermissionHelper permissionHelper = new PermissionHelper();

    // Track consecutive 0,0 GPS values to determine if GPS is unavailable.
    // once 5 are received, declare Bad GPS and log an error
    // Once a non 0,0 GPS value is received, clear the Bad GPS and log that GPS resumed
    public static async Task TrackZeroZeroGps(DriverHeadingInfo gpsInfo)
    {
        try
        {
            if (gpsInfo.latitude == 0 && gpsInfo.longitude == 0)
            {
                consecutiveZeroZeros++;
                // The flag is set and logged only on exactly the fifth reading, so a longer run
                // logs once.
                if (consecutiveZeroZeros == 5)
                {
                    storageService.SetProperty(AppSettingKey.ZeroZeroGpsState, "true");
                    await LogBadGPSMessage(true);
                }
            }
            else
            {
                consecutiveZeroZeros = 0;
                // The stored flag, not the counter, decides the recovery log, so a flag left set
                // from an earlier run is still cleared.
                if (storageService.GetBooleanSetting(AppSettingKey.ZeroZeroGpsState))
                {
                    storageService.SetProperty(AppSettingKey.ZeroZeroGpsState, "false");
                    await LogBadGPSMessage(false);
                }
            }
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {
        }
    }

    private static async Task LogBadGPSMessage(bool sendingBadGps)
    {
        var message = sendingBadGps ? "Start Zero-Zero-GPS" : "End Zero-Zero-GPS";
        var properties = new List<object>();
        message = await LogDetailHelper.AppendDeviceDetailToMessageAsync(properties, message);
        // Both start and end are logged at Error level with device detail appended.
        Log.Logger.Error(message, properties.ToArray());
    }
}
