/*
 * Platform location-permission checks. The nullable bool results allow null as well as true and
 * false.
 */
namespace fenrator.PlatformSpecificInterfaces
{
    public interface IPlatformSettingsHelper
    {
        bool? HasLocationAuthorization();

        void NavigateToLocationSettings();

        bool? RequestLocationAuthorization();
    }
}
