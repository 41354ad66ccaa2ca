using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace DocumentCapture
{
    /// <summary>
    /// Font and button metrics that FolderJobSettingWindow.xaml reads through x:Static.
    /// </summary>
    public static class UiDefine
    {
        public static double FontSize => SystemFonts.MessageFontSize;

        public static FontFamily FontFamily => SystemFonts.MessageFontFamily;

        public static double ButtonWidth => 88;

        public static double ButtonHeight => 26;

        public static Thickness ButtonMargin => new Thickness(3);

        public static Thickness ButtonPadding => new Thickness(6, 0, 6, 0);
    }

    /// <summary>
    /// A monitored-folder job (FolderJob or its project) to its name.
    /// </summary>
    public class JobNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is FolderJob job)
            {
                return job.project?.Name;
            }
            if (value is ProjectInfoBase project)
            {
                return project.Name;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// An action type (ActionManager) to whether it has a setting screen to open.
    /// </summary>
    public class ActionSettingMethodConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as ActionManager)?.HasSettingUI ?? false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A width less the border width given as parameter, never below zero.
    /// </summary>
    public class BorderWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double width = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            double border = parameter == null ? 0 : System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
            return Math.Max(0, width - border);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
