/*
 * Presents one trip, or one stop of a trip, as a row in a trip list by turning fields of the Trip
 * model into display text and colors. The row subscribes to the model's PropertyChanged, and
 * OnModelPropertyChanged relays each field change to the row properties computed from that field.
 * In stop mode the sign of ID separates pickup stops from dropoff stops, and location names may
 * replace street addresses. Rows with IsTrip false stand for errors rather than trips.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows.Input;
using fenrator.Models;
using fenrator.Utilities;
using Serilog;
using TripCategory = fenrator.Models.TripCategory;
using TripStatus = fenrator.Models.TripStatus;

namespace fenrator.ViewModels
{
    [DebuggerDisplay("{DebuggerDisplay,nq}")]
    public partial class TripListItemViewModel : ViewModelBase, ITripListItemViewModel
    {
        /// <summary>
        /// Never null after construction, because a null argument is replaced by an empty Trip, so
        /// the getters read it without checks.
        /// </summary>
        private readonly Trip model;
        /// <summary>
        /// Location names replace addresses only when both this flag and stopMode are true.
        /// </summary>
        private readonly bool showLocationNames;
        /// <summary>
        /// Decides whether ID's sign selects pickup or dropoff, and whether location names and
        /// route info apply.
        /// </summary>
        private readonly bool stopMode;
        private int count;
        private bool isChanged;
        private bool isGrouped;
        private bool isLastInGroup;
        private bool isNew;
        /// <summary>
        /// Rows start visible; filtering code can hide them by setting IsVisible.
        /// </summary>
        private bool isVisible = true;

        [ObservableProperty]
        private string errorMessage = string.Empty;

        [ObservableProperty]
        public string errorTitle = string.Empty;

        /// <summary>
        /// False marks an error row: IsError turns true, and IsPickupTrip and IsDropoffTrip both
        /// turn false.
        /// </summary>
        public bool IsTrip { get; set; } = true;

        /// <summary>
        /// A row of its own, such as a failed save, with no colocated trips.
        /// </summary>
        public TripListItemViewModel(Trip model) : this(model, null, false, false)
        {
        }

        /// <summary>
        /// A null model is logged and swapped for an empty Trip rather than thrown on, so the row
        /// still renders.
        /// </summary>
        public TripListItemViewModel(Trip model, IList<Trip> colocatedTrips, bool showLocationNames, bool stopMode)
        {
            if (model is null)
            {
                Log.Logger.Error("Argument model is null");
                model = new Trip();
            }

            this.model = model;
            // The subscription lets later model edits refresh the bound row properties through
            // OnModelPropertyChanged.
            this.model.PropertyChanged += OnModelPropertyChanged;
            // May be null, as the single-argument constructor passes null.
            ColocatedTrips = colocatedTrips;
            this.showLocationNames = showLocationNames;
            this.stopMode = stopMode;
        }

        public string AssignmentName => model.ShortAssignmentName;
        public IList<Trip> ColocatedTrips { get; internal set; }

        public int Count
        {
            get => count;
            set => SetProperty(ref count, value);
        }

        /// <summary>
        /// Checks run in order, so a new or changed trip shows Color21 even when it is a dispatch
        /// trip assigned to a driver.
        /// </summary>
        public Color ChangeBarColor
        {
            get
            {
                if (IsNew || IsChanged)
                {
                    return Colors.Color21;
                }

                if (Model.Category.IsDispatchCategory() && Model.AssignedToDriver)
                {
                    return Colors.Color22;
                }

                return Microsoft.Maui.Graphics.Colors.Transparent;
            }
        }

        /// <summary>
        /// The prefix shows which end of the trip this stop row is; rows with any other stop type
        /// show the bare client name.
        /// </summary>
        public string ClientName => model.StopType switch
        {
            StopType.Pickup => "PU: " + model.ClientName,
            StopType.Dropoff => "DO: " + model.ClientName,
            _ => model.ClientName
        };

        /// <summary>
        /// Joins name, unit, city, region and postal code into one line, or returns empty when
        /// there is no street address. The name is the location name or the street address, as
        /// ShouldShowDropoffLocationName decides.
        /// </summary>
        public string DropoffAddress
        {
            get
            {
                if (string.IsNullOrWhiteSpace(model.DropoffAddress))
                {
                    return string.Empty;
                }

                var unit = GetUnit(model.DropoffAddress, model.DropoffUnit);
                var name = ShouldShowDropoffLocationName() ? model.DropoffAddressName : model.DropoffAddress;
                return $"{name}{unit}, {model.DropoffCity}, {model.DropoffRegion} {model.DropoffPostalCode}";
            }
        }

        public int ErrorId { get; set; }
        public int? ErrorTripId { get; set; }

        public int ID => model.ID;

        public bool IsChanged
        {
            get => isChanged;
            set
            {
                // ChangeBarColor is re-raised only when the flag actually changes, because
                // SetProperty returns false for an equal value.
                if (SetProperty(ref isChanged, value))
                {
                    OnPropertyChanged(nameof(ChangeBarColor));
                }
            }
        }

        public bool IsError => !IsTrip;

        public bool IsExpanded { get; set; }

        public bool IsGrouped
        {
            get => isGrouped;
            set => SetProperty(ref isGrouped, value);
        }

        public bool IsLastInGroup
        {
            get => isLastInGroup;
            set => SetProperty(ref isLastInGroup, value);
        }

        /// <summary>
        /// Outside stop mode every trip row shows both ends; in stop mode a negative ID marks a
        /// dropoff stop, and an ID of 0 is neither pickup nor dropoff.
        /// </summary>
        public bool IsDropoffTrip => IsTrip && (!stopMode || ID < 0);

        public bool IsNew
        {
            get => isNew;
            set
            {
                if (SetProperty(ref isNew, value))
                {
                    OnPropertyChanged(nameof(ChangeBarColor));
                }
            }
        }

        /// <summary>
        /// In stop mode only a positive ID marks a pickup stop.
        /// </summary>
        public bool IsPickupTrip => IsTrip && (!stopMode || ID > 0);
        /// <summary>
        /// True only for stop rows whose model has a non-empty RunName.
        /// </summary>
        public bool IsStopWithRoute => stopMode && !string.IsNullOrEmpty(model.RunName);

        public bool IsVisible
        {
            get => isVisible;
            set => SetProperty(ref isVisible, value);
        }

        public Trip Model => model;

        public string PickupAddress
        {
            get
            {
                if (string.IsNullOrWhiteSpace(model.PickupAddress))
                {
                    return string.Empty;
                }

                var unit = GetUnit(model.PickupAddress, model.PickupUnit);
                var name = ShouldShowPickupLocationName() ? model.PickupAddressName : model.PickupAddress;
                return $"{name}{unit}, {model.PickupCity}, {model.PickupRegion} {model.PickupPostalCode}";
            }
        }

        public string RouteName => model.RunName;

        /// <summary>
        /// The four en-route and arrived statuses share Color3; Received, WillCall and any other
        /// status fall to Color1.
        /// </summary>
        public Color StatusBarColor => TripStatus switch
        {
            TripStatus.Pending => Colors.Color7,
            TripStatus.PickupEnroute or TripStatus.PickupArrived or TripStatus.DropoffEnroute or TripStatus.DropoffArrived => Colors.Color3,
            TripStatus.Completed => Colors.Color4,
            TripStatus.NoShow or TripStatus.Error => Colors.Color5,
            _ => Colors.Color1
        };

        /// <summary>
        /// A WillCall trip shows "Call" whatever its stop type; otherwise a dropoff stop shows the
        /// dropoff time, and every other stop type shows the pickup time.
        /// </summary>
        public string TimeString
        {
            get
            {
                if (TripStatus == TripStatus.WillCall)
                {
                    return "Call";
                }

                return model.StopType switch
                {
                    StopType.Pickup => model.PickupTime.To12HString(),
                    StopType.Dropoff => model.DropoffTime.To12HString(),
                    _ => model.PickupTime.To12HString()
                };
            }
        }

        public ICommand? ToggleIsExpandedCommand { get; set; }

        /// <summary>
        /// Writes straight through to the model and raises TripStatus only when the value differs,
        /// so writing the same status notifies nothing.
        /// </summary>
        public TripStatus TripStatus
        {
            get => model.Status;
            set
            {
                if (model.Status != value)
                {
                    model.Status = value;
                    OnPropertyChanged(nameof(TripStatus));
                }
            }
        }

        /// <summary>
        /// Arm order matters: tomorrow and dispatch categories win over any status, an unassigned
        /// trip still pending reads UNASSIGNED, and the other status arms are checked before the
        /// later unassigned category check.
        /// </summary>
        public string TripStatusText => model.Category switch
        {
            TripCategory.AssignedTomorrow => "TOMORROW",
            TripCategory.UnassignedToday when TripStatus == TripStatus.Pending => "UNASSIGNED",
            var category when category.IsDispatchCategory() =>
                model.AssignedToDriver ? "ASSIGNED" : "UNASSIGNED",
            _ when TripStatus == TripStatus.Error => "ERROR",
            _ when TripStatus == TripStatus.Received => "RECEIVED",
            _ when TripStatus == TripStatus.Pending => "PENDING",
            _ when TripStatus == TripStatus.PickupEnroute ||
                TripStatus == TripStatus.PickupArrived ||
                TripStatus == TripStatus.DropoffEnroute ||
                TripStatus == TripStatus.DropoffArrived => "IN PROGRESS",
            _ when TripStatus == TripStatus.Completed => "COMPLETED",
            _ when TripStatus == TripStatus.NoShow => "NOSHOW",
            _ when model.Category is TripCategory.UnassignedToday or TripCategory.WillCallToday => "UNASSIGNED",
            _ => "UNKNOWN"
        };

        public Color TripStatusTextColor => TripStatus switch
        {
            TripStatus.Pending or
            TripStatus.PickupEnroute or
            TripStatus.PickupArrived or
            TripStatus.DropoffEnroute or
            TripStatus.DropoffArrived or
            TripStatus.Completed or
            TripStatus.NoShow or
            TripStatus.Error => Colors.Color19,
            _ => Colors.Color19
        };

        public ObservableCollection<ITripListItemViewModel> ViewModels { get; init; }

        /// <summary>
        /// Feeds the DebuggerDisplay attribute on the class, where nq drops the quotes around the
        /// text.
        /// </summary>
        public string DebuggerDisplay => Model?.DebuggerDisplay ?? "Null Trip";

        /// <summary>
        /// Forces bindings to reread the assignment name, status text and change bar color, which
        /// all derive from the model's assignment fields.
        /// </summary>
        public void UpdateAssignment()
        {
            OnPropertyChanged(nameof(AssignmentName));
            OnPropertyChanged(nameof(TripStatusText));
            OnPropertyChanged(nameof(ChangeBarColor));
        }

        /// <summary>
        /// Relays each model field change to the row properties computed from it. A field with no
        /// case here is ignored, so a new derived property needs a matching case or its binding
        /// goes stale.
        /// </summary>
        private void OnModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(Trip.AssignedToDriver):
                    OnPropertyChanged(nameof(ChangeBarColor));
                    OnPropertyChanged(nameof(TripStatusText));
                    break;

                case nameof(Trip.Category):
                    OnPropertyChanged(nameof(ChangeBarColor));
                    OnPropertyChanged(nameof(TripStatusText));
                    break;

                case nameof(Trip.ClientName):
                    OnPropertyChanged(nameof(ClientName));
                    break;

                case nameof(Trip.DropoffAddress):
                case nameof(Trip.DropoffAddressName):
                case nameof(Trip.DropoffCity):
                case nameof(Trip.DropoffUnit):
                case nameof(Trip.DropoffPostalCode):
                case nameof(Trip.DropoffRegion):
                    OnPropertyChanged(nameof(DropoffAddress));
                    break;

                case nameof(Trip.DropoffTime):
                    OnPropertyChanged(nameof(TimeString));
                    break;

                // IsDropoffTrip and IsPickupTrip depend on the sign of ID in stop mode, so they
                // change with it.
                case nameof(Trip.ID):
                    OnPropertyChanged(nameof(ID));
                    OnPropertyChanged(nameof(IsDropoffTrip));
                    OnPropertyChanged(nameof(IsPickupTrip));
                    break;

                case nameof(Trip.PickupPostalCode):
                case nameof(Trip.PickupCity):
                case nameof(Trip.PickupUnit):
                case nameof(Trip.PickupAddressName):
                case nameof(Trip.PickupAddress):
                case nameof(Trip.PickupRegion):
                    OnPropertyChanged(nameof(PickupAddress));
                    break;

                case nameof(Trip.PickupTime):
                    OnPropertyChanged(nameof(TimeString));
                    break;

                case nameof(Trip.RunName):
                    OnPropertyChanged(nameof(IsStopWithRoute));
                    OnPropertyChanged(nameof(RouteName));
                    break;

                case nameof(Trip.ShortAssignmentName):
                    OnPropertyChanged(nameof(AssignmentName));
                    break;

                // TimeString is included because the WillCall status replaces the time with
                // "Call".
                case nameof(Trip.Status):
                    OnPropertyChanged(nameof(StatusBarColor));
                    OnPropertyChanged(nameof(TimeString));
                    OnPropertyChanged(nameof(TripStatus));
                    OnPropertyChanged(nameof(TripStatusText));
                    OnPropertyChanged(nameof(TripStatusTextColor));
                    break;

                // Stop type sets both the client name prefix and which time is shown.
                case nameof(Trip.StopType):
                    OnPropertyChanged(nameof(ClientName));
                    OnPropertyChanged(nameof(TimeString));
                    break;
            }
        }

        /// <summary>
        /// Returns the unit with a leading space, or empty when the unit is blank or the address
        /// already ends with it, ignoring case. For example, the address "Apt 4" with unit "apt 4"
        /// gives empty, while unit "5" gives " 5".
        /// </summary>
        private static string GetUnit(string address, string? unit)
        {
            if (string.IsNullOrWhiteSpace(unit) || address.EndsWith(unit, StringComparison.OrdinalIgnoreCase))
            {
                return string.Empty;
            }

            return " " + unit;
        }

        /// <summary>
        /// Shows the saved location name only in stop mode with names enabled, and only when the
        /// name is not blank or one of the placeholder labels "DO", "Primary" or "Dropoff";
        /// otherwise the street address is used.
        /// </summary>
        private bool ShouldShowDropoffLocationName()
        {
            return stopMode &&
                   showLocationNames &&
                   !string.IsNullOrWhiteSpace(model.DropoffAddressName) &&
                   !model.DropoffAddressName.Equals("DO", StringComparison.OrdinalIgnoreCase) &&
                   !model.DropoffAddressName.Equals("Primary", StringComparison.OrdinalIgnoreCase) &&
                   !model.DropoffAddressName.Equals("Dropoff", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Same rules as the dropoff check, with "PU", "Primary" and "Pickup" as the placeholder
        /// labels that fall back to the street address.
        /// </summary>
        private bool ShouldShowPickupLocationName()
        {
            return stopMode &&
                   showLocationNames &&
                   !string.IsNullOrWhiteSpace(model.PickupAddressName) &&
                   !model.PickupAddressName.Equals("PU", StringComparison.OrdinalIgnoreCase) &&
                   !model.PickupAddressName.Equals("Primary", StringComparison.OrdinalIgnoreCase) &&
                   !model.PickupAddressName.Equals("Pickup", StringComparison.OrdinalIgnoreCase);
        }
    }
}
