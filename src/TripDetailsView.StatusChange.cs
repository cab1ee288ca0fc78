/*
 * Handles the driver choosing a new trip status on the trip detail screen. The change must first
 * clear several gates: the pre-assignment checklist, the odometer-reading rules,
 * distance-from-stop checks and, for co-located trips, a multiload selection page. The handler
 * reads company settings and stored flags through storageService, changes the trip models held by
 * the view model, and copies each result into the entry with the same ID in
 * App.TripListViewModel.AllAvailableTrips. Each accepted trip is sent to the server one at a time,
 * then the trip list is refreshed and the co-located set is read again. When a gate refuses, the
 * picker goes back to the trip's current status and the handler returns, and the finally block
 * restores the processing state and the navigation controls.
 */
using CSharpFunctionalExtensions;
using fenrator.Constants;
using fenrator.Enums;
using fenrator.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using fenrator.Utilities;
using fenrator.ViewModels;
using Application = Microsoft.Maui.Controls.Application;
using Picker = Microsoft.Maui.Controls.Picker;
using fenrator.Services.API;
using fenrator.Services;

namespace fenrator;

public partial class TripDetailsView
{
    /// <summary>
    /// Handles a change of the selected trip status in the trip status picker.
    /// </summary>
    /// <param name="sender">The object that triggered the event.</param>
    /// <param name="e">Event data containing the details of the event.</param>
    private async void ActivateOrRefresh_Click(object sender, EventArgs e)
    {
        // Returns before any UI work when a change is already flagged as under way, when the
        // picker is hidden or disabled, or while a new trip is loading. This return comes before
        // the try, so IsProcessing and the navigation controls are left as they were.
        if (tripStatusChanging || !TripStatusPicker.IsVisible || !TripStatusPicker.IsEnabled || LoadingNewTrip)
        {
            return;
        }

        try
        {
            // One API client serves this whole event: the checklist load, the odometer lookups and
            // every status update below.
            var apiService = new APIService<string>();
            // Processing state and disabled navigation stay on until the finally block, which runs
            // on every return below, including each early refusal.
            ViewModel.IsProcessing = true;
            navigationService.ToggleNavControls(false);

            // The pre-assignment checklist must be done before any status change. The driver is
            // sent to it instead, and the picker goes back to the trip's status.
            if (new ChecklistOdometerSettings(storageService).VehicleChecklistRequired(VehicleChecklistType.PreAssignment) &&
                !storageService.GetBooleanSetting(EmptyTripListSettingKey.PreChecklistCompleteKey))
            {
                // When there is no main page, the null-conditional chain falls back to a completed
                // task, so the checklist flow still goes on without the alert.
                await (Microsoft.Maui.Controls.Application.Current?.MainPage?.DisplayAlert(
                    "Perform Checklist",
                    "Please complete your vehicle checklist before performing any trips.",
                    "OK") ?? Task.CompletedTask);
                // The checklist is fetched with the stored auth code before navigating, so the
                // checklist page opens with its data already loaded.
                var checklist = await Checklist.LoadFromApiAsync(
                    apiService,
                    storageService.GetStringSetting(CodeSettingKey.AuthCodeKey),
                    storageService);

                navigationService.NavigateToContentPage(new ChecklistPage(VehicleChecklistType.PreAssignment, checklist));
                // Model.Status has not been touched yet, so this undoes the driver's pick and
                // shows the trip's real status again.
                ViewModel.SetSelectedTripStatus(ViewModel.Model.Status);
                return;
            }

            // The sender is cast straight to Picker; any other sender type throws, and the catch
            // filter below handles it.
            var picker = (Picker)sender;
            var company = storageService.GetCompany();
            // A cleared picker (index -1) or no selected status item leaves nothing to apply, so
            // only the finally block runs.
            if (picker.SelectedIndex != -1 && ViewModel.SelectedTripStatus != null)
            {
                var selectedTrip = ViewModel.Model;
                var tripId = selectedTrip.ID;
                // The item's Id is cast directly to TripStatus, so picker item ids must match the
                // enum values.
                var tripStatus = (TripStatus)ViewModel.SelectedTripStatus.Id;
                // statusChanging is reused further down to hold the driver's answer to the
                // Completed and NoShow confirmations.
                var statusChanging = ViewModel.Model?.Status != tripStatus;
                // Stays zero unless the server's odometer reading parses.
                decimal odometerReading = 0;
                // This is a local copy of the setting. It is cleared after the first odometer
                // page, so one event never prompts more than once, even across multiloaded trips.
                bool requireOdometerReading = storageService.GetBooleanSetting("RequireTripOdometerReading");

                // Choosing an earlier status clears the arrival flags for every step at or after
                // it, and this depends on the enum's declaration order. Example: picking
                // PickupEnroute is below PickupArrived, DropoffArrived and Completed, so all three
                // flags are cleared and the next arrival asks for the odometer again.
                if (tripStatus < TripStatus.PickupArrived)
                {
                    selectedTrip.PickupArrivedStatusHit = false;
                }

                if (tripStatus < TripStatus.DropoffArrived)
                {
                    selectedTrip.DropOffArrivedStatusHit = false;
                }

                if (tripStatus < TripStatus.Completed)
                {
                    selectedTrip.CompletedStatusHit = false;
                }

                // Re-selecting the current status ends here, after the resets above. Those resets
                // cannot clear the flag of the current status itself.
                if (!statusChanging)
                {
                    return;
                }

                // A NoShow picked while the trip is at PickupArrived is mapped to DropoffEnroute.
                // The mapped value drives the multiload next-step test, the status written in
                // multiload mode, and the rule that unselected multiload trips become NoShow.
                var needsSkipNoShowToEnRoute = selectedTrip.Status == TripStatus.PickupArrived && tripStatus == TripStatus.NoShow;
                var updatedTripStatus = needsSkipNoShowToEnRoute ? TripStatus.DropoffEnroute : tripStatus;
                // Multiload mode needs three things: a co-located set, a move that is the next
                // multiload step under the company's AllowReceived and AllowEnRoute flags, and a
                // trip still below Completed.
                var multiloadNextStatus = ViewModel.ColocatedTrips != null && MultiloadHelper.IsNextMultiloadStatus(selectedTrip.Status, updatedTripStatus, company.AllowReceived, company.AllowEnRoute) && selectedTrip.Status < TripStatus.Completed;

                // This is only for when offline and switching to tripDetails from map
                if (selectedTrip.ID < 0)
                {
                    // Copies the arrival flags from the list entry with the same negative ID, so
                    // the gates below see the progress recorded there.
                    var tripItemVM = App.TripListViewModel.AllAvailableTrips.FirstOrDefault(t => t.Model.ID == selectedTrip.ID);
                    if (tripItemVM != null)
                    {
                        selectedTrip.PickupArrivedStatusHit = tripItemVM.Model.PickupArrivedStatusHit;
                        selectedTrip.DropOffArrivedStatusHit = tripItemVM.Model.DropOffArrivedStatusHit;
                        selectedTrip.CompletedStatusHit = tripItemVM.Model.CompletedStatusHit;
                    }
                }

                // Without a co-located set only the selected trip is checked. With one, every
                // co-located trip must pass, and the first trip that fails cancels the change for
                // all of them.
                IList<Trip> tripsToProcess = ViewModel.ColocatedTrips ?? [selectedTrip];
                foreach (var trip in tripsToProcess)
                {
                    switch (tripStatus)
                    {
                        // Blocked only when readings are required, the company allows en route,
                        // and the pickup arrival has not been recorded.
                        case TripStatus.DropoffEnroute:
                            // make sure we complete pickup arrived odometer
                            if (requireOdometerReading && company.AllowEnRoute && !trip.PickupArrivedStatusHit)
                            {
                                await (Microsoft.Maui.Controls.Application.Current?.MainPage?.DisplayAlert("Error", "Please make sure to enter an odometer reading for Arrived at Pickup prior to moving on.", "OK")
                                    ?? Task.CompletedTask);
                                ViewModel.SetSelectedTripStatus(selectedTrip.Status);
                                return;
                            }
                            break;
                        // Blocks only when both arrival flags are false. With the pickup recorded
                        // but not the dropoff, the check passes and the dropoff odometer prompt
                        // comes later in the status switch.
                        case TripStatus.DropoffArrived:
                            // make sure we complete pickup arrived and dropoff arrived odometers
                            if (!trip.DropOffArrivedStatusHit && requireOdometerReading && !trip.PickupArrivedStatusHit)
                            { 
                                await (Microsoft.Maui.Controls.Application.Current?.MainPage.DisplayAlert("Error", "Please be sure to enter an odometer reading for Arrived at Pickup and Arrived at Dropoff prior to moving on.", "OK")
                                    ?? Task.CompletedTask);
                                ViewModel.SetSelectedTripStatus(selectedTrip.Status);
                                return;
                            }
                            break;
                        // This gate reads company.RequireTripOdometerReading rather than the
                        // stored setting used above, and it requires both arrival flags to be set.
                        case TripStatus.Completed:
                            // make sure we complete pickup arrived and dropoff arrived odometers
                            if (company.RequireTripOdometerReading && !(trip.PickupArrivedStatusHit && trip.DropOffArrivedStatusHit))
                            {
                                await (Microsoft.Maui.Controls.Application.Current?.MainPage.DisplayAlert("Error", "Please be sure to enter an odometer reading for Arrived at Pickup and Arrived at Dropoff prior to completing this trip.", "OK")
                                    ?? Task.CompletedTask);
                                ViewModel.SetSelectedTripStatus(selectedTrip.Status);
                                return;
                            }
                            break;
                        default:
                            break;
                    }
                }

                // No Show at the pickup and Completed at the drop off are refused farther away than
                // the company's tolerance for them.
                if (tripStatus is TripStatus.NoShow or TripStatus.Completed && IsFarFromStop(tripStatus))
                {
                    // The popup shows the configured tolerance cast to an int (152.8 becomes 152)
                    // and names the stop it applies to: pickup for NoShow, dropoff for Completed.
                    var noShow = tripStatus == TripStatus.NoShow;
                    await new TooFarFromStopPopup((int)storageService.GetDoubleSetting(noShow ? CompanySettingKey.NoShowDistanceTolerance : CompanySettingKey.CompletedDistanceTolerance), noShow ? StopType.Pickup : StopType.Dropoff).ShowPopupAsync();
                    ViewModel.SetSelectedTripStatus(selectedTrip.Status);
                    return;
                }

                // Reached for the other statuses. The text and address point at the pickup only
                // for PickupArrived, and every other status is worded as the drop off.
                if (IsFarFromStop(tripStatus))
                {
                    var showLocationNames = storageService.GetBooleanSetting("ShowLocationNames");
                    var isArrivePickupStatus = (tripStatus == TripStatus.PickupArrived);
                    var byPickupOrDropoffString = (isArrivePickupStatus) ? "pick up" : "drop off";
                    // ShowLocationNames decides whether the stop's name or its street address
                    // appears in the confirmation text.
                    var stopString = showLocationNames ? (isArrivePickupStatus ? selectedTrip.PickupAddressName : selectedTrip.DropoffAddressName) :
                                                         (isArrivePickupStatus ? selectedTrip.PickupAddress : selectedTrip.DropoffAddress);

                    // In strict mode the change is refused outright. Otherwise the driver can
                    // confirm the arrival and carry on.
                    if (storageService.GetBooleanSetting("ArrivedAtLocationStrict"))
                    {
                        // The threshold only appears in the message text; the distance test itself
                        // belongs to IsFarFromStop.
                        var stopNotificationDistance = storageService.GetDoubleSetting("NotAtStopNotificationThreshold");

                        await Application.Current.MainPage.DisplayAlert("Too far from " + byPickupOrDropoffString,
                            $"You are more than {stopNotificationDistance} feet from the {byPickupOrDropoffString} location. Please move to the {byPickupOrDropoffString} location to update the status to Arrived at {byPickupOrDropoffString.ToTitleCase()}.", 
                            "OK");
                        ViewModel.SetSelectedTripStatus(selectedTrip.Status);
                        return;
                    }
                    else
                    {
                        // With both accept and cancel buttons, DisplayAlert returns true for "Yes"
                        // and false for "No".
                        var confirmed = await Application.Current.MainPage.DisplayAlert("Are you sure you have arrived?",
                            $"Your GPS does not match the location of {stopString}. Are you sure you have reached the {byPickupOrDropoffString} location?", "Yes", "No");

                        if (!confirmed)
                        {
                            ViewModel.SetSelectedTripStatus(selectedTrip.Status);
                            return;
                        }
                    }                    
                }

                // Without multiload, this list holds only the selected trip, marked as selected.
                List<(Trip trip, bool Selected)> tripMultiloadInfos = new List<(Trip trip, bool Selected)> { (selectedTrip, true) };

                // tripCompleted records whether any entry stayed selected, and it defaults to true
                // for the single-trip path.
                var tripCompleted = true;
                var showSignaturePage = false;

                if (multiloadNextStatus)
                {
                    var multiloadPageVM = new MultiloadViewModel(selectedTrip, ViewModel.ColocatedTrips, tripStatus, signatureSettings);
                    var multiloadPage = new MultiloadPage(multiloadPageVM);
                    // Past DropoffEnroute, when every required signature is already in hand, the
                    // multiload page is not shown and the view model's entries are used as built.
                    showSignaturePage = tripStatus > TripStatus.DropoffEnroute
                        && multiloadPageVM.AllRequiredClientSignaturesObtained()
                        && multiloadPageVM.AllRequiredDriverSignaturesObtained();
                    if (!showSignaturePage)
                    {
                        // The MultiloadPage announces its closing through MessagingCenter. The
                        // handler subscribes before pushing the modal, so the message cannot be
                        // missed, and then waits on tcs until it arrives.
                        TaskCompletionSource<object> tcs = new TaskCompletionSource<object>();
                        MessagingCenter.Subscribe<MultiloadPage>(this, "MultiloadPageClosed", _ =>
                        {
                            tcs.SetResult(null);
                        });
                        await Navigation.PushModalAsync(multiloadPage);
                        await tcs.Task;

                        // Unsubscribing once the wait ends keeps later closings of a multiload
                        // page from reaching this handler.
                        MessagingCenter.Unsubscribe<MultiloadPage>(this, "MultiloadPageClosed");
                    }
                    // The entries replace the default list, so the loop below covers every
                    // co-located trip the page listed, whether selected or not.
                    tripMultiloadInfos = multiloadPageVM.Entries.Select(me => (me.Trip, me.Selected)).ToList();

                    // TryFirst returns a Maybe, and HasValue is true when at least one entry is
                    // selected.
                    tripCompleted = tripMultiloadInfos.TryFirst(info => info.Selected).HasValue;
                    // The picker is reset both on cancel and when nothing is selected, but only a
                    // cancel returns. With nothing selected the loop still runs, so unselected
                    // trips can still be set to NoShow.
                    if ((!showSignaturePage && multiloadPageVM.Cancelled) || !tripCompleted)
                    {
                        ViewModel.SetSelectedTripStatus(selectedTrip.Status);
                    }

                    if (!showSignaturePage && multiloadPageVM.Cancelled)
                    {
                        return;
                    }
                }

                // These flags make the Completed and NoShow confirmations ask only once per event
                // across all trips.
                var showedWarningAlert = false;
                var showedNoShowWarningAlert = false;
                // Both signature requirements are worked out again for each trip in the Completed
                // case.
                bool requireClientSignature = false;
                bool requireDriverSignature = false;

                foreach (var tripMultiloadInfo in tripMultiloadInfos)
                {
                    // Multiload mode writes the mapped status; otherwise the picked one is used,
                    // so a NoShow from PickupArrived outside multiload stays NoShow.
                    TripStatus updatedStatus = multiloadNextStatus ? updatedTripStatus : tripStatus;
                    var trip = tripMultiloadInfo.trip;
                    var selected = tripMultiloadInfo.Selected;

                    // multiloaded trips that were not selected get set to NoShow status
                    if (company.AllowNoShow && updatedTripStatus == TripStatus.DropoffEnroute && !selected)
                    {
                        // This applies only when the company allows no-shows and the target is
                        // DropoffEnroute; in every other case unselected trips are skipped and
                        // left untouched.
                        updatedStatus = TripStatus.NoShow;

                    }
                    else if (!selected)
                    {
                        continue;
                    }

                    // The switch has no default, so a status matched by none of these cases leaves
                    // trip.Status unchanged. The trip is still synced and sent to the server
                    // below.
                    switch (updatedStatus)
                    {
                        case TripStatus.Pending:
                            trip.Status = TripStatus.Pending;
                            break;
                        case TripStatus.Received:
                            trip.Status = TripStatus.Received;
                            break;
                        case TripStatus.PickupEnroute:
                            trip.Status = TripStatus.PickupEnroute;
                            break;
                        case TripStatus.PickupArrived:
                            // The arrival flag keeps a revisit from asking for the odometer again;
                            // the status is set either way. Flags are cleared at the top when the
                            // driver moves back to an earlier status.
                            if (!trip.PickupArrivedStatusHit)
                            {
                                // The current server reading pre-fills the entry page. If the
                                // response does not parse, TryParse leaves zero, while "12345.6"
                                // would give 12345.6.
                                if (requireOdometerReading)
                                {
                                    var odoString = await apiService.GetSingleAsync(ApiEndPoint.GetOdometerReading, new PassengerIdInfo<string>(storageService.GetStringSetting(CodeSettingKey.AuthCodeKey)));
                                    decimal.TryParse(odoString, out odometerReading);
                                    OdometerEntryPage odometerPage = new OdometerEntryPage(Screen.TripDetail, odometerReading, trip.ID, StopType.Pickup);

                                    // RunContinuationsAsynchronously keeps the code after the
                                    // await from running inline inside the Disappearing handler.
                                    // The handler waits here until the page leaves the screen.
                                    TaskCompletionSource<object> waitHandle = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
                                    odometerPage.Disappearing += (s, e2) =>
                                    {
                                        waitHandle.SetResult(null);
                                    };
                                    await Navigation.PushModalAsync(odometerPage);
                                    await waitHandle.Task;
                                    // Later trips in the same multiload get the flag without
                                    // another prompt.
                                    requireOdometerReading = false;
                                }

                                trip.PickupArrivedStatusHit = true;
                                // The flag is copied to the list entry with the same ID, so the
                                // list view shows the arrival as well.
                                var tripItemVM = App.TripListViewModel.AllAvailableTrips.FirstOrDefault(t => t.Model.ID == trip.ID);
                                if (tripItemVM != null)
                                {
                                    tripItemVM.Model.PickupArrivedStatusHit = true;
                                }
                            }

                            trip.Status = TripStatus.PickupArrived;
                            break;
                        case TripStatus.DropoffEnroute:
                            trip.Status = TripStatus.DropoffEnroute;
                            break;
                        case TripStatus.DropoffArrived:
                            // Follows the same pattern as PickupArrived, for the dropoff stop.
                            if (!trip.DropOffArrivedStatusHit)
                            {
                                if (requireOdometerReading)
                                {
                                    var odoString = await apiService.GetSingleAsync(ApiEndPoint.GetOdometerReading, new PassengerIdInfo<string>(storageService.GetStringSetting(CodeSettingKey.AuthCodeKey)));
                                    decimal.TryParse(odoString, out odometerReading);
                                    OdometerEntryPage odometerPage = new OdometerEntryPage(Screen.TripDetail, odometerReading, trip.ID, StopType.Dropoff);

                                    TaskCompletionSource<object> waitHandle = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
                                    odometerPage.Disappearing += (s, e2) =>
                                    {
                                        waitHandle.SetResult(null);
                                    };
                                    await Navigation.PushModalAsync(odometerPage);
                                    await waitHandle.Task;
                                    requireOdometerReading = false;
                                }

                                trip.DropOffArrivedStatusHit = true;
                                var tripItemVM = App.TripListViewModel.AllAvailableTrips.FirstOrDefault(t => t.Model.ID == trip.ID);
                                if (tripItemVM != null)
                                {
                                    tripItemVM.Model.DropOffArrivedStatusHit = true;
                                }
                            }

                            trip.Status = TripStatus.DropoffArrived;
                            break;
                        case TripStatus.Completed:
                            // ConfirmCompletedOrNoShow values 1 and 3 ask for confirmation on
                            // Completed, and 2 and 3 on NoShow. The answer goes into
                            // statusChanging.
                            if ((company.ConfirmCompletedOrNoShow == 1 || company.ConfirmCompletedOrNoShow == 3) && !showedWarningAlert)
                            {
                                statusChanging = await Application.Current.MainPage.DisplayAlert(
                                    "Verify Completed Trip",
                                    "Are you sure you want to complete " + ((tripMultiloadInfos.Count() == 1) ? "this trip" : "these trips") + "?",
                                    "Yes", "No");
                            }

                            if (!statusChanging)
                            {
                                break;
                            }

                            // Once one trip passes, no later trip in this loop is asked again.
                            showedWarningAlert = true;

                            requireClientSignature = signatureSettings.ClientSignatureRequired(SignatureType.TripAttestation, trip.SignatureMode);
                            requireDriverSignature = signatureSettings.DriverSignatureRequired(SignatureType.TripAttestation, trip.SignatureMode);
                            if ((requireClientSignature && !trip.HasClientSignature) || (requireDriverSignature && !trip.HasDriverSignature))
                            {
                                // Signatures are checked again after this call, because they may
                                // still be missing when the page returns.
                                await ShowSignaturePageAsync(true);
                            }

                            if ((requireClientSignature && !trip.HasClientSignature) ||
                                (requireDriverSignature && !trip.HasDriverSignature))
                            {
                                statusChanging = false;
                            }

                            if (!statusChanging)
                            {
                                break;
                            }
                            trip.Status = TripStatus.Completed;
                            trip.CompletedStatusHit = true;
                            // The absolute ID is stored, so an offline trip with ID -42 is
                            // recorded as 42.
                            App.RecentlyCompletedTripIds.Add(Math.Abs(trip.ID));

                            break;
                        case TripStatus.NoShow:
                            // The company is read again from storage here, rather than using the
                            // one captured at the top.
                            if (storageService.GetCompany().AllowNoShow)
                            {
                                if ((company.ConfirmCompletedOrNoShow == 2 || company.ConfirmCompletedOrNoShow == 3) && !showedNoShowWarningAlert)
                                {
                                    statusChanging = await Application.Current.MainPage.DisplayAlert(
                                        "Verify No Show Trip",
                                        "Are you sure you want to no show " + ((tripMultiloadInfos.Count() == 1) ? "this trip" : "these trips") + "?",
                                        "Yes", "No");
                                }

                                // When AllowNoShow is false, nothing changes and statusChanging
                                // stays true, so the trip is still sent with its current status.
                                if (statusChanging)
                                {
                                    showedNoShowWarningAlert = true;
                                    trip.Status = TripStatus.NoShow;
                                    App.RecentlyCompletedTripIds.Add(Math.Abs(trip.ID));
                                }
                            }
                            break;
                    }

                    // A "No" answer or a missing signature resets the picker and ends the handler.
                    // Trips already handled earlier in this loop keep their new status, which was
                    // already sent.
                    if (!statusChanging)
                    {
                        ViewModel.SetSelectedTripStatus(selectedTrip.Status);
                        return;
                    }

                    // With StopView on, the list entry is synced here as well as in the
                    // unconditional sync below.
                    if (storageService.GetBooleanSetting("StopView"))
                    {
                        var tripItemVM = App.TripListViewModel.AllAvailableTrips.FirstOrDefault(t => t.Model.ID == trip.ID);
                        if (tripItemVM != null)
                        {
                            tripItemVM.Model.Status = trip.Status;
                            tripItemVM.Model.PickupArrivedStatusHit = trip.PickupArrivedStatusHit;
                            tripItemVM.Model.DropOffArrivedStatusHit = trip.DropOffArrivedStatusHit;
                            tripItemVM.Model.CompletedStatusHit = trip.CompletedStatusHit;
                            tripItemVM.Model.HasClientSignature = trip.HasClientSignature;
                            tripItemVM.Model.HasDriverSignature = trip.HasDriverSignature;
                        }
                    }

                    // Copies the status, the arrival flags and the signature flags into the list
                    // entry with the same ID, so the trip list matches this screen.
                    var vm = App.TripListViewModel.AllAvailableTrips.FirstOrDefault(t => t.Model.ID == trip.ID);
                    if (vm != null)
                    {
                        vm.Model.Status = trip.Status;
                        vm.Model.PickupArrivedStatusHit = trip.PickupArrivedStatusHit;
                        vm.Model.DropOffArrivedStatusHit = trip.DropOffArrivedStatusHit;
                        vm.Model.CompletedStatusHit = trip.CompletedStatusHit;
                        vm.Model.HasClientSignature = trip.HasClientSignature;
                        vm.Model.HasDriverSignature = trip.HasDriverSignature;
                    }

                    // Each trip's status is sent on its own, in list order, and awaited before the
                    // next trip is handled.
                    await apiService.UpdateStatusAsync(trip.ID, trip.Status);
                }

                // Once all trips are done, the list is recomputed and the co-located set is read
                // from the entry matching the shown trip. It becomes null when no entry matches.
                App.TripListViewModel.UpdateTrips();

                ViewModel.ColocatedTrips = App.TripListViewModel.AllAvailableTrips.FirstOrDefault(t => t.Model.ID == ViewModel.Model.ID)?.ColocatedTrips;

                // Publishes the selected status so the view reflects the final state after this
                // event.
                ViewModel.EmitSelectedTripStatus();
            }
        }
        catch (Exception ex) when (ex.LogAndCatch())
        {
        }
        finally
        {
            // Runs on every exit from the try, so processing ends and navigation comes back even
            // after an early return or a logged exception.
            ViewModel.IsProcessing = false;
            navigationService.ToggleNavControls(true);
        }
    }
}
