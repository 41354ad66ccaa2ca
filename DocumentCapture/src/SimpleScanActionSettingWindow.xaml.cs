using DocumentCaptureCore;
using Mivolix.Action;
using System.Windows;

namespace DocumentCapture
{
    /// <summary>
    /// The settings of a simple-scan destination other than folder and mail: the file name and
    /// format of the base window, and the destination's own setting control from its plug-in
    /// (a WPF control through IActionSettingUI3, a Windows Forms one through IActionSettingUI2;
    /// none for a plug-in whose runner form already picked the action). Send takes the action the
    /// control describes.
    /// </summary>
    public partial class SimpleScanActionSettingWindow : SimpleScanFolderSettingBase
    {
        private readonly object settingUI;

        /// <param name="actionManager">The destination's plug-in.</param>
        /// <param name="settingUI">Its IActionSettingUI3, IActionSettingUI2 or IActionRunnerUI.</param>
        /// <param name="control">The control settingUI made (null for a runner form).</param>
        /// <param name="saveSetting">The simple-scan save setting.</param>
        /// <param name="isCopyLocal">Whether a copy of the files stays in the save folder.</param>
        /// <param name="device">The scanner.</param>
        public SimpleScanActionSettingWindow(ActionManager actionManager, object settingUI, object control, SaveSetting saveSetting, bool isCopyLocal, DeviceInfo device)
        {
            this.settingUI = settingUI;
            Device = device;
            Update(actionManager, saveSetting);
            IsCopyLocal = isCopyLocal;

            InitializeComponent();

            Title = actionManager.Name;
            if (control is System.Windows.Forms.Control formsControl)
            {
                formsSettingControlHost.Child = formsControl;
            }
            else
            {
                settingControlHost.Content = control;
                formsSettingControlHost.Visibility = Visibility.Collapsed;
            }
            if (settingUI is IActionSettingUI3 ui3)
            {
                ui3.SettingValueChanged += (s, e) => sendButton.IsEnabled = ui3.IsValidSetting;
                sendButton.IsEnabled = ui3.IsValidSetting;
            }
            else if (settingUI is IActionSettingUI2 ui2)
            {
                ui2.SettingValueChanged += (s, e) => sendButton.IsEnabled = ui2.IsValidSetting;
                sendButton.IsEnabled = ui2.IsValidSetting;
            }
        }

        /// <summary>
        /// The action the setting control describes, to be run on the saved files.
        /// </summary>
        public IAction GetCurentAction()
        {
            if (settingUI is IActionSettingUI3 ui3)
            {
                return ui3.CreateAction();
            }
            if (settingUI is IActionRunnerUI runner)
            {
                return runner.SelectedAction;
            }
            return ((IActionSettingUI2)settingUI).CreateAction();
        }
    }
}
