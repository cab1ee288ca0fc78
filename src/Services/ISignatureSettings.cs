/*
 * Signature policy: three Allow flags, a client-unable-to-sign toggle, and checks for each
 * signature kind that combine a SignatureType with the trip's TripSignaturesRequired.
 */
using fenrator.Models;
using fenrator.Services.Storage;

namespace fenrator.Services;

public interface ISignatureSettings
{
    bool AllowClientSignature { get; }
    bool AllowDriverSignature { get; }
    bool AllowAnySignature { get; }
    bool ShowClientUnableToSign { get; }
    
    bool ClientSignatureRequired(SignatureType signature, TripSignaturesRequired tripSignaturesRequired);
    bool DriverSignatureRequired(SignatureType signature, TripSignaturesRequired tripSignaturesRequired);
    bool AnySignatureRequired(SignatureType signature, TripSignaturesRequired tripSignaturesRequired);
}
