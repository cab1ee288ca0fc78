using System.Windows.Input;
using fenrator.Models;
using fenrator.Services;

namespace fenrator.ViewModels;

/// <summary>
/// A status change for trips that share a stop: which riders it applies to, and the signatures
/// completing them needs.
/// </summary>
public class MultiloadViewModel : ViewModelBase
{
    private readonly TripStatus status;
    private readonly ISignatureSettings settings;
    private bool allOnboard = true;

    public MultiloadViewModel(Trip trip, IList<Trip> colocatedTrips, TripStatus status, ISignatureSettings settings)
    {
        Trip = trip;
        ColocatedTrips = colocatedTrips;
        this.status = status;
        this.settings = settings;
        Entries = colocatedTrips.OrderBy(t => t != trip).Select(t => new MultiloadEntryViewModel(this, t)).ToList();
        DriverSignatureSubmitted = new Command(() =>
        {
            foreach (var colocatedTrip in ColocatedTrips)
            {
                colocatedTrip.HasDriverSignature = true;
            }

            OnPropertyChanged(nameof(DriverSignatureButtonColor));
        });
    }

    public Trip Trip { get; }

    public IList<Trip> ColocatedTrips { get; }

    public IList<MultiloadEntryViewModel> Entries { get; }

    public bool Cancelled { get; set; }

    /// <summary>
    /// The select-all tick; the page ticks or clears the riders themselves.
    /// </summary>
    public bool AllOnboard
    {
        get => allOnboard;
        set => SetProperty(ref allOnboard, value);
    }

    public bool CanSelect => true;

    public string SelectedStatusText => TripStatusNames.GetStatusText(status);

    public string FollowingOrSelected => CanSelect ? "selected" : "following";

    /// <summary>
    /// Picking up, the riders ticked are the ones on board; the others become No Show where the
    /// company allows it.
    /// </summary>
    public string SelectAllCaption => status == TripStatus.DropoffEnroute ? "All on board" : "Select all";

    /// <summary>
    /// Unticked riders are marked No Show when the company allows it and the riders are loading.
    /// </summary>
    public bool NoShowsUnselected => new Services.Storage.StorageService().GetCompany()?.AllowNoShow == true && status == TripStatus.DropoffEnroute;

    /// <summary>
    /// Past the ride to the drop off, the change asks for the signatures completing a trip needs.
    /// </summary>
    public bool SignaturesCollected => status > TripStatus.DropoffEnroute;

    public ICommand DriverSignatureSubmitted { get; }

    public bool DriverSignatureButtonVisible => SignaturesCollected && settings.AllowDriverSignature;

    public Color DriverSignatureButtonColor => AllRequiredDriverSignaturesObtained() ? Colors.Color4 : Colors.Color5;

    public bool ClientSignatureRequired(Trip trip) =>
        SignaturesCollected && settings.ClientSignatureRequired(SignatureType.TripAttestation, trip.SignatureMode);

    public bool AllRequiredClientSignaturesObtained() =>
        Entries.Where(e => e.Selected).All(e => !ClientSignatureRequired(e.Trip) || e.Trip.HasClientSignature);

    public bool AllRequiredDriverSignaturesObtained() =>
        Entries.Where(e => e.Selected).All(e => !SignaturesCollected
            || !settings.DriverSignatureRequired(SignatureType.TripAttestation, e.Trip.SignatureMode)
            || e.Trip.HasDriverSignature);
}
