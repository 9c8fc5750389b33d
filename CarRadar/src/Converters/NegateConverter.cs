/*
 * Inverts a bound bool for one-way bindings.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CarRadar.Converters
{
    public class NegateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool boolean)
                return !boolean;

            // Values that are not bools, including null, pass through unchanged.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
