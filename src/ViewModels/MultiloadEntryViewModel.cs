/*
 * Models a rider's row in a shared-ride change. It reads its selectability, No Show state and
 * signature-button visibility from the parent MultiloadViewModel. Its own state is the tick and
 * the trip's client-signature flag.
 */
using System.Windows.Input;
using fenrator.Models;

namespace fenrator.ViewModels;

/// <summary>
/// One rider of a shared ride: whether the change applies to them, and their signature.
/// </summary>
public class MultiloadEntryViewModel : ViewModelBase
{
    private readonly MultiloadViewModel parent;
    /// <summary>
    /// Every rider starts ticked, so the change covers all of them until some are unticked.
    /// </summary>
    private bool selected = true;

    public MultiloadEntryViewModel(MultiloadViewModel parent, Trip trip)
    {
        this.parent = parent;
        Trip = trip;
        // Signing marks the trip and refreshes the button colour, which turns Color4 once signed.
        ClientSignatureSubmitted = new Command(() =>
        {
            Trip.HasClientSignature = true;
            OnPropertyChanged(nameof(SignatureButtonColor));
        });
    }

    public Trip Trip { get; }

    public bool CanSelect => parent.CanSelect;

    public bool Selected
    {
        get => selected;
        set
        {
            if (SetProperty(ref selected, value))
            {
                // IsNoShow depends on Selected, so its notice is raised alongside it.
                OnPropertyChanged(nameof(IsNoShow));
            }
        }
    }

    public string FormattedClientName => Trip.ClientName;

    public bool IsNoShow => !Selected && parent.NoShowsUnselected;

    public bool ClientSignatureButtonVisible => parent.SignaturesCollected && parent.ClientSignatureRequired(Trip);

    public Color SignatureButtonColor => Trip.HasClientSignature ? Colors.Color4 : Colors.Color5;

    public ICommand ClientSignatureSubmitted { get; }
}
