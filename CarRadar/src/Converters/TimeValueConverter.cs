/*
 * Formats a number of minutes as "N M", or as hours plus remaining minutes once it exceeds an
 * hour.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CarRadar.Converters
{
    public class TimeValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return "0 M";
            }

            int? time = value as int?;
            
            // The test is strictly greater: 60 stays "60 M", while 125 becomes "2 H 5 M".
            if (time > 60)
            {
                return $"{time / 60} H {time % 60} M";

            }
            return $"{time} M";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
