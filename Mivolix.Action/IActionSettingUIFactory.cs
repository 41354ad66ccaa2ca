using System;

namespace Mivolix.Action
{
    /// <summary>
    /// Creates the setting dialogs of a plug-in. Each UI DLL holds one as
    /// Mivolix.Action.SettingUIFactory.
    /// </summary>
    public interface IActionSettingUIFactory
    {
        /// <summary>
        /// The dialog that edits the saved actions of the type.
        /// </summary>
        IActionSettingUI Create(Guid typeId);

        /// <summary>
        /// The dialog that picks the action of the type to run once.
        /// </summary>
        IActionRunnerUI CreateRunnerUI(Guid typeId);
    }
}
