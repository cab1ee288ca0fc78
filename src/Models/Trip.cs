/*
 * Holds one trip as a bindable model that is also stored as a SQLite row, with ID as the key, and
 * read from or written to JSON. Every stored property setter goes through SetField, which assigns
 * and notifies only when the value really changes. Setters whose values feed computed properties
 * (ShortAssignmentName, StopType, IsComplete) raise those notifications too. GetDifferences
 * compares a fixed, ordered list of address, time and notes fields against another trip and
 * returns Variance records. OnPropertyChanged raises both the event declared here and the
 * inherited one.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using fenrator.Extensions.JsonConverters;
using fenrator.ViewModels;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace fenrator.Models;

[DebuggerDisplay("{DebuggerDisplay,nq}")]
public partial class Trip : ObservableObject
{
    /// <summary>
    /// Backing fields for the notifying properties below; assigning one directly skips SetField, so
    /// no change notification is raised.
    /// </summary>
    private string accountName;
    private bool assignedToDriver;
    private int? assignmentID;
    private string assignmentName;
    private TripCategory category;
    private decimal charges;
    private int clientID;
    private string clientName;
    private string clientPhone;
    private bool completedStatusHit;
    private DateTime date;
    private string driverAttestationMessage;
    private string dropoffAddress;
    private string dropoffAddressName;
    private bool dropoffArrivedStatusHit;
    private string dropoffCity;
    private string dropoffGeocode;
    private string dropoffPhone;
    private string dropoffPostalCode;
    private string dropoffRegion;
    private TimeSpan dropoffTime;
    private string dropoffUnit;
    private bool hasClientSignature;
    private bool hasDriverSignature;
    private int id;
    private DateTime? lastPossibleTimeOfRejection;
    private decimal mileage;
    private int modeID;
    private string modeName;
    private string needs;
    private string notes;
    /// <summary>
    /// Persisted through PhoneNumbersByTypeBlobbed, not as a column of its own.
    /// </summary>
    private (string phoneNumberType, string phoneNumber)[] phoneNumbersByType;
    private string pickupAddress;
    private string pickupAddressName;
    private bool pickupArrivedStatusHit;
    private string pickupCity;
    private string pickupGeocode;
    private string pickupPhone;
    private string pickupPostalCode;
    private string pickupRegion;
    private TimeSpan pickupTime;
    private string pickupUnit;
    private string runName;
    private TripSignaturesRequired signatureMode;
    private TripStatus status;
    private string stopTypeString;
    private int? vehicleID;
    private string vehicleName;

    public Trip()
    {
    }

    public string AccountName
    {
        get => accountName;
        set => SetField(ref accountName, value);
    }

    public bool AssignedToDriver
    {
        get => assignedToDriver;
        set => SetField(ref assignedToDriver, value);
    }

    public int? AssignmentID
    {
        get => assignmentID;
        set => SetField(ref assignmentID, value);
    }

    public string AssignmentName
    {
        get => assignmentName;
        set
        {
            // ShortAssignmentName is computed from AssignmentName, so it is renamed in
            // notifications only when the name itself actually changed.
            if (SetField(ref assignmentName, value))
            {
                OnPropertyChanged(nameof(ShortAssignmentName));
            }
        }
    }

    [JsonIgnore]
    public TripCategory Category
    {
        get => category;
        set
        {
            // ShortAssignmentName is empty for non-dispatch categories, so a category change can
            // change it too.
            if (SetField(ref category, value))
            {
                OnPropertyChanged(nameof(ShortAssignmentName));
            }
        }
    }

    public decimal Charges
    {
        get => charges;
        set => SetField(ref charges, value);
    }

    public int ClientID
    {
        get => clientID;
        set => SetField(ref clientID, value);
    }

    public string ClientName
    {
        get => clientName;
        set => SetField(ref clientName, value);
    }

    public string ClientPhone
    {
        get => clientPhone;
        set => SetField(ref clientPhone, value);
    }

    /// <summary>
    /// The *StatusHit flags are neither written to nor read from JSON; deserialized trips keep them
    /// at false.
    /// </summary>
    [JsonIgnore]
    public bool CompletedStatusHit
    {
        get => completedStatusHit;
        set => SetField(ref completedStatusHit, value);
    }

    public DateTime Date
    {
        get => date;
        set => SetField(ref date, value);
    }

    public string DriverAttestationMessage
    {
        get => driverAttestationMessage;
        set => SetField(ref driverAttestationMessage, value);
    }

    public string DropoffAddress
    {
        get => dropoffAddress;
        set => SetField(ref dropoffAddress, value);
    }

    public string DropoffAddressName
    {
        get => dropoffAddressName;
        set => SetField(ref dropoffAddressName, value);
    }

    [JsonIgnore]
    public bool DropOffArrivedStatusHit
    {
        get => dropoffArrivedStatusHit;
        set => SetField(ref dropoffArrivedStatusHit, value);
    }

    public string DropoffCity
    {
        get => dropoffCity;
        set => SetField(ref dropoffCity, value);
    }

    public string DropoffGeocode
    {
        get => dropoffGeocode;
        set => SetField(ref dropoffGeocode, value);
    }

    public string DropoffPhone
    {
        get => dropoffPhone;
        set => SetField(ref dropoffPhone, value);
    }

    public string DropoffPostalCode
    {
        get => dropoffPostalCode;
        set => SetField(ref dropoffPostalCode, value);
    }

    public string DropoffRegion
    {
        get => dropoffRegion;
        set => SetField(ref dropoffRegion, value);
    }

    /// <summary>
    /// Both trip times are written and read through TimeSpanJsonConverter instead of Newtonsoft's
    /// default TimeSpan handling.
    /// </summary>
    [JsonConverter(typeof(TimeSpanJsonConverter))]
    public TimeSpan DropoffTime
    {
        get => dropoffTime;
        set => SetField(ref dropoffTime, value);
    }

    public string DropoffUnit
    {
        get => dropoffUnit;
        set => SetField(ref dropoffUnit, value);
    }

    public bool HasClientSignature
    {
        get => hasClientSignature;
        set => SetField(ref hasClientSignature, value);
    }

    public bool HasDriverSignature
    {
        get => hasDriverSignature;
        set => SetField(ref hasDriverSignature, value);
    }

    /// <summary>
    /// False for null or "", but true for a whitespace-only message; it has no field and is
    /// refreshed by the NotifyPropertyChangedFor on errorMessage.
    /// </summary>
    public bool HasErrorMessage => !string.IsNullOrEmpty(this.ErrorMessage);

    /// <summary>
    /// The SQLite table key, so a second trip with the same ID is the same row.
    /// </summary>
    [PrimaryKey]
    public int ID
    {
        get => id;
        set => SetField(ref id, value);
    }

    /// <summary>
    /// No field of its own; the Status setter raises its notification.
    /// </summary>
    public bool IsComplete =>
        Status.IsComplete();

    public DateTime? LastPossibleTimeOfRejection
    {
        get => lastPossibleTimeOfRejection;
        set => SetField(ref lastPossibleTimeOfRejection, value);
    }

    public decimal Mileage
    {
        get => mileage;
        set => SetField(ref mileage, value);
    }

    public int ModeID
    {
        get => modeID;
        set => SetField(ref modeID, value);
    }

    public string ModeName
    {
        get => modeName;
        set => SetField(ref modeName, value);
    }

    public string Needs
    {
        get => needs;
        set => SetField(ref needs, value);
    }

    public string Notes
    {
        get => notes;
        set => SetField(ref notes, value);
    }

    /// <summary>
    /// SQLiteNetExtensions stores this array through the named text property rather than as a
    /// column.
    /// </summary>
    [TextBlob(nameof(PhoneNumbersByTypeBlobbed))]
    public (string phoneNumberType, string phoneNumber)[] PhoneNumbersByType
    {
        get => phoneNumbersByType;
        set => SetField(ref phoneNumbersByType, value);
    }

    /// <summary>
    /// The text column that stores PhoneNumbersByType as JSON.
    /// </summary>
    [JsonIgnore]
    public string PhoneNumbersByTypeBlobbed
    {
        // A null array is written as the text "null"; tuple element names are not kept at runtime,
        // so elements are written as Item1 and Item2 and read back by that position.
        get => JsonConvert.SerializeObject(PhoneNumbersByType);
        // A null column leaves the array null; assigning through the property, not the field,
        // keeps change notification.
        set => PhoneNumbersByType = value == null ? null : JsonConvert.DeserializeObject<(string phoneNumberType, string phoneNumber)[]>(value);
    }

    public string PickupAddress
    {
        get => pickupAddress;
        set => SetField(ref pickupAddress, value);
    }

    public string PickupAddressName
    {
        get => pickupAddressName;
        set => SetField(ref pickupAddressName, value);
    }

    [JsonIgnore]
    public bool PickupArrivedStatusHit
    {
        get => pickupArrivedStatusHit;
        set => SetField(ref pickupArrivedStatusHit, value);
    }

    public string PickupCity
    {
        get => pickupCity;
        set => SetField(ref pickupCity, value);
    }

    public string PickupGeocode
    {
        get => pickupGeocode;
        set => SetField(ref pickupGeocode, value);
    }

    public string PickupPhone
    {
        get => pickupPhone;
        set => SetField(ref pickupPhone, value);
    }

    public string PickupPostalCode
    {
        get => pickupPostalCode;
        set => SetField(ref pickupPostalCode, value);
    }

    public string PickupRegion
    {
        get => pickupRegion;
        set => SetField(ref pickupRegion, value);
    }

    [JsonConverter(typeof(TimeSpanJsonConverter))]
    public TimeSpan PickupTime
    {
        get => pickupTime;
        set => SetField(ref pickupTime, value);
    }

    public string PickupUnit
    {
        get => pickupUnit;
        set => SetField(ref pickupUnit, value);
    }

    public string RunName
    {
        get => runName;
        set => SetField(ref runName, value);
    }

    public string ShortAssignmentName
    {
        get
        {
            // Example: category is a dispatch category and AssignmentName is "North-Route 12 AM";
            // the split gives "North" and "Route 12 AM", the last space is at index 8, so the
            // result is "North - Route 12".
            if (!Category.IsDispatchCategory())
            {
                return string.Empty;
            }

            if (string.IsNullOrWhiteSpace(AssignmentName) || !AssignmentName.Contains('-'))
            {
                return string.Empty;
            }

            // Only the first two segments are used: "A-B-C" gives "A - B".
            var nameParts = AssignmentName.Split('-');
            if (nameParts.Length < 2)
            {
                return string.Empty;
            }

            var leftSide = nameParts[0];
            // Drops the last space-separated word of the second segment; a segment with no space
            // is kept whole.
            var additional = nameParts[1].LastIndexOf(" ", StringComparison.OrdinalIgnoreCase);
            var rightSide = additional >= 0 ? nameParts[1][..additional] : nameParts[1];
            return leftSide + " - " + rightSide;
        }
    }

    public TripSignaturesRequired SignatureMode
    {
        get => signatureMode;
        set => SetField(ref signatureMode, value);
    }

    public TripStatus Status
    {
        get => status;

        set
        {
            var current = status;
            // Parsed as (current == Completed) != (value == Completed), so IsComplete is notified
            // only when the status moves into or out of Completed.
            if (SetField(ref status, value) && current == TripStatus.Completed != (value == TripStatus.Completed))
            {
                OnPropertyChanged(nameof(IsComplete));
            }
        }
    }

    /// <summary>
    /// Not a column and not in JSON; only StopTypeString is stored and sent.
    /// </summary>
    [Ignore]
    [JsonIgnore]
    public StopType StopType
    {
        get
        {
            // Matching ignores case: "pu" gives Pickup, "do" gives Dropoff, and null, blank or any
            // other text gives None.
            if (string.IsNullOrWhiteSpace(StopTypeString))
            {
                return StopType.None;
            }

            if (StopTypeString.ToUpper().Equals("PU"))
            {
                return StopType.Pickup;
            }

            return StopTypeString.ToUpper().Equals("DO") ? StopType.Dropoff : StopType.None;
        }

        // Writes the string form; the StopTypeString setter then raises the StopType notification.
        set => StopTypeString = value.ToStopTypeString();
    }

    /// <summary>
    /// The JSON key "StopType" carries this raw string, not the enum.
    /// </summary>
    [JsonProperty("StopType")]
    public string StopTypeString
    {
        get => stopTypeString;
        set
        {
            if (SetField(ref stopTypeString, value))
            {
                OnPropertyChanged(nameof(StopType));
            }
        }
    }

    public int? VehicleID
    {
        get => vehicleID;
        set => SetField(ref vehicleID, value);
    }

    public string VehicleName
    {
        get => vehicleName;
        set => SetField(ref vehicleName, value);
    }

    /// <summary>
    /// Used by the DebuggerDisplay attribute on the class; nq drops the surrounding quotes.
    /// </summary>
    [Ignore]
    [JsonIgnore]
    public string DebuggerDisplay => $"{TestGuid} | {ID} | {ClientName}";

    /// <summary>
    /// Eight hex characters from a fresh Guid per instance, so two objects holding the same trip
    /// can be told apart in the debugger; never stored or serialized.
    /// </summary>
    [Ignore]
    [JsonIgnore]
    public string TestGuid { get; } = Guid.NewGuid().ToString()[..8];

    /// <summary>
    /// Finished trips (Completed, NoShow, or with the completed flag set) are always excluded. With
    /// stop view on, trips with a positive ID and a status past PickupArrived are excluded as well.
    /// </summary>
    public bool ExcludeFromDifferences(bool stopViewEnabled)
    {
        // The stop-view rule depends on TripStatus's numeric order, and trips with ID zero or
        // below are never dropped by it.
        return Status == TripStatus.Completed || Status == TripStatus.NoShow || CompletedStatusHit ||
               (stopViewEnabled && ID > 0 && Status > TripStatus.PickupArrived);
    }

    /// <summary>
    /// "this" is reported as the old value and the argument as the new value. A null argument gives
    /// an empty list.
    /// </summary>
    public IEnumerable<Variance> GetDifferences(Trip other)
    {
        if (other is null)
        {
            return new List<Variance>();
        }

        var differences = new List<Variance>();

        // Each field keeps its fixed slot (0 to 12) whether or not earlier fields differ: if only
        // Notes differs, the single Variance has order 12.
        var order = 0;
        AddDifferenceIfDifferent(differences, order++, nameof(PickupAddress), trip => trip.PickupAddress, this, other);
        AddDifferenceIfDifferent(differences, order++, nameof(PickupUnit), trip => trip.PickupUnit, this, other);
        AddDifferenceIfDifferent(differences, order++, nameof(PickupCity), trip => trip.PickupCity, this, other);
        AddDifferenceIfDifferent(differences, order++, nameof(PickupRegion), trip => trip.PickupRegion, this, other);
        AddDifferenceIfDifferent(differences, order++, nameof(PickupPostalCode), trip => trip.PickupPostalCode, this, other);

        AddDifferenceIfDifferent(differences, order++, nameof(DropoffAddress), trip => trip.DropoffAddress, this, other);
        AddDifferenceIfDifferent(differences, order++, nameof(DropoffUnit), trip => trip.DropoffUnit, this, other);
        AddDifferenceIfDifferent(differences, order++, nameof(DropoffCity), trip => trip.DropoffCity, this, other);
        AddDifferenceIfDifferent(differences, order++, nameof(DropoffRegion), trip => trip.DropoffRegion, this, other);
        AddDifferenceIfDifferent(differences, order++, nameof(DropoffPostalCode), trip => trip.DropoffPostalCode, this, other);

        // TimeSpan values are boxed to object; boxed Equals compares the durations, not
        // references.
        AddDifferenceIfDifferent(differences, order++, nameof(DropoffTime), trip => trip.DropoffTime, this, other);
        AddDifferenceIfDifferent(differences, order++, nameof(PickupTime), trip => trip.PickupTime, this, other);

        AddDifferenceIfDifferent(differences, order++, nameof(Notes), trip => trip.Notes, this, other);

        return differences;
    }

    private static void AddDifferenceIfDifferent(
        List<Variance> differences,
        int order,
        string propertyName,
        Func<Trip, object> valueSelector,
        Trip existingTrip,
        Trip newTrip)
    {
        // The same selector reads both trips, so old and new always refer to the same field.
        var oldValue = valueSelector(existingTrip);
        var newValue = valueSelector(newTrip);

        if (ValuesAreDifferent(oldValue, newValue))
        {
            differences.Add(new Variance { order = order, Prop = propertyName, OldValue = oldValue, NewValue = newValue });
        }
    }

    private static bool ValuesAreDifferent(object oldValue, object newValue)
    {
        // A field is reported only when both sides are non-null: a value going from null to text,
        // or text to null, gives no Variance. Strings compare case-sensitively, so "Main St" and
        // "main st" differ.
        return oldValue != null && newValue != null && !oldValue.Equals(newValue);
    }

    /// <summary>
    /// Hides the inherited event: code holding a Trip-typed reference subscribes here, while
    /// subscribers through INotifyPropertyChanged reach the base event.
    /// </summary>
    public new event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises both this class's event and the base one that bindings subscribe to through
    /// INotifyPropertyChanged.
    /// </summary>
    protected new virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        base.OnPropertyChanged(propertyName);
    }

    protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        // Equal values return false with no notification, which lets callers skip their dependent
        // notifications. Arrays use reference equality here, so a new phone-number array with the
        // same contents still notifies.
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return false;
        }

        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }

    /// <summary>
    /// The toolkit generates the ErrorMessage property from this field and raises HasErrorMessage
    /// when it changes; starting at empty keeps HasErrorMessage false.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasErrorMessage))]
    private string errorMessage = string.Empty;
}
