/*
 * Names the phone number kinds as string constants and tests a string against the pickup and
 * dropoff kinds.
 */
namespace fenrator.Models;

using System;

public static class PhoneNumberType
{
    /// <summary>
    /// nameof gives the plain text "Client", the same way as for Pickup and Dropoff.
    /// </summary>
    public const string Client = nameof(Client);
    public const string Client1 = "Client 1";
    public const string Client2 = "Client 2";
    public const string ClientMobile = "Client Mobile";
    public const string ClientContact = "Client's Contact";
    public const string Pickup = nameof(Pickup);
    public const string Dropoff = nameof(Dropoff);

    /// <summary>
    /// The comparison is ordinal and ignores case, so "dropoff" and "DROPOFF" both match, and a
    /// null argument returns false.
    /// </summary>
    public static bool IsDropoff(string phoneNumberType)
        => String.Equals(phoneNumberType, PhoneNumberType.Dropoff, StringComparison.OrdinalIgnoreCase);

    public static bool IsPickup(string phoneNumberType)
        => String.Equals(phoneNumberType, PhoneNumberType.Pickup, StringComparison.OrdinalIgnoreCase);
}
