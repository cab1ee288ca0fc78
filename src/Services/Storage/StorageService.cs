/*
 * Keeps the app's local data behind one service: settings, trips, driver, company and a queue of
 * outbound requests, all passed to App.Database. Settings are stored as strings and read back
 * through typed getters that parse with the invariant culture and fall back to default values.
 * Most methods hand exceptions to ExceptionFilterUtility.LogAndCatch and then return null, -1 or
 * an empty string. Several return 0 when no database is set. AddOutboundError,
 * DeleteOutboundError, GetOutboundErrors and GetAllOutboundRequests have no catch. SetProperty
 * also publishes a TripCategoryChanged message when the trip list mode key is written.
 */
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices.Sensors;
using fenrator.Constants;
using fenrator.Models;
using Newtonsoft.Json;
using Serilog;
using Location = Microsoft.Maui.Devices.Sensors.Location;

namespace fenrator.Services.Storage;

public class StorageService : IStorageService
{
    public void AddOutbound(string endpoint, object body, bool appendDriverInfo = true, bool isHighPriority = false)
    {
        try
        {
            // The request is queued unsent, with a UTC timestamp and a JSON payload from
            // Newtonsoft. RequestType reads "NotReportable" when driver info is appended and
            // "Reportable" when it is not.
            var outbound = new Outbound
            {
                Endpoint = endpoint,
                Payload = JsonConvert.SerializeObject(body),
                RequestType = appendDriverInfo ? "NotReportable" : "Reportable",
                Timestamp = DateTime.UtcNow,
                SendDriver = appendDriverInfo,
                Sent = false,
                IsHighPriority = isHighPriority
            };
            // When the filter catches a failure, the request is not queued and the caller isn't
            // told.
            App.Database.AddOutbound(outbound);
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {
        }
    }

    public void AddOutbound(string endpoint, object body, bool enqueue)
    {
        // A call with exactly three arguments binds to this overload rather than the first, since
        // C# prefers the candidate needing no default values. Enqueue false marks the request high
        // priority, and driver info is still appended.
        AddOutbound(endpoint, body, isHighPriority: !enqueue);
    }

    public void AddOutbound(string endpoint, object body, bool queuePostRequest, bool deleteAllBeforeWrite, bool appendDriverInfo = true)
    {
        // Sent requests are cleared first; with queuePostRequest false, the call only does this
        // cleanup.
        if (deleteAllBeforeWrite)
        {
            DeleteSentOutboundRequests();
        }

        if (queuePostRequest)
        {
            AddOutbound(endpoint, body, appendDriverInfo);
        }
    }

    public void AddOutboundError(Outbound outbound)
    {
        // Stores the given Outbound as it is, without a catch, and does nothing when no database
        // is set.
        App.Database?.AddOutbound(outbound);
    }

    public void ClearAllSettings()
    {
        try
        {
            // Drops every table through the database, unlike ClearSettingsForLogout, which removes
            // six settings and the outbound queue.
            App.Database?.DropAllTables();
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {
        }
    }

    public void ClearSettingsForLogout()
    {
        try
        {
            // Only these six settings are removed, then the whole outbound queue; other settings
            // stay. One try covers all the steps, so a failure partway leaves the later ones
            // undone.
            var authCodeSetting = GetSetting(CodeSettingKey.AuthCodeKey);
            if (authCodeSetting != null)
            {
                App.Database?.DeleteSetting(authCodeSetting);
            }

            var autoRefreshIntervalSetting = GetSetting(AppSettingKey.AutoRefreshIntervalKey);
            if (autoRefreshIntervalSetting != null)
            {
                App.Database?.DeleteSetting(autoRefreshIntervalSetting);
            }

            var autoRefreshSetting = GetSetting(AppSettingKey.AutoRefreshKey);
            if (autoRefreshSetting != null)
            {
                App.Database?.DeleteSetting(autoRefreshSetting);
            }

            var checklistCacheSetting = GetSetting(CodeSettingKey.ChecklistCacheKey);
            if (checklistCacheSetting != null)
            {
                App.Database?.DeleteSetting(checklistCacheSetting);
            }

            var storedDriverPin = GetSetting(AppSettingKey.StoredDriverPin);
            if (storedDriverPin != null)
            {
                App.Database?.DeleteSetting(storedDriverPin);
            }

            var storedDriverPinHash = GetSetting(AppSettingKey.StoredDriverPinHash);
            if (storedDriverPinHash != null)
            {
                App.Database?.DeleteSetting(storedDriverPinHash);
            }

            App.Database?.DropAllOutbound();
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {
        }
    }

    public void DeleteSentOutboundRequests()
    {
        try
        {
            App.Database?.DeleteSentOutboundRequests();
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {
        }
    }

    public void DeleteOutboundError(int id)
    {
        App.Database?.DeleteOutboundError(id);
    }

    public int DeleteTrip(Trip trip)
    {
        try
        {
            return App.Database.DeleteTrip(trip);
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {
            return -1;
        }
    }

    public void DropAllDrivers()
    {
        try
        {
            App.Database.DropAllDrivers();
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {
        }
    }

    public void DropAllTrips()
    {
        try
        {
            App.Database.DropAllTrips();
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {
        }
    }

    public Company GetCompany()
    {
        try
        {
            return App.Database.GetCompany();
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {
            return null;
        }
    }

    public Driver GetDriver()
    {
        try
        {
            return App.Database.GetDriver();
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {
            return null;
        }
    }

    public List<Outbound> GetUnsentOutboundRequests()
    {
        try
        {
            // Returns null on a caught failure, so callers must handle null as well as an empty
            // list.
            return App.Database.GetUnsentOutboundRequests();
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {
            return null;
        }
    }

    public List<Outbound> GetOutboundErrors()
    {
        return App.Database.GetOutboundErrors();
    }

    public List<Outbound> GetAllOutboundRequests()
    {
        return App.Database.GetAllOutboundRequests();
    }

    public bool GetBooleanSetting(string key)
    {
        var setting = GetProperty(key);
        // A missing or unparsable value reads as false; bool.TryParse ignores case and surrounding
        // spaces, so " True " counts as true.
        bool.TryParse(setting, out var flag);
        return flag;
    }

    public DateTime GetDateTimeSetting(string key)
    {
        var setting = GetProperty(key);
        // A missing or unparsable value yields DateTime.MinValue, since TryParse leaves the
        // default in its out value.
        DateTime.TryParse(setting, CultureInfo.InvariantCulture, out var result);
        return result;
    }

    public decimal GetDecimalSetting(string key)
    {
        var setting = GetProperty(key);
        decimal.TryParse(setting, CultureInfo.InvariantCulture, out var result);
        return result;
    }

    public double GetDoubleSetting(string key)
    {
        var setting = GetProperty(key);
        double.TryParse(setting, CultureInfo.InvariantCulture, out var result);
        return result;
    }

    public int GetInt32Setting(string key)
    {
        var setting = GetProperty(key);
        // A stored "0" and a missing key both give 0; use GetInt32SettingOrDefault to tell them
        // apart.
        int.TryParse(setting, CultureInfo.InvariantCulture, out var result);
        return result;
    }

    public int GetInt32SettingOrDefault(string key, int defaultValue)
    {
        var setting = GetProperty(key);
        // Example: "45" gives 45, while "", "4.5" or "abc" give defaultValue.
        return int.TryParse(setting, CultureInfo.InvariantCulture, out var result) ? result : defaultValue;
    }

    public string GetStringSetting(string key)
    {
        return GetProperty(key);
    }

    public T GetSettingValue<T>(string key, T defaultValue, Type type)
    {
        var setting = GetSetting(key);
        try
        {
            // Example: Value "30" with type typeof(int) and T int gives 30. A FormatException
            // gives defaultValue, but overflow exceptions and casts that don't fit T still
            // propagate.
            return setting?.Value == null ? defaultValue : (T)Convert.ChangeType(setting.Value, type, CultureInfo.InvariantCulture);
        }
        catch (FormatException)
        {
            return defaultValue;
        }
    }

    private string GetProperty(string key)
    {
        try
        {
            var setting = App.Database?.GetSetting(key);
            // With no database or no such setting, this returns an empty string, which the typed
            // Get...Setting parsers turn into their defaults. A stored null Value is passed
            // through as null.
            return setting == null ? string.Empty : setting.Value;
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {
            return string.Empty;
        }
    }

    public Setting GetSetting(string key)
    {
        try
        {
            // Unlike GetProperty, this returns null for no database, a missing key or a caught
            // failure.
            return App.Database?.GetSetting(key);
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {
            return null;
        }
    }

    public Trip GetTrip(int tripId)
    {
        try
        {
            return App.Database?.GetTrip(tripId);
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {
            return null;
        }
    }

    public IEnumerable<Trip> GetTrips(TripCategory mode)
    {
        try
        {
            return App.Database.GetTrips(mode);
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {
            return null;
        }
    }

    public void InitSettings()
    {
        try
        {
            // Each call overwrites these defaults, including the auto-refresh values that logout
            // removes; writing the trip list mode also publishes TripCategoryChanged.
            SetProperty(AppSettingKey.TestConnectionIntervalKey, "10");
            SetProperty(AppSettingKey.LocationPostTimeoutKey, "25");
            SetProperty(AppSettingKey.GeoLocationAccuracyKey, "0");
            SetProperty(AppSettingKey.AutoRefreshIntervalKey, "30");
            SetProperty(AppSettingKey.AutoRefreshKey, "true");
            SetProperty(AppSettingKey.MuteNotificationKey, "false");
            SetProperty(AppSettingKey.TripListScreenModeKey, ((int)TripCategory.AssignedToday).ToString());
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {
        }
    }

    public int SetCompany(Company company)
    {
        try
        {
            return App.Database.SetCompany(company);
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {
            return -1;
        }
    }

    public int SetDriver(Driver driver)
    {
        try
        {
            return App.Database.SetDriver(driver);
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {
            return -1;
        }
    }

    public bool SetPosition(Location position)
    {
        // A null position stores null for every location field except the timestamp; Course and
        // Speed store null whenever the reading lacks them.
        var resultHeading = SetProperty(DriverLocationKey.Heading, position?.Course?.ToString(CultureInfo.InvariantCulture));
        var resultLatitude = SetProperty(DriverLocationKey.Latitude, position?.Latitude.ToString(CultureInfo.InvariantCulture));
        var resultLongitude = SetProperty(DriverLocationKey.Longitude, position?.Longitude.ToString(CultureInfo.InvariantCulture));
        var resultSpeed = SetProperty(DriverLocationKey.Speed, position?.Speed?.ToString(CultureInfo.InvariantCulture));
        var resultTimestamp = SetProperty(DriverLocationKey.LocationTimestamp, new DateTimeOffset(DateTime.UtcNow).ToString(CultureInfo.InvariantCulture));
        // True only if no write returned -1; with no database every write returns 0, so the result
        // is still true.
        return resultHeading != -1 && resultLatitude != -1 && resultLongitude != -1 && resultSpeed != -1 && resultTimestamp != -1;
    }

    /// <summary>
    /// If app Trip display mode, send a message notifying subscribers of change
    /// </summary>
    public int SetProperty(string key, string value)
    {
        try
        {
            if (key != null && key.Equals(AppSettingKey.TripListScreenModeKey))
            {
                // Convert.ToInt32 turns a null value into 0 and throws on non-numeric text. That
                // lands in the catch and returns -1 before anything is stored; the message goes
                // out before the value is saved.
                var newMode = (TripCategory)Convert.ToInt32(value);
                MessagingCenter.Send(this, "TripCategoryChanged", newMode);
            }
            // Log bad AuthCode - used to identify mob login errors in log analytics
            else if (key != null && key.Equals(CodeSettingKey.AuthCodeKey) && value?.Length < 15)
            {
                // A short AuthCode is logged with device details but still stored; a null value
                // isn't logged, because a null length never compares below 15.
                var errorDetails = new List<object>();
                var errDetailMessage = LogDetailHelper.AppendDeviceDetailToMessage(errorDetails, "Attempting to set an AuthCode that is too short.");
                Log.Logger.Error(errDetailMessage, errorDetails.ToArray());
            }

            var setting = new Setting { Name = key, Value = value };
            // Returns the database's result, or 0 when no database is set.
            return App.Database?.SetSetting(setting, false) ?? 0;
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {
            return -1;
        }
    }

    public int SetTrip(Trip trip)
    {
        try
        {
            // Same convention as SetProperty: 0 without a database, -1 when the filter catches a
            // failure.
            return App.Database?.SetTrip(trip) ?? 0;
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {
            return -1;
        }
    }

    public int SetTrips(List<Trip> trips, TripCategory mode)
    {
        try
        {
            return App.Database?.SetTrips(trips, mode) ?? 0;
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {
            return -1;
        }
    }

    public int UpdateOutbound(Outbound outbound)
    {
        try
        {
            // Writes back the given Outbound; the result is 0 without a database and -1 on a
            // caught failure.
            return App.Database?.UpdateOutbound(outbound) ?? 0;
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {
            return -1;
        }
    }
}
