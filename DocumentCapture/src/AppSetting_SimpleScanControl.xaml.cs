using DocumentCaptureCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace DocumentCapture
{
    /// <summary>
    /// The quick-scan tab of EnvironmentSettings: whether quick scan is used, whether it may be
    /// assigned to a scanner button (both per device), and the default destination action.
    /// </summary>
    public partial class AppSetting_SimpleScanControl : UserControl
    {
        private ProjectManager projectManager;

        public AppSetting_SimpleScanControl()
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
        }

        internal void SetProjectManager(ProjectManager projectManager, ScanController scanController)
        {
            this.projectManager = projectManager;
            var settings = projectManager?.Device?.DeviceStting;
            if (settings != null)
            {
                this.EnableSimpleScan.IsChecked = settings.IsSimpleScanEnabled;
                this.simpleScanButtonAssignCheck.IsChecked = settings.IsSimpleScanButtonAssignEnabled;
            }
        }

        /// <summary>
        /// Lists the quick-scan destinations and selects the stored default, else the first.
        /// </summary>
        internal void SetActions(List<DcpActionToolBarItem> items)
        {
            this.actionCombo.ItemsSource = items;
            Guid typeId;
            Guid.TryParse(AppGlobalSettings.Instance.DefaultSimpleScanActionId, out typeId);
            this.actionCombo.SelectedItem = items.FirstOrDefault(item => item.TypeId == typeId) ?? items.FirstOrDefault();
        }

        /// <summary>
        /// Writes the device's quick-scan settings to its settings file and the default
        /// destination to the global settings (which EnvironmentSettings saves afterwards).
        /// </summary>
        public void Save()
        {
            var settings = this.projectManager?.Device?.DeviceStting;
            if (settings != null)
            {
                settings.IsSimpleScanEnabled = this.EnableSimpleScan.IsChecked == true;
                settings.IsSimpleScanButtonAssignEnabled = this.simpleScanButtonAssignCheck.IsChecked == true;
                settings.SaveToXmlFile();
            }
            if (this.actionCombo.SelectedItem is DcpActionToolBarItem item)
            {
                AppGlobalSettings.Instance.DefaultSimpleScanActionId = item.TypeId.ToString();
            }
        }
    }
}
