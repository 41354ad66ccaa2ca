/*
 * A one-way WPF converter that returns half of the bound value's number, e.g. "300" or 300 gives
 * 150.0.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace DocumentCapture
{
    internal class HalfValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is parsed from its string form with the current culture, and anything that
            // does not parse throws InvalidCastException.
            if (double.TryParse(value.ToString(), out var a))
            {
                return a / 2;
            }

            throw new InvalidCastException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings are supported; writing back through this converter throws.
            throw new NotSupportedException();
        }
    }
}
