/*
 * Sets up a scan folder action settings window by storing the device, passing the action manager
 * and save setting to Update, and marking itself as a local copy before building the XAML.
 */
using FennoMex;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace DocumentCapture
{
    /// <summary>
    /// SimpleScanFolderActionSettingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SimpleScanFolderActionSettingWindow : SimpleScanFolderSettingBase
    {
        public SimpleScanFolderActionSettingWindow(
            ActionManager actionManager,
            SaveSetting saveSetting,
            DeviceInfo device)
        {
            Device = device;
            Update(actionManager, saveSetting);

            // 設定画面の場合はローカルコピー
            IsCopyLocal = true;

            // Device, Update and IsCopyLocal have all been set by the time the XAML controls are
            // created here.
            InitializeComponent();
        }
    }
}
