using System.Windows;
using System.Windows.Controls;

namespace DocumentCapture
{
    /// <summary>
    /// OCR settings of a file-name item, an index item or an OCR separator.
    /// </summary>
    public partial class OcrSettingsControl : UserControl
    {
        public OcrSettingsControl()
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
        }

        private OcrSettingsViewModel viewModel;

        public OcrSettingsViewModel ViewModel
        {
            get { return this.viewModel; }
            set
            {
                this.viewModel = value;
                this.DataContext = this.viewModel;
            }
        }

        /// <summary>
        /// The window holding the control reads the sample page again with the new settings.
        /// </summary>
        private void OcrSettingsChanged(object sender, RoutedEventArgs e)
        {
            (Window.GetWindow(this) as JobSeparationSettingWindow)?.ReAnalyze();
            (Window.GetWindow(this) as NameItemSettingsWindow)?.ReAnalyze();
            (Window.GetWindow(this) as UserIndexSettingsWindow)?.ReAnalyze();
        }
    }
}
