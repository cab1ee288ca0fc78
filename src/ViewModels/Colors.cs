namespace fenrator.ViewModels;

/// <summary>
/// The white-label colours by name, as WhiteLabel.xaml defines them in the app's resources. Each
/// read returns the same instance for a key.
/// </summary>
public static class Colors
{
    public static Color Color1 => Get(nameof(Color1));
    public static Color Color2 => Get(nameof(Color2));
    public static Color Color3 => Get(nameof(Color3));
    public static Color Color4 => Get(nameof(Color4));
    public static Color Color5 => Get(nameof(Color5));
    public static Color Color7 => Get(nameof(Color7));
    public static Color Color8 => Get(nameof(Color8));
    public static Color Color12 => Get(nameof(Color12));
    public static Color Color13 => Get(nameof(Color13));
    public static Color Color16 => Get(nameof(Color16));
    public static Color Color17 => Get(nameof(Color17));
    public static Color Color19 => Get(nameof(Color19));
    public static Color Color21 => Get(nameof(Color21));
    public static Color Color22 => Get(nameof(Color22));
    public static Color StopLightOn => Get(nameof(StopLightOn));
    public static Color StopLightOff => Get(nameof(StopLightOff));

    private static Color Get(string key) => (Color)Application.Current!.Resources[key];
}
