/*
 * Code-behind for a trip detail panel that shows one trip, bound through a TripDetailsViewModel on
 * Root, and handles its buttons for calling, mapping, signing, taking, rejecting and reassigning
 * the trip. Handlers read the trip through the ViewModel property and write changes through
 * StorageService and the app-wide view models on App. They leave the panel by setting Root's
 * binding context and SelectedTripDetail to null together. A trip and its outbound counterpart are
 * stored under the same ID with opposite sign, so signature and rejection handling update both.
 * Modal pages are awaited by blocking a thread-pool task on a wait handle until the page
 * disappears, and most handlers log and swallow their own exceptions.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using fenrator.Constants;
using fenrator.Models;
using fenrator.Resources;
using fenrator.Services;
using fenrator.Services.API;
using fenrator.Services.Device;
using fenrator.Services.Navigation;
using fenrator.Services.Storage;
using fenrator.ShinyServices;
using fenrator.Utilities;
using fenrator.ViewModels;
using Serilog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using iOSPicker = Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific.Picker;
using UpdateMode = Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific.UpdateMode;
using Microsoft.Maui.Controls.Xaml;

namespace fenrator
{
    /// <summary>
    /// View representing trip details.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TripDetailsView : ContentView
    {
        /// <summary>
        /// Shared store for trips, settings and queued outbound requests; every handler below that
        /// reads or writes a trip goes through this one instance.
        /// </summary>
        private readonly StorageService storageService;
        private readonly ISignatureSettings signatureSettings;
        private readonly DeviceService deviceService;
        private readonly NavigationService navigationService;
        private readonly APIService<String> apiService;
        /// <summary>
        /// Set to true for the whole of OnBindingContextChanged and cleared in its finally block,
        /// so it is false again once that handler returns, even after an exception.
        /// </summary>
        private bool tripStatusChanging = false;
        /// <summary>
        /// Guards against recursion: OnBackLabelTapped nulls the binding context, which raises
        /// BindingContextChanged. Without this flag that handler would log a false error and call
        /// OnBackLabelTapped again.
        /// </summary>
        private bool inOnBackLabelTapped = false;

        /// <summary>
        /// True only while a handler is clearing the binding context after leaving or removing a
        /// trip. OnRejectTripButtonClicked returns early while it is set.
        /// </summary>
        public bool LoadingNewTrip
        {
            get;
            internal set;
        }

        /// <summary>
        /// Never returns null. When Root has no TripDetailsViewModel it builds a new one around an
        /// empty Trip on every read, so values written to that placeholder are not kept between
        /// reads.
        /// </summary>
        private TripDetailsViewModel ViewModel
        {
            get => Root.BindingContext as TripDetailsViewModel ?? new TripDetailsViewModel(new Trip());
        }

        public TripDetailsView()
        {
            try
            {
                // Named elements such as TripStatusPicker and Root exist only after this call, so
                // it must come before the picker setup and the subscriptions below.
                InitializeComponent();

                this.storageService = new StorageService();
                this.signatureSettings = new SignatureSettings(this.storageService);
                this.apiService = new APIService<String>();
                this.deviceService = new DeviceService();
                this.navigationService = new NavigationService();

                // On iOS the picker commits its selection only when the wheel is dismissed, so
                // scrolling through statuses does not fire a change for each item passed.
                iOSPicker.SetUpdateMode(TripStatusPicker.On<iOS>(), UpdateMode.WhenFinished);

                // Subscriptions
                MessagingCenter.Subscribe<PassengerOnBoardPopup, Int32>(this, Messages.PassengerOnBoard, (PassengerOnBoardPopup _, Int32 tripId) =>
                {
                    this.SetTripStatus(tripId, TripStatus.DropoffEnroute);
                });
                MessagingCenter.Subscribe<PassengerOnBoardPopup, Int32>(this, Messages.PassengerNoShow, (PassengerOnBoardPopup _, Int32 tripId) => {
                    this.SetTripStatus(tripId, TripStatus.NoShow);
                });
                // End of subscriptions

                Root.BindingContext = null;
                // Attached after the context is nulled above, so that initial reset does not run
                // the handler and send the view back.
                Root.BindingContextChanged += OnBindingContextChanged;
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
                // Nothing here
            }
        }

        /// <summary>
        /// Keeps only the digit characters and parses them as a 64-bit number, for example "(212)
        /// 555-0100" gives 2125550100. A value with no digits, or too many to fit in Int64, leaves
        /// the result at 0.
        /// </summary>
        private Int64 ExtractNumber(String original)
        {
            Int64 resultInt;
            Int64.TryParse(new String(original.Where(c => Char.IsDigit(c)).ToArray()), out resultInt);
            return resultInt;
        }

        /// <summary>
        /// Raised by TripSignaturePage and subscribed only while that page is shown. It marks both
        /// client and driver signatures as present on the bound model, the stored trip and the
        /// stored outbound trip.
        /// </summary>
        private void OnSignatureSubmitted(Object sender, EventArgs e)
        {
            if (this.ViewModel?.Model is Trip tripModel)
            {
                tripModel.HasClientSignature = true;
                tripModel.HasDriverSignature = true;
                // Update Trip that is stored in local storage
                var storedTrip = storageService.GetTrip(tripModel.ID);
                if (storedTrip != null)
                {
                    storedTrip.HasClientSignature = true;
                    storedTrip.HasDriverSignature = true;
                    storageService.SetTrip(storedTrip);
                }

                // Update corresponding outbound trip-signature is applying to Outbound Trip - UPDATE-SIGNATURE
                var outboundTrip = storageService.GetTrip(tripModel.ID * (-1));
                if (outboundTrip != null)
                {
                    outboundTrip.HasClientSignature = true;
                    outboundTrip.HasDriverSignature = true;
                    storageService.SetTrip(outboundTrip);
                }
                if (this.ViewModel != null)
                {
                    this.ViewModel.SignatureButtonBackColor = null;
                }
            }
        }

        /// <summary>
        /// Sends the user back to the list when the new context is not a usable
        /// TripDetailsViewModel, after logging the problem with device details appended. This is
        /// skipped while OnBackLabelTapped is itself clearing the context.
        /// </summary>
        private void OnBindingContextChanged(Object sender, EventArgs e)
        {
            tripStatusChanging = true;

            try
            {
                var localModel = this.Root.BindingContext as TripDetailsViewModel;
                if (!this.inOnBackLabelTapped && (localModel == null || localModel.Model == null))
                {
                    List<Object> additionalProperties = new List<Object>();
                    var error = LogDetailHelper.AppendDeviceDetailToMessage(additionalProperties, "TripDetailsView binding context is not of type TripDetailsViewModel or Model is null.");
                    Log.Logger.Error(error, additionalProperties.ToArray());
                    this.OnBackLabelTapped(this, EventArgs.Empty);
                }
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
                // Nothing here
            }
            finally
            {
                tripStatusChanging = false;
            }
        }

        protected override void OnSizeAllocated(Double width, Double height)
        {
            try
            {
                base.OnSizeAllocated(width, height);
                // Re-runs layout of the children after each size change.
                UpdateChildrenLayout();
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
                // Nothing here
            }
        }

        /// <summary>
        /// Back button clicked
        /// </summary>
        private void OnBackLabelTapped(Object sender, EventArgs args)
        {
            try
            {
                // Set before the context is cleared because that assignment re-enters
                // OnBindingContextChanged synchronously, and the flag is reset in finally.
                this.inOnBackLabelTapped = true;
                this.LoadingNewTrip = true;

                // Clears the panel's context and the app-wide selection in one assignment, then
                // lets the list and detail view model recompute which parts are visible.
                this.Root.BindingContext = App.TripListAndDetailViewModel.SelectedTripDetail = null;
                this.LoadingNewTrip = false;

                App.TripListAndDetailViewModel.UpdateViewContents();
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
                // Nothing here
            }
            finally 
            {
                inOnBackLabelTapped = false;
            }
        }

        private async void OnPickupPhoneButtonClicked(Object sender, EventArgs args)
        {
            try
            {
                // When PhoneNumbersByType is null the array is null, and ShowPhoneNumberList
                // returns without showing anything. Drop-off numbers are excluded here, and pickup
                // numbers in the drop-off handler below.
                var phoneNumbers = this.ViewModel.Model.PhoneNumbersByType?
                    .Where(phone => !String.IsNullOrWhiteSpace(phone.phoneNumber) && !PhoneNumberType.IsDropoff(phone.phoneNumberType)) // Shows only populated values.
                    .Select(phone => $"{phone.phoneNumberType} - {ExtractNumber(phone.phoneNumber):(###) ###-####}")
                    .ToArray();

                await this.ShowPhoneNumberList(phoneNumbers);
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
                // Nothing here
            }
        }

        private async void OnDropoffPhoneButtonClicked(Object sender, EventArgs args)
        {
            try
            {
                var phoneNumbers = this.ViewModel.Model.PhoneNumbersByType?
                    .Where(phone => !String.IsNullOrWhiteSpace(phone.phoneNumber) && !PhoneNumberType.IsPickup(phone.phoneNumberType)) // Shows only populated values.
                    .Select(phone => $"{phone.phoneNumberType} - {ExtractNumber(phone.phoneNumber):(###) ###-####}")
                    .ToArray();

                await this.ShowPhoneNumberList(phoneNumbers);
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
                // Nothing here
            }
        }

        /// <summary>
        /// Shows the numbers in an action sheet and dials the chosen one. The displayed text is
        /// parsed back into digits, so the sheet's labels are the only link to the original data.
        /// </summary>
        private async Task ShowPhoneNumberList(String[] phoneNumbers)
        {
            if (phoneNumbers == null || phoneNumbers.Length == 0)
            {
                return;
            }

            // With no current main page the result is null and the method returns at the next
            // check.
            String actionSheetResult = await (Application.Current?.MainPage?.DisplayActionSheet("Make call to:",
                                       "Cancel",
                                       null,
                                       phoneNumbers) ?? Task.FromResult((String)null));
            if (Util.IsNullOrBlank(actionSheetResult) || actionSheetResult == "Cancel")
            {
                return;
            }

            // Takes the text after the last " - " and strips it to digits. For example, "Home -
            // (212) 555-0100" gives 2125550100, dialled as tel:+12125550100. A result of 0 means
            // no digits were found, and nothing is dialled.
            var phoneParts = actionSheetResult.Split(" - ");
            Int64 phoneNumber = ExtractNumber(phoneParts.Last());
            if (phoneNumber == 0)
            {
                return;
            }

            // Dialling is tried only on phone and tablet idioms, and the +1 country prefix is
            // always added.
            if (Microsoft.Maui.Devices.DeviceInfo.Idiom == DeviceIdiom.Phone || Microsoft.Maui.Devices.DeviceInfo.Idiom == DeviceIdiom.Tablet)
            {
                await Launcher.OpenAsync($"tel:+1{phoneNumber}");
            }
        }

        /// <summary>
        /// Opens the pickup or drop-off location in a maps app. It uses coordinates when the
        /// UseGeoCoordinates setting is on and both parsed values are non-zero, and otherwise uses
        /// the street address with any trailing unit removed.
        /// </summary>
        private async void OnMapAddressButtonClicked(Object sender, EventArgs e)
        {
            try
            {
                Button button = (Button)sender;
                string address = "";
                double lat = 0;
                double lng = 0;
                //Pickup Button
                bool pickupTapped = button.Id == this.MapPickupAddressButton.Id;
                bool useGeocodes = storageService.GetBooleanSetting("UseGeoCoordinates");
                if (pickupTapped)
                {
                    // Geocodes are "lat,lng" with dot decimals in any culture. A bad value leaves
                    // the coordinate at 0, and either coordinate being 0 sends the code to the
                    // street address. A null geocode throws here.
                    string[] coordinates = this.ViewModel.Model.PickupGeocode.Split(',');
                    // A geocode with more or fewer than two comma-separated parts leaves both
                    // coordinates at 0, which selects the address path.
                    if(coordinates.Length == 2)
                    {
                        double.TryParse(coordinates[0], NumberStyles.Float, CultureInfo.InvariantCulture, out lat);
                        double.TryParse(coordinates[1], NumberStyles.Float, CultureInfo.InvariantCulture, out lng);
                    }   

                    if (lat == 0 || lng == 0 || !useGeocodes)
                    {
                        address = this.ViewModel.Model.PickupAddress;
                        // Strips a trailing unit that matches case-insensitively. For example, "12
                        // Main St Apt 4" with unit "apt 4" becomes "12 Main St ", and the Trim
                        // below removes the space.
                        if (this.ViewModel.Model.PickupUnit != null && (this.ViewModel.Model.PickupUnit.Length > 0) && this.ViewModel.Model.PickupAddress.EndsWith(this.ViewModel.Model.PickupUnit, StringComparison.OrdinalIgnoreCase))
                        {
                            address = this.ViewModel.Model.PickupAddress.Substring(0, this.ViewModel.Model.PickupAddress.Length - this.ViewModel.Model.PickupUnit.Length);
                        }
                    }
                }
                else // Dropoff Button
                {
                    string[] coordinates = this.ViewModel.Model.DropoffGeocode.Split(',');
                    // Coordinates are parsed here only when geocodes are enabled, but the check
                    // below also tests useGeocodes, so the outcome matches the pickup branch.
                    if (coordinates.Length == 2 && useGeocodes)
                    {
                        double.TryParse(coordinates[0], NumberStyles.Float, CultureInfo.InvariantCulture, out lat);
                        double.TryParse(coordinates[1], NumberStyles.Float, CultureInfo.InvariantCulture, out lng);
                    }

                    if (lat == 0 || lng == 0 || !useGeocodes)
                    {
                        address = this.ViewModel.Model.DropoffAddress;
                        if (this.ViewModel.Model.DropoffUnit != null && (this.ViewModel.Model.DropoffUnit.Length > 0) && this.ViewModel.Model.DropoffAddress.EndsWith(this.ViewModel.Model.DropoffUnit, StringComparison.OrdinalIgnoreCase))
                        {
                            address = this.ViewModel.Model.DropoffAddress.Substring(0, this.ViewModel.Model.DropoffAddress.Length - this.ViewModel.Model.DropoffUnit.Length);
                        }
                    }
                }

                // In the coordinate case, address is still the empty string, and it is used only
                // by the non-Android URL branch, which ignores it there.
                address = address.Trim();

                if (Device.RuntimePlatform == Device.Android)
                {
                    if (lat == 0 || lng == 0 || !useGeocodes)
                    {
                        // Exact, case-sensitive lookup on the trimmed street text; unmatched
                        // addresses are passed on unchanged.
                        var addressMappings = new Dictionary<String, String>
                        {
                            ["45 Sample Rd"] = "45 Sample",
                        };

                        String mappedAddress;

                        if (addressMappings.TryGetValue(address, out mappedAddress))
                        {
                            address = mappedAddress;
                        }

                        // The unit is left out because address already had it stripped, and city,
                        // region and postal code come from the same stop as the address.
                        Placemark placemark = new Placemark
                        {
                            CountryName = "United States",
                            Thoroughfare = address,
                            Locality = pickupTapped ? this.ViewModel.Model.PickupCity : this.ViewModel.Model.DropoffCity,
                            AdminArea = pickupTapped ? this.ViewModel.Model.PickupRegion : this.ViewModel.Model.DropoffRegion,
                            PostalCode = pickupTapped ? this.ViewModel.Model.PickupPostalCode : this.ViewModel.Model.DropoffPostalCode
                        };
                        // Both open calls are awaited, so a failure inside them is caught and
                        // logged by this handler.
                        await placemark.OpenMapsAsync();
                    }
                    else
                    {
                        // Reached only when geocodes are enabled and both coordinates parsed to
                        // non-zero values.
                        await Map.OpenAsync(lat, lng);
                    }

                        
                }
                else // iOS does not like the address +unitnumber so just highlight the streets
                {
                    // Every non-Android platform takes this branch. The destination becomes either
                    // the raw geocode text or "address+city,+region+postal", which OpenMap then
                    // escapes.
                    string url = ""; 
                    if (pickupTapped)
                    {
                        // With geocodes on, the raw "lat,lng" text is used as the destination when
                        // it parsed; otherwise the street address is, as on Android.
                        if (useGeocodes && lat != 0 && lng != 0)
                        {
                            url = this.ViewModel.Model.PickupGeocode;
                        } else
                        {
                            // For example, "12 Main St", "Springfield", "IL", "62701" give "12
                            // Main St+Springfield,+IL+62701", and OpenMap turns the spaces into
                            // "+".
                            url = (address + "+" + this.ViewModel.Model.PickupCity + ",+" + this.ViewModel.Model.PickupRegion + "+" + this.ViewModel.Model.PickupPostalCode);
                        }

                    }
                    else
                    {
                        if (useGeocodes && lat != 0 && lng != 0)
                        {
                            url = this.ViewModel.Model.DropoffGeocode;
                        } else
                        {
                            url = (address + "+" + this.ViewModel.Model.DropoffCity + ",+" + this.ViewModel.Model.DropoffRegion + "+" + this.ViewModel.Model.DropoffPostalCode);

                        }

                    }
                    // The URL is empty only when the geocode path was chosen without usable
                    // coordinates or all the address parts were empty, so in those cases no map is
                    // opened.
                    if(url != "")
                    {
                        this.OpenMap(url);
                    }
                }
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
                // Nothing here
            }
        }

        /// <summary>
        /// Moves the status picker one step forward by setting the view model index, which drives
        /// the status change. It stops at the end of the list and never steps onto the
        /// GoBackToDispatched entry.
        /// </summary>
        private void OnNextButtonClicked(Object sender, EventArgs e)
        {
            try
            {
                var currentStatusIndex = this.ViewModel.SelectedTripStatusIndex;
                var nextStatusIndex = currentStatusIndex + 1;

                var source = this.ViewModel.TripStatusListItems;
                // For example, with index 2 and four items, index 3 is selected unless item 3 is
                // GoBackToDispatched. At index 3 nothing happens.
                if (source.Count > nextStatusIndex && source[nextStatusIndex].Id != (Int32)TripStatus.GoBackToDispatched)
                {
                    this.ViewModel.SelectedTripStatusIndex = nextStatusIndex;
                }
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
                // Nothing here
            }
        }

        private async void OnRejectTripButtonClicked(Object sender, EventArgs e)
        {
            // IsProcessing stays true from before the API call until the end of the handler, so a
            // second tap during the request is ignored.
            if (this.LoadingNewTrip || this.ViewModel == null || this.ViewModel.IsProcessing)
            {
                // Do not process duplicate calls or loading a new Trip
                return;
            }

            try
            {
                Trip localTripModel = this.ViewModel?.Model;
                if (localTripModel != null)
                {
                    // Only an explicit false blocks rejection. When there is no selected detail,
                    // or the value is null, the request goes ahead.
                    if (App.TripListAndDetailViewModel.SelectedTripDetail?.CanRejectTrip == false)
                    {
                        // Cannot reject this trip anymore.
                        await (Application.Current?.MainPage?.DisplayAlert("Cannot reject trip", "The ability to reject this trip has expired. Contact your Dispatcher if you still need to reject this trip.", "OK") ?? Task.FromResult((Task)null));
                        return;
                    }

                    this.ViewModel.IsProcessing = true;

                    // Local data is removed only after the server accepts the rejection. A false
                    // result leaves everything in place and shows a retry message.
                    Boolean rejected = await APIServiceShortcuts.RejectTripAsync(localTripModel);
                    if (rejected)
                    {
                        this.LoadingNewTrip = true;

                        Trip tripToRemove = storageService.GetTrip(localTripModel.ID);
                        if (tripToRemove != null)
                        {
                            storageService.DeleteTrip(tripToRemove);
                            // IDs are recorded as absolute values, so a trip and its outbound
                            // counterpart both add the same positive number.
                            App.RecentlyCompletedTripIds.Add(Math.Abs(tripToRemove.ID));
                        }

                        ITripListItemViewModel localTripListTripModel = App.TripListViewModel.AllAvailableTrips.FirstOrDefault(t => t.ID == localTripModel.ID);
                        if (localTripListTripModel != null)
                        {
                            App.TripListViewModel.AllAvailableTrips.Remove(localTripListTripModel);
                        }

                        // Update associated outbound trip - REJECT-TRIP
                        Trip outboundTripToRemove = storageService.GetTrip(localTripModel.ID * (-1));
                        if (outboundTripToRemove != null)
                        {
                            storageService.DeleteTrip(outboundTripToRemove);
                            App.RecentlyCompletedTripIds.Add(Math.Abs(outboundTripToRemove.ID));
                        }

                        // Reads the ID again through ViewModel, which still holds the rejected
                        // trip because the context is cleared only further down.
                        ITripListItemViewModel localTripListOutboundTripModel = App.TripListViewModel.AllAvailableTrips.FirstOrDefault(t => t.ID == this.ViewModel.Model.ID * (-1));
                        if (localTripListOutboundTripModel != null)
                        {
                            App.TripListViewModel.AllAvailableTrips.Remove(localTripListOutboundTripModel);
                        }

                        // LoadingNewTrip is true around this reset, so reject taps raised by the
                        // context change return early.
                        this.Root.BindingContext = App.TripListAndDetailViewModel.SelectedTripDetail = null;
                        this.LoadingNewTrip = false;

                        App.TripListAndDetailViewModel.UpdateViewContents();
                    }
                    else
                    {
                        await (Application.Current?.MainPage?.DisplayAlert("Cannot reject trip", "An error has occurred while rejecting this trip. Please try again in a moment. If the issue persists contact your Dispatcher.", "OK") ?? Task.FromResult((Task)null));
                    }

                    this.ViewModel.IsProcessing = false;
                }
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
                // A failed call or store is logged, and the button is usable again.
                this.ViewModel.IsProcessing = false;
            }
        }

        private async void OnSignatureButtonClicked(Object sender, EventArgs e)
        {
            try
            {
                await ShowSignaturePageAsync();
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
                // Nothing here
            }
        }

        /// <summary>
        /// Shows the attestation signature page modally and returns only after it disappears.
        /// OnSignatureSubmitted is subscribed only for that period, so later pages do not reach
        /// this view. The flag passes through to the page.
        /// </summary>
        private async Task ShowSignaturePageAsync(Boolean tripBeingCompleted = false)
        {
            var tripModel = this.ViewModel.Model;
            Boolean showTripDetailsLink = false;
            TripSignaturePage signaturePage = new TripSignaturePage(SignatureType.TripAttestation, null, tripModel.ID, null, tripModel.SignatureMode, tripModel.HasClientSignature, tripModel.HasDriverSignature, tripBeingCompleted, false, showTripDetailsLink, tripModel.DriverAttestationMessage);
            // AutoReset with an initial unsignalled state, so the WaitOne below blocks until the
            // page's Disappearing event fires once.
            var waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
            signaturePage.Disappearing += (Object sender, EventArgs args) =>
            {
                waitHandle.Set();
            };
            signaturePage.SignatureSubmitted += this.OnSignatureSubmitted;

            await this.Navigation.PushModalAsync(signaturePage);

            // The wait runs on a thread-pool thread, so the UI thread stays free to show and
            // dismiss the modal while this method waits.
            await Task.Run(() => waitHandle.WaitOne());

            // Unsubscribed after the wait so a handler is not added again each time the page is
            // opened.
            signaturePage.SignatureSubmitted -= this.OnSignatureSubmitted;
        }

        /// <summary>
        /// After confirmation, the take-trip request is queued for the next background sync instead
        /// of being sent here. The trip is dropped from the available list and a sync job is
        /// started at once.
        /// </summary>
        private async void OnTakeTripButtonClicked(Object sender, EventArgs e)
        {
            try
            {
                if (await (Application.Current?.MainPage?.DisplayAlert("", "Are you sure you want to take this trip?", "Yes", "No") ?? Task.FromResult(false)))
                {
                    this.ViewModel.IsProcessing = true;
                    this.navigationService.ToggleNavControls(false);
                    TakeTripPost takeTrip = new TakeTripPost();
                    APIService<String> apiService = new APIService<String>();
                    // The request carries the stored auth code and the bound trip's ID, so it must
                    // be built before the binding context is cleared below.
                    takeTrip.token = storageService.GetStringSetting(CodeSettingKey.AuthCodeKey);
                    takeTrip.tripID = this.ViewModel.Model.ID;

                    // Mark trip for outbound trip occurring in the next sync cycle
                    this.storageService.AddOutbound(ApiEndPoint.TakeTrip, takeTrip, true, false);

                    // The result of the reachability probe is saved as the text of the boolean in
                    // the IsAPIReachable setting.
                    var connectionTest = await apiService.IsEndpointReachable(ApiEndPoint.TestConnection);
                    storageService.SetProperty(AppSettingKey.IsAPIReachable, connectionTest.ToString());

                    ITripListItemViewModel localTripListModel = App.TripListViewModel.AllAvailableTrips.FirstOrDefault(t => t.ID == takeTrip.tripID);
                    if (localTripListModel != null)
                    {
                        App.TripListViewModel.AllAvailableTrips.Remove(localTripListModel);
                    }

                    // Starts the data sync job, which sends queued outbound requests such as the
                    // one added above.
                    DependencyService.Get<BackgroundJobManagerService>().RunJob(BackgroundJobManagerService.dataSyncJobInfo);

                    this.ViewModel.IsProcessing = false;
                    this.navigationService.ToggleNavControls(true);

                    this.LoadingNewTrip = true;

                    // Leaves the detail panel in the same way as the back label, but without
                    // calling UpdateViewContents.
                    this.Root.BindingContext = App.TripListAndDetailViewModel.SelectedTripDetail = null;
                    this.LoadingNewTrip = false;
                }
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
                // Re-enables the take button and back label and restores the take button's text
                // colour after a failure partway through.
                this.ViewModel.IsProcessing = false;
                this.TakeTripButton.IsEnabled = true;
                this.BackLabel.IsEnabled = true;
                this.TakeTripButton.TextColor = ViewModels.Colors.Color2;
            }
        }

        /// <summary>
        /// Async void, so OpenMap returns to its caller before the launch finishes, and any failure
        /// is logged here.
        /// </summary>
        private async void OpenMap(string destinationAddress)
        {
            try
            {
                // Spaces become "+" for the query string, and "+" stays; other reserved
                // characters, such as "#" and "&", are escaped.
                await Launcher.TryOpenAsync(new Uri("http://maps.google.com/maps?daddr=" + Uri.EscapeDataString(destinationAddress).Replace("%20", "+").Replace("%2B", "+") + "&directionsmode=driving"));
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
                // Nothing here
            }
        }

        /// <summary>
        /// Opens the assignment picker for the trip's current driver and date and waits until it
        /// closes. The change is sent only when an assignment was chosen, and the view model is
        /// updated only after the server reports success.
        /// </summary>
        private async void OnSelectAssignmentButtonClicked(Object sender, EventArgs e)
        {
            try
            {
                var waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
                var viewModel = new SelectAssignmentViewModel(App.MobileDataService, this.ViewModel.Model.AssignedToDriver, this.ViewModel.Model.Date.Date);
                var tripAssignmentView = new SelectAssignmentView(viewModel);
                tripAssignmentView.Disappearing += (Object o, EventArgs args) =>
                {
                    waitHandle.Set();
                };           

                await this.Navigation.PushModalAsync(tripAssignmentView);

                // Blocks a thread-pool thread, not the UI thread, until the modal's Disappearing
                // event sets the handle.
                await Task.Run(() => waitHandle.WaitOne());

                var selectedAssignment = viewModel.SelectedAssignment;

                if (selectedAssignment == null)
                {
                    // Nothing to do as no new assignment has been selected.
                    return;
                }

                // The update call runs on a thread-pool thread, and the result is checked through
                // IsSuccess.
                var assignmentChangeResult = await Task.Run(() => App.MobileDataService.UpdateTripAssignment(this.ViewModel.Model.ID, selectedAssignment.Model));
                if (assignmentChangeResult.IsSuccess)
                {
                    // On success the trip list is shown and the detail panel hidden, and then an
                    // UpdateAssignments message is sent from this view.
                    App.TripListAndDetailViewModel.IsTripListVisible = true;
                    App.TripListAndDetailViewModel.IsTripDetailVisible = false;
                    this.ViewModel.SetAssignment(selectedAssignment.Model);

                    MessagingCenter.Send(this, "UpdateAssignments");
                }
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
                // Nothing here
            }
        }

        /// <summary>
        /// Determines if the status is going to be submitted while more than the allowed threshold away from the relevant location. Returns false if allowed threshold check is disabled.
        /// </summary>
        private Boolean IsFarFromStop(TripStatus selectedTripStatus)
        {
            // Only arrival, no-show and completion statuses are location-checked. Every other
            // status returns false.
            switch (selectedTripStatus)
            {
                case TripStatus.PickupArrived:
                case TripStatus.DropoffArrived:
                case TripStatus.NoShow:
                case TripStatus.Completed:
                    // No-show and completion each have their own tolerance key, and both arrival
                    // statuses share NotAtStopNotificationThreshold.
                    double notAtStopDistanceThreshold = storageService.GetDoubleSetting(selectedTripStatus switch
                    {
                        TripStatus.NoShow => CompanySettingKey.NoShowDistanceTolerance,
                        TripStatus.Completed => CompanySettingKey.CompletedDistanceTolerance,
                        _ => "NotAtStopNotificationThreshold"
                    });
                    // A negative threshold turns the check off. A threshold of 0 treats any
                    // non-zero distance as far.
                    if(notAtStopDistanceThreshold < 0)
                    {
                        // Do not check if distance check disabled.
                        return false;
                    }

                    double locationBasedActionsAge = storageService.GetDoubleSetting("LocationFreshnessInMinutes");
                    // A stored freshness of 0 falls back to 5 minutes.
                    if (locationBasedActionsAge == 0)
                    {
                        locationBasedActionsAge = 5;
                    }

                    var driverLastLocationTimestamp = storageService.GetDateTimeSetting(DriverLocationKey.LocationTimestamp);
                    // For example, with a 5-minute window, a location recorded 7 minutes ago
                    // returns false, while one recorded 3 minutes ago goes on to the distance
                    // check.
                    if (driverLastLocationTimestamp < DateTime.Now.AddMinutes(-locationBasedActionsAge))
                    {
                        // Location is stale, so a distance calculation would not be accurate anyway
                        return false;
                    }

                    // Pickup arrival and no-show are measured against the pickup geocode, and
                    // drop-off arrival and completion against the drop-off geocode.
                    var destinationCoordinates = GeocodedTrip.GeocodeFromString(selectedTripStatus is TripStatus.PickupArrived or TripStatus.NoShow
                        ? this.ViewModel.Model.PickupGeocode
                        : this.ViewModel.Model.DropoffGeocode);

                    var driverLastLocation = App.GetLastPosition(DependencyService.Get<BackgroundLocationStateService>(), this.storageService);
                    if (driverLastLocation?.IsValid() != true)
                    {
                        // Driver has no valid location set so cannot be far from (or close to) destination. Nothing more to check.
                        return false;
                    }

                    var driverLocation = new GeographicCoordinate { Latitude = driverLastLocation.Latitude, Longitude = driverLastLocation.Longitude };
                    var passengerStopLocation = new GeographicCoordinate { Latitude = destinationCoordinates.Latitude, Longitude = destinationCoordinates.Longitude }; 
                    var distanceInFeet = Util.GetLinearDistanceFeet(driverLocation, passengerStopLocation);
                    // Compares straight-line distance in feet. For example, with a threshold of
                    // 500, a driver 620 feet from the stop is far, and one 480 feet away is not.
                    return distanceInFeet > notAtStopDistanceThreshold;
                default:
                    return false;

            }
        }

        /// <summary>
        /// Matches only the exact ID, so a list item for the negated outbound ID does not count as
        /// the shown trip.
        /// </summary>
        private bool IsShownTrip(ITripListItemViewModel t)
        {
            return t.Model.ID == this.ViewModel.Model.ID;
        }

        /// <summary>
        /// Selects the first status item whose Id equals the requested status. Nothing changes when
        /// the trip ID belongs to another trip or the status is not in the list.
        /// </summary>
        private void SetTripStatus(Int32 tripId, TripStatus status)
        {
            // The ID is accepted in either sign, so a message about the outbound trip also updates
            // the trip shown here.
            if (this.ViewModel.Model.ID != tripId && this.ViewModel.Model.ID != -tripId)
            {
                return;
            }

            var source = this.ViewModel.TripStatusListItems;
            for (int i = 0; i < source.Count; i++)
            {
                if (source[i].Id == (Int32)status)
                {
                    this.ViewModel.SelectedTripStatusIndex = i; // Since OnSelectedIndexChanged is the only way to set trip status
                    return;
                }
            }
        }
    }
}
