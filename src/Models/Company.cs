/*
 * Describes one company's settings, read from JSON and stored as an SQLite row keyed by Code.
 * Apart from the static BaseUrl, every member is a per-company instance value, and most are flags,
 * modes or numeric thresholds. The thresholds use a mix of int, double and decimal, so code
 * comparing them must match each property's type. Every property has a public setter and no
 * initializer, so values stay at their defaults (false, zero or null) until assigned.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

using Newtonsoft.Json;

using SQLite;

namespace fenrator.Models;

public class Company
{
    /// <summary>
    /// Static and marked Ignore, so one value is shared by every Company and is never a column of
    /// the table.
    /// </summary>
    [Ignore]
    public static string BaseUrl { get; set; }

    public bool AllowClientSignature { get; set; }
    public bool AllowDriverSignature { get; set; }
    public bool AllowEnRoute { get; set; }
    public bool AllowNonDriverLogin { get; set; }
    public bool AllowNoShow { get; set; }
    public bool AllowReceived { get; set; }
    public bool AllowSignatures { get; set; }
    /// <summary>
    /// Marked Obsolete, so any code that reads or sets it compiles with a warning.
    /// </summary>
    [Obsolete]
    public bool AllowVehicleChecklist { get; set; }
    public bool ArrivedAtLocationEnabled { get; set; }
    public int ArrivedAtLocationDistanceThreshold { get; set; }
    public int ArrivedAtLocationSpeedThreshold { get; set; }
    public bool ArrivedAtLocationStrict { get; set; }
    public bool BatchStatusUpdate { get; set; }
    public bool ClientSignatureRequired { get; set; }
    /// <summary>
    /// Code, not ID, is the table's primary key, so each stored company needs a unique code.
    /// </summary>
    [PrimaryKey]
    public string Code { get; set; }
    public int CompletedDistanceTolerance { get; set; }
    public int CompletedTimeout { get; set; }
    public int ConfirmCompletedOrNoShow { get; set; }
    public int DeviceLimit { get; set; }
    public bool DriverSignatureRequired { get; set; }
    public bool HiddenUntilDispatched { get; set; }
    public int ID { get; set; }
    public double ImportAddressTolerance { get; set; }
    /// <summary>
    /// Uses decimal, while ImportAddressTolerance and MultiloadTimeThreshold use double.
    /// </summary>
    public decimal LocationFreshnessInMinutes { get; set; }
    public bool LockAutoRefresh { get; set; }
    public int LoginMode { get; set; }
    public bool LogPosition { get; set; }
    public bool MobileDriverReceivedNotification { get; set; }
    public double MultiloadTimeThreshold { get; set; }
    public bool MuteNotifications { get; set; }
    public string Name { get; set; }
    public int NoShowDistanceTolerance { get; set; }
    public decimal NotAtStopNotificationThreshold { get; set; }
    public bool RequireChecklistSignature { get; set; }
    public bool RequireLocation { get; set; }
    public bool RequireOdometerReading { get; set; }
    public bool RequireTripOdometerReading { get; set; }
    public int RestrictToDriver { get; set; }
    public string ServiceUrl { get; set; }
    public int ShowChargeAndAccountInfoOption { get; set; }
    public bool ShowLocationNames { get; set; }
    public bool ShowPhoneNumbers { get; set; }
    public bool ShowUnableToSign { get; set; }
    public bool ShowUnassignedTrips { get; set; }
    public bool TimekeepingEnabled { get; set; }
    public bool UseGeoCoordinates { get; set; }
    public bool ValidateGeolocation { get; set; }
    public int VehicleChecklistMode { get; set; }
}
