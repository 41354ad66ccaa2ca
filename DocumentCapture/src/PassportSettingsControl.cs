/*
 * Edits passport-related index settings inside a user-index settings window. The control exposes
 * its view model as DataContext and asks the hosting UserIndexSettingsWindow to run its analysis
 * again after a settings change. Its checkbox passes the confirmation choice to that window's view
 * model. The view model writes each edit straight into the PassportSetting it wraps. A converter
 * shows an element only for two specific enum values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DocumentCapture
{
    /// <summary>
    /// PassportSettingsControl.xaml の相互作用ロジック
    /// </summary>
    public partial class PassportSettingsControl : UserControl
    {
        PassportSettingsViewModel viewModel;

        public PassportSettingsControl()
        {
            InitializeComponent();
        }

        public PassportSettingsViewModel ViewModel
        {
            get { return this.viewModel; }
            set
            {
                this.viewModel = value;
                DataContext = viewModel;
            }
        }

        /// <summary>
        /// Type id of the passport naming item, exposed for callers of the control.
        /// </summary>
        public Guid NameTypeId
        {
            get { return PassportCharacterNamingItem.GetTypeId(); }
        }
        /// <summary>
        /// Type id of the passport filter setting, exposed for callers of the control.
        /// </summary>
        public Guid SeparatorTypeId
        {
            get { return PassportFilterSetting.GetTypeId(); }
        }

        private void PassportSettingsChanged(object sender, RoutedEventArgs e)
        {
            // Does nothing unless the control sits inside a UserIndexSettingsWindow.
            var window = Window.GetWindow(this) as UserIndexSettingsWindow;
            if (window != null)
            {
                window.ReAnalyze();
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            UserIndexSettingsWindow window = Window.GetWindow(this) as UserIndexSettingsWindow;
            if (window != null)
            {
                // Hands the current ShowConfirmation value and this control to the window's view
                // model.
                window.ViewModel.ApplyAllSettings_ShowConfirmation(viewModel.ShowConfirmation, this);
            }
        }

    }
    public class PassportSettingsViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Event for property changed.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This value is one of the two that PassportSettingsVisibilityConverter maps to Visible.
        /// </summary>
        public const int OcrBLangId = -101;
        private PassportSetting passportSettings = new PassportSetting();

        public PassportSettingsViewModel(PassportSetting passportSettings)
        {
            // A null argument is replaced with a default PassportSetting, so GetPassportSetting
            // never returns null.
            if (passportSettings == null)
            {
                passportSettings = new PassportSetting();
            }
            this.passportSettings = passportSettings;
            // Assigns Element back to the same setting; in the constructor no handler is attached
            // yet, so the notification reaches nobody.
            this.Element = passportSettings.Element;
        }

        public PassportSetting GetPassportSetting()
        {
            return this.passportSettings;
        }

        public string Element
        {
            get
            {
                return this.passportSettings.Element;
            }
            set
            {
                this.passportSettings.Element = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("Element"));
            }
        }

        public bool DetectAllArea
        {
            get
            {
                return this.passportSettings.DetectAllArea;
            }
            set
            {
                this.passportSettings.DetectAllArea = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("DetectAllArea"));
            }
        }

        public bool ShowConfirmation
        {
            get
            {
                return this.passportSettings.ShowConfirmationDialog;
            }
            set
            {
                this.passportSettings.ShowConfirmationDialog = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("ShowConfirmation"));
            }
        }

        public Mivolix.DocumentCaptureCore.ImagingCore.DcRectangleF TargetRectangle
        {
            get { return this.passportSettings.TargetArea; }
            // Writes through to the setting without raising PropertyChanged.
            internal set { this.passportSettings.TargetArea = value; }
        }
    }

    // IValueConverter: ValueへのVisibility 変換
    internal sealed class PassportSettingsVisibilityConverter : IValueConverter
    {

        /// <summary>
        /// Returns Visible only for an EnumInfo whose Value is -100 or -101. Any other value, null
        /// included, gives Hidden, which keeps the element's layout space.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is EnumInfo)
            {
                var type = (EnumInfo)value;
                if (type.Value == -100 || type.Value == -101)
                {
                    return Visibility.Visible;
                }
            }
            return Visibility.Hidden;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Supports one-way bindings only; converting back always throws.
            throw new NotSupportedException();
        }
    }
}
