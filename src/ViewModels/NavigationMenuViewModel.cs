/*
 * Holds the navigation menu's bindable state: a fixed list of nine items with icons and types,
 * plus visibility, enablement, busy and location-error flags and a few labels, each raising
 * property-change notifications. PopulateMenuItems builds the list and sets each item's starting
 * visibility from company, driver and app settings read through _storageService. The remaining
 * methods select one item by type, or show and hide groups of items by position. They use
 * MenuItemIndex values that have to match the list's order. The menu page calls these methods in
 * response to messages.
 */
using System.Collections.ObjectModel;
using fenrator.Constants;
using fenrator.Models;
using fenrator.Resources.Strings;

namespace fenrator.ViewModels
{
    public class NavigationMenuViewModel : ViewModelBase
    {
        /// <summary>
        /// The base constructor runs before this body, so the inherited _storageService has to be
        /// usable when PopulateMenuItems reads settings.
        /// </summary>
        public NavigationMenuViewModel(string company)
            : base(company)
        {
            PopulateMenuItems();
            // Assigns the field directly, skipping the IsVisible setter's SetAppTheme call and its
            // notification.
            _isVisible = false;
        }

        /// <summary>
        /// PopulateMenuItems replaces this field without going through the setter and raises the
        /// notification itself at the end.
        /// </summary>
        private ObservableCollection<NavigationItemViewModel> _menuItems;
        public ObservableCollection<NavigationItemViewModel> MenuItems
        {
            get { return _menuItems; }
            set
            {
                _menuItems = value;
                OnPropertyChanged(nameof(MenuItems));
            }
        }

        private bool _isVisible;
        /// <summary>
        /// Every set calls SetAppTheme and notifies, even when the value is unchanged.
        /// </summary>
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                SetAppTheme();
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        private bool _isEnabled;
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        private bool _isLocationErrorMessageVisible;
        public bool IsLocationErrorMessageVisible
        {
            get { return _isLocationErrorMessageVisible; }
            set
            {
                _isLocationErrorMessageVisible = value;
                OnPropertyChanged(nameof(IsLocationErrorMessageVisible));
            }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        /// <summary>
        /// Joins the first and last attendant names with a space and trims. A first name "A" with
        /// no last name gives "A", and two empty names give "". The names are read from storage on
        /// every access.
        /// </summary>
        public string AttendantName => $"{_storageService.GetStringSetting(DriverInfoKey.AttendantFirstNameKey)} {_storageService.GetStringSetting(DriverInfoKey.AttendantLastNameKey)}".Trim();

        /// <summary>
        /// True when the trimmed, joined name has any characters.
        /// </summary>
        public bool HasAttendant => AttendantName.Length > 0;

        /// <summary>
        /// Null when there is no current app or no company.
        /// </summary>
        public string CompanyCode => App.Current?.Company?.Code;

        private string _tripListToday;
        public string TripListToday
        {
            get { return _tripListToday; }
            set
            {
                _tripListToday = value;
                OnPropertyChanged(nameof(TripListToday));
            }
        }

        private string _tripListUnassignedToday;
        public string TripListUnassignedToday
        {
            get { return _tripListUnassignedToday; }
            set
            {
                _tripListUnassignedToday = value;
                OnPropertyChanged(nameof(TripListUnassignedToday));
            }
        }

        private string _tripListTomorrow;
        public string TripListTomorrow
        {
            get { return _tripListTomorrow; }
            set
            {
                _tripListTomorrow = value;
                OnPropertyChanged(nameof(TripListTomorrow));
            }
        }

        private string _appVersion;
        public string AppVersion
        {
            get { return _appVersion; }
            set
            {
                _appVersion = value;
                OnPropertyChanged(nameof(AppVersion));
            }
        }

        /// <summary>
        /// Positions matter, because MenuItemIndex values index this list. The order is: trips
        /// today, unassigned today, will-call, dispatch today, dispatch priority, dispatch
        /// tomorrow, trips tomorrow, checklist, punches.
        /// </summary>
        public void PopulateMenuItems()
        {
            // Assigned to the field rather than MenuItems, so a single notification is raised at
            // the end of the method.
            _menuItems = new ObservableCollection<NavigationItemViewModel>()
            {
                new NavigationItemViewModel()
                {
                    DisplayName = AppLabels.MenuTripListToday,
                    Icon = MauiIcons.Core.IconControl.GetImageSource("FontAwesome", "calendar-outline"),
                    Type = NavigationItemType.MyTripsToday,
                    IsSelected = true
                },
                new NavigationItemViewModel()
                {
                    DisplayName = AppLabels.MenuTripListUnassignedToday,
                    Icon = new FontImageSource() { FontFamily = "FontAwesome.ttf#FontAwesome", Glyph = "\uf5e7", Size = 50 },
                    Type = NavigationItemType.UnassignedToday,
                },
                new NavigationItemViewModel()
                {
                    DisplayName = AppLabels.MenuTripListWillCall,
                    Icon = new FontImageSource() { FontFamily = "FontAwesome.ttf#FontAwesome", Glyph = "\uf98a", Size = 50 },
                    Type = NavigationItemType.UnassignedWillCall,
                },
                new NavigationItemViewModel()
                {
                    DisplayName = AppLabels.MenuDispatchToday,
                    Icon = new FontImageSource() { FontFamily = "FontAwesome.ttf#FontAwesome", Glyph = "\uf0b2", Size = 50 },
                    Type = NavigationItemType.DispatchToday,
                },
                new NavigationItemViewModel()
                {
                    DisplayName = AppLabels.MenuDispatchPriority,
                    Icon = new FontImageSource() { FontFamily = "FontAwesome.ttf#FontAwesome", Glyph = "\uf84e", Size = 50 },
                    Type = NavigationItemType.DispatchPriority,
                },
                new NavigationItemViewModel()
                {
                    DisplayName = AppLabels.MenuDispatchTomorrow,
                    Icon = new FontImageSource() { FontFamily = "FontAwesome.ttf#FontAwesome", Glyph = "\uf133", Size = 50 },
                    Type = NavigationItemType.DispatchTomorrow,
                },
                new NavigationItemViewModel()
                {
                    DisplayName = AppLabels.MenuTripListTomorrow,
                    Icon = new FontImageSource() { FontFamily = "FontAwesome.ttf#FontAwesome", Glyph = "\uf272", Size = 50 },
                    Type = NavigationItemType.MyTripsTomorrow,
                },
                new NavigationItemViewModel()
                {
                    DisplayName = AppLabels.MenuChecklist,
                    Icon = new FontImageSource() { FontFamily = "FontAwesome.ttf#FontAwesome", Glyph = "\uf15c", Size = 50 },
                    Type = NavigationItemType.Checklist,
                },
                new NavigationItemViewModel()
                {
                    DisplayName = AppLabels.MenuPunches,
                    Icon = MauiIcons.Core.IconControl.GetImageSource("FontAwesome", "historyr-outline"),
                    Type = NavigationItemType.Punches,
                },
            };

            // Dispatch, tomorrow and punches items start hidden whatever the settings, and the
            // checklist starts shown. The Show methods below can reveal them later.
            _menuItems[(int)MenuItemIndex.ToggleDispatchToday].IsVisible = false;
            _menuItems[(int)MenuItemIndex.ToggleDispatchTomorrow].IsVisible = false;
            _menuItems[(int)MenuItemIndex.MyTripsTomorrow].IsVisible = false;
            _menuItems[(int)MenuItemIndex.Punches].IsVisible = false;
            _menuItems[(int)MenuItemIndex.Checklist].IsVisible = true;

            // Unassigned items are hidden when the company setting is false or missing, since
            // false is the default.
            if (_storageService.GetSettingValue(CompanySettingKey.ShowUnassignedTrips, false, typeof(bool)) == false)
            {
                _menuItems[(int)MenuItemIndex.UnassignedToday].IsVisible = false;
                _menuItems[(int)MenuItemIndex.UnassignedWillCall].IsVisible = false;
            }
            if (_storageService.GetSettingValue(DriverSettingKey.CanDispatchTrips, false, typeof(bool)) == false)
            {
                _menuItems[(int)MenuItemIndex.ToggleDispatchToday].IsVisible = false;
                _menuItems[(int)MenuItemIndex.ToggleDispatchTomorrow].IsVisible = false;
            }
            if (_storageService.GetSettingValue(AppSettingKey.ShowPunches, false, typeof(bool)) == false)
                _menuItems[(int)MenuItemIndex.Punches].IsVisible = false;
            // A non-empty employee id other than "0" hides the route priority item; an empty id or
            // "0" leaves it visible.
            if (!String.IsNullOrEmpty(_storageService.GetSettingValue(DriverInfoKey.EmployeeIdKey, String.Empty, typeof(String))) && _storageService.GetSettingValue(DriverInfoKey.EmployeeIdKey, String.Empty, typeof(String)) != "0")
            {

                _menuItems[(int)MenuItemIndex.RoutePriorityToday].IsVisible = false;
            }

            // Today's trip list starts selected.
            _menuItems[(int)MenuItemIndex.TripListToday].IsSelected = true;
            OnPropertyChanged(nameof(MenuItems));
        }

        /// <summary>
        /// Matching items are selected and all others cleared; a type with no item clears every
        /// selection.
        /// </summary>
        public void SelectItem(NavigationItemType itemType)
        {
            foreach (var item in MenuItems)
            {
                if (itemType == item.Type)
                {
                    item.IsSelected = true;
                }
                else
                {
                    item.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Hides every item, including the checklist and today's list.
        /// </summary>
        public void HideAll()
        {
            foreach (var item in MenuItems)
            {
                item.IsVisible = false;
            }
        }

        /// <summary>
        /// Only reveals items: each group is shown when its stored setting is true and otherwise
        /// left as it is. Tomorrow's trips, route priority and the checklist are not affected.
        /// </summary>
        public void ShowAllItems()
        {
            if (_storageService.GetSettingValue(DriverSettingKey.CanDispatchTrips, false, typeof(bool)))
            {
                ShowMobileDispatchItems();
            }
            if (_storageService.GetSettingValue(CompanySettingKey.ShowUnassignedTrips, false, typeof(bool)))
            {
                ShowUnassignedTripItems();
            }
            if (_storageService.GetSettingValue(AppSettingKey.ShowPunches, false, typeof(bool)))
            {
                ShowPunchesItem();
            }
        }

        /// <summary>
        /// Hides the unassigned and dispatch items; punches, the checklist and the trip lists keep
        /// their current state.
        /// </summary>
        public void HideDriverOnlyItems()
        {
            MenuItems[(int)MenuItemIndex.UnassignedToday].IsVisible = false;
            MenuItems[(int)MenuItemIndex.UnassignedWillCall].IsVisible = false;
            MenuItems[(int)MenuItemIndex.ToggleDispatchToday].IsVisible = false;
            MenuItems[(int)MenuItemIndex.ToggleDispatchTomorrow].IsVisible = false;
        }

        public void ShowPunchesItem()
        {
            MenuItems[(int)MenuItemIndex.Punches].IsVisible = true;
        }

        public void HidePunchesItem()
        {
            MenuItems[(int)MenuItemIndex.Punches].IsVisible = false;
        }
        /// <summary>
        /// Dispatch today and tomorrow are always shown or hidden together.
        /// </summary>
        public void ShowMobileDispatchItems()
        {
            MenuItems[(int)MenuItemIndex.ToggleDispatchToday].IsVisible = true;
            MenuItems[(int)MenuItemIndex.ToggleDispatchTomorrow].IsVisible = true;
        }

        public void HideMobileDispatchItems()
        {
            MenuItems[(int)MenuItemIndex.ToggleDispatchToday].IsVisible = false;
            MenuItems[(int)MenuItemIndex.ToggleDispatchTomorrow].IsVisible = false;
        }

        /// <summary>
        /// Unassigned today and will-call are always shown or hidden together.
        /// </summary>
        public void ShowUnassignedTripItems()
        {
            MenuItems[(int)MenuItemIndex.UnassignedToday].IsVisible = true;
            MenuItems[(int)MenuItemIndex.UnassignedWillCall].IsVisible = true;
        }

        public void HideUnassignedTripItems()
        {
            MenuItems[(int)MenuItemIndex.UnassignedToday].IsVisible = false;
            MenuItems[(int)MenuItemIndex.UnassignedWillCall].IsVisible = false;
        }
    }
}
