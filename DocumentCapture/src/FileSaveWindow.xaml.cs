/*
 * A modal save dialog whose OK, Cancel and Help buttons close it or keep it open. SaveSettings
 * reads and writes straight through to the embedded settings control's view model, so the caller
 * reads back what the user edited after ShowDialog returns. OK first asks FileEncodeManager
 * whether the chosen format can be encoded. If it can't, the dialog switches the format to BMP and
 * stays open.
 */
using System.Windows;
using System.Windows.Controls;
using DocumentCaptureCore;

namespace DocumentCapture
{
    public partial class FileSaveWindow : Window
    {
        public FileSaveWindow()
        {
            InitializeComponent();

            ApplicationUtility.SetLayout(this);
        }

        public SaveSetting SaveSettings
        {
            set
            {
                this.saveSettingsControl.ViewModel.SaveSettings = value;
            }
            get
            {
                return this.saveSettingsControl.ViewModel.SaveSettings;
            }
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // If the view model or its SaveSettings is null, fileSaveType is null, the check is
            // skipped and the dialog closes with true.
            SaveFormat? fileSaveType = this.saveSettingsControl.ViewModel?.SaveSettings?.Format;
            if (fileSaveType != null)
            {
                if (!new FileEncodeManager().IsValidEncoder((SaveFormat)fileSaveType, this))
                {
                    // The dialog stays open with the format switched to BMP, so the user can
                    // confirm or pick again.
                    this.SaveSettings.Format = SaveFormat.BMP;
                    // The edited object is assigned back through the SaveSettings setter so the
                    // view model receives it again after the Format change.
                    this.SaveSettings = this.SaveSettings;

                    return;
                }
            }

            this.DialogResult = true;
        }


        private void helpButton_Click(object sender, RoutedEventArgs e)
        {
            HelpUtility.ShowHelp(this, (int)HelpKeys.ContentsScanMF );
        }
    }
}
