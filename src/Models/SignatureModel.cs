/*
 * Signature kinds and required signers. TripAttestation is 3, so no SignatureType has value 2.
 */
namespace fenrator.Models
{
    public enum SignatureType
    {
        PreAssignment,
        PostAssignment,
        TripAttestation = 3
    }

    public enum TripSignaturesRequired
    {
        None,
        Client,
        Driver,
        ClientAndDriver
    }
}
