using System;
using System.Windows.Controls;

namespace Mivolix.Action
{
    /// <summary>
    /// A WPF control that edits the settings of one action inside a host window.
    /// </summary>
    public interface IActionSettingUI3 : IDisposable
    {
        /// <summary>
        /// The action the control shows; set after CreateControl.
        /// </summary>
        IAction Action { get; set; }

        /// <summary>
        /// Creates the control.
        /// </summary>
        UserControl CreateControl();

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
