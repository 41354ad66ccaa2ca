using System.Windows;
using System.Windows.Controls;

namespace DocumentCapture
{
    /// <summary>
    /// The scan step of a job, and the scan settings of quick scan and of the preview: the
    /// settings of ScanSettingsControlViewModel, its stored profiles and the driver's own
    /// detailed settings.
    /// </summary>
    public partial class ScanSettingsControl : UserControl
    {
        private ScanSettingsControlViewModel viewModel;

        public ScanSettingsControl()
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
        }

        public ScanSettingsControlViewModel ViewModel
        {
            get { return this.viewModel; }
            set
            {
                this.viewModel = value;
                this.DataContext = value;
            }
        }

        private void profileCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.profileCombo.SelectedIndex >= 0)
            {
                this.viewModel?.SelectProfile(this.profileCombo.SelectedIndex);
            }
        }

        private void saveProfileButton_Click(object sender, RoutedEventArgs e)
        {
            this.viewModel?.SaveProfile(Window.GetWindow(this));
        }

        private void deleteProfileButton_Click(object sender, RoutedEventArgs e)
        {
            this.viewModel?.DeleteProfile();
        }

        private async void detailSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.viewModel != null)
            {
                await this.viewModel.ShowDetailSettings(Window.GetWindow(this));
            }
        }
    }
}
