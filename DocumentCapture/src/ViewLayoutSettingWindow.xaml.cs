using System;
using System.Linq;
using System.Windows;
using DocumentCaptureCore;

namespace DocumentCapture
{
    /// <summary>
    /// The rows and columns of ScanPreviewWindow's custom grid layout, kept in
    /// AppGlobalSettings.ScanPreviewCustomLayoutRowCount/ColumnCount.
    /// </summary>
    public partial class ViewLayoutSettingWindow : Window
    {
        private const int MaxCount = 5;

        public ViewLayoutSettingWindow()
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
            var counts = Enumerable.Range(1, MaxCount).ToArray();
            rowCountComboBox.ItemsSource = counts;
            columnCountComboBox.ItemsSource = counts;
            rowCountComboBox.SelectedItem = Math.Min(Math.Max(AppGlobalSettings.Instance.ScanPreviewCustomLayoutRowCount, 1), MaxCount);
            columnCountComboBox.SelectedItem = Math.Min(Math.Max(AppGlobalSettings.Instance.ScanPreviewCustomLayoutColumnCount, 1), MaxCount);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            AppGlobalSettings.Instance.ScanPreviewCustomLayoutRowCount = (int)rowCountComboBox.SelectedItem;
            AppGlobalSettings.Instance.ScanPreviewCustomLayoutColumnCount = (int)columnCountComboBox.SelectedItem;
            DialogResult = true;
        }
    }
}
