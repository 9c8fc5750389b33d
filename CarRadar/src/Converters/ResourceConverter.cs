/*
 * Returns the localized string whose resource key is the converter parameter, looked up through
 * Lang's ResourceManager. The bound value itself is ignored.
 */
using CarRadar.Resources;
using System;
using System.Globalization;
using System.Text;
using Xamarin.Forms;
using Lang = CarRadar.Resources.Lang;

namespace CarRadar.Converters
{
    public class ResourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Uses the current UI culture, and gives null when the key is not found.
            return Lang.ResourceManager.GetString(parameter.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
