using System;
using System.Windows.Forms;

namespace Mivolix.Action
{
    /// <summary>
    /// A dialog that edits the list of saved actions of one type.
    /// </summary>
    public interface IActionSettingUI : IDisposable
    {
        /// <summary>
        /// The actions as edited.
        /// </summary>
        IAction[] GetActions();

        /// <summary>
        /// The actions to edit.
        /// </summary>
        void SetActions(IAction[] actions);

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        DialogResult ShowSetting(IWin32Window parent);
    }
}
