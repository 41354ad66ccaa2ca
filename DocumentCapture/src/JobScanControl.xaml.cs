/*
 * A job tile control that forwards its settings-button and job-button clicks to public events, and
 * on right-click opens the JobEditMenu context menu unless job settings are protected in the
 * global settings.
 */
using DocumentCaptureCore;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DocumentCapture
{
    /// <summary>
    /// JobScanControl.xaml 的互動邏輯
    /// </summary>
    public partial class JobScanControl : UserControl
    {
        public JobScanControl()
        {
            InitializeComponent();
        }

        public event RoutedEventHandler jobSettingsButtonHandler;
        private void jobSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // Raised with the original sender and arguments, so subscribers see the clicked
            // element rather than this control.
            if (jobSettingsButtonHandler != null)
            {
                jobSettingsButtonHandler(sender, e);
            }
        }

        public event RoutedEventHandler jobButtonHandler;
        private void job_Click(object sender, RoutedEventArgs e)
        {
            if (jobButtonHandler != null)
            {
                jobButtonHandler(sender, e);
            }

        }

        //右鍵編輯
        private void JobScan_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {

            // The menu is attached and opened on each right-click; while protection is on, any
            // attached menu is cleared so none can open.
            if(!AppGlobalSettings.Instance.IsJobSettingProtected)
            {
                // Job右鍵功能表
                var menu = this.FindResource("JobEditMenu") as ContextMenu;

                // The handler expects to be attached to a Grid; sender is cast without a check.
                var grid = sender as Grid;

                grid.ContextMenu = menu;
                grid.ContextMenu.IsOpen = true;
            }
            else
            {
                ((Grid)sender).ContextMenu = null;
            }

            // Marking the event handled stops it from bubbling, so parent elements do not react to
            // the same right-click.
            e.Handled = true;
        }


    }
}
