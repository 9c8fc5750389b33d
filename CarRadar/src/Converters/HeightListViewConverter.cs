/*
 * Gives a list view a height equal to the per-item height, passed as the converter parameter,
 * multiplied by the number of bound items.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace CarRadar.Converters
{
    public class HeightListViewConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter is parsed with the current culture. For example, "44" with 3 items
            // yields 132.
            var itemHeight = double.Parse(parameter.ToString());
            var items = value as IEnumerable<object>;
            return itemHeight * items.Count();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
