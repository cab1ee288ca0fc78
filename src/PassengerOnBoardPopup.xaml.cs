/*
 * Pickup prompt showing the client's name with three choices; each button broadcasts the trip id
 * under its own MessagingCenter message, then closes the popup.
 */
using CommunityToolkit.Maui.Views;

using Microsoft.Maui.Graphics;

using fenrator.Models;

namespace fenrator;

public partial class PassengerOnBoardPopup : Popup
{
	readonly int tripId;

	public PassengerOnBoardPopup(LocationInfo locationInfo, bool allowNoShow)
	{
		InitializeComponent();
		// Alpha 75 of 255 gives a semi-transparent black background.
		Color = Color.FromRgba(0, 0, 0, 75);

		// The label's XAML text is a format string whose placeholder receives the client name.
		MessageLabel.Text = string.Format(MessageLabel.Text, locationInfo.ClientName);

		// When no-show is disallowed the button is both hidden and disabled.
		NoShowButton.IsVisible = NoShowButton.IsEnabled = allowNoShow;

		CloseButton.Clicked += OnCloseButtonClicked;
		NoShowButton.Clicked += OnNoShowButtonClicked;
		EnRouteToDropoffButton.Clicked += OnEnRouteToDropoffButtonClicked;

		tripId = locationInfo.TripId;
	}

	void OnCloseButtonClicked(object? sender, EventArgs e)
	{
		try
		{
			// The message goes out before Close; if anything throws, the filter logs it and the
			// popup stays open.
			MessagingCenter.Send(this, "Close", tripId);

			Close();
		}
		catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
		{
		}
	}

	void OnNoShowButtonClicked(object? sender, EventArgs e)
	{
		try
		{
			MessagingCenter.Send(this, "PassengerNoShow", tripId);

			Close();
		}
		catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
		{
		}
	}

	void OnEnRouteToDropoffButtonClicked(object? sender, EventArgs e)
	{
		try
		{
			MessagingCenter.Send(this, "PassengerOnBoard", tripId);

			Close();
		}
		catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
		{
		}
	}
}
