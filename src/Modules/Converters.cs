using System.Globalization;

namespace fenrator.Modules;

/// <summary>
/// A checked or empty box glyph of the FontAwesome-Regular font for a bool, and back.
/// </summary>
public class BoolToCheckboxConverter : IValueConverter
{
    public const string Checked = "\uf14a";
    public const string Unchecked = "\uf0c8";

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is true ? Checked : Unchecked;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        value as string == Checked;
}

public class ToUpperValueConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        (value as string)?.ToUpper(culture);

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value;
}
