/*
 * Answers whether client and driver signatures are allowed or required. It combines boolean
 * settings from the storage service with a trip's own requirement flag. Every property reads
 * storage on each access, so a changed setting takes effect on the next call.
 */
using fenrator.Models;
using fenrator.Services.Storage;

namespace fenrator.Services;

public class SignatureSettings : ISignatureSettings
{
    // Public const declarations of the storageService.GetBooleanSetting keys
    public const string AllowClientSignatureSetting = "AllowClientSignature";
    /// <summary>
    /// These strings are the stored keys, and the constant names don't always match them; changing
    /// a value orphans settings already saved.
    /// </summary>
    public const string AllowClientUnableToSign = "ShowUnableToSign";
    public const string AllowDriverSignatureSetting = "AllowDriverSignature";
    public const string ClientSignatureRequiredSetting = "ClientSignatureRequired";
    public const string DriverSignatureRequiredSetting = "DriverSignatureRequired";
    public const string RequireChecklistSignature = "RequireChecklistSignature";

    private readonly IStorageService storageService;

    public SignatureSettings(IStorageService storageService)
    {
        this.storageService = storageService;
    }

    public bool AllowAnySignature => AllowClientSignature || AllowDriverSignature;

    public bool AllowClientSignature => storageService.GetBooleanSetting(AllowClientSignatureSetting);

    public bool AllowDriverSignature => storageService.GetBooleanSetting(AllowDriverSignatureSetting);

    public bool ShowClientUnableToSign => storageService.GetBooleanSetting(AllowClientUnableToSign);

    private bool IsChecklistSignatureRequired => storageService.GetBooleanSetting(RequireChecklistSignature);

    private bool IsClientSignatureRequired => storageService.GetBooleanSetting(ClientSignatureRequiredSetting);

    private bool IsDriverSignatureRequired => storageService.GetBooleanSetting(DriverSignatureRequiredSetting);

    public bool AnySignatureRequired(SignatureType signature, TripSignaturesRequired tripSignaturesRequired)
    {
        return ClientSignatureRequired(signature, tripSignaturesRequired) || DriverSignatureRequired(signature, tripSignaturesRequired);
    }

    public bool ClientSignatureRequired(SignatureType signature, TripSignaturesRequired tripSignaturesRequired)
    {
        if (!AllowClientSignature)
        {
            return false;
        }

        // Client signatures apply only to TripAttestation. If they are allowed, the global setting
        // is off and the trip flag is ClientAndDriver, the result is true; any other signature
        // type gives false.
        return (IsClientSignatureRequired || ClientSignatureRequired(tripSignaturesRequired)) && signature == SignatureType.TripAttestation;
    }

    /// <summary>
    /// Passing None means only the global driver and checklist settings decide.
    /// </summary>
    public bool DriverSignatureRequired(SignatureType signature) => DriverSignatureRequired(signature, TripSignaturesRequired.None);

    public bool DriverSignatureRequired(SignatureType signature, TripSignaturesRequired tripSignaturesRequired)
    {
        if (!AllowDriverSignature || signature != SignatureType.TripAttestation)
        {
            // When driver signatures aren't allowed or the signature isn't TripAttestation, the
            // checklist setting alone decides, whatever the trip flag says.
            return IsChecklistSignatureRequired;
        }

        // Example: with driver signatures allowed, the global requirement off, trip flag Driver
        // and TripAttestation, the result is true; flag Client gives false.
        return IsDriverSignatureRequired || DriverSignatureRequired(tripSignaturesRequired);
    }

    private bool ClientSignatureRequired(TripSignaturesRequired tripSignaturesRequired)
    {
        return tripSignaturesRequired == TripSignaturesRequired.Client
            || tripSignaturesRequired == TripSignaturesRequired.ClientAndDriver;
    }

    private bool DriverSignatureRequired(TripSignaturesRequired tripSignaturesRequired)
    {
        return tripSignaturesRequired == TripSignaturesRequired.Driver
            || tripSignaturesRequired == TripSignaturesRequired.ClientAndDriver;
    }
}
