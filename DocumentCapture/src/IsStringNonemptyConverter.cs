/*
 * Turns a bound value into true only when it is a string with at least one character, for one-way
 * bindings that show or enable things.
 */
using System;
using System.Windows.Data;

namespace DocumentCapture
{
    /// <summary>
    /// Class IsStringNonemptyConverter
    /// </summary>
    internal sealed class IsStringNonemptyConverter : IValueConverter
    {
        /// <summary>
        /// Convert function
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string s = value as string;
            // A null value or any non-string value makes the cast give null, so the result is
            // false.
            return !string.IsNullOrEmpty(s);
        }

        /// <summary>
        /// ConvertBack function
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Two-way bindings that push a value back through this converter get an exception.
            throw new NotSupportedException();
        }
    }
}
