// Stand-in for MauiIcons.Core (not served here): IconControl, which gives a font's icon by its
// glyph name as an image source.
namespace MauiIcons.Core
{
    /// <summary>
    /// An icon of a font by its glyph name, for places that take an image (the side menu's items).
    /// </summary>
    public static class IconControl
    {
        public static ImageSource GetImageSource(string font, string icon)
        {
            return new FontImageSource { FontFamily = font, Glyph = icon };
        }
    }
}
