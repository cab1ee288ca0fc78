/*
 * Stop kind. None is 0, the default value of an unset StopType.
 */
namespace fenrator.Models
{
    public enum StopType
    {
        None,
        Pickup,
        Dropoff
    }
}
