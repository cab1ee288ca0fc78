// Stand-in for MauiIcons.Core and MauiIcons.FontAwesome.Solid (not served here): the MauiIcon
// view with the icon, colour and size the app sets, and the Font Awesome icons it names.
namespace MauiIcons.Core
{
    public class MauiIcon : View
    {
        public static readonly BindableProperty IconProperty =
            BindableProperty.Create(nameof(Icon), typeof(Enum), typeof(MauiIcon));

        public static readonly BindableProperty IconColorProperty =
            BindableProperty.Create(nameof(IconColor), typeof(Color), typeof(MauiIcon));

        public static readonly BindableProperty IconSizeProperty =
            BindableProperty.Create(nameof(IconSize), typeof(double), typeof(MauiIcon), 30.0);

        public Enum Icon
        {
            get => (Enum)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public Color IconColor
        {
            get => (Color)GetValue(IconColorProperty);
            set => SetValue(IconColorProperty, value);
        }

        public double IconSize
        {
            get => (double)GetValue(IconSizeProperty);
            set => SetValue(IconSizeProperty, value);
        }
    }
}

namespace MauiIcons.FontAwesome.Solid
{
    public enum FontAwesomeSolidIcons
    {
        CircleInfo = 0xf05a,
        IdCard = 0xf2c2,
        UserTie = 0xf508
    }
}
