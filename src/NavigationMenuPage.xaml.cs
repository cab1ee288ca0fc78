/*
 * Builds the side navigation menu page. The constructor creates its services, fills the device and
 * version labels, starts a repeating repaint timer and subscribes to MessagingCenter messages.
 * Through those messages NavigationService and MainPage show, hide, enable or relabel parts of the
 * menu. A menu selection checks the vehicle checklist state, stores the chosen trip-list mode and
 * navigates through NavigationService. Two SkiaSharp canvases draw status dots: one for the
 * device's internet access, and one for whether the test endpoint answers, whose colour is kept in
 * rbConnectionCircleColor and rechecked on each repaint. Every logout path ends in LogoutCore,
 * which clears settings, stops background jobs and navigates to a driver or company selection
 * page.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Networking;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using fenrator.Constants;
using fenrator.Models;
using fenrator.Services;
using fenrator.Services.API;
using fenrator.Services.Device;
using fenrator.Services.Navigation;
using fenrator.Services.Storage;
using fenrator.ShinyServices;
using fenrator.Utilities;
using fenrator.ViewModels;
using Colors = fenrator.ViewModels.Colors;

namespace fenrator
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationMenuPage : ContentPage
    {
        /// <summary>
        /// Created before the constructor's try block, so BindingContext is set even when a service
        /// below fails to construct.
        /// </summary>
        private readonly NavigationMenuViewModel viewModel;
        private readonly APIService<bool> apiConnectionService;
        private readonly IChecklistOdometerSettings checklistOdometerSettings;
        private readonly DeviceService deviceService;
        private readonly NavigationService navigationService;
        private readonly IStorageService storageService;
        private BackgroundUpdateTripListStateService backgroundUpdateTripListStateService;
        /// <summary>
        /// Read once in the constructor; SetMenuLabels copies its OS version and app version into
        /// the labels.
        /// </summary>
        private Models.DeviceInfo currentDevice;
        /// <summary>
        /// Last size passed to OnSizeAllocated, used only to skip repeat calls with the same
        /// dimensions.
        /// </summary>
        private double height;
        /// <summary>
        /// Set from the HamburgerMenuPresented message argument.
        /// </summary>
        private bool isVisible;
        /// <summary>
        /// Counts touches on the internet-status canvas; every fifth touch offers a full reset. It
        /// returns to 0 when the menu is presented or dismissed, and after the prompt is answered.
        /// </summary>
        private int resetTaps;
        private double width;
        /// <summary>
        /// Fill colour of the API-status dot. DrawConnectionCircle reads it, and only
        /// RecheckApiConnection changes it, which also triggers the repaint.
        /// </summary>
        private Color rbConnectionCircleColor = Colors.Color16;

        public NavigationMenuPage()
        {
            InitializeComponent();
            // Each menu row is built by MenuItemTemplate.LoadDataTemplate, with this page passed
            // in through parentValues.
            MenuListView.ItemTemplate = new DataTemplate(new MenuItemTemplate { parentValues = new object[] { this } }.LoadDataTemplate);
            // The company code may be null when no company is selected; it is passed through
            // unchanged.
            viewModel = new NavigationMenuViewModel(App.Current.Company?.Code);
            BindingContext = viewModel;

            // If any service construction below throws, the rest of the constructor is skipped and
            // later fields stay null; the switch handlers check storageService for that reason.
            try
            {
                storageService = new StorageService();
                backgroundUpdateTripListStateService = DependencyService.Get<BackgroundUpdateTripListStateService>();
                checklistOdometerSettings = new ChecklistOdometerSettings(storageService);
                navigationService = new NavigationService();
                deviceService = new DeviceService();
                apiConnectionService = new APIService<bool>();
                currentDevice = deviceService.GetDeviceInfo();

                // SetMenuLabels reads storageService and currentDevice, so it has to run after
                // both are assigned.
                SetMenuLabels();
                SetupGestureRecognizers();

                // Seeds the switches from stored settings. If their PropertyChanged handlers run
                // here, they find the toggle already matching the stored value and write nothing.
                AutoRefreshSwitch.IsToggled = storageService.GetBooleanSetting(AppSettingKey.AutoRefreshKey);
                MuteNotificationsSwitch.IsToggled = storageService.GetBooleanSetting(AppSettingKey.MuteNotificationKey);

                // The handler only invalidates both status canvases; the repaint does the actual
                // checking.
                Connectivity.ConnectivityChanged += OnCurrentConnectivityChanged;

                // Enables or disables the menu through the view model and recolours the logout
                // label to match.
                MessagingCenter.Subscribe<NavigationService, bool>(this, "ToggleNavControls", (sender, enabled) =>
                {
                    viewModel.IsEnabled = enabled;
                    if (enabled)
                    {
                        LogoutLabel.TextColor = Colors.Color2;
                        LogoutLabel.BackgroundColor = Colors.Color7;
                    }
                    else
                    {
                        LogoutLabel.TextColor = Colors.Color12;
                        LogoutLabel.BackgroundColor = Colors.Color13;
                    }
                });

                // A null or empty name clears the greeting instead of showing "Hello, " on its
                // own; any other name is appended, so "X" shows "Hello, X".
                MessagingCenter.Subscribe<NavigationService, string>(this, "UpdateDriverName", (sender, arg) =>
                {
                    if (arg != null && arg.Length > 0)
                    {
                        DriverGreetingLabel.Text = "Hello, " + arg;
                    }
                    else
                    {
                        DriverGreetingLabel.Text = string.Empty;
                    }
                });

                // A value of "0" is ignored and the previous vehicle name stays; any other value,
                // including an empty string, replaces it.
                MessagingCenter.Subscribe<NavigationService, string>(this, "UpdateVehicleName", (sender, arg) =>
                {
                    if (arg != "0")
                    {
                        VehicleNameLabel.Text = arg;
                    }
                });

                MessagingCenter.Subscribe<NavigationService, bool>(this, "EnableUnassigned", (sender, enabled) =>
                {
                    if (enabled)
                    {
                        viewModel.ShowUnassignedTripItems();
                    }
                    else
                    {
                        viewModel.HideUnassignedTripItems();
                    }
                });

                // Shows or hides the dispatch today and tomorrow items together.
                MessagingCenter.Subscribe<NavigationService, bool>(this, "EnableMobileDispatch", (sender, enabled) =>
                {
                    if (enabled)
                    {
                        viewModel.ShowMobileDispatchItems();
                    }
                    else
                    {
                        viewModel.HideMobileDispatchItems();
                    }
                });

                MessagingCenter.Subscribe<NavigationService>(this, "ShowLocationErrorMessage", sender =>
                {
                    viewModel.IsLocationErrorMessageVisible = true;
                });

                MessagingCenter.Subscribe<NavigationService>(this, "HideLocationErrorMessage", sender =>
                {
                    viewModel.IsLocationErrorMessageVisible = false;
                });

                // Drives the view model's IsVisible, whose setter also calls SetAppTheme.
                MessagingCenter.Subscribe<NavigationService>(this, "ShowMenuItems", sender =>
                {
                    viewModel.IsVisible = true;
                });

                MessagingCenter.Subscribe<NavigationService>(this, "HideMenuItems", sender =>
                {
                    viewModel.IsVisible = false;
                });

                // True shows every item that stored settings allow; false hides the unassigned and
                // dispatch items and leaves the rest as they are.
                MessagingCenter.Subscribe<NavigationService, bool>(this, "ShowNonDriverMenuItems", (sender, enabled) =>
                {
                    if (enabled)
                    {
                        viewModel.ShowAllItems();
                    }
                    else
                    {
                        viewModel.HideDriverOnlyItems();
                    }
                });

                // Each time the menu is presented or dismissed, the reset tap count restarts from
                // zero.
                MessagingCenter.Subscribe<MainPage, bool>(this, "HamburgerMenuPresented", (sender, arg) =>
                {
                    resetTaps = 0;
                    isVisible = arg;
                });
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
            }
        }

        /// <summary>
        /// Returning true consumes the back press, so it toggles the menu instead of leaving the
        /// page. If toggling throws, returning false lets the platform handle the press.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                navigationService.ToggleMenu();
                return true;
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
                return false;
            }
        }

        /// <summary>
        /// The base call always runs first; the stored size changes only when the new dimensions
        /// differ.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            try
            {
                base.OnSizeAllocated(width, height);

                if (Equals(this.width, width) && Equals(this.height, height))
                {
                    return;
                }

                this.width = width;
                this.height = height;
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
            }
        }

        /// <summary>
        /// Runs on every property change of the auto-refresh switch, not only on IsToggled.
        /// </summary>
        private async void AutoRefreshSwitchPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (storageService == null)
            {
                return;
            }

            try
            {
                var autoRefreshSwitch = (Switch)sender;
                // The lock comes from the stored LockAutoRefresh setting. A missing setting, or a
                // value other than true/false in any case, parses to false and leaves the switch
                // editable. For example, "True" locks it and "1" does not.
                bool.TryParse(storageService.GetSetting("LockAutoRefresh")?.Value, out bool lockAutoRefresh);

                if (!lockAutoRefresh)
                {
                    // Writes the setting and sends ToggleTimer only when the switch differs from
                    // the stored value, so repeat calls with the same state send nothing.
                    if (autoRefreshSwitch.IsToggled != storageService.GetBooleanSetting(AppSettingKey.AutoRefreshKey))
                    {
                        storageService.SetProperty(AppSettingKey.AutoRefreshKey, autoRefreshSwitch.IsToggled.ToString());
                        MessagingCenter.Send(this, "ToggleTimer");
                    }
                }
                else
                {
                    // When locked, auto-refresh is forced on and the switch is disabled. Setting
                    // IsToggled here raises this handler again, which takes the same branch and
                    // changes nothing further.
                    storageService.SetProperty(AppSettingKey.AutoRefreshKey, "True");
                    autoRefreshSwitch.IsToggled = true;
                    autoRefreshSwitch.IsEnabled = false;
                    AutoRefreshLabel.TextColor = Colors.Color17;
                }

                // The background trip-list job follows the final switch state on every call,
                // whether or not the stored value changed.
                if (autoRefreshSwitch.IsToggled)
                {
                    DependencyService.Get<BackgroundJobManagerService>().StartJob(BackgroundJobManagerService.updateTripListJobInfo);
                }
                else
                {
                    DependencyService.Get<BackgroundJobManagerService>().StopJob(BackgroundJobManagerService.updateTripListJobInfo);
                }
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
            }
        }

        /// <summary>
        /// Toggles the menu the same way as the back button.
        /// </summary>
        private void CloseMenuRecognizerTapped(object sender, EventArgs e)
        {
            try
            {
                navigationService.ToggleMenu();
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
            }
        }

        /// <summary>
        /// Shows a popup listing the timer debug entries from LogDetailHelper.
        /// </summary>
        private void OnTapGestureRecognizerTapped(object sender, TappedEventArgs args)
        {
            AppExtensions.ShowPopupAsync(new DebugInfoAlertPopup(new DebugInfoAlert { debugInfoItems = LogDetailHelper.GetTimerDebugInfo() }, true));
        }

        /// <summary>
        /// Expression-bodied, so each read starts a new reachability request against the
        /// test-connection endpoint.
        /// </summary>
        private Task<bool> IsOnline => apiConnectionService.IsEndpointReachable(ApiEndPoint.TestConnection);

        /// <summary>
        /// Checks run in order and stop at the first block: an unfinished start-of-shift checklist,
        /// then an unfinished end-of-shift checklist, then connectivity. A checklist blocks only
        /// when it is required and a vehicle is assigned. For example, a required, incomplete
        /// pre-checklist with no vehicle passes on to the online check. When offline, the user's
        /// Yes/No answer decides.
        /// </summary>
        private async Task<bool> ShouldContinueLogoutAsync()
        {
            bool preChecklistRequired = checklistOdometerSettings.VehicleChecklistRequired(VehicleChecklistType.PreAssignment);
            bool postChecklistRequired = checklistOdometerSettings.VehicleChecklistRequired(VehicleChecklistType.PostAssignment);
            bool preChecklistComplete = storageService.GetBooleanSetting(EmptyTripListSettingKey.PreChecklistCompleteKey);
            bool postChecklistComplete = storageService.GetBooleanSetting(EmptyTripListSettingKey.PostChecklistCompleteKey);
            bool hasAssignedVehicle = storageService.GetBooleanSetting(EmptyTripListSettingKey.HasAssignedVehicleKey);

            if (preChecklistRequired && !preChecklistComplete && hasAssignedVehicle)
            {
                await DisplayAlert("Checklist", "You cannot Log out from the system until you've Completed your Start of Shift Checklist.", "Ok");
                return false;
            }

            if (postChecklistRequired && !postChecklistComplete && hasAssignedVehicle)
            {
                await DisplayAlert("Checklist", "You cannot Log out from the system until you've Completed your End of Shift Checklist.", "Ok");
                return false;
            }

            if (await IsOnline)
            {
                return true;
            }

            return await DisplayAlert("Confirm", "You are in offline mode and your trip changes will not be saved. Continue?", "Yes", "No");
        }

        /// <summary>
        /// Clears the company before LogoutCore, which then finds no company code and navigates to
        /// SelectCompanyPage. The finally block clears IsBusy on every path, including a No answer.
        /// </summary>
        private async void LogoutCompany(object sender, EventArgs e)
        {
            try
            {
                viewModel.IsBusy = true;

                if (!await DisplayAlert("Confirm", "This will clear ALL company info and log you out! Do you wish to continue?", "Yes", "No"))
                {
                    return;
                }

                if (!await ShouldContinueLogoutAsync())
                {
                    return;
                }

                App.Current.Company = null;
                Company.BaseUrl = null;
                await LogoutCore();
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
            }
            finally
            {
                viewModel.IsBusy = false;
            }
        }

        private async void LogoutDriver(object sender, EventArgs e)
        {
            try
            {
                viewModel.IsBusy = true;

                if (!await DisplayAlert("Confirm", "Are you sure that you'd like to Log out?", "Yes", "No"))
                {
                    return;
                }

                // A full reset is detected only when the sender's exact runtime type is
                // SKCanvasView, as when OnCanvasTouchNetwork forwards a canvas sender. A subclass
                // or any other sender gives a normal logout.
                bool isFullAppReset = sender.GetType() == typeof(SKCanvasView);

                // A full reset skips the checklist and offline checks.
                if (!isFullAppReset && !await ShouldContinueLogoutAsync())
                {
                    return;
                }

                if (isFullAppReset)
                {
                    App.Current.Company = null;
                    Company.BaseUrl = null;
                }
                else
                {
                    // Polls every 250 ms until App.IsUpdating is false; the loop has no time
                    // limit.
                    while (App.IsUpdating)
                    {
                        await Task.Delay(250);
                    }

                    // When online, it also waits until the store reports no unsent outbound
                    // requests. When offline, it goes straight on to LogoutCore.
                    if (await IsOnline)
                    {
                        while (storageService.GetUnsentOutboundRequests().Count > 0)
                        {
                            await Task.Delay(250);
                        }
                    }
                }

                await LogoutCore();
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
            }
            finally
            {
                viewModel.IsBusy = false;
            }
        }

        /// <summary>
        /// Clears the trip selection, stops the navigation timer, wipes and reinitialises settings,
        /// then picks the next page from App.Current.Company, which callers may have set to null
        /// beforehand.
        /// </summary>
        private async Task LogoutCore()
        {
            App.TripListAndDetailViewModel.SelectedTripDetail = null;
            navigationService.StopTimer();
            // Settings are cleared first and then reinitialised, so the next login starts from
            // initialised settings rather than an empty store.
            storageService.ClearSettingsForLogout();
            storageService.InitSettings();
            navigationService.UpdateDriverName(string.Empty);
            navigationService.UpdateVehicleName(string.Empty);

            ContentPage page;
            if (!string.IsNullOrEmpty(App.Current.Company?.Code))
            {
                // The alternate-grid login mode picks the alternate driver-selection page; any other
                // value uses the standard one.
                if (App.Current.Company?.LoginMode == CompanyLoginModeValue.UseAlternateGrid)
                {
                    page = SelectDriverPageAlternate.GetInstance();
                }
                else
                {
                    page = SelectDriverPage.GetInstance();
                }
            }
            else
            {
                // No company code means a company logout or full reset, so the user picks a
                // company again.
                page = new SelectCompanyPage();
            }

            // Background jobs are stopped before navigating away from the logged-in menu.
            DependencyService.Get<BackgroundJobManagerService>().StopAllJobs();
            navigationService.NavigateToContentPage(page);
        }

        /// <summary>
        /// Follows the same lock pattern as auto-refresh, but sends no message and starts or stops
        /// no background job.
        /// </summary>
        private void MuteNotificationsSwitchPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (storageService == null)
            {
                return;
            }

            try
            {
                var muteSwitch = (Switch)sender;
                // Read from the company's "MuteNotifications" setting; when it parses as true,
                // muting is forced on and the switch is disabled.
                bool.TryParse(storageService.GetSetting("MuteNotifications")?.Value, out bool lockMute);

                // Unlocked: stores the switch state only when it differs from the stored one.
                if (!lockMute)
                {
                    if (muteSwitch.IsToggled != storageService.GetBooleanSetting(AppSettingKey.MuteNotificationKey))
                    {
                        storageService.SetProperty(AppSettingKey.MuteNotificationKey, muteSwitch.IsToggled.ToString());
                    }
                }
                else
                {
                    // Locked: setting IsToggled raises this handler again, which re-applies the
                    // same values.
                    storageService.SetProperty(AppSettingKey.MuteNotificationKey, "True");
                    muteSwitch.IsToggled = true;
                    muteSwitch.IsEnabled = false;
                    MuteNotificationsLabel.TextColor = Colors.Color17;
                }
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
            }
        }

        /// <summary>
        /// Only every fifth touch continues: counts 1 to 4 return, and 5 prompts. The count resets
        /// after the prompt whatever the answer. A Yes passes this canvas as sender, which
        /// LogoutDriver treats as a full reset after asking again.
        /// </summary>
        private async void OnCanvasTouchNetwork(object sender, SKTouchEventArgs e)
        {
            try
            {
                resetTaps++;
                if (resetTaps % 5 != 0)
                {
                    return;
                }

                bool confirmed = await DisplayAlert("Confirm", "This will clear ALL company info and log you out! Do you wish to continue?", "Yes", "No");
                resetTaps = 0;

                if (confirmed)
                {
                    LogoutDriver(sender, e);
                }
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
            }
        }

        /// <summary>
        /// The dot colour reflects only the device's NetworkAccess: Internet gives StopLightOn, and
        /// every other state gives StopLightOff.
        /// </summary>
        private void OnCanvasViewNetworkPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            try
            {
                SKCanvas canvas = args.Surface.Canvas;
                canvas.Clear();

                var paint = new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    Color = Connectivity.NetworkAccess == NetworkAccess.Internet
                        ? Colors.StopLightOn.ToSKColor()
                        : Colors.StopLightOff.ToSKColor()
                };

                // A phone draws a radius-25 circle centred at (25,25), filling a 50×50 square. A
                // tablet draws a radius-15 circle in a 30×30 square. Other idioms leave the canvas
                // cleared.
                if (Microsoft.Maui.Devices.DeviceInfo.Idiom == Microsoft.Maui.Devices.DeviceIdiom.Phone)
                {
                    canvas.DrawCircle(25f, 25f, 25f, paint);
                }
                else if (Microsoft.Maui.Devices.DeviceInfo.Idiom == Microsoft.Maui.Devices.DeviceIdiom.Tablet)
                {
                    canvas.DrawCircle(15f, 15f, 15f, paint);
                }
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
            }
        }

        /// <summary>
        /// Draws with the current colour, then starts a recheck without awaiting it. The recheck
        /// invalidates the canvas only when the colour changes, so one extra repaint follows a
        /// change and the next recheck finds none, ending the cycle.
        /// </summary>
        private void OnCanvasViewRBPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            try
            {
                DrawConnectionCircle(args.Surface);
                RecheckApiConnection();
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
            }
        }

        /// <summary>
        /// Reads rbConnectionCircleColor, so the dot shows the result of the previous recheck, not
        /// the one started after this draw.
        /// </summary>
        private void DrawConnectionCircle(SKSurface surface)
        {
            try
            {
                SKCanvas canvas = surface.Canvas;
                canvas.Clear();

                var paint = new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    Color = rbConnectionCircleColor.ToSKColor()
                };

                // Uses the same idiom-dependent circle sizes as the internet-status dot.
                if (Microsoft.Maui.Devices.DeviceInfo.Idiom == Microsoft.Maui.Devices.DeviceIdiom.Phone)
                {
                    canvas.DrawCircle(25f, 25f, 25f, paint);
                }
                else if (Microsoft.Maui.Devices.DeviceInfo.Idiom == Microsoft.Maui.Devices.DeviceIdiom.Tablet)
                {
                    canvas.DrawCircle(15f, 15f, 15f, paint);
                }
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
            }
        }

        private async Task RecheckApiConnection()
        {
            // Any exception, including a failed request, is swallowed and leaves the colour and
            // canvas unchanged.
            try
            {
                Color currentColor = rbConnectionCircleColor;

                // Without Internet access the endpoint request is skipped and the API counts as
                // unreachable.
                bool isReachable = Connectivity.NetworkAccess == NetworkAccess.Internet;
                if (isReachable)
                {
                    isReachable = await apiConnectionService.IsEndpointReachable(ApiEndPoint.TestConnection);
                }

                Color newColor = isReachable ? Colors.StopLightOn : Colors.StopLightOff;

                // Compares references; StopLightOn and StopLightOff are the only values ever
                // assigned after the initial colour, so a change of state gives a different
                // reference.
                if ((object)currentColor != newColor)
                {
                    rbConnectionCircleColor = newColor;
                    VelreVoConnectionCanvasView.InvalidateSurface();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Repaints both dots; the API dot's repaint also starts a new endpoint recheck.
        /// </summary>
        private void OnCurrentConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            try
            {
                InternetConnectionCanvasView.InvalidateSurface();
                VelreVoConnectionCanvasView.InvalidateSurface();
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
            }
        }

        private async void OnMenuItemsListViewItemSelected(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Acts only when exactly one NavigationItemViewModel is selected.
                if (e.CurrentSelection?.Count != 1 || !(e.CurrentSelection[0] is NavigationItemViewModel item))
                {
                    return;
                }

                // Clearing the selection lets the same item be chosen again on the next tap.
                MenuListView.SelectedItem = null;

                bool preChecklistRequired = checklistOdometerSettings.VehicleChecklistRequired(VehicleChecklistType.PreAssignment);
                bool postChecklistRequired = checklistOdometerSettings.VehicleChecklistRequired(VehicleChecklistType.PostAssignment);
                bool preChecklistComplete = storageService.GetBooleanSetting(EmptyTripListSettingKey.PreChecklistCompleteKey);
                bool postChecklistComplete = storageService.GetBooleanSetting(EmptyTripListSettingKey.PostChecklistCompleteKey);
                bool hasAssignedVehicle = storageService.GetBooleanSetting(EmptyTripListSettingKey.HasAssignedVehicleKey);
                bool success = false;
                bool preChecklistPending = preChecklistRequired && !preChecklistComplete;

                // When company timekeeping is off, Punches is blocked before any navigation.
                if (!storageService.GetCompany().TimekeepingEnabled && item.Type == NavigationItemType.Punches)
                {
                    await DisplayAlert("Timekeeping Not Enabled", "This feature is not included in the VelreVo tier you are currently subscribed to. Please contact sales@vendor.example to learn more and upgrade your subscription.", "OK");
                    return;
                }

                // Checklist order: with no vehicle the user gets an alert. A pending
                // start-of-shift checklist opens first. An end-of-shift checklist opens only once
                // every trip assigned today is complete.
                if (item.Type == NavigationItemType.Checklist)
                {
                    if (!hasAssignedVehicle)
                    {
                        await DisplayAlert("No Vehicle Assigned", "You can't complete the checklist without a vehicle assigned. Please contact dispatch for an assignment.", "OK");
                    }
                    else if (preChecklistRequired && !preChecklistComplete)
                    {
                        SelectMenuItem(item.Type);
                        navigationService.NavigateToContentPage(new ChecklistPage(VehicleChecklistType.PreAssignment, null));
                    }
                    else if (postChecklistRequired && !postChecklistComplete)
                    {
                        // All returns true for an empty list, so with no trips assigned today the
                        // end-of-shift checklist opens.
                        if (storageService.GetTrips(TripCategory.AssignedToday).ToList().All(t => t.IsComplete))
                        {
                            SelectMenuItem(item.Type);
                            navigationService.NavigateToContentPage(new ChecklistPage(VehicleChecklistType.PostAssignment, null));
                        }
                        else
                        {
                            await DisplayAlert("Trips Not Completed", "You can't complete the checklist until you have completed all assigned trips.", "OK");
                        }
                    }
                    else
                    {
                        await DisplayAlert("Error", "No checklist items to complete.", "OK");
                    }
                }
                else if (item.Type == NavigationItemType.MyTripsToday)
                {
                    // Only today's list shows the pending start-of-shift warning.
                    storageService.SetProperty(AppSettingKey.TripListScreenModeKey, ((int)TripCategory.AssignedToday).ToString());
                    App.TripListViewModel.IsChecklistWarningVisible = preChecklistPending;
                    success = true;
                }
                else if (item.Type == NavigationItemType.MyTripsTomorrow)
                {
                    // Each trip-list branch stores its TripCategory as an integer string in
                    // TripListScreenModeKey and sets success, leaving navigation to the shared
                    // block below.
                    storageService.SetProperty(AppSettingKey.TripListScreenModeKey, ((int)TripCategory.AssignedTomorrow).ToString());
                    App.TripListViewModel.IsChecklistWarningVisible = false;
                    success = true;
                }
                else if (item.Type == NavigationItemType.UnassignedToday)
                {
                    storageService.SetProperty(AppSettingKey.TripListScreenModeKey, ((int)TripCategory.UnassignedToday).ToString());
                    App.TripListViewModel.IsChecklistWarningVisible = false;
                    success = true;
                }
                else if (item.Type == NavigationItemType.UnassignedWillCall)
                {
                    storageService.SetProperty(AppSettingKey.TripListScreenModeKey, ((int)TripCategory.WillCallToday).ToString());
                    App.TripListViewModel.IsChecklistWarningVisible = false;
                    success = true;
                }
                else if (item.Type == NavigationItemType.DispatchToday)
                {
                    storageService.SetProperty(AppSettingKey.TripListScreenModeKey, ((int)TripCategory.DispatchToday).ToString());
                    App.TripListViewModel.IsChecklistWarningVisible = false;
                    success = true;
                }
                else if (item.Type == NavigationItemType.DispatchTomorrow)
                {
                    storageService.SetProperty(AppSettingKey.TripListScreenModeKey, ((int)TripCategory.DispatchTomorrow).ToString());
                    App.TripListViewModel.IsChecklistWarningVisible = false;
                    success = true;
                }
                else if (item.Type == NavigationItemType.Punches)
                {
                    // Punches and the checklist navigate directly and leave success false, so the
                    // trip-list job and page are not touched.
                    SelectMenuItem(item.Type);
                    navigationService.NavigateToContentPage(new PunchesView());
                }

                // Shared tail for trip-list items: runs the update job once, marks the item
                // selected, shows the trip list on the shared TripListAndDetailPage instance and
                // navigates to it.
                if (success)
                {
                    DependencyService.Get<BackgroundJobManagerService>().RunJob(BackgroundJobManagerService.updateTripListJobInfo);
                    SelectMenuItem(item.Type);
                    TripListAndDetailPage tripListPage = TripListAndDetailPage.GetInstance(false);
                    tripListPage.ShowTripList();
                    navigationService.NavigateToContentPage(tripListPage);
                }
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
            }
        }

        private void SelectMenuItem(NavigationItemType itemType)
        {
            viewModel.SelectItem(itemType);
        }

        /// <summary>
        /// The label text comes from currentDevice, so the constructor has to set it first.
        /// </summary>
        private void SetMenuLabels()
        {
            try
            {
                DeviceLabel.Text = currentDevice.OSVersion;
                VersionLabel.Text = "v" + currentDevice.FenraTorVersion;

                // TimeSpan(0,0,0,n) is n seconds from TestConnectionIntervalKey. For example, 30
                // repaints the API dot, and so rechecks the endpoint, every 30 seconds. Returning
                // true keeps the timer repeating.
                Device.StartTimer(new TimeSpan(0, 0, 0, storageService.GetInt32Setting(AppSettingKey.TestConnectionIntervalKey)), () =>
                {
                    VelreVoConnectionCanvasView.InvalidateSurface();
                    return true;
                });
            }
            catch (Exception ex) when (ExceptionFilterUtility.LogAndCatch(ex))
            {
            }
        }
    }
}
