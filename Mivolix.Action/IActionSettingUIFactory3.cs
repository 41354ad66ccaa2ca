using System;

namespace Mivolix.Action
{
    /// <summary>
    /// Creates the WPF setting control of a plug-in (Mivolix.Action.SettingUIFactory3).
    /// </summary>
    public interface IActionSettingUIFactory3
    {
        IActionSettingUI3 Create(Guid typeId);
    }
}
