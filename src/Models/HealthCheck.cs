/*
 * Reports health as a single flag that starts true until set otherwise.
 */
namespace fenrator.Models;

using fenrator.Utilities;

public class HealthCheck
{
    public bool IsGood { get; set; } = true;
}
