/*
 * Defines one row of a trip list. The row wraps a Trip, exposed as Model, and adds display
 * strings, colors and state flags. It extends INotifyPropertyChanged, so views bound to a row can
 * refresh when it raises change events. Rows can nest: ViewModels holds child rows of the same
 * interface, and each row keeps its own grouping and expansion state.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using CommunityToolkit.Mvvm.Input;
using fenrator.Extensions;
using fenrator.Models;
using fenrator.Services;
using fenrator.Services.Storage;

namespace fenrator.ViewModels;

public interface ITripListItemViewModel : INotifyPropertyChanged
{
    string AssignmentName { get; }
    Color ChangeBarColor { get; }
    string ClientName { get; }
    /// <summary>
    /// ColocatedTrips holds Trip models, whereas ViewModels holds row view models.
    /// </summary>
    IList<Trip> ColocatedTrips { get; }
    int Count { get; set; }
    string DropoffAddress { get; }
    string DebuggerDisplay { get; }
    /// <summary>
    /// The error fields are settable and separate from the trip's own ID. IsError itself is
    /// read-only.
    /// </summary>
    int ErrorId { get; set; }
    string? ErrorMessage { get; set; }
    string? ErrorTitle { get; set; }
    int? ErrorTripId { get; set; }
    int ID { get; }
    bool IsChanged { get; set; }
    bool IsDropoffTrip { get; }
    bool IsError { get; }
    bool IsExpanded { get; set; }
    bool IsGrouped { get; set; }
    bool IsLastInGroup { get; set; }
    bool IsNew { get; set; }
    bool IsPickupTrip { get; }
    bool IsStopWithRoute { get; }
    bool IsTrip { get; set; }
    bool IsVisible { get; set; }
    Trip Model { get; }
    string PickupAddress { get; }
    string RouteName { get; }
    Color StatusBarColor { get; }
    string TimeString { get; }
    /// <summary>
    /// The command is settable, so an owner can replace it after the row is built.
    /// </summary>
    System.Windows.Input.ICommand ToggleIsExpandedCommand { get; set; }
    TripStatus TripStatus { get; set; }
    string? TripStatusText { get; }
    Color TripStatusTextColor { get; }
    ObservableCollection<ITripListItemViewModel> ViewModels { get; }
    /// <summary>
    /// UpdateAssignment is the interface's only method; it takes no arguments and returns nothing.
    /// </summary>
    void UpdateAssignment();
}
