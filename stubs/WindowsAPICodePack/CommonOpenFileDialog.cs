// Stand-in for Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog (Windows API Code Pack,
// not served as a package): the members DocumentCapture calls, over the WinForms folder and file
// dialogs.
using System;
using System.Windows;
using System.Windows.Interop;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
    }

    public class CommonOpenFileDialog : IDisposable
    {
        public bool IsFolderPicker { get; set; }

        public string InitialDirectory { get; set; }

        public string DefaultFileName { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// The chosen folder (IsFolderPicker) or file.
        /// </summary>
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            return Show(null);
        }

        public CommonFileDialogResult ShowDialog(Window ownerWindow)
        {
            var owner = ownerWindow == null ? null : new Win32Window(new WindowInteropHelper(ownerWindow).Handle);
            return Show(owner);
        }

        private CommonFileDialogResult Show(System.Windows.Forms.IWin32Window owner)
        {
            System.Windows.Forms.DialogResult result;
            if (IsFolderPicker)
            {
                using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
                {
                    dialog.Description = Title ?? string.Empty;
                    dialog.SelectedPath = string.IsNullOrEmpty(DefaultFileName) ? InitialDirectory ?? string.Empty : DefaultFileName;
                    result = dialog.ShowDialog(owner);
                    FileName = dialog.SelectedPath;
                }
            }
            else
            {
                using (var dialog = new System.Windows.Forms.OpenFileDialog())
                {
                    dialog.Title = Title ?? string.Empty;
                    dialog.InitialDirectory = InitialDirectory ?? string.Empty;
                    dialog.FileName = DefaultFileName ?? string.Empty;
                    result = dialog.ShowDialog(owner);
                    FileName = dialog.FileName;
                }
            }
            return result == System.Windows.Forms.DialogResult.OK ? CommonFileDialogResult.Ok : CommonFileDialogResult.Cancel;
        }

        public void Dispose()
        {
        }

        private sealed class Win32Window : System.Windows.Forms.IWin32Window
        {
            public Win32Window(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; }
        }
    }
}
