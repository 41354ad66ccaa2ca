using System;
using System.Windows;
using DocumentCapture.V3;
using DocumentCapture.V3.StorageModel;
namespace DocumentCapture.Utility
{
    public interface IUserInteractionService
    {
        /// <summary>
        /// dialogKey selects the dialog and arg is passed to it. The outcome is a
        /// DialogServiceResult, not a bool.
        /// </summary>
        DialogServiceResult ShowDialog(string dialogKey, object arg);
        MessageBoxResult ConfirmBeforeChanges();
        /// <summary>
        ///     Opens FileDialog of specified type via invocation of the methods of the respective FileDialog.
        ///     This is safer than trying to dynamically cast a service because FileDialog doesn't implement a unifying interface.
        /// </summary>
        /// <param name="filter">Dialog filter to be used when prompting the user with system OpenFile dialog</param>
        /// <param name="multiSelect">Boolean indicating whether to allow user to select multiple files</param>
        /// <returns>Array of selected file names or empty array if user cancels the dialog</returns>
        string[] ShowOpenFileDialog(string filter, bool multiSelect);
        /// <summary>
        /// Parameters follow the WPF MessageBox.Show overload, with result as the default result,
        /// but no caption is taken.
        /// </summary>
        MessageBoxResult ShowMessageBox(
            string messageBoxText
            , MessageBoxButton button
            , MessageBoxImage image
            , MessageBoxResult result
            , MessageBoxOptions options
            );
    }
}
