/*
 * Shows a number of hours with two decimals, so 1.5 becomes "1.50 Hours". Null and negative values
 * show a dashed placeholder, and any value that is not a boxed double, including an int, shows an
 * empty string.
 */
namespace fenrator.ValueConverters
{
    public class HoursToStringValueConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            var minusTime = "-.-- Hours";
            if (value is null)
            {
                return minusTime;
            }
            else if (value is double hours)
            {
                if (hours < 0)
                {
                    return minusTime;
                }

                return hours.ToString("0.00 Hours");
            }

            return string.Empty;
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            return null!;
        }
    }
}
