using System.Windows;
using System.Windows.Controls;

namespace DocumentCapture
{
    /// <summary>
    /// Form recognition settings of a file-name item or a form separator; the button opens the
    /// form editor on the sample page.
    /// </summary>
    public partial class FormRecognitionSettingsControl : UserControl
    {
        public FormRecognitionSettingsControl()
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
        }

        private FormRecognitionSettingsViewModel viewModel;

        public FormRecognitionSettingsViewModel ViewModel
        {
            get { return this.viewModel; }
            set
            {
                this.viewModel = value;
                this.DataContext = this.viewModel;
            }
        }

        private void registerFormButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.viewModel != null)
            {
                this.viewModel.ShowFormEditor = true;
            }
        }

        /// <summary>
        /// The window holding the control recognises the sample page again with the new settings.
        /// </summary>
        private void FormSettingsChanged(object sender, RoutedEventArgs e)
        {
            (Window.GetWindow(this) as JobSeparationSettingWindow)?.ReAnalyze();
            (Window.GetWindow(this) as NameItemSettingsWindow)?.ReAnalyze();
        }
    }
}
