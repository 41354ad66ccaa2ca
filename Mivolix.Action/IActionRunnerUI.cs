using System;
using System.Windows.Forms;

namespace Mivolix.Action
{
    /// <summary>
    /// A dialog that picks or fills in the action to run once.
    /// </summary>
    public interface IActionRunnerUI : IDisposable
    {
        /// <summary>
        /// The action chosen in the dialog.
        /// </summary>
        IAction SelectedAction { get; set; }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        DialogResult ShowSetting(IWin32Window parent);
    }
}
