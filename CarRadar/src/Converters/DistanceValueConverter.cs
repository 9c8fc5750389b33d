/*
 * Formats a distance in metres as "N m" below 1000, or as whole kilometres plus remaining metres,
 * for display.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CarRadar.Converters
{
    public class DistanceValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return "0 m";
            }
            if (value is double)
            {
                // Doubles are rounded to an int, e.g. 1499.6 becomes 1500, which is shown as "1 km
                // 500 m".
                value = System.Convert.ToInt32(value);
            }

            int? distance = value as int?;

            if (distance < 1000)
            {
                return $"{distance} m";
            }

            // Integer division and remainder, e.g. 2345 gives "2 km 345 m" and 1000 gives "1 km 0
            // m".
            return $"{distance / 1000} km {distance % 1000} m";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
