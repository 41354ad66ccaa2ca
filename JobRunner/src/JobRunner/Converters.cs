/*
 * Two WPF value converters turn a bound boolean into a Visibility. The first shows the element for
 * true and the second shows it for false. Both work one way only, and converting back throws
 * NotSupportedException.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace JobRunner
{
    sealed class BooleanToVisibilityConverter : IValueConverter
    {
        #region IValueConverter implementation

        public object
        Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // A value that is not a boolean, including null, makes the cast throw. The empty catch
            // swallows that, so the element ends up Collapsed instead of the binding failing.
            try
            {
                if ((bool)value )
                {
                    return (Visibility.Visible);
                }
                else
                {
                    return (Visibility.Collapsed);
                }
            }
            catch { }
            return (Visibility.Collapsed);
        }

        public object
        ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // Bindings using this converter must be one-way, because a two-way binding would reach
            // this exception whenever the target value changes.
            throw new NotSupportedException();
        }
        #endregion    // IValueConverter implementation
    }

    sealed class InvertBooleanToVisibilityConverter : IValueConverter
    {
        #region IValueConverter implementation

        public object
        Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // Non-boolean input, including null, falls through to Visible, which mirrors the
            // converter above.
            try
            {
                if ((bool)value)
                {
                    return (Visibility.Collapsed);
                }
                else
                {
                    return (Visibility.Visible);
                }
            }
            catch { }
            return (Visibility.Visible);
        }

        public object
        ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion    // IValueConverter implementation
    }

}
