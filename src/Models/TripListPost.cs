/*
 * Groups a token with a TripCategory mode and an optional date.
 */
namespace fenrator.Models;

public class TripListPost
{
    public TripCategory mode { get; set; }
    public string? token { get; set; }
    public DateTime? date { get; set; }
}
