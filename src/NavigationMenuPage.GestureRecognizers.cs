/*
 * Attaches tap recognizers to three menu labels so that tapping them closes the menu, logs out the
 * driver or logs out the company.
 */
using Serilog;
namespace fenrator;

public partial class NavigationMenuPage : ContentPage
{
    private void SetupGestureRecognizers()
	{
		// If LogAndCatch returns true, the exception is swallowed and any recognizers already
		// added stay attached; otherwise it propagates.
		try
		{
			var closeMenuRecognizer = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			closeMenuRecognizer.Tapped += CloseMenuRecognizerTapped;
			var logoutDriverTapGestureRecognizer = new TapGestureRecognizer();
			logoutDriverTapGestureRecognizer.Tapped += LogoutDriver;
			var logoutCompanyTapGestureRecognizer = new TapGestureRecognizer();
			logoutCompanyTapGestureRecognizer.Tapped += LogoutCompany;
			// Each call adds another recognizer, so running this setup twice makes one tap fire
			// its handler twice.
			CloseMenuLabel.GestureRecognizers.Add(closeMenuRecognizer);
			LogoutLabel.GestureRecognizers.Add(logoutDriverTapGestureRecognizer);
			LogoutCompanyLabel.GestureRecognizers.Add(logoutCompanyTapGestureRecognizer);
		}
		catch (Exception e) when (ExceptionFilterUtility.LogAndCatch(e))
		{
		}
	}
}
