using System;

using SharePointActionUI;

namespace Mivolix.Action
{
    /// <summary>
    /// Creates the SharePoint forms for the host (ActionManager creates this class by its name).
    /// </summary>
    public class SettingUIFactory : IActionSettingUIFactory
    {
        #region IActionSettingUIFactory Members

        /// <summary>
        /// This part holds no setting dialog, so none is created; the host then shows none.
        /// </summary>
        public IActionSettingUI Create(Guid typeId)
        {
            return null;
        }

        /// <summary>
        /// The type id is ignored. In runner mode the host name panel is hidden.
        /// </summary>
        public IActionRunnerUI CreateRunnerUI(Guid typeId)
        {
            return new SharePointDetailSettingForm() { ShowAsRunnerUI = true };
        }

        #endregion
    }
}
