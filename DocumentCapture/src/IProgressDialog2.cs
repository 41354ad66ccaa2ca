/*
 * Size-based progress: callers set the total and downloaded amounts and read IsCanceled, which has
 * no setter.
 */
namespace DocumentCapture
{
    public interface IProgressDialog2
    {
        long TotalSize { get; set; }
        long DownloadedSize { get; set; }
        bool IsCanceled { get; }
    }
}
