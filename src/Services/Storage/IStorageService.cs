using Microsoft.Maui.Storage;
using fenrator.Extensions;
using fenrator.Models;
using SQLite;
using System.Linq.Expressions;
using File = System.IO.File;
using Path = System.IO.Path;
using Location = Microsoft.Maui.Devices.Sensors.Location;

namespace fenrator.Services.Storage;

public interface IStorageService
{
    /// <summary>
    /// Queues a request to be sent later instead of calling the server now. The appendDriverInfo
    /// and isHighPriority flags shape how the queued entry is stored.
    /// </summary>
    void AddOutbound(string endpoint, object body, bool appendDriverInfo = true, bool isHighPriority = false);
    /// <summary>
    /// A request that is not to wait its turn (enqueue false) goes out with the high-priority ones.
    /// </summary>
    void AddOutbound(string endpoint, object body, bool enqueue);
    /// <summary>
    /// Queues the request when queuePostRequest is set, first removing the requests already sent
    /// when deleteAllBeforeWrite is set.
    /// </summary>
    void AddOutbound(string endpoint, object body, bool queuePostRequest, bool deleteAllBeforeWrite, bool appendDriverInfo = true);
    void AddOutboundError(Outbound outbound);
    void ClearAllSettings();
    void ClearSettingsForLogout();
    /// <summary>
    /// Removes only queued requests already sent. Unsent ones stay in the queue for retry.
    /// </summary>
    void DeleteSentOutboundRequests();
    void DeleteOutboundError(int id);
    int DeleteTrip(Trip trip);
    void DropAllDrivers();
    void DropAllTrips();
    Company? GetCompany();
    Driver? GetDriver();
    List<Outbound> GetUnsentOutboundRequests();
    List<Outbound> GetAllOutboundRequests();
    List<Outbound> GetOutboundErrors();
    bool GetBooleanSetting(string key);
    decimal GetDecimalSetting(string key);
    double GetDoubleSetting(string key);
    int GetInt32Setting(string key);
    /// <summary>
    /// Unlike GetInt32Setting, the caller chooses the value returned when the key is absent.
    /// </summary>
    int GetInt32SettingOrDefault(string key, int defaultValue);
    string? GetStringSetting(string key);
    /// <summary>
    /// The stored value converted to type, or defaultValue when it is absent or does not convert.
    /// </summary>
    T GetSettingValue<T>(string key, T defaultValue, Type type);
    Setting? GetSetting(string key);
    Trip? GetTrip(int tripId);
    IEnumerable<Trip> GetTrips(TripCategory mode);
    void InitSettings();
    int SetCompany(Company company);
    int SetDriver(Driver driver);
    bool SetPosition(Location? position);
    int SetProperty(string key, string value);
    int SetTrip(Trip trip);
    /// <summary>
    /// Stores trips under one category, keeping categories separate. It returns an int count like
    /// the other writes.
    /// </summary>
    int SetTrips(List<Trip> trips, TripCategory mode);
    int UpdateOutbound(Outbound outbound);
}
