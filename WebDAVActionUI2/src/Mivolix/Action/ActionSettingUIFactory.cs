/*
 * Supplies and drives the WebDAV settings screen. The factory returns a new WenbDAVSettingsUI,
 * which builds a WebDAVSettingControl, passes on its change events, and reads or copies the
 * WebDavActionImpl that the control edits. CreateControl has to run before Action, IsValidSetting
 * and CreateAction reflect user input. Until it runs, the Action getter returns null,
 * IsValidSetting is false and CreateAction returns a new action with its default values.
 */
using System;
using Mivolix.Action;
using Mivolix.Action.WebDAV;

namespace Mivolix.Action
{
    public class SettingUIFactory2 : IActionSettingUIFactory2
    {
        IActionSettingUI2 IActionSettingUIFactory2.Create(System.Guid typeId)
        {
            // The typeId argument is ignored, so every call gets a fresh settings UI whatever the
            // id.
            return new WebDAVActionUI2.WenbDAVSettingsUI();
        }
    }

}
namespace WebDAVActionUI2
{
    using System.Windows.Forms;
    using Mivolix.Action;
    using Mivolix.Action.WebDAV;
    internal class WenbDAVSettingsUI : IActionSettingUI2, IDisposable
    {

        private WebDAVSettingControl control;

        public IAction Action
        {
            set {
                try
                {
                    // A value that is not a WebDavActionImpl makes the cast throw; the empty catch
                    // swallows it and the control keeps its current action.
                    if (control != null && value != null)
                    { control.Action = (WebDavActionImpl)value; }
                }
                catch { }
            }
            get
            {
                if (control != null)
                { return control.Action; }
                else { return null; }
            }
        }

        public Control CreateControl()
        {
            control = new WebDAVSettingControl();
            // The control's event is raised again as SettingValueChanged with this object as the
            // sender.
            control.SettingsValueChanged += new EventHandler(webDAVSetingChanged);
            return control;
        }

        private void webDAVSetingChanged(object sender, EventArgs e)
        {
            if (SettingValueChanged != null)
            {
                SettingValueChanged(this, e);
            }
        }

        public IAction CreateAction()
        {
            WebDavActionImpl action = new WebDavActionImpl();
            if (control != null)
            {
                // The six settings are copied into a new instance instead of returning the
                // control's own action object.
                action.OverwriteFile = control.Action.OverwriteFile;
                action.Password = control.Action.Password;
                action.TargetUri = control.Action.TargetUri;
                action.UserName = control.Action.UserName;
                action.hasConfirmedSettings = control.Action.hasConfirmedSettings;
                action.LegacyEncoding = control.Action.LegacyEncoding;
            }
            return action;
        }

        public event EventHandler SettingValueChanged;

        public void Dispose()
        {
        }

        public bool IsValidSetting
        {
            get
            {
                // TargetUri is null whenever the address box does not parse as an absolute URI, so
                // this is also false while the typed address is invalid.
                return control != null && control.Action != null && control.Action.TargetUri != null;
            }
        }
    }
}
