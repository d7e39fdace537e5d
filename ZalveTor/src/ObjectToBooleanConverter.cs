/*
 * Gives XAML bindings true when a value's text is a non-negative whole number that fits in a uint,
 * and false otherwise.
 */
using System;
using System.Windows.Data;

namespace ZalveTor
{
    /// <summary>
    /// Converter from String to Boolean for xaml bindings.
    /// </summary>
    [ValueConversion(typeof(string), typeof(Boolean))]
    public class ObjectToBooleanConverter : IValueConverter
    {
        /// <summary>
        /// Trims, then parses as uint: " 42 " gives true; "-1", "4.5", empty text and null give
        /// false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return false;

            uint ret;
            if (uint.TryParse(value.ToString().Trim(), out ret))
                return true;
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
