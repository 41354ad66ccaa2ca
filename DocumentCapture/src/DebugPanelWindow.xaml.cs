/*
 * A developer panel that opens other application windows and drives scanner, file-save and pairing
 * flows by hand. The constructor loads the global settings from XML and makes the window its own
 * DataContext, so the XAML binds to MibInfos and GroupID. ScanPreview2 creates and initializes a
 * single ScanController and fills the job list from its projects. Because the job list and start
 * button are enabled only after that, StartScan normally runs with a controller and project source
 * in place. ShowPanel opens a device handle for the typed IP, reads its pairing list and group ID,
 * and pushes them through the two bound properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.IO;
using DocumentCapture.Properties;

using System.Net.NetworkInformation;

using Mivolix.DocumentCaptureCore;
using DocumentCaptureCore;
using System.Collections;

namespace DocumentCapture
{
    /// <summary>
    /// DebugPanelWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class DebugPanelWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Created on the first ScanPreview2 click and reused on later clicks; StartScan reads its
        /// ProjectManager.Device, so it depends on ScanPreview2 having run first.
        /// </summary>
        private ScanController scanController;

        private String groupID;

        public DebugPanelWindow()
        {
            InitializeComponent();


            // Settings are loaded before any button can be pressed, so every window opened from
            // this panel sees the loaded values.
            AppGlobalSettings.LoadFromXmlFile();

            // Binding to itself lets the XAML reach MibInfos and GroupID without a separate view
            // model.
            this.DataContext = this;
        }

        private void StartWindowButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                StartWindow startWindow = new StartWindow(); ;
                // StartWindow is made the application's main window before this window closes, so
                // the application keeps a live main window.
                Application.Current.MainWindow = startWindow;
                this.Close();
                startWindow.Show();
            }
            catch { }
        }

        private void PreferenceButton_Click(object sender, RoutedEventArgs e)
        {
            EnvironmentSettings environmentSettings = new EnvironmentSettings();

            // With Owner set, ShowDialog stays modal over this panel and returns only when the
            // settings window closes.
            environmentSettings.Owner = this;

            environmentSettings.ShowDialog();
        }


        private void ScanPreviewButton_Click(object sender, RoutedEventArgs e)
        {
            ScanPreviewWindow scanPreviewWindow = new ScanPreviewWindow();

            scanPreviewWindow.Owner = this;

            scanPreviewWindow.ShowDialog();

        }


        //------------------------------------------------------------------------------------
        #region event
        //------------------------------------------------------------------------------------
        public event PropertyChangedEventHandler PropertyChanged;
        //------------------------------------------------------------------------------------
        #endregion // event

        private async void ScanPreview2Button_Click(object sender, RoutedEventArgs e)
        {
            Cursor oldCur = Cursor;
            this.Cursor = Cursors.Wait;
            try
            {
            // Initialization happens once; later clicks only reread Projects from the existing
            // controller.
            if (scanController == null)
            {
                scanController = new ScanController();
                await scanController.Initialize(null, this, string.Empty);
            }
            IEnumerable<ProjectInfo> projects = scanController.Projects;
            // With no projects, the job list and start button stay disabled, so StartScan cannot
            // be pressed without a project source.
            if(projects != null && projects.Count() > 0)
            {
                this.jobList.ItemsSource = this.scanController.Projects;
                this.jobList.IsEnabled = true;
                this.startScanButton.IsEnabled = true;
            }
            }
            catch (Exception ex)
            {
                // Failures from Initialize or from reading Projects are logged only; the cursor is
                // still restored in finally.
                DCPLog.Error(ex);
            }
            finally
            {
                // The cursor is restored whether or not Initialize throws.
                this.Cursor = oldCur;
            }
        }


        private async void StartScanButton_Click(object sender, RoutedEventArgs e)
        {
            ScanPreviewWindow scanPreviewWindow = new ScanPreviewWindow();

            scanPreviewWindow.Owner = this;

            // Show rather than ShowDialog keeps the preview window modeless while StartJob is
            // awaited.
            scanPreviewWindow.Show();
            try
            {
                // SelectedItem is null when no job is picked, and the cast then passes null; any
                // exception from the job is logged rather than shown.
                await scanPreviewWindow.StartJob(scanController.ProjectManager.Device, (ProjectInfo)this.jobList.SelectedItem, this);
            }
            catch(Exception ex)
            {
                DCPLog.Error(ex);
            }

        }

        private async void SelectActionButton_Click(object sender, RoutedEventArgs e)
        {

            // A fresh database per click holds only the files chosen in this dialog.
            ImageDatabase database = new ImageDatabase();

            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog()
            {
                Filter = DocumentCapture.Properties.Resources.String_AllSupportedFile
                + "|*.jpg;*.bmp;*.tiff;*tif;*.jpe;*.jpeg;*.pdf;*.png;|JPEG|*.jpg;*.jpe;*.jpeg|BITMAP|*.bmp;|TIFF|*.tiff;*.tif|PDF|*.pdf;|PNG|*.png",
                FilterIndex = 0,
                Multiselect = true,
            };

            // ShowDialog returns a nullable bool, so only an explicit true continues; cancel or
            // close does nothing.
            if (dialog.ShowDialog() == true)
            {
                foreach (string fileName1 in dialog.FileNames)
                {
                    database.AddImage(fileName1);
                }

                SimpleScanController simpleScanController = new SimpleScanController();
                // Each of the three named results shows its own message box; any other result
                // value shows "Error".
                SimpleScanController.Result result = await simpleScanController.SimpleScanSaveSequence(database, this, null);

                if (result == SimpleScanController.Result.Complete)
                {
                    MessageBox.Show("Complete");
                }
                else if (result == SimpleScanController.Result.Back)
                {
                    MessageBox.Show("Back");
                }
                else if (result == SimpleScanController.Result.Dispose)
                {
                    MessageBox.Show("Dispose");
                }
                else
                {
                    MessageBox.Show("Error");
                }
            }
        }

        /// <summary>
        /// Loads the save settings from the configured file when it exists and otherwise returns a
        /// default SaveSetting.
        /// </summary>
        private static SaveSetting CreateTransferSaveSetting()
        {
            var transferSettingPath = ApplicationUtility.GetSaveSettingPath();

            SaveSetting ret = null;
            if (File.Exists(transferSettingPath))
            {
                ret = new SaveSetting(transferSettingPath);
            }
            else
            {
                ret = new SaveSetting();
            }

            return ret;
        }


        /// <summary>
        /// Backing store for MibInfos; ShowPanel refills it in place, so bound lists update through
        /// collection notifications rather than a property change.
        /// </summary>
        private ObservableCollection<PairingController.CPairInfo> infos = new ObservableCollection<PairingController.CPairInfo>();

        //Data Binding for CPairInfo List
        public ObservableCollection<PairingController.CPairInfo> MibInfos
        {
            get { return infos; }
            set
            {
                // Replacing the whole collection raises PropertyChanged so bindings switch to the
                // new instance.
                infos = value;
                if (null != PropertyChanged)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("MibInfos"));
                }
            }
        }

        //Data Binding for GroupID
        public String GroupID
        {
            get { return groupID; }
            set
            {
                groupID = value;
                if (null != PropertyChanged)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("GroupID"));
                }
            }
        }

        private void ShowPanel_Click(object sender, RoutedEventArgs e)
        {
            String eNPPotIP = IPPanel.Text;
            PairingController pairingController = new PairingController();

            
            using (ENStreamController controller = new ENStreamController())
            {

                // A positive handle means the device was reached; zero or negative skips
                // everything, leaving the previous list and group ID on screen.
                int device_handle = controller.ENStream_CreateDeviceHandle(eNPPotIP);
                if (device_handle > 0)
                {

                    List<PairingController.CPairInfo> groups = pairingController.GetPairingInfomationList(controller, device_handle);
                    
                    // Clearing and re-adding in place keeps the same collection instance that the
                    // XAML is bound to.
                    MibInfos.Clear();
                    foreach (PairingController.CPairInfo group in groups)
                    {
                        MibInfos.Add(group);
                    }
                    
                    GroupID = pairingController.GetGroupIDMIB(controller, device_handle);

                    // The handle is released only on the success branch and before the using block
                    // disposes the controller.
                    controller.ENStream_ReleaseDeviceHandle(device_handle);
                }
            }
            
        }
    }
}
