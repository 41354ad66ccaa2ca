/*
 * WPF value converter that yields true for any non-null value and false for null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MailActionUI2
{
    internal sealed class NotNullToBooleanConverter : IValueConverter
    {

        #region IValueConvertor Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null;
        }

        /// <summary>
        /// Only one-way use is supported; a binding that converts back would throw here.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion IValueConvertor Members
    }
}
