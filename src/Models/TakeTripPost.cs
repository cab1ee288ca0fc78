/*
 * Pairs a token with the integer ID of one trip.
 */
namespace fenrator.Models;

public class TakeTripPost
{
    public string? token { get; set; }
    public int tripID { get; set; }
}
