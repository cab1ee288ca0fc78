namespace fenrator.Constants;

/// <summary>
/// The company's login mode and driver restriction, as their int settings hold them. LoginMode 1
/// (DriverPassword) shows the alternate driver grid; RestrictToDriver 0 (Authorized) keeps the
/// driver on the PIN page.
/// </summary>
public enum LoginMode
{
    Authorized,
    DriverPassword
}

public static class CompanyLoginModeValue
{
    public const int UseAlternateGrid = (int)LoginMode.DriverPassword;
}

/// <summary>
/// Restrictions under which the driver is looked up by the device's phone number.
/// </summary>
public static class CompanyRestrictedDriverValue
{
    public const int RestrictToDevice = 2;
    public const int MDTMode = 3;
}
