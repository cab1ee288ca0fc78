using System.Globalization;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Devices.Sensors;

namespace fenrator;

/// <summary>
/// Extensions used across the app: showing popups, time and text formatting, and location checks.
/// </summary>
public static class AppExtensions
{
    /// <summary>
    /// Shows the popup over the page on screen (the topmost modal page, if any) and completes when
    /// it is closed.
    /// </summary>
    public static Task ShowPopupAsync(this Popup popup)
    {
        return MainThread.InvokeOnMainThreadAsync(() =>
        {
            var page = Application.Current?.Windows.FirstOrDefault()?.Page;
            page = page?.Navigation.ModalStack.LastOrDefault() ?? page;
            return page.ShowPopupAsync(popup);
        });
    }

    /// <summary>
    /// A time of day on the 12-hour clock, e.g. 13:05 gives "1:05 PM".
    /// </summary>
    public static string To12HString(this TimeSpan time)
    {
        return DateTime.Today.Add(time).ToString("h:mm tt", CultureInfo.InvariantCulture);
    }

    public static bool ContainsIgnoreCase(this string text, string value)
    {
        return text?.Contains(value, StringComparison.OrdinalIgnoreCase) == true;
    }

    /// <summary>
    /// Capitalises each word, e.g. "pick up" gives "Pick Up".
    /// </summary>
    public static string ToTitleCase(this string text)
    {
        return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(text);
    }

    /// <summary>
    /// The 0,0 position (which is also the default) means no fix and is not valid.
    /// </summary>
    public static bool IsValid(this Location location)
    {
        return location is not null && (location.Latitude != 0 || location.Longitude != 0);
    }
}
