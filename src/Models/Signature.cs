/*
 * Carries an encoded signature image with its token, mode, trip and vehicle IDs.
 */
namespace fenrator.Models;

internal class Signature
{
    public string? token { get; set; }
    public string? encodedImage { get; set; }
    public int mode { get; set; }
    public int tripID { get; set; }
    public int vehicleID { get; set; }
}
