/*
 * Bindable progress state for a busy display: text, title, icon, a percentage or indeterminate
 * mode, button visibility and a CancelRequested handler slot.
 */
using System;
using System.Windows.Media;
namespace DocumentCapture
{
    public interface IProgressInfo
    {
        bool IsBusy { get; set; }
        string ProgressText { get; set; }
        string ProgressTitle { get; set; }

        ImageSource ProgressIcon { get; set; }
        string IconBackgroundColor { get; set; }

        bool IsIndeterminateProgress { get; set; }
        int Progress { get; set; }
        bool ShowCancelButton { get; set; }
        bool ShowCloseButton { get; set; }
        EventHandler CancelRequested { get; set; }

        /// <summary>
        /// Has no setter, unlike ProgressImage, so callers cannot assign it directly.
        /// </summary>
        bool HasProgressImage { get; }
        ImageSource ProgressImage { get; set; }
    }
}
