/*
 * Declares how a filter recognition result window is created from a filter setting and how it
 * shows a confirmation returning a ProcessResult.
 */
using System.Windows;

namespace DocumentCapture
{
    public delegate IRecognitionResultWindow CreateFilterRecognitionResultWindowDelegate(IImageFilterSetting setting);

    public interface IRecognitionResultWindow
    {
        DocumentCaptureCore.ProcessResult ShowConfirmation(IImageFilterSetting setting, IImageDatabase database, DcImageFilterType filterType);
    }
}
