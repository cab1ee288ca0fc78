/*
 * Shows a modal page that collects an odometer reading and accepts it only between a starting
 * value and 999,999,999. The constructor takes that starting value from storage; if none is
 * stored, it uses the last reading and saves it. On submit, the starting value is refreshed from
 * the API when the reply parses as a decimal, and otherwise reread from storage. A valid reading
 * is queued outbound when the page was opened from trip detail, or announced with a message when
 * opened from the checklist. It is then saved, broadcast, and the modal is popped.
 */
#pragma warning disable CA1416
namespace fenrator;

using System.Globalization;
using Constants;
using Enums;
using Models;
using Services.API;
using Services.Storage;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class OdometerEntryPage : ContentPage
{
    private readonly APIService<string> odometerApi;
    private readonly Screen screen;
    private readonly StopType stopType;
    private readonly StorageService storageService;
    private readonly int tripId;
    /// <summary>
    /// Lower bound for accepted readings; not readonly because the submit handler refreshes it.
    /// </summary>
    private decimal odometerStart;

    public OdometerEntryPage(Screen screen, decimal odometer, int tripID = 0, StopType stopType = StopType.None)
    {
        try
        {
            this.InitializeComponent();
            this.storageService = new StorageService();
            this.odometerApi = new APIService<string>();
            this.screen = screen;
            this.tripId = tripID;
            this.stopType = stopType;
            var odometerStartRead = this.storageService.GetDecimalSetting(DriverInfoKey.VehicleOdometerStart);
            var odometerRead = this.storageService.GetDecimalSetting(DriverInfoKey.VehicleOdometer);

            // Negative stored values are clamped to 0, so -5 becomes 0 and is then treated as
            // unset below.
            if (odometerStartRead < 0)
            {
                odometerStartRead = 0;
            }

            if (odometerRead < 0)
            {
                odometerRead = 0;
            }

            // A start of 0 counts as unset: with start 0 and last reading 12000, the start becomes
            // 12000 and is written back so later reads see it.
            if (odometerStartRead != 0)
            {
                this.odometerStart = odometerStartRead;
            }
            else
            {
                this.odometerStart = odometerRead;
                this.storageService.SetProperty(DriverInfoKey.VehicleOdometerStart, this.odometerStart.ToString(CultureInfo.InvariantCulture));
            }

            if (Device.RuntimePlatform == "iOS")
            {
                this.OdometerEntryStackLayout.VerticalOptions = LayoutOptions.CenterAndExpand;
            }

            // Formatted with the current culture, matching the culture-default TryParse on submit.
            this.OdometerEntry.Text = odometer.ToString();
            this.SubmitButton.Clicked += this.OnSubmitButtonClicked;
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {
        }
    }

    protected override bool OnBackButtonPressed()
    {
        try
        {
            // Returning true marks the back press as handled, so the hardware back button does not
            // dismiss the page.
            return true;
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {
            return false;
        }
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        try
        {
            base.OnSizeAllocated(width, height);
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {
        }
    }

    private async void OnSubmitButtonClicked(object sender, EventArgs e)
    {
        try
        {
            // Blocks repeat taps while the API call and alerts are awaited; the finally block
            // re-enables it.
            this.SubmitButton.IsEnabled = false;
            // A failed parse leaves odometer at 0, which fails the lower-bound check unless the
            // start is 0.
            decimal.TryParse(this.OdometerEntry.Text, out var odometer);
            var authCode = this.storageService.GetStringSetting(CodeSettingKey.AuthCodeKey);

            // Only a reply that parses as a decimal replaces the stored start; anything else falls
            // back to storage.
            if (decimal.TryParse(
                await this.odometerApi.GetSingleAsync(ApiEndPoint.GetOdometerReading, new PassengerIdInfo<string>(authCode)),
                out var odometerStartResponse))
            {
                this.storageService.SetProperty(DriverInfoKey.VehicleOdometerStart, odometerStartResponse.ToString(CultureInfo.InvariantCulture));
                this.odometerStart = odometerStartResponse;
            }
            else
            {
                this.odometerStart =
                    this.storageService.GetDecimalSetting(DriverInfoKey.VehicleOdometerStart);
            }

            // Read again after the call, so the reading stored is the entry's text as submitted.
            decimal.TryParse(this.OdometerEntry.Text, out var readingToStore);

            // With start 12000, an entry of 11500 shows this alert and returns, while 12000 itself
            // is accepted.
            if (odometer < this.odometerStart)
            {
                await (Application.Current?.MainPage?.DisplayAlert(
                           "Verify Odometer Reading",
                           $"The value you've entered is too low. Please enter a value between {this.odometerStart} and 999,999,999",
                           "Ok") ?? Task.CompletedTask);
                return;
            }

            if (odometer > 999999999)
            {
                await (Application.Current?.MainPage?.DisplayAlert(
                           "Verify Odometer Reading",
                           $"The value you've entered is too high. Please enter a value between {this.odometerStart} and 999,999,999",
                           "Ok") ?? Task.CompletedTask);
                return;
            }

            // Other screens skip both branches but still save and broadcast the reading.
            if (this.screen == Screen.Checklist)
            {
                MessagingCenter.Send(this, "OdometerComplete");
            }
            else if (this.screen == Screen.TripDetail)
            {
                // Queued for later sending with the auth code reread from storage and the reading
                // parsed after the API call.
                this.storageService.AddOutbound(
                    ApiEndPoint.SetTripOdometerReading,
                    new TripOdometerReadingPost(this.storageService.GetStringSetting(CodeSettingKey.AuthCodeKey), readingToStore, this.tripId, this.stopType.ToStopTypeChar()));
            }

            this.storageService.SetProperty(
                DriverInfoKey.VehicleOdometer,
                readingToStore.ToString(CultureInfo.InvariantCulture));
            // Subscribers receive the raw entry text, not the parsed decimal.
            MessagingCenter.Send(this, "OdometerChange", this.OdometerEntry.Text);
            await this.Navigation.PopModalAsync();
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {
        }
        finally
        {
            // Runs after early returns and caught exceptions alike.
            this.SubmitButton.IsEnabled = true;
        }
    }
}
