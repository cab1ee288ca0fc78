/*
 * Wraps dispatch-service calls so callers pass only their own arguments. Each shortcut reads the
 * stored auth code as the token at call time, builds the request body, and hands it to a new
 * APIService for the endpoint. Both position calls share one path, and only the action value they
 * send tells an update from a login.
 */
using fenrator.Constants;
using fenrator.Enums;
using fenrator.Models;
using fenrator.Services.API;
using fenrator.Services.Device;
using fenrator.Services.Storage;
using Newtonsoft.Json.Linq;
using Location = Microsoft.Maui.Devices.Sensors.Location;

namespace fenrator;

/// <summary>
/// One-line calls to the dispatch service with the stored token.
/// </summary>
public static class APIServiceShortcuts
{
    /// <summary>
    /// This is read from a new StorageService on every access, so a token stored after an earlier
    /// call is used by the next one.
    /// </summary>
    private static string Token => new StorageService().GetStringSetting(CodeSettingKey.AuthCodeKey);

    public static Task<Trip> GetTripAsync(int tripId)
    {
        return new APIService<Trip>().GetSingleAsync(ApiEndPoint.GetTrip, new GetTripPost { token = Token, tripID = tripId });
    }

    /// <summary>
    /// Null when the call fails; an empty list when there are no trips. The body is JSON text so
    /// an expired token can be replaced and the call retried.
    /// </summary>
    public static Task<List<Trip>> GetTripListAsync(TripCategory mode)
    {
        return new APIService<Trip>().GetAllAsync(ApiEndPoint.GetTripList, JObject.FromObject(new TripListPost { mode = mode, token = Token }));
    }

    public static Task<bool> IsDriverCurrentlyWorking()
    {
        return new APIService<bool>().GetSingleAsync(ApiEndPoint.IsDriverCurrentlyWorking, new Authentication { token = Token });
    }

    public static Task LogCurrentPosition(Location position) => LogPosition(position, LogPositionAction.Update);

    public static Task LogLoginPosition(Location position) => LogPosition(position, LogPositionAction.Login);

    public static Task<bool> RejectTripAsync(Trip trip)
    {
        // The id is sent without its sign, e.g. a trip id of -42 is sent as 42.
        return new APIService<bool>().GetSingleAsync(ApiEndPoint.RejectTrip, new TripRejectPost { token = Token, tripID = Math.Abs(trip.ID) });
    }

    private static Task LogPosition(Location position, LogPositionAction action)
    {
        var deviceInfo = new DeviceService().GetDeviceInfo();
        // The body is a JObject so that token and action can be added as keys the location model
        // does not have.
        var body = JObject.FromObject(new Models.Location
        {
            latitude = position.Latitude,
            longitude = position.Longitude,
            course = position.Course ?? 0,
            speed = position.Speed ?? 0,
            phonenumber = deviceInfo?.PhoneNumber,
            uuid = deviceInfo?.UniqueID,
            FenraTorVersion = deviceInfo?.FenraTorVersion,
            Timestamp = position.Timestamp.UtcDateTime
        });
        body["token"] = Token;
        // The enum is sent as its int value.
        body["action"] = (int)action;
        return new APIService<string>().PostAsync(ApiEndPoint.LogCurrentPosition, body, false);
    }
}
