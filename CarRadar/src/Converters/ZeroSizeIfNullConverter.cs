/*
 * IValueConverter whose Convert and ConvertBack both throw NotImplementedException when called.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CarRadar.Converters
{
    public class ZeroSizeIfNullConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
