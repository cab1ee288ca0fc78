/*
 * Holds one flag, CanDispatchTrips, which is false until set.
 */
namespace fenrator.Models;

public class DriverPermissions
{
    public bool CanDispatchTrips { get; set; }
}
