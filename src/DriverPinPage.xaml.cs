/*
 * Handles the PIN step of driver sign-in. The constructor sets up the page for the driver picked
 * earlier, clears any stored PIN and, for some app versions, asks the server whether an upgrade is
 * needed. On login, DriverLogin_Click authenticates the company again, copies its settings into
 * storage, trades the driver ID and PIN for an auth code and passes that code to the static
 * LoginDriver. LoginDriver reads some of those stored settings back, checks location permission,
 * loads the driver, starts background jobs and picks the next page from the driver's role, vehicle
 * and checklist state. It returns a LoginStatus that the click handler turns into a message, so
 * the settings must be written before LoginDriver runs.
 */
#region using

using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using fenrator.Constants;
using fenrator.Messaging;
using fenrator.Models;
using fenrator.Services;
using fenrator.Services.API;
using fenrator.Services.Device;
using fenrator.Services.Navigation;
using fenrator.Services.Storage;
using fenrator.ShinyServices;
using fenrator.Utilities;
using fenrator.ViewModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using DeviceInfo = fenrator.Models.DeviceInfo;
using Location = Microsoft.Maui.Devices.Sensors.Location;

#endregion using

namespace fenrator
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DriverPinPage : ContentPage
    {
        #region Fields

        /// <summary>
        /// Created in the constructor and passed into LoginDriver, so settings written by the click
        /// handler are read back through this same instance.
        /// </summary>
        private readonly IStorageService storageService;
        private readonly IChecklistOdometerSettings checklistOdometerSettings;
        private readonly NavigationService navigationService;
        private readonly DeviceService deviceService;
        /// <summary>
        /// Its EmployeeId becomes driverID in the login request; the click handler uses a
        /// null-conditional read, so a null driver sends no ID instead of throwing.
        /// </summary>
        private readonly DriverViewModel selectedDriver;

        #endregion Fields

        #region Constructors

        public DriverPinPage(DriverViewModel selectedDriver)
        {
            // The whole body is one try, so an exception in any step is logged by the filter and
            // swallowed, and every step after it is skipped.
            try
            {
                // Must run before anything else because the following lines touch XAML-named
                // elements such as ActivityIndicator, BackButton and lastFourOfLicenseLabel.
                InitializeComponent();
                storageService = new StorageService();
                checklistOdometerSettings = new ChecklistOdometerSettings(storageService);

                // ensure activity indicator is off before showing main content
                ActivityIndicator.IsRunning = false;

                navigationService = new NavigationService();
                deviceService = new DeviceService();
                // Read once here and used twice: to decide whether to run the upgrade check and to
                // build the version text shown for the driver.
                DeviceInfo deviceInfo = deviceService.GetDeviceInfo();

                BindingContext = selectedDriver;
                this.selectedDriver = selectedDriver;  //need to save as this will get passed to API from binding context
                // Sends the LoginInfo screen's navigation entry with IsEnabled false while the PIN
                // page is showing.
                var navItem = new MessageCenterArg() { Screen = ParentPage.LoginInfo, IsEnabled = false };
                navigationService.ToggleNavItemActive(navItem);

                navigationService.HideMenuItems();

                // Check LoginMode (Block unless Driver) Restriction
                var company = storageService.GetCompany();
                // Hides the on-screen back button when the company's RestrictToDriver equals
                // LoginMode.Authorized; OnBackButtonPressed applies the same test to the hardware
                // back button.
                if (company.RestrictToDriver == (int)LoginMode.Authorized)
                {
                    BackButton.IsVisible = false;
                }

                // The match ignores case, so a version such as "2.4.1" is checked and "2.4.1S" is
                // not. VersionCheck is async void, so the constructor goes on without waiting for
                // the server.
                if (!deviceInfo.FenraTorVersion.ContainsIgnoreCase("s"))
                {
                    // only verify app version on Production
                    VersionCheck();
                }

                if (company.AllowNonDriverLogin)
                {
                    // When the company allows non-driver login, the last-four-of-license hint is
                    // hidden.
                    lastFourOfLicenseLabel.IsVisible = false;
                }

                // Prefixes the device version with "v", so "2.4.1" becomes "v2.4.1" on the bound
                // view model.
                selectedDriver.Version = "v" + deviceInfo.FenraTorVersion;

                //Clear stored pin
                storageService.SetProperty(AppSettingKey.StoredDriverPin, "");
                // The PIN and its hash are both blanked whenever the page opens; DriverLogin_Click
                // writes them again only after the server has returned an auth code.
                storageService.SetProperty(AppSettingKey.StoredDriverPinHash, "");

                //clear selected trip detal
                App.TripListAndDetailViewModel.SelectedTripDetail = null;
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
            }
        }

        #endregion Constructors

        #region Methods

#pragma warning disable IDE1006 // Naming Styles

        /// <summary>
        /// Sends the app version and OS version to the CheckVersion endpoint and reads the reply as
        /// a bool. Only a reply that bool.TryParse reads as true, such as "true" or "True", starts
        /// the prompt. A null, empty or unreadable reply does nothing. Because the method is async
        /// void, exceptions cannot reach the constructor; the filter logs them.
        /// </summary>
        private async void VersionCheck()
#pragma warning restore IDE1006 // Naming Styles
        {
            try
            {
                DeviceInfo deviceInfo = deviceService?.GetDeviceInfo();
                CheckVersion deviceVersion = new CheckVersion();
                deviceVersion.deviceVersion = deviceInfo?.FenraTorVersion;
                deviceVersion.platform = deviceInfo?.OSVersion;

                APIService<string> dataService = new APIService<string>();
                var response = await dataService.PostAsync(ApiEndPoint.CheckVersion, deviceVersion, false);
                if (bool.TryParse(response, out bool shouldUpgradeApp) && shouldUpgradeApp)
                {
                    // When there is no current app or main page, the fallback is a completed false
                    // task, so the prompt counts as declined and no store page opens.
                    if (await (App.Current?.MainPage?.DisplayAlert("Check App Version", "You do not have the updated version. Do you want to update it now?", "Yes", "No") ?? Task.FromResult(false)))
                    {
                        // Only iOS and Android have a case; on any other platform nothing is
                        // opened. The result of TryOpenAsync is ignored.
                        switch (Microsoft.Maui.Devices.DeviceInfo.Platform)
                        {
                            case DevicePlatform iOS when iOS == DevicePlatform.iOS:
                                await Launcher.TryOpenAsync(new Uri(AppUrl.IosUrl));
                                break;

                            case DevicePlatform android when android == DevicePlatform.Android:
                                await Launcher.TryOpenAsync(new Uri(AppUrl.AndroidUrl));
                                break;
                        }
                    }
                }
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
            }
        }

        /// <summary>
        /// Static, so it needs only an auth code, a storage service and a navigation service, not a
        /// page instance. It returns LocationRequired before the driver is fetched when location is
        /// required but not granted. It returns AuthenticationFailure when no driver comes back,
        /// and Success on every other path, each of which ends with a navigation.
        /// </summary>
        public static async Task<LoginStatus> LoginDriver(string authCode, IStorageService storageService, NavigationService navigationService)
        {
            // The auth code is stored and set on MobileDataService before any check below, so it
            // stays stored even when the method returns LocationRequired or AuthenticationFailure.
            storageService.SetProperty(CodeSettingKey.AuthCodeKey, authCode);
            App.MobileDataService.SetAuthToken(authCode);
            storageService.SetProperty(AppSettingKey.IsAPIReachable, "true");
            navigationService.ToggleNavControls(true);

            // These flags were written as strings by DriverLogin_Click from the company record, so
            // any caller of this method depends on them already being in storage.
            App.LogPosition = storageService.GetBooleanSetting("LogPosition");
            App.MobileDriverReceivedNotification = storageService.GetBooleanSetting("MobileDriverReceivedNotification");
            App.RequireLocation = storageService.GetBooleanSetting("RequireLocation");

            PermissionHelper permissionService = new PermissionHelper();
            bool locationPermissionGranted = await permissionService.LocationPermissionGrantedAsync();
            // The phone-permission result is discarded; only the location result affects the
            // login.
            await permissionService.PhonePermissionGrantedAsync();

            var jobManager = DependencyService.Get<BackgroundJobManagerService>();

            // Required with permission granted hides the location error. Required with no
            // permission shows it and stops here. Not required with no permission logs a warning
            // and goes on.
            if (App.RequireLocation)
            {
                if (!locationPermissionGranted)
                {
                    navigationService.ShowLocationErrorMessage();
                    return LoginStatus.LocationRequired;
                }

                navigationService.HideLocationErrorMessage();
            }
            else if (!locationPermissionGranted)
            {
                var properties = new List<object>();
                // The empty list is passed to the helper and then supplied as the property values
                // for the message template it returns.
                Serilog.Log.Logger.Warning(await LogDetailHelper.AppendDeviceDetailToMessageAsync(properties, "Permissionless-Login"), properties.ToArray());
            }

            if (locationPermissionGranted)
            {
                // The GPS listener starts whenever permission is granted, whether or not the
                // company requires location.
                await jobManager.StartGPSListener();
            }

            APIService<Driver> dataService = new APIService<Driver>();
            Driver driver = await dataService.GetSingleAsync(ApiEndPoint.GetDriver, new { token = authCode });
            if (driver == null)
            {
                //driver not found, which also means authtoken wasn't valid, failed login
                return LoginStatus.AuthenticationFailure;
            }

            // Old driver records are dropped before this driver is saved. The same identity fields
            // are also kept as separate string settings for later reads.
            storageService.DropAllDrivers();
            storageService.SetDriver(driver);
            storageService.SetProperty(DriverInfoKey.EmployeeIdKey, driver.EmployeeId.ToString());
            storageService.SetProperty(DriverInfoKey.DriverNameKey, driver.FullName);
            storageService.SetProperty(DriverInfoKey.VehicleIDKey, driver.VehicleID.ToString());
            // VehicleID 0 is treated as no vehicle. The "false"/"true" written to
            // HasAssignedVehicleKey is read back with GetBooleanSetting below to choose the route
            // for drivers.
            if (driver.VehicleID == 0)
            {
                storageService.SetProperty(DriverInfoKey.VehicleNameKey, "No Vehicle Assigned");
                storageService.SetProperty(EmptyTripListSettingKey.HasAssignedVehicleKey, "false");
                navigationService.UpdateVehicleName("No Vehicle Assigned");
            }
            else
            {
                storageService.SetProperty(DriverInfoKey.VehicleNameKey, driver.VehicleName);
                storageService.SetProperty(EmptyTripListSettingKey.HasAssignedVehicleKey, "true");
                navigationService.UpdateVehicleName(driver.VehicleName);
            }
            navigationService.UpdateDriverName(driver.FullName);

            // Attendant names are kept only for VehicleID greater than 0; otherwise null is stored
            // and sent. A negative ID therefore counts as an assigned vehicle above but still
            // clears the attendant names here.
            var newAttendantFirstName = driver.VehicleID > 0 ? driver.AttendantFirstName : null;
            var newAttendantLastName = driver.VehicleID > 0 ? driver.AttendantLastName : null;
            storageService.SetProperty("AttendantFirstName", newAttendantFirstName);
            storageService.SetProperty("AttendantLastName", newAttendantLastName);
            WeakReferenceMessenger.Default.Send(new AttendantNameChangedMessage
            {
                FirstName = newAttendantFirstName,
                LastName = newAttendantLastName
            });

            navigationService.ToggleDriverOnlyMenuItems(driver.IsDriver);

            var enableUnAssigned = storageService.GetBooleanSetting("ShowUnassignedTrips");
            // ShowUnassignedTrips comes from the company record, while CanDispatchTrips was
            // written by the click handler from the driver-permissions call; both are sent with
            // navigationService as the sender.
            MessagingCenter.Send(navigationService, "EnableUnassigned", enableUnAssigned);

            var enableMobileDispatch = storageService.GetBooleanSetting("CanDispatchTrips");
            MessagingCenter.Send(navigationService, "EnableMobileDispatch", enableMobileDispatch);

            // schedule these tasks without awaiting them as they are not dependent on the results of those calls
            var sendLoginPositionTask = Task.Run(async () =>
                 {
                     Location lastPosition = App.GetLastPosition(DependencyService.Get<BackgroundLocationStateService>(), storageService);
                     storageService.SetPosition(lastPosition);
                     await APIServiceShortcuts.LogLoginPosition(lastPosition);
                 });

            // Jobs start here for every successful path; the checklist path calls StartAllJobs a
            // second time after the background tasks finish.
            jobManager.StartAllJobs();

            // Non-drivers never reach the vehicle or checklist logic: they land on the punches
            // view when timekeeping is enabled, otherwise on a blank page.
            if (!driver.IsDriver)
            {
                if (storageService.GetCompany().TimekeepingEnabled)
                {
                    navigationService.NavigateToContentPage(new PunchesView());
                }
                else
                {
                    navigationService.NavigateToContentPage(new BlankPage());
                }
                navigationService.ShowMenuItems();
                return LoginStatus.Success;
            }

            // A driver with no vehicle goes straight to the trip list without any odometer or
            // checklist query.
            if (!storageService.GetBooleanSetting(EmptyTripListSettingKey.HasAssignedVehicleKey))
            {
                navigationService.UpdateDriverName(driver.FullName);
                navigationService.NavigateToContentPage(TripListAndDetailPage.GetInstance(true));
                navigationService.ShowMenuItems();
                return LoginStatus.Success;
            }

            navigationService.UpdateVehicleName(storageService.GetStringSetting(DriverInfoKey.VehicleNameKey));

            // Carries the auth code as the request body for the checklist-status query.
            var authentication = new Authentication { token = authCode };

            // schedule these tasks without awaiting them as we don't need to wait for the data to come back
            var getOdometerReadingTask = Task.Run(async () =>
                 {
                     APIService<string> dataService = new APIService<string>();
                     decimal.TryParse(await dataService.GetSingleAsync(ApiEndPoint.GetOdometerReading, new { token = authCode }), out decimal apiOdometerReading);

                     var settingsOdometerReading = storageService.GetDecimalSetting(DriverInfoKey.VehicleOdometer);
                     if (apiOdometerReading > settingsOdometerReading)
                     {
                         storageService.SetProperty(DriverInfoKey.VehicleOdometer, apiOdometerReading.ToString(CultureInfo.InvariantCulture));
                     }
                 });

            APIService<int> dataServiceInt = new APIService<int>();
            // The int reply is cast straight to the enum, so the nullable variable is never null.
            // Any number without a named member falls to the final else branch below.
            DriverChecklistCompleted? preTripChecklistCompletedResponse = (DriverChecklistCompleted)await dataServiceInt.GetSingleAsync(ApiEndPoint.HasVehicleChecklistEntries, authentication);
            var checklistOdometerSettings = new ChecklistOdometerSettings(storageService);
            var preTripChecklistRequired = checklistOdometerSettings.VehicleChecklistRequired(VehicleChecklistType.PreAssignment);

            // Error or None sets pre and post to false, PreAssignment sets pre true and post
            // false, PreAndPostAssignment sets both true, and any other value sets pre false and
            // post true. The warning shows only in the first and last cases, and only when a
            // pre-assignment checklist is required.
            if (preTripChecklistCompletedResponse == DriverChecklistCompleted.Error || preTripChecklistCompletedResponse == DriverChecklistCompleted.None)
            {
                storageService.SetProperty(EmptyTripListSettingKey.PreChecklistCompleteKey, "false");
                storageService.SetProperty(EmptyTripListSettingKey.PostChecklistCompleteKey, "false");
                App.TripListViewModel.IsChecklistWarningVisible = preTripChecklistRequired;
            }
            else if (preTripChecklistCompletedResponse == DriverChecklistCompleted.PreAssignment)
            {
                storageService.SetProperty(EmptyTripListSettingKey.PreChecklistCompleteKey, "true");
                storageService.SetProperty(EmptyTripListSettingKey.PostChecklistCompleteKey, "false");
                App.TripListViewModel.IsChecklistWarningVisible = false;
            }
            else if (preTripChecklistCompletedResponse == DriverChecklistCompleted.PreAndPostAssignment)
            {
                storageService.SetProperty(EmptyTripListSettingKey.PreChecklistCompleteKey, "true");
                storageService.SetProperty(EmptyTripListSettingKey.PostChecklistCompleteKey, "true");
                App.TripListViewModel.IsChecklistWarningVisible = false;
            }
            else
            {
                storageService.SetProperty(EmptyTripListSettingKey.PreChecklistCompleteKey, "false");
                storageService.SetProperty(EmptyTripListSettingKey.PostChecklistCompleteKey, "true");
                App.TripListViewModel.IsChecklistWarningVisible = preTripChecklistRequired;
            }

            // Goes to the trip list unless a pre-assignment checklist is required and the server
            // reported Error or None. That is the same case in which the warning above can show.
            if (!checklistOdometerSettings.VehicleChecklistRequired(VehicleChecklistType.PreAssignment)
                || (preTripChecklistCompletedResponse != DriverChecklistCompleted.Error
                    && preTripChecklistCompletedResponse != DriverChecklistCompleted.None))
            {
                navigationService.ShowMenuItems();
                navigationService.NavigateToContentPage(TripListAndDetailPage.GetInstance(true));
                return LoginStatus.Success;
            }
            else
            {
                // The checklist is loaded only to see whether it has items; an empty checklist
                // goes to the trip list without waiting for the background tasks.
                Checklist checklist = await Checklist.LoadFromApiAsync(new APIService<string>(), authCode, storageService);
                if (!checklist.Items.Any())
                {
                    navigationService.ShowMenuItems();
                    navigationService.NavigateToContentPage(TripListAndDetailPage.GetInstance(true));
                    return LoginStatus.Success;
                }

                navigationService.ShowMenuItems();
                navigationService.NavigateToContentPage(TripListAndDetailPage.GetInstance(true));

                // Run GetOdometerReading so the setting is updated in the background and let it finish before we move on.
                await Task.WhenAll(getOdometerReadingTask, sendLoginPositionTask);
                DependencyService.Get<BackgroundJobManagerService>().StartAllJobs();
            }

            return LoginStatus.Success;
        }

#pragma warning disable IDE1006 // Naming Styles

        /// <summary>
        /// Disables both buttons and starts the spinner for the whole sequence. The finally block
        /// clears the PIN field, re-enables the buttons and stops the spinner on every exit,
        /// including success and the early returns, which set the same values first.
        /// </summary>
        private async void DriverLogin_Click(object sender, EventArgs e)
#pragma warning restore IDE1006 // Naming Styles
        {
            try
            {
                LoginButton.IsEnabled = false;
                BackButton.IsEnabled = false;
                ActivityIndicator.IsRunning = true;

                // get company by code
                APIService<Company> serviceCompany = new APIService<Company>();
                // The company code comes from App.Current.Company; if either is null the request
                // carries a null code.
                CompanyCodePost post = new CompanyCodePost() { companyCode = App.Current?.Company?.Code };
                Company company = await serviceCompany.GetSingleAsync(ApiEndPoint.AuthenticateCompany, post);
                // A null company is reported as a connectivity problem, and the login stops before
                // anything is written to storage.
                if (company == null)
                {
                    HelpLabel.Text = "Authentication error. Check your internet connection.";
                    DriverPinEntry.Text = "";

                    LoginButton.IsEnabled = true;
                    BackButton.IsEnabled = true;
                    ActivityIndicator.IsRunning = false;
                    return;
                }

                if (App.Current != null)
                {
                    // The fresh company record replaces the current one before its Code is read
                    // again for the driver request below.
                    App.Current.Company = company;
                }

                // Every company setting is stored as its ToString text, so a bool true becomes
                // "True". LoginDriver later reads LogPosition, MobileDriverReceivedNotification,
                // RequireLocation and ShowUnassignedTrips back with GetBooleanSetting.
                App.CompanyName = company.Name;
                storageService.SetProperty("AllowVehicleChecklist", company.AllowVehicleChecklist.ToString());
                storageService.SetProperty("VehicleChecklistMode", company.VehicleChecklistMode.ToString());
                storageService.SetProperty("ShowPhoneNumbers", company.ShowPhoneNumbers.ToString());
                storageService.SetProperty("ConfirmCompletedOrNoShow", company.ConfirmCompletedOrNoShow.ToString());
                storageService.SetProperty("AllowClientSignature", company.AllowClientSignature.ToString());
                storageService.SetProperty("AllowDriverSignature", company.AllowDriverSignature.ToString());
                storageService.SetProperty("ClientSignatureRequired", company.ClientSignatureRequired.ToString());
                storageService.SetProperty("DriverSignatureRequired", company.DriverSignatureRequired.ToString());
                storageService.SetProperty("ShowUnableToSign", company.ShowUnableToSign.ToString());
                storageService.SetProperty("ImportAddressTolerance", company.ImportAddressTolerance.ToString());
                storageService.SetProperty("LocationFreshnessInMinutes", company.LocationFreshnessInMinutes.ToString());
                storageService.SetProperty("LogPosition", company.LogPosition.ToString());
                storageService.SetProperty("LockAutoRefresh", company.LockAutoRefresh.ToString());
                storageService.SetProperty("MultiloadTimeThreshold", company.MultiloadTimeThreshold.ToString());
                storageService.SetProperty("MuteNotifications", company.MuteNotifications.ToString());
                storageService.SetProperty("NotAtStopNotificationThreshold", company.NotAtStopNotificationThreshold.ToString());
                storageService.SetProperty("ShowChargeAndAccountInfoOption", company.ShowChargeAndAccountInfoOption.ToString());
                storageService.SetProperty("ShowLocationNames", company.ShowLocationNames.ToString());
                storageService.SetProperty("RequireChecklistSignature", company.RequireChecklistSignature.ToString());
                storageService.SetProperty("RequireLocation", company.RequireLocation.ToString());
                storageService.SetProperty("RequireOdometerReading", company.RequireOdometerReading.ToString());
                storageService.SetProperty("RequireTripOdometerReading", company.RequireTripOdometerReading.ToString());
                storageService.SetProperty("UseGeoCoordinates", company.UseGeoCoordinates.ToString());
                storageService.SetProperty("MobileDriverReceivedNotification", company.MobileDriverReceivedNotification.ToString());
                storageService.SetProperty("ArrivedAtLocationEnabled", company.ArrivedAtLocationEnabled.ToString());
                // The storage key says Tolerance while the company property says Threshold;
                // readers use the key.
                storageService.SetProperty("ArrivedAtLocationDistanceTolerance", company.ArrivedAtLocationDistanceThreshold.ToString());
                storageService.SetProperty("ArrivedAtLocationSpeedThreshold", company.ArrivedAtLocationSpeedThreshold.ToString());
                storageService.SetProperty("ArrivedAtLocationStrict", company.ArrivedAtLocationStrict.ToString());
                storageService.SetProperty("ShowUnassignedTrips", company.ShowUnassignedTrips.ToString());
                storageService.SetProperty("CompletedDistanceTolerance", company.CompletedDistanceTolerance.ToString());
                storageService.SetProperty("NoShowDistanceTolerance", company.NoShowDistanceTolerance.ToString());

                // api driver login (also returns the auth token)
                APIService<string> service = new APIService<string>();
                DeviceInfo deviceInfo = deviceService?.GetDeviceInfo();
                DriverPost driverPost = new DriverPost()
                {
                    companyCode = App.Current?.Company?.Code,
                    driverID = selectedDriver?.EmployeeId,
                    driverPin = DriverPinEntry.Text,
                    uuid = deviceInfo?.UniqueID,
                    phoneNum = deviceInfo?.PhoneNumber
                };
                // A null or empty reply is shown as an incorrect PIN, and the early return leaves
                // the auth token and stored PIN unset.
                var authCode = await service.GetSingleAsync(ApiEndPoint.AuthenticateDriver, driverPost);
                if (string.IsNullOrEmpty(authCode))
                {
                    HelpLabel.Text = "The pin you entered is incorrect.";
                    DriverPinEntry.Text = "";

                    LoginButton.IsEnabled = true;
                    BackButton.IsEnabled = true;
                    ActivityIndicator.IsRunning = false;
                    return;
                }

                // The token is set on MobileDataService before GetDriverPermissions is called on
                // it.
                App.MobileDataService.SetAuthToken(authCode);
                // Check if currently set ui dispatch permission and update local setting accordingly.
                var permissions = await Task.Run(() =>
                {
                    return App.MobileDataService.GetDriverPermissions();
                });

                // Stores "True" only when the call succeeded and the permission is set; a failed
                // result stores "False" without reading Value, because the && short-circuits.
                storageService.SetProperty("CanDispatchTrips", (!permissions.IsFailure && permissions.Value.CanDispatchTrips).ToString());

                storageService.SetProperty(AppSettingKey.StoredDriverPin, DriverPinEntry.Text);
                // The hash input pairs the PIN with today's short date string, which follows the
                // current culture, so the same PIN gives a different hash on another day or under
                // another date format.
                storageService.SetProperty(AppSettingKey.StoredDriverPinHash, deviceService.Hash(DriverPinEntry.Text, DateTime.Today.ToShortDateString()));

                // Stored trips are dropped before LoginDriver chooses the next page.
                storageService.DropAllTrips();

                // AuthenticationFailure and LocationRequired each get a message; any other
                // non-success status leaves the help text empty.
                var loginStatus = await LoginDriver(authCode, storageService, navigationService);
                if (loginStatus != LoginStatus.Success)
                {
                    string loginErrorText = string.Empty;
                    if (loginStatus == LoginStatus.AuthenticationFailure)
                    {
                        loginErrorText = "The PIN you entered is incorrect.";
                    }
                    else if (loginStatus == LoginStatus.LocationRequired)
                    {
                        loginErrorText = "Location access is required, please set location access to always allow in the permissions for the app.";
                    }
                    HelpLabel.Text = loginErrorText;
                    DriverPinEntry.Text = "";

                    LoginButton.IsEnabled = true;
                    BackButton.IsEnabled = true;
                    ActivityIndicator.IsRunning = false;
                    return;
                }
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
            }
            finally
            {
                //cleanup
                DriverPinEntry.Text = "";
                LoginButton.IsEnabled = true;
                BackButton.IsEnabled = true;
                ActivityIndicator.IsRunning = false;
            }
        }

        /// <summary>
        /// With the RestrictToDriver lock the press is consumed and nothing happens. Otherwise the
        /// driver list is opened and true is returned, so the platform's default back action does
        /// not run. If an exception occurs, false lets that default action run.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                var company = storageService.GetCompany();
                // A null company is checked here, unlike in the constructor, so the back button
                // still works when no company is stored.
                if (company is not null && company.RestrictToDriver == (int)LoginMode.Authorized)
                {
                    return true; // disable back button
                }

                NavigateToDriverList(null, EventArgs.Empty);

                return true;
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
                return false;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // Only wraps the base call so that a layout exception is logged and swallowed.
            try
            {
                base.OnSizeAllocated(width, height);
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
            }
        }

        /// <summary>
        /// Has the event-handler signature; OnBackButtonPressed also calls it directly with a null
        /// sender, which it ignores.
        /// </summary>
        private void NavigateToDriverList(object sender, EventArgs args)
        {
            try
            {
                navigationService.NavigateToContentPage(SelectDriverPage.GetInstance());
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
            }
        }

        #endregion Methods
    }
}
