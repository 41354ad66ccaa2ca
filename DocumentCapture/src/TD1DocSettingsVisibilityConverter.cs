using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace DocumentCapture
{
    ///<summary>
    ///
    /// Class for judge display layout by Onscreen index or sepcified index 
    ///
    /// Put the following code in XML
    ///     xmlns:Converter="clr-namespace:DocumentCapture.Converter.*"
    ///
    /// Add to Page.Resources
    ///     <util:TD1DocSettingsVisibilityConverter x:Key="TD1DocSettingsVisibilityConverter">
    ///
    /// </summary>
    internal sealed class TD1DocSettingsVisibilityConverter : IValueConverter
    {
        #region Interface Methods

        /// <summary>
        /// modify from viewmodel to view
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Libraryから値を取得
            if (value is EnumInfo item)
            {
                if (item.Value == -100 || item.Value == -101)
                {
                    return Visibility.Visible;
                }
            }
            return Visibility.Hidden;
        }

        /// <summary>
        /// modify from view to viewmodel
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
