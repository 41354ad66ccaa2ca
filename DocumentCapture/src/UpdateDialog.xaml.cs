/*
 * Shows an update notice and saves whether the user wants to hear about updates again. The OK and
 * Cancel handlers differ only in the dialog result they set: each turns the checkbox state into
 * the global notify flag, writes that flag as 1 or 0 to the event settings INI file, and closes
 * the window. The second constructor passes its message to a small view model that notifies
 * bindings when the text changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DocumentCapture.Utility;
using DocumentCaptureCore;
using System.ComponentModel;

namespace DocumentCapture
{
    /// <summary>
    /// UpdateDialog.xaml
    /// </summary>
    public partial class UpdateDialog : Window
    {
        /// <summary>
        /// INI section and key that hold the notify flag; both handlers write to them.
        /// </summary>
        private const String UpdateKey = "DCU_Update";
        private const String UpdateNotifyKey = "bNotify";
        /// <summary>
        /// Initializes a new instance of the UpdateDialog class
        /// </summary>
        public UpdateDialog()
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);

            DataContext = this;
        }

        public UpdateDialog(string message)
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);

            // StatusString carries the message to the bindings; the parameterless constructor
            // binds to the window itself instead.
            var viewModel = new UpdateDialogViewModel();
            viewModel.StatusString = message;
            DataContext = viewModel;
        }

        /// <summary>
        /// handler of OKButton
        /// </summary>
        /// <param name="sender">button sender</param>
        /// <param name="e">event argument</param>
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // A checked box turns notifications off, so checked stores false and 0; unchecked
            // stores true and 1; an undetermined (null) state also stores false.
            DialogResult = true;

            // No Notification or Notification Setting
            AppGlobalSettings.Instance.IsNotifyCanUpdateConnector = IsNotifyUpdateCheckBox.IsChecked == null ? false : !(bool)IsNotifyUpdateCheckBox.IsChecked;
            String eventSettingFile = SpecialPath.EventSettingFile;
            IniDocument eventSetting = new IniDocument();
            // Loading the file first means saving writes it back with its other sections and keys
            // intact, changing only the notify key.
            eventSetting.Load(eventSettingFile);
            eventSetting.SetValueAsInt(UpdateKey, UpdateNotifyKey, AppGlobalSettings.Instance.IsNotifyCanUpdateConnector ? 1 : 0);
            eventSetting.Save(eventSettingFile);

            this.Close();
        }
        /// <summary>
        /// handler of CancelButton
        /// </summary>
        /// <param name="sender">button sender</param>
        /// <param name="e">event argument</param>
        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;

            // No Notification or Notification Setting
            AppGlobalSettings.Instance.IsNotifyCanUpdateConnector = IsNotifyUpdateCheckBox.IsChecked == null ? false : !(bool)IsNotifyUpdateCheckBox.IsChecked;
            String eventSettingFile = SpecialPath.EventSettingFile;
            IniDocument eventSetting = new IniDocument();
            eventSetting.Load(eventSettingFile);
            eventSetting.SetValueAsInt(UpdateKey, UpdateNotifyKey, AppGlobalSettings.Instance.IsNotifyCanUpdateConnector ? 1 : 0);
            eventSetting.Save(eventSettingFile);

            this.Close();
        }
    }

    /// <summary>
    /// UpdateDialogViewModel
    /// </summary>
    public class UpdateDialogViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string status;
        public string StatusString
        {
            get { return status; }
            // The event carries the literal property name, so renaming StatusString means changing
            // this string as well.
            set { status = value; if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("StatusString")); }
        }
    }
}
