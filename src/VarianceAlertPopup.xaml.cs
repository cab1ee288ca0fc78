using CommunityToolkit.Maui.Views;
using fenrator.Models;

namespace fenrator;

/// <summary>
/// Tells the driver that a trip was added, removed or changed. View opens the trip ("ViewVariance")
/// and X dismisses the alert ("CloseVariance"); both send the trip id.
/// </summary>
public partial class VarianceAlertPopup : Popup
{
    private readonly VarianceAlert varianceAlert;

    public VarianceAlertPopup(VarianceAlert varianceAlert, bool isFirstPopup)
    {
        InitializeComponent();
        this.varianceAlert = varianceAlert;
        // Only the first of several alerts dims the page, so stacked popups don't darken further.
        Color = Color.FromRgba(0, 0, 0, isFirstPopup ? 75 : 0);

        MessageLabel.Text = varianceAlert.AddedTrip
            ? $"Trip with {varianceAlert.FormattedPickUpTime} pickup added!"
            : varianceAlert.RemovedTrip
                ? $"Your {varianceAlert.FormattedPickUpTime} pickup has been removed!"
                : $"Your {varianceAlert.FormattedPickUpTime} pickup has changed!";
        // A removed trip has nothing to open.
        ViewButton.IsVisible = !varianceAlert.RemovedTrip;

        CloseButton.Clicked += (_, _) => CloseWith("CloseVariance");
        ViewButton.Clicked += (_, _) => CloseWith("ViewVariance");
    }

    private void CloseWith(string message)
    {
        try
        {
            MessagingCenter.Send(this, message, varianceAlert.ID);
            Close();
        }
        catch (Exception ex) when (ex.LogAndCatch())
        {
        }
    }
}
