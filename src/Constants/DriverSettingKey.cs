/*
 * Holds the const CanDispatchTrips driver setting key; instances of the class carry no state.
 */
namespace fenrator.Constants
{
    public class DriverSettingKey
    {
        public const string CanDispatchTrips = "CanDispatchTrips";
        public DriverSettingKey() { }
    }
}
