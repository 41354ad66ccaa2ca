using System;

namespace Mivolix.Action
{
    /// <summary>
    /// Creates the WinForms setting control of a plug-in (Mivolix.Action.SettingUIFactory2).
    /// </summary>
    public interface IActionSettingUIFactory2
    {
        IActionSettingUI2 Create(Guid typeId);
    }
}
