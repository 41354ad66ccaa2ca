/*
 * Returns a new mail action settings UI, whatever type id is passed in.
 */
using System;

namespace Mivolix.Action
{
    public class SettingUIFactory3 : IActionSettingUIFactory3
    {
        IActionSettingUI3 IActionSettingUIFactory3.Create(Guid typeId)
        {
            return new MailActionUI2.MailActionSettingsUI();
        }
    }
}
