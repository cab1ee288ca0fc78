/*
 * Shows a vehicle checklist, lets the driver mark each item good or defective, and on submit
 * stores the answers and the odometer reading as outbound data for sync. The constructor sets the
 * title from the checklist type and hides the list, odometer view and submit button. GetChecklist
 * then fills the list and reveals those controls. An "OdometerComplete" message from
 * OdometerEntryPage sets a flag that submit checks when a reading is required. Submit validates,
 * builds the responses, then opens a signature page or moves to the trip list, and
 * SendChecklistData records everything, marks the checklist done and starts a sync job.
 */
using fenrator.Constants;
using fenrator.Models;
using fenrator.Modules;
using fenrator.Services.API;
using fenrator.Services.Navigation;
using fenrator.Services.Storage;
using fenrator.ShinyServices;
using System.Collections.ObjectModel;

namespace fenrator;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ChecklistPage : ContentPage
{

    /// <summary>
    /// Replaced as a whole by GetChecklist once items are available; until then it is the empty
    /// collection made in the constructor.
    /// </summary>
    private ObservableCollection<ChecklistEntry> checklistEntries;
    /// <summary>
    /// Set from the constructor argument; the submit and send paths branch on it to choose the
    /// postTrip flag, the signature type and which completion setting to write.
    /// </summary>
    private readonly VehicleChecklistType? vehicleChecklistType;
    readonly NavigationService navigationService;
    /// <summary>
    /// Read once at construction, so a later change to the setting does not affect an open page.
    /// </summary>
    private readonly bool requireOdometerReading;
    readonly StorageService storageService;
    /// <summary>
    /// Becomes true only through the OdometerComplete message and is never reset on this page.
    /// </summary>
    private bool odometerComplete;


    /// <summary>
    /// Passing null makes GetChecklist fetch the checklist from the API instead of showing a
    /// supplied one.
    /// </summary>
    public ChecklistPage(VehicleChecklistType vehicleChecklistType) : this(vehicleChecklistType, null)
    {
    }

    public ChecklistPage(VehicleChecklistType vehicleChecklistType, Checklist checklist)
	{
        try
        {
            InitializeComponent();
            checklistEntries = [];
            navigationService = new NavigationService();
            storageService = new StorageService();

            this.vehicleChecklistType = vehicleChecklistType;
            requireOdometerReading = storageService.GetBooleanSetting("RequireOdometerReading");
            var screen = new MessageCenterArg()
            {
                Screen = (int)NavigationItemType.Checklist,
                IsEnabled = true
            };
            // Marks the Checklist item as the active navigation entry.
            navigationService.ToggleNavItemActive(screen);

            // Any value other than the three known types keeps its value but shows the title
            // "Checklist Error".
            if (vehicleChecklistType == VehicleChecklistType.PreAssignment)
            {
                Title = "Pre-Assignment Checklist";
                this.vehicleChecklistType = VehicleChecklistType.PreAssignment;
            }
            else if (vehicleChecklistType == VehicleChecklistType.PostAssignment)
            {
                Title = "Post-Assignment Checklist";
                this.vehicleChecklistType = VehicleChecklistType.PostAssignment;
            }
            else if (vehicleChecklistType == VehicleChecklistType.None)
            {
                Title = "Checklist";
            }
            else
            {
                Title = "Checklist Error";
            }

            // These stay hidden until GetChecklist finishes, so the driver cannot submit before
            // the list is shown.
            ChecklistEntriesListView.IsVisible = false;
            OdometerContentView.IsVisible = false;
            SubmitChecklistButton.IsVisible = false;

            // A checklist handed in by the caller is shown as it is; without one it is loaded from
            // the API. Being async void, it returns at its first await and the button handler
            // below is attached before loading finishes.
            GetChecklist(checklist);

            SubmitChecklistButton.Clicked += this.OnSubmitChecklistButtonClicked;

            // Removed again at the end of SendChecklistData, so only readings entered before
            // submitting count.
            MessagingCenter.Subscribe<OdometerEntryPage>(this, "OdometerComplete", (_) =>
            {
                odometerComplete = true;
            });
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {
        }
    }

    /// <summary>
    /// Returning true marks the back press as handled, so the hardware back button does not leave
    /// this page.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        try
        {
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

    private async void OnSubmitChecklistButtonClicked(object sender, EventArgs e)
    {
        try
        {
            foreach (var item in checklistEntries)
            {
                // An item counts as answered if either box is set; the first unanswered item shows
                // the alert and stops the submit.
                if (item.CheckboxGood == false && item.CheckboxDefect == false)
                {
                    await DisplayAlert("Error", "Please confirm the checklist is complete", "OK");
                    return;
                }
            }

            if (requireOdometerReading && odometerComplete == false)
            {
                await DisplayAlert("Error", "Please enter an odometer reading", "OK");
                return;
            }

            var requireChecklistSignature = storageService.GetBooleanSetting("RequireChecklistSignature");
            var allowDriverSignature = storageService.GetBooleanSetting("AllowDriverSignature");

            List<ChecklistResponse>? checklistResponse = null;

            TripSignaturePage? tripSignaturePage = null;

            // The second argument of CreateChecklistResponse is the postTrip value: 0 for
            // pre-assignment, 1 for post-assignment. For the None type checklistResponse stays
            // null and no signature page is made.
            if (vehicleChecklistType == VehicleChecklistType.PreAssignment)
            {
                checklistResponse = CreateChecklistResponse(checklistEntries, 0);

                if (allowDriverSignature)
                {
                    tripSignaturePage = new TripSignaturePage(SignatureType.PreAssignment, TripListAndDetailPage.GetInstance(false));
                }
            }
            else if (vehicleChecklistType == VehicleChecklistType.PostAssignment)
            {
                checklistResponse = CreateChecklistResponse(checklistEntries, 1);

                if (allowDriverSignature)
                {
                    tripSignaturePage = new TripSignaturePage(SignatureType.PostAssignment, TripListAndDetailPage.GetInstance(false));
                }
            }

            if (tripSignaturePage is not null)
            {
                if (requireChecklistSignature)
                {
                    // The handler captures checklistResponse and sends it when the modal closes,
                    // but only if the driver submitted a signature; closing without one sends
                    // nothing.
                    tripSignaturePage.Disappearing += (_, _) =>
                    {
                        if (tripSignaturePage.DriverSignatureSubmitted)
                        {
                            SendChecklistData(checklistResponse!);
                        }
                    };
                }

                await Navigation.PushModalAsync(tripSignaturePage);
            }
            else
            {
                // Reached when no signature page was made, either because driver signatures are
                // off or because the type is None.
                navigationService.NavigateToContentPage(TripListAndDetailPage.GetInstance(false));
            }

            // When a driver signature is required and a signature page is shown, sending is left to
            // its Disappearing handler, which sends only if a signature was submitted. Otherwise the
            // data is queued here, after the modal push or navigation has already been started.
            if (requireChecklistSignature is false || tripSignaturePage is null)
            {
                SendChecklistData(checklistResponse!);
            }
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {
        }
    }

    /// <summary>
    /// Builds one response per entry, copying its item and response strings with the shared vehicle
    /// ID. A defect note is kept only when responseString is "1"; otherwise it is null. On an
    /// exception the list is empty, and SendChecklistData then skips the checklist payload.
    /// </summary>
    private List<ChecklistResponse> CreateChecklistResponse(ObservableCollection<ChecklistEntry> checkList, int postTrip)
    {
        try
        {
            var result = new List<ChecklistResponse>();

            var authCode = storageService.GetStringSetting(CodeSettingKey.AuthCodeKey);
            var vehicleId = storageService.GetInt32Setting(DriverInfoKey.VehicleIDKey);

            foreach (var chk in checkList)
            {
                result.Add(new ChecklistResponse()
                {
                    itemString = chk.itemString,
                    responseString = chk.responseString,
                    postTrip = postTrip,
                    vehicleID = vehicleId,
                    defectNote = chk.responseString == "1" ? chk.DefectNote : null
                });
            }

            return result;
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {
            return [];
        }
    }

    /// <summary>
    /// Runs as async void with no exception handling of its own. If the checklist is null or has no
    /// items, the entries stay as they were, yet the list, odometer view and button are still
    /// revealed.
    /// </summary>
    async void GetChecklist(Checklist? checklist = null)
    {
        var service = new APIService<string>();
        var authCode = storageService.GetStringSetting(CodeSettingKey.AuthCodeKey);
        checklist ??= await Checklist.LoadFromApiAsync(service, authCode, storageService);

        if (checklist?.Items?.Any() is true)
        {
            checklistEntries = GetChecklistEntries(checklist);
            ChecklistEntriesListView.ItemsSource = checklistEntries;
        }

        ActivityIndicator.IsVisible = false;
        ChecklistEntriesListView.IsVisible = true;
        OdometerContentView.IsVisible = true;
        SubmitChecklistButton.IsVisible = true;
    }

    /// <summary>
    /// Ids are zero-based positions in the item list, so three items get ids 0, 1 and 2, and every
    /// entry starts with response false.
    /// </summary>
    ObservableCollection<ChecklistEntry> GetChecklistEntries(Checklist checklist)
    {
        try
        {
            int id = 0;
            var result = new ObservableCollection<ChecklistEntry>();

            foreach (string item in checklist.Items!)
            {
                result.Add(new ChecklistEntry()
                {
                    id = id,
                    itemString = item,
                    response = false
                });
                id++;
            }
            return result;

        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {
            // On failure the page keeps the collection it already had.
            return checklistEntries;
        }
    }

    /// <summary>
    /// Adds the checklist payload to the outbound store only when there is at least one response; a
    /// null or empty list skips it. The odometer steps below still run either way.
    /// </summary>
    private async void SendChecklistData(List<ChecklistResponse> checklistResponse)
    {
        if (checklistResponse?.Count > 0)
        {
            var package = new Payload<List<ChecklistResponse>>(checklistResponse);
            storageService.AddOutbound(ApiEndPoint.LogVehicleChecklistEntries, package);
        }

        // The current odometer setting is copied to the checklist-entry key here and to the start
        // key below, so all three hold the same value.
        var odoReading = storageService.GetStringSetting(DriverInfoKey.VehicleOdometer);
        storageService.SetProperty(DriverInfoKey.VehicleOdometerChecklistEntry, odoReading);

        //do this to start the odometer reading
        storageService.AddOutbound(ApiEndPoint.SetOdometerReading,
            new StartData(storageService.GetStringSetting(CodeSettingKey.AuthCodeKey),
                    odoReading,
                    storageService.GetStringSetting(DriverInfoKey.VehicleIDKey)),
            enqueue: false);

        //used to store the start value in case App loaded without start value
        storageService.SetProperty(DriverInfoKey.VehicleOdometerStart, odoReading);

        // Completion is stored as the string "true". Only pre-assignment also hides the checklist
        // warning on the trip list view model.
        if (vehicleChecklistType == VehicleChecklistType.PreAssignment)
        {
            storageService.SetProperty(EmptyTripListSettingKey.PreChecklistCompleteKey, "true");

            App.TripListViewModel.IsChecklistWarningVisible = false;
        }
        else if (vehicleChecklistType == VehicleChecklistType.PostAssignment)
        {
            storageService.SetProperty(EmptyTripListSettingKey.PostChecklistCompleteKey, "true");
        }

        // Starts the data sync job so the items just added to the outbound store can be sent.
        DependencyService.Get<BackgroundJobManagerService>().RunJob(BackgroundJobManagerService.dataSyncJobInfo);

        // Done on the main thread; after this, later OdometerComplete messages no longer reach
        // this page.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            MessagingCenter.Unsubscribe<OdometerEntryPage>(this, "OdometerComplete");
        });
    }

    /// <summary>
    /// Handles a tap on a checkbox label. A ClassId of "chkGood" sets CheckboxGood, and any other
    /// label sets CheckboxDefect. The tap only ever sets a box to true.
    /// </summary>
    private void ToggleCheckbox(object sender, EventArgs args)
    {
        try
        {
            if (sender is not Label label) return;

            var entry = (ChecklistEntry)label.BindingContext;

            if (label.ClassId == "chkGood")
            {
                entry.CheckboxGood = true;
            }
            else
            {
                entry.CheckboxDefect = true;
            }

            // The defect note editor is looked up by name in the label's parent grid. Its
            // visibility follows CheckboxDefect.
            var grid = label.Parent as Grid;

            if (grid is null) return;

            var footer = grid.FindByName<Editor>("DefectNoteEditor");

            if (footer is not null)
            {
                footer.IsVisible = entry.CheckboxDefect;

                // On iOS the grid's size is recalculated after the editor's visibility changes.
                if (Microsoft.Maui.Devices.DeviceInfo.Current.Platform == DevicePlatform.iOS)
                {
                    grid.PlatformSizeChanged();
                }
            }
        }
        catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
        {
        }
    }
}
