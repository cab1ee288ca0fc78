/*
 * Platform device details. GetSettingsPhoneNumber returns nothing, unlike the other getters.
 */
namespace fenrator.PlatformSpecificInterfaces
{
    public interface ITelephony
    {
        string GetUUID();

        string GetPhoneNumber();

        void GetSettingsPhoneNumber();

        string GetVersionNumber();
    }
}
