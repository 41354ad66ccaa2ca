/*
 * Sets up the mail-action settings window: Device is assigned first because Update's format and
 * license checks read it, and Update and IsCopyLocal run before InitializeComponent loads the
 * XAML.
 */
using DocumentCaptureCore;
using Mivolix.Imaging.IO;

namespace DocumentCapture
{
    /// <summary>
    /// SimpleScanMailActionSettingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SimpleScanMailActionSettingWindow
    {
        public SimpleScanMailActionSettingWindow(ActionManager actionManager, SaveSetting saveSetting, bool isCopyLocal, DeviceInfo device)
        {
            Device = device;
            Update(actionManager, saveSetting);
            IsCopyLocal = isCopyLocal;

            InitializeComponent();
        }
    }
}
