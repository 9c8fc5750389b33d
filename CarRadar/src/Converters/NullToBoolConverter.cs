/*
 * Turns a bound value into true when it is present, and false when it is null or an empty string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CarRadar.Converters
{
    public class NullToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the empty string counts as absent: " " and 0 both give true.
            if (value is string && string.IsNullOrEmpty(value as string))
            {
                return false;
            }

            return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
