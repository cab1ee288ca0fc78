namespace fenrator.Models;

/// <summary>
/// Screens that are not menu items, for MessageCenterArg.Screen.
/// </summary>
public static class NavScreen
{
    public const int SelectCompany = -1;
}

public static class ParentPage
{
    public const int LoginInfo = -2;
}
