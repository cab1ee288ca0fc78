/*
 * Shows a dimmed popup warning that the user is beyond the allowed distance from a stop; tapping
 * OK closes it.
 */
using CommunityToolkit.Maui.Views;

namespace fenrator;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class TooFarFromStopPopup : Popup
{
    public TooFarFromStopPopup(int maximumDistance, Models.StopType stopType)
	{
		InitializeComponent();

        Color = Color.FromRgba(0, 0, 0, 75);

        string stopName = stopType == Models.StopType.Pickup ? "pickup" : "drop off";
        string completionStatus = stopType == Models.StopType.Pickup ? "No Show" : "Completed";

        // The label's existing XAML text is the format template, filled with the distance, the
        // stop wording and the status.
        MessageLabel.Text = string.Format(MessageLabel.Text, maximumDistance, stopName, completionStatus);

        OkButton.Clicked += OnOkButtonClicked;
    }

    private void OnOkButtonClicked(object sender, EventArgs e)
    {
        Close();
    }
}
