/*
 * Option enums for image filter target, a three-level form-recognition threshold and date
 * separator format, each starting at zero.
 */
namespace DocumentCapture {
    public enum DcImageFilterType
    {        
        FileName = 0,
        FolderDepth0 = 1,
        FolderDepth1 = 2,
    }

    public enum FormRecognitionThreashold
    {
        Low = 0,
        Middle = 1,
        High = 2,
    }


    public enum DateSeparatorFormat : int {
        None = 0,
        Hyphen = 1,
        Underline = 2,
    }
}
