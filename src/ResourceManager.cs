using fenrator.Constants;

namespace fenrator;

/// <summary>
/// Typed access to the app's shared resources (GlobalResources.xaml and WhiteLabel.xaml).
/// </summary>
public static class ResourceManager
{
    private static ResourceDictionary resources;

    /// <summary>
    /// Called once the app has loaded its resources.
    /// </summary>
    public static void Initialize()
    {
        resources = Application.Current.Resources;
    }

    public static Style ButtonBlue => (Style)resources[ResourceKey.ButtonBlue];

    public static Style ContentTitles => (Style)resources[ResourceKey.ContentTitles];

    public static double FontNormal => (double)resources[ResourceKey.FontNormal];
}
