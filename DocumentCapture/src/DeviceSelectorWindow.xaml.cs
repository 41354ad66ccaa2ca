/*
 * A dialog that lists the enumerated scanner names alphabetically and exposes the one the user
 * picks.
 */
using System.Linq;
using System.Windows;

namespace DocumentCapture
{
    public partial class DeviceSelectorWindow : Window
    {
        public DeviceSelectorWindow()
        {
            this.InitializeComponent();
            ApplicationUtility.SetLayout(this);
            // The first DeviceManager in the process also runs the runner's device enumeration.
            DeviceManager deviceManager = new DeviceManager();
            foreach (DriverProperty device in deviceManager.Devices.OrderBy(device => device.Name))
            {
                this.scannerList.Items.Add(device.Name);
            }
        }

        public string SelectedScanner
        {
            // Returns an empty string when nothing is selected.
            get { return this.scannerList.SelectedItem != null ? (string)this.scannerList.SelectedValue : string.Empty; }
            set { this.scannerList.SelectedValue = value; }
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog.
            this.DialogResult = true;
        }
    }
} 
