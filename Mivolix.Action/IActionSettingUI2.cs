using System;
using System.Windows.Forms;

namespace Mivolix.Action
{
    /// <summary>
    /// A WinForms control that edits the settings of one action inside a host window.
    /// </summary>
    public interface IActionSettingUI2 : IDisposable
    {
        /// <summary>
        /// The action the control shows; set after CreateControl.
        /// </summary>
        IAction Action { get; set; }

        /// <summary>
        /// Creates the control.
        /// </summary>
        Control CreateControl();

        /// <summary>
        /// A new action with the values in the control.
        /// </summary>
        IAction CreateAction();

        /// <summary>
        /// Whether the values in the control make a usable action.
        /// </summary>
        bool IsValidSetting { get; }

        /// <summary>
        /// Raised when the user changes a value.
        /// </summary>
        event EventHandler SettingValueChanged;
    }
}
