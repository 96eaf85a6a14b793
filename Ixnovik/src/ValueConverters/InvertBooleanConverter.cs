/*
 * Binding converter that negates a boolean in both directions, so a flag can drive its opposite.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ixnovik.ValueConverters
{
    public class InvertBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws on null or non-bool input; true yields false.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
