/*
 * Shows an arrival notice for a trip's pickup or dropoff, filling XAML text templates from the
 * location. Each button sends the trip id through MessagingCenter, as "Close" or
 * "ArrivedAtLocation", and then closes the popup. Viewing a pickup may then open a
 * passenger-on-board popup.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Graphics;
using fenrator.Models;
using fenrator.Utilities;

namespace fenrator;
public partial class ArrivedAtLocationPopup : Popup
{
    private readonly Company company;
    private readonly LocationInfo locationInfo;
    public ArrivedAtLocationPopup(Company company, LocationInfo locationInfo)
	{
		InitializeComponent();
		// The integer overload takes 0–255 channels, so the black background is 75/255, about 29%
		// opaque.
		Color = Color.FromRgba(0, 0, 0, 75);
        // The XAML text is a format template: address, lowercase kind, client name, capitalized
        // kind.
        MessageLabel.Text = string.Format(
            MessageLabel.Text,
            locationInfo.StreetAddress,
            locationInfo.IsPickup ? "pickup" : "dropoff",
            locationInfo.ClientName,
            locationInfo.IsPickup ? "Pickup" : "Dropoff"
            );
        ViewButton.Text = string.Format(ViewButton.Text, locationInfo.IsPickup ? "Pickup" : "Dropoff");
        CloseButton.Clicked += OnCloseButtonClicked;
        ViewButton.Clicked += OnViewButtonClicked;
        this.company = company;
        this.locationInfo = locationInfo;
	}

    void OnCloseButtonClicked(object sender, EventArgs e)
    {
        try
        {
            MessagingCenter.Send(this, "Close", locationInfo.TripId);
            Close();
        }
        catch (Exception ex) when (ex.LogAndCatch()) { }
    }
    async void OnViewButtonClicked(object sender, EventArgs e)
    {
        try
        {
            MessagingCenter.Send(this, "ArrivedAtLocation", locationInfo.TripId);
            Close();
            // This runs after Close and only for pickups when the company allows en-route.
            if (company.AllowEnRoute && locationInfo.IsPickup)
                await AppExtensions.ShowPopupAsync(new PassengerOnBoardPopup(locationInfo, company.AllowNoShow));
        }
        catch (Exception ex) when (ex.LogAndCatch()) { }
    }
}
