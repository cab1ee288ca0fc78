/*
 * Key strings for company settings read through the storage service. Most values equal their
 * member name through nameof, while members ending in Key drop that suffix from their value.
 */
namespace fenrator.Constants;

public static class CompanySettingKey
{
    public const string ShowLocationNames = nameof(ShowLocationNames);
    /// <summary>
    /// The stored key is "ShowPhoneNumbers", without the Key suffix.
    /// </summary>
    public const string ShowPhoneNumbersKey = "ShowPhoneNumbers";
    public const string ConfirmCompletedOrNoShowKey = "ConfirmCompletedOrNoShow";
    public const string ImportAddressTolerance = nameof(ImportAddressTolerance);
    public const string LocationFreshnessInMinutes = nameof(LocationFreshnessInMinutes);
    public const string LockAutoRefresh = nameof(LockAutoRefresh);
    public const string LogPosition = nameof(LogPosition);
    public const string MobileDriverReceivedNotification = nameof(MobileDriverReceivedNotification);
    public const string MultiloadTimeThreshold = nameof(MultiloadTimeThreshold);
    public const string MuteNotifications = nameof(MuteNotifications);
    public const string NotAtStopNotificationThreshold = nameof(NotAtStopNotificationThreshold);
    public const string ShowChargeAndAccountInfoOptionKey = "ShowChargeAndAccountInfoOption";
    public const string RequireLocation = nameof(RequireLocation);
    /// <summary>
    /// This is the same string that the trip list job uses as a literal key for its stop-view flag.
    /// </summary>
    public const string StopView = nameof(StopView);
    public const string UseGeoCoordinates = nameof(UseGeoCoordinates);
    /// <summary>
    /// Read by the trip list job, which skips computing the next pending stop when this setting is
    /// false.
    /// </summary>
    public const string ArrivedAtLocationEnabled = nameof(ArrivedAtLocationEnabled);
    public const string ArrivedAtLocationDistanceTolerance = nameof(ArrivedAtLocationDistanceTolerance);
    public const string ArrivedAtLocationSpeedThreshold = nameof(ArrivedAtLocationSpeedThreshold);
    public const string ArrivedAtLocationStrict = nameof(ArrivedAtLocationStrict);
    public const string ShowUnassignedTrips = nameof(ShowUnassignedTrips);
    public const string CompletedDistanceTolerance = nameof(CompletedDistanceTolerance);
    public const string NoShowDistanceTolerance = nameof(NoShowDistanceTolerance);
}
