/*
 * Turns navigation and menu requests into MessagingCenter messages sent on the main thread with
 * this service as sender, leaving subscribers elsewhere to change pages or controls. Most methods
 * just post a named message, sometimes with a page, flag, name or argument as payload.
 * NavigateToDriverLoginOrList first works out which page to show: it authenticates the company
 * code if no company is stored, then tries, in order, a driver already on a trip, a driver matched
 * by the device's phone number, and finally the company's chosen driver list.
 */
using CommunityToolkit.Maui.Views;
using fenrator.Constants;
using fenrator.Services.API;
using fenrator.Services.Storage;
using fenrator.Services.Device;
using Polly;
using Microsoft.Extensions.Http;
using fenrator.Models;
using fenrator.ViewModels;
using System.Text.RegularExpressions;
using System.Web;

namespace fenrator.Services.Navigation
{
    public class NavigationService
    {
        public void NavigateToContentPage(ContentPage destination)
        {
            try
            {
                // Subscribers must listen for this message name with NavigationService as the
                // sender type and ContentPage as the payload type; changing either stops delivery.
                MainThread.BeginInvokeOnMainThread(() => MessagingCenter.Send(this, "NavigateToContentPage", destination));
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
            }
        }

      

        /// <summary>
        /// Resolves the target page asynchronously on the main thread, then sends it under the same
        /// "NavigateToContentPage" message used for direct navigation.
        /// </summary>
        public void NavigateToDriverLoginOrList(string companyCode)
        {
            try
            {
                // The async lambda becomes an async void delegate, so a fault in the lookup or the
                // send cannot reach the catch below; it is caught and logged inside.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        var destination = await this.GetTheDriverLoginOrListForCurrentCompany(companyCode);
                        MessagingCenter.Send(this, "NavigateToContentPage", destination);
                    }
                    catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
                    {
                    }
                });
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
            }

        }

        public void ShowLocationErrorMessage()
        {
            try
            {
                MainThread.BeginInvokeOnMainThread(() => MessagingCenter.Send(this, "ShowLocationErrorMessage"));
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
            }
        }

        public void HideLocationErrorMessage()
        {
            try
            {
                MainThread.BeginInvokeOnMainThread(() => MessagingCenter.Send(this, "HideLocationErrorMessage"));
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
            }
        }

        public void ToggleNavControls(bool command)
        {
            try
            {
                // The flag is passed through as the payload; this service keeps no state of its
                // own.
                MainThread.BeginInvokeOnMainThread(() => MessagingCenter.Send(this, "ToggleNavControls", command));
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
            }
        }

        public void ToggleNavItemActive(MessageCenterArg arg)
        {
            try
            {
                MainThread.BeginInvokeOnMainThread(() => MessagingCenter.Send(this, "ToggleNavItemActive", arg));
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
            }
        }

        public void UpdateDriverName(string driverName)
        {
            try
            {
                // Each update message carries the new text as a string payload.
                MainThread.BeginInvokeOnMainThread(() => MessagingCenter.Send(this, "UpdateDriverName", driverName));
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
            }
        }

        public void UpdateVehicleName(string vehicleName)
        {
            try
            {
                MainThread.BeginInvokeOnMainThread(() => MessagingCenter.Send(this, "UpdateVehicleName", vehicleName));
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
            }
        }

        /// <summary>
        /// Returns the first page that applies, in the order below; it has no handler of its own,
        /// so API or storage failures reach the caller's catch and no navigation happens.
        /// </summary>
        private async Task<ContentPage> GetTheDriverLoginOrListForCurrentCompany(string companyCode)
        {
            // Fresh service instances are created for every lookup, so nothing is shared between
            // calls.
            var apiDriverListService = new APIService<Driver>();
            var storageService = new StorageService();
            var deviceService = new DeviceService();

            // A stored company skips authentication and is not copied onto App.Current here.
            var authedCompany = storageService.GetCompany();
            if (authedCompany == null)
            {
                // not logged in, authorize the company code first
                var apiCompanyService = new APIService<Company>();
                var companyCodePost = new CompanyCodePost() { companyCode = companyCode };

                // The authenticated company is put on App.Current but not written to storage here.
                // A code the service refuses goes back to company selection.
                authedCompany = await Task.Run(() => apiCompanyService.GetSingleAsync(ApiEndPoint.AuthenticateCompany, companyCodePost));
                App.Current.Company = authedCompany;
                if (authedCompany == null)
                {
                    return new SelectCompanyPage();
                }
            }

            // if we have a driver currently logged in AND that driver has a Trip or Jump in process we can head straight there
            // no need to wait for the checks to see if LoginMode or RestrictToDriver need to override
            var authCode = storageService.GetStringSetting(CodeSettingKey.AuthCodeKey);
            // The API is queried only when an auth code is stored, and the check runs on the
            // thread pool through Task.Run.
            if (!string.IsNullOrEmpty(authCode) && await Task.Run(APIServiceShortcuts.IsDriverCurrentlyWorking))
            {
                // Initialize Driver Login
                var navigationService = new NavigationService();
                // Any result other than Success falls through to the checks below instead of
                // returning.
                var driverAuthResult = await DriverPinPage.LoginDriver(authCode, storageService, navigationService);
                if (driverAuthResult == LoginStatus.Success)
                {
                    // A fresh page instance is requested, and the shared view model is set to show
                    // the trip list with the detail hidden.
                    var driverPage = TripListAndDetailPage.GetInstance(freshInstance: true);
                    App.TripListAndDetailViewModel.IsTripListVisible = true;
                    App.TripListAndDetailViewModel.IsTripDetailVisible = false;
                    return driverPage;
                }
            }

            

            // Reached when no driver is working or that login failed; for a company tied to a
            // device or in MDTMode, a driver is looked up by this device's phone number.
            if (authedCompany.RestrictToDriver == CompanyRestrictedDriverValue.RestrictToDevice || authedCompany.RestrictToDriver == CompanyRestrictedDriverValue.MDTMode)
            {
                Models.DeviceInfo deviceInfo = deviceService.GetDeviceInfo();
                // An empty number, as when the device withholds it, or one shorter than 10
                // characters skips the lookup; 10-character numbers use the first pattern and
                // longer ones the second.
                if (deviceInfo.PhoneNumber != null && deviceInfo.PhoneNumber.Length >= 10)
                {
                    var phoneNumberForDB = deviceInfo.PhoneNumber.Length == 10 ?
                     Regex.Replace(deviceInfo.PhoneNumber, @"(\d\d\d)(\d\d\d)(\d\d\d\d)", "$1$2$3") : // 10 digit phone number
                     Regex.Replace(deviceInfo.PhoneNumber, @"(\d)(\d\d\d)(\d\d\d)(\d\d\d\d)", "$1$2$3$4"); // 11 digit phone number
                    var driverListPost = new CompanyCodeWithPhoneNumPost() { companyCode = companyCode, mobileNum = phoneNumberForDB };
                    var driver = await Task.Run(() => apiDriverListService.GetSingleAsync(ApiEndPoint.GetDriverByMobileNum, driverListPost));
                    if (driver != null)
                    {
                        // A matched driver goes straight to the PIN page for that driver, while no
                        // match falls through to the list pages.
                        return new DriverPinPage(new DriverViewModel(driver));
                    }
                }
            }

            if (authedCompany.LoginMode == CompanyLoginModeValue.UseAlternateGrid)
            {
                // GetInstance returns a shared page, which fills its list again each time it is
                // shown to stay current.
                return SelectDriverPageAlternate.GetInstance();
            }

            // Default for any other login mode.
            return SelectDriverPage.GetInstance();
        }

        public void ShowMenuItems()
        {
            try
            {
                MainThread.BeginInvokeOnMainThread(() => MessagingCenter.Send(this, "ShowMenuItems"));
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
            }
        }

        public void ToggleDriverOnlyMenuItems(bool showThem)
        {
            try
            {
                // Subscribers must listen for "ShowNonDriverMenuItems" with the flag as payload;
                // this name differs from the method's.
                MainThread.BeginInvokeOnMainThread(() => MessagingCenter.Send(this, "ShowNonDriverMenuItems", showThem));
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
            }
        }

        public void HideMenuItems()
        {
            try
            {
                MainThread.BeginInvokeOnMainThread(() => MessagingCenter.Send(this, "HideMenuItems"));
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
            }
        }

        public void ToggleMenu()
        {
            try
            {
                MainThread.BeginInvokeOnMainThread(() => MessagingCenter.Send(this, "ToggleMenu"));
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
            }
        }

        public void StopTimer()
        {
            try
            {
                MainThread.BeginInvokeOnMainThread(() => MessagingCenter.Send(this, "StopTimer"));
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
            }
        }

        public void ToggleAutoRefresh()
        {
            try
            {
                // Subscribers listen for "ToggleTimer"; no payload is sent, so the subscriber
                // decides the new state.
                MainThread.BeginInvokeOnMainThread(() => MessagingCenter.Send(this, "ToggleTimer"));
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
            }
        }
    }
}
