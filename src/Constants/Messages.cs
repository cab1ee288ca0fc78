/*
 * String identifiers for messages passed between parts of the app. Senders and subscribers match
 * on the string value, not on the constant's name, so changing a value breaks any code that still
 * uses the old string.
 */
namespace fenrator.Constants;

public static class Messages
{
    /// <summary>
    /// nameof keeps the value equal to the member name.
    /// </summary>
    public const string ArrivedAtLocation = nameof(ArrivedAtLocation);
    public const string CompanyChanged = nameof(CompanyChanged); // For refreshing the UI after a company is changed.
    /// <summary>
    /// Constants ending in Message drop that suffix from their value.
    /// </summary>
    public const string ToggleMenuMessage = "ToggleMenu";
    public const string NavigateToContentPageMessage = "NavigateToContentPage";
    public const string EnableMobileDispatchMessage = "EnableMobileDispatch";
    public const string EnableUnassignedMessage = "EnableUnassigned";
    /// <summary>
    /// The name and the value differ here: subscribers must listen for "ShowNonDriverMenuItems".
    /// </summary>
    public const string ToggleDriverOnlyMenuItems = "ShowNonDriverMenuItems";
    public const string HamburgerMenuPresented = "HamburgerMenuPresented";
    public const string OdometerComplete = "OdometerComplete";
    public const string ToggleNavControls = "ToggleNavControls";

    public const string UpdateDriverName = "UpdateDriverName";
    public const string UpdateVehicleName = "UpdateVehicleName";
    public const string ShowLocationErrorMessage = "ShowLocationErrorMessage";
    public const string HideLocationErrorMessage = "HideLocationErrorMessage";
    public const string ShowMenuItems = "ShowMenuItems";
    public const string HideMenuItems = "HideMenuItems";
    public const string OdometerChange = "OdometerChange";
    public const string View = "View";
    public const string ViewVariance = "ViewVariance";
    public const string TripCategoryChanged = "TripCategoryChanged";
    public const string UpdateAssignments = "UpdateAssignments";
    public const string ToggleTimer = "ToggleTimer";
    public const string ToggleNavItemActive = "ToggleNavItemActive";
    public const string StopTimer = "StopTimer";
    public const string Close = "Close";
    public const string CloseVariance = "CloseVariance";
    public const string CloseDebugInfo = "CloseDebugInfo";
    public const string MultiloadPageClosed = "MultiloadPageClosed";
    public const string PassengerNoShow = "PassengerNoShow";
    public const string PassengerOnBoard = "PassengerOnBoard";
}
