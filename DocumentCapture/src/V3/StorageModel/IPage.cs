/*
 * One page of a stored file, exposing only its bitmap.
 */
using System.Windows.Media.Imaging;

namespace DocumentCapture.V3.StorageModel
{
    /// <summary>
    /// IStorageFile配下の１ページのインターフェース
    /// </summary>
    public interface IPage {
        BitmapSource Image { get; }

    }
}
