/*
 * Lets a user enter a company code, checks it with an API call, and after the user confirms the
 * returned company name, stores that company on the app and navigates onward. The constructor
 * hides the nav controls and menu items, fills the view model's version and privacy link, and
 * passes the SelectCompany screen with IsEnabled false to the nav item toggle. The continue
 * handler reads the code from the view model and writes its feedback back there. Exceptions in
 * both go to a logging filter and are swallowed, so the page stays up even if setup stopped
 * partway.
 */
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace fenrator;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SelectCompanyPage : ContentPage
{
    private readonly Services.Navigation.NavigationService navigationService;
    private readonly Services.Storage.StorageService storageService;
    /// <summary>
    /// Set as the page's BindingContext, so the state that the handlers write here is what the
    /// bindings see.
    /// </summary>
    private readonly ViewModels.SelectCompanyViewModel viewModel;

    public SelectCompanyPage()
    {
        try
        {
            InitializeComponent();
            navigationService = new();
            storageService = new();
            Services.Device.DeviceService deviceService = new();
            Models.DeviceInfo deviceInfo = deviceService.GetDeviceInfo();
            
            navigationService.ToggleNavControls(false);
            navigationService.HideMenuItems();

            viewModel = new();
            viewModel.Version = "v" + deviceInfo.FenraTorVersion;
            viewModel.PrivacyPolicyUrl = Constants.StaticUrl.PrivacyPolicyURL;
            BindingContext = viewModel;

            // Update the nav item active state
            Models.MessageCenterArg msgArg = new()
            {
                Screen = Models.NavScreen.SelectCompany,
                IsEnabled = false,
            };
            navigationService.ToggleNavItemActive(msgArg);
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {
        }
    }

    protected override bool OnBackButtonPressed()
    {
        // Return true to prevent back navigation completely
        return true;
    }

    private async void OnContinueButtonClicked(object sender, EventArgs e)
    {
        try
        {
            // This is raised before the await and cleared in finally, so it resets on every path,
            // including the early return and caught exceptions.
            viewModel.IsProcessing = true;
            viewModel.HelpText = string.Empty;
            
            Services.API.APIService<Models.Company> apiService = new();
            Models.CompanyCodePost companyCodePost = new() { companyCode = viewModel.CompanyCode };
            Models.Company authedCompany = await apiService.GetSingleAsync(Constants.ApiEndPoint.AuthenticateCompany, companyCodePost);
            
            // A null result counts as an unrecognised code, and the user stays on this page.
            if (authedCompany == null)
            {
                viewModel.HelpText = "Please enter a valid company code and try again.";
                return;
            }
            else
            {
                if (await this.DisplayAlert("Verify Company Code", "Is " + authedCompany.Name + " the company you wanted?", "Yes", "No"))
                {
                    App.Current.Company = authedCompany;
                    navigationService.NavigateToDriverLoginOrList(authedCompany.Code);
                }
                else
                {
                    // BaseUrl is static, so clearing it affects every Company, not just this
                    // result.
                    Models.Company.BaseUrl = null;
                    viewModel.HelpText = "Please try again.";
                }
            }
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {
        }
        finally
        {
            viewModel.IsProcessing = false;
        }
    }

    private async void OnPrivacyPolicyTapped(object sender, EventArgs e)
    {
        try
        {
            // A null or malformed URL makes the Uri constructor throw, and that lands in the empty
            // catch, so the tap does nothing.
            await Microsoft.Maui.ApplicationModel.Launcher.OpenAsync(new Uri(viewModel.PrivacyPolicyUrl));
        }
        catch
        {
            // Error opening URL
        }
    }
}
