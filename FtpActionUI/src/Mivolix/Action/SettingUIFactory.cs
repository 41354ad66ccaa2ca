/*
 * Create returns an FtpActionSettingForm, and CreateRunnerUI returns an FtpDetailSettingForm
 * already in runner mode. Both ignore typeId.
 */
using System;

namespace Mivolix.Action
{
    public class SettingUIFactory : IActionSettingUIFactory
    {
        public SettingUIFactory()
        {
        }

        #region IActionSettingUIFactory Members

        public IActionSettingUI Create(Guid typeId)
        {
            return new FtpActionSettingForm();
        }

        public IActionRunnerUI CreateRunnerUI(Guid typeId)
        {
            return new FtpDetailSettingForm() { ShowAsRunner = true };
        }

        #endregion
    }
}
