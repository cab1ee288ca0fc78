/*
 * Pairs a token and trip ID with an integer status code.
 */
namespace fenrator.Models
{
    public class UpdateTripStatusPost
    {
        public string? token { get; set; }
        public int tripID { get; set; }
        public int status { get; set; }
    }
}
