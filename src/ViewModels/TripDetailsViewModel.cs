using fenrator.Models;
using fenrator.Services;
using fenrator.Services.Storage;

namespace fenrator.ViewModels;

/// <summary>
/// A status the driver can pick for the trip.
/// </summary>
public record TripStatusListItem(int Id, string Name);

/// <summary>
/// The trip shown in the details pane, the statuses its picker offers and the state of its buttons.
/// </summary>
public class TripDetailsViewModel : ViewModelBase
{
    private int selectedTripStatusIndex = -1;
    private bool isProcessing;
    private Color signatureButtonBackColor;

    public TripDetailsViewModel(Trip trip) : this(trip, null)
    {
    }

    public TripDetailsViewModel(Trip trip, IList<Trip> colocatedTrips)
    {
        Model = trip;
        ColocatedTrips = colocatedTrips;
        var company = new StorageService().GetCompany();
        TripStatusListItems = new[]
            {
                TripStatus.Pending,
                company?.AllowReceived == true ? TripStatus.Received : trip.Status,
                company?.AllowEnRoute == true ? TripStatus.PickupEnroute : trip.Status,
                TripStatus.PickupArrived,
                company?.AllowEnRoute == true ? TripStatus.DropoffEnroute : trip.Status,
                TripStatus.DropoffArrived,
                TripStatus.Completed,
                company?.AllowNoShow == true ? TripStatus.NoShow : trip.Status,
                trip.Status
            }
            .Distinct()
            .Order()
            .Select(status => new TripStatusListItem((int)status, TripStatusNames.GetStatusText(status)))
            .ToList();
        SetSelectedTripStatus(trip.Status);

        var signatureSettings = new SignatureSettings(new StorageService());
        var signatureMissing = (signatureSettings.ClientSignatureRequired(SignatureType.TripAttestation, trip.SignatureMode) && !trip.HasClientSignature)
            || (signatureSettings.DriverSignatureRequired(SignatureType.TripAttestation, trip.SignatureMode) && !trip.HasDriverSignature);
        signatureButtonBackColor = signatureMissing ? Colors.Color5 : null;
    }

    public Trip Model { get; }

    public IList<Trip> ColocatedTrips { get; set; }

    public IList<TripStatusListItem> TripStatusListItems { get; }

    /// <summary>
    /// The picker's selection; setting it is what asks for a status change.
    /// </summary>
    public int SelectedTripStatusIndex
    {
        get => selectedTripStatusIndex;
        set
        {
            if (SetProperty(ref selectedTripStatusIndex, value))
            {
                OnPropertyChanged(nameof(SelectedTripStatus));
            }
        }
    }

    public TripStatusListItem SelectedTripStatus =>
        SelectedTripStatusIndex >= 0 && SelectedTripStatusIndex < TripStatusListItems.Count ? TripStatusListItems[SelectedTripStatusIndex] : null;

    public bool IsProcessing
    {
        get => isProcessing;
        set => SetProperty(ref isProcessing, value);
    }

    /// <summary>
    /// Marks the signature button while a required signature is missing; null is the default look.
    /// </summary>
    public Color SignatureButtonBackColor
    {
        get => signatureButtonBackColor;
        set => SetProperty(ref signatureButtonBackColor, value);
    }

    /// <summary>
    /// A trip can be rejected until its last possible time of rejection, if it has one.
    /// </summary>
    public bool CanRejectTrip => Model.LastPossibleTimeOfRejection == null || Model.LastPossibleTimeOfRejection > DateTime.Now;

    /// <summary>
    /// Trips not yet assigned are taken rather than rejected.
    /// </summary>
    public bool CanTakeTrip => Model.Category is TripCategory.UnassignedToday or TripCategory.WillCallToday;

    public void SetSelectedTripStatus(TripStatus status)
    {
        SelectedTripStatusIndex = TripStatusListItems.ToList().FindIndex(item => item.Id == (int)status);
    }

    /// <summary>
    /// Shows the trip's status as it now stands, after a change was made or refused.
    /// </summary>
    public void EmitSelectedTripStatus()
    {
        SetSelectedTripStatus(Model.Status);
        OnPropertyChanged(nameof(SelectedTripStatus));
    }

    public void SetAssignment(Assignment assignment)
    {
        Model.AssignmentID = assignment.ID;
        Model.AssignmentName = assignment.Name;
        Model.AssignedToDriver = assignment.ID != 0;
        App.TripListViewModel.AllAvailableTrips.FirstOrDefault(t => t.ID == Model.ID)?.UpdateAssignment();
    }
}
