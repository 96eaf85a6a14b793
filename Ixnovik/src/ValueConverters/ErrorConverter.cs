/*
 * Reads one entry from a bound IDictionary, using the converter parameter as a string key:
 * parameter "Email" returns value["Email"]. A value that is not a dictionary, or a key it lacks,
 * gives null.
 */
using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace Ixnovik.ValueConverters
{
    public class ErrorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var key = System.Convert.ToString(parameter);
            var obj = value as IDictionary;

            if (obj is null || key is null)
                return null;

            if (!obj.Contains(key))
                return null;

            return obj[key];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only target-ward bindings are supported, so converting back throws.
            throw new NotImplementedException();
        }
    }
}
