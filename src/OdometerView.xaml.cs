/*
 * Shows a vehicle odometer reading as a row of one-character tiles and lets the driver replace it
 * through a modal entry page. The constructor creates the services and starts an asynchronous
 * fetch. A reading from the server that parses as a decimal is saved as both the current and the
 * start value; otherwise the larger of the two stored values is used. That path, and each later
 * reading parsed from an "OdometerChange" message, ends in PopulateLabelText, which rebuilds the
 * tiles.
 */
using fenrator.Services.API;
using fenrator.Services.Storage;
using fenrator.Models;
using fenrator.ViewModels;
using System.Globalization;
using fenrator.Constants;
using fenrator.Enums;

namespace fenrator
{
    public partial class OdometerView : ContentView
    {
        readonly APIService<string> odometerApi;
        /// <summary>
        /// Holds the reading now on screen, and hands it to the entry page as its starting value.
        /// </summary>
        readonly Odometer odometerValue;
        readonly StorageService storageService;

        public OdometerView()
		{
			try
			{
                InitializeComponent();
                odometerValue = new Odometer();
                odometerApi = new APIService<string>();
                storageService = new StorageService();
                // GetOdometer is async void, so the constructor returns before the request
                // completes, and the tiles appear only when it finishes.
                GetOdometer();
                EnterReadingButton.Clicked += OnEnterReadingButtonClicked;
            }
			catch (Exception exception) when (ExceptionFilterUtility.LogAndCatch(exception))
			{
			}
        }

		public void PopulateLabelText(string text)
		{
			try
			{
                // Clearing first makes each call replace the shown reading rather than append to
                // it. For example, "1234.5" yields six tiles, and the decimal point gets its own
                // tile.
                StackLayoutOdometerValue.Children.Clear();

                foreach (var character in text)
                {
                    var box = new Label
                    {
                        Text = character.ToString() ?? "",
                        TextColor = ViewModels.Colors.Color2,
                        FontAttributes = FontAttributes.Bold,
                        BackgroundColor = ViewModels.Colors.Color19,
                        Margin = new Thickness(2),
                        FontSize = 20,
                        WidthRequest = 20,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center
                    };
                    // Only phones and tablets set a size here; tablets enlarge each tile to 30,
                    // and other idioms keep the 20 set above.
                    switch (Microsoft.Maui.Devices.DeviceInfo.Idiom)
                    {
                        case var value when value == DeviceIdiom.Phone:
                            box.FontSize = 20;
                            box.WidthRequest = 20;
                            break;
                        case var value when value == DeviceIdiom.Tablet:
                            box.FontSize = 30;
                            box.WidthRequest = 30;
                            break;
                        default:
                            break;
                    }
                    StackLayoutOdometerValue.Children.Add(box);
                }
            }
			catch (Exception exception) when (ExceptionFilterUtility.LogAndCatch(exception))
			{
			}
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            try
            {
                // Any exception thrown during layout is logged by the filter and swallowed.
                base.OnSizeAllocated(width, height);
            }
            catch (Exception exception) when (ExceptionFilterUtility.LogAndCatch(exception))
            {
            }
        }

        async void GetOdometer()
        {
            // The request carries the stored auth code. A response that is not a decimal falls
            // through to the stored values.
            if (decimal.TryParse(await odometerApi.GetSingleAsync(ApiEndPoint.GetOdometerReading, new { AuthCode = storageService.GetStringSetting(CodeSettingKey.AuthCodeKey) }), out decimal odometerReading))
            {
                // Both keys get the same value, so the comparison in the fallback branch starts
                // out equal.
                storageService.SetProperty(DriverInfoKey.VehicleOdometer, odometerReading.ToString(CultureInfo.InvariantCulture));
                storageService.SetProperty(DriverInfoKey.VehicleOdometerStart, odometerReading.ToString(CultureInfo.InvariantCulture));
                odometerValue.OdometerReading = odometerReading;
            }
            else
            {
                var vehicleOdometer = storageService.GetDecimalSetting(DriverInfoKey.VehicleOdometer);
                var vehicleOdometerStart = storageService.GetDecimalSetting(DriverInfoKey.VehicleOdometerStart);

                // The shown reading is never below the start value. For example, a current value
                // of 1200 with a start of 1000 shows 1200, while 900 with a start of 1000 shows
                // 1000.
                if (vehicleOdometer >= vehicleOdometerStart)
                {
                    odometerValue.OdometerReading = vehicleOdometer;
                }
                else
                {
                    odometerValue.OdometerReading = vehicleOdometerStart;
                }
            }

            // The invariant culture keeps '.' as the decimal separator whatever the device locale,
            // matching the strings written to storage.
            PopulateLabelText(odometerValue.OdometerReading.ToString(CultureInfo.InvariantCulture));
        }

        async void OnEnterReadingButtonClicked(object? sender, EventArgs e)
        {
            try
            {
                // The earlier subscription is removed first, so each "OdometerChange" message
                // runs the handler once however often the button is clicked.
                MessagingCenter.Unsubscribe<OdometerEntryPage, string>(this, "OdometerChange");
                MessagingCenter.Subscribe<OdometerEntryPage, string>(this, "OdometerChange", (messageSender, arg) =>
                {
                    // Messages that do not parse are ignored. The tiles show the raw text, so
                    // "0012" displays four digits while the stored reading becomes 12.
                    if (decimal.TryParse(arg, out decimal odometerReading))
                    {
                        PopulateLabelText(arg);
                        odometerValue.OdometerReading = odometerReading;
                    }
                });
                // The entry page opens with the current reading as its starting value and reports
                // a new one through the message handled above.
                await Navigation.PushModalAsync(new OdometerEntryPage(Screen.Checklist, odometerValue.OdometerReading, 0, StopType.None));
            }
            catch (Exception exception) when (ExceptionFilterUtility.LogAndCatch(exception))
            {
            }
        }
    }
}
