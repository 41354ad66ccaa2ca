/*
 * Reads an image file's identifier from its "Id" property, turning any value that is not a boxed
 * Guid into Guid.Empty.
 */
using System;
using Mivolix.Imaging.IO;

namespace DocumentCapture.V3.ViewModel
{
    // ImageFileでプロパティを使用して識別子を扱うEpson.Imaging.IO.IImageFileの拡張メソッド
    public static class ImageFileExtensions
    {
        /// <summary>
        /// 画像プロパティから識別子を取得する
        /// 識別子が無い場合は空を返す
        /// </summary>
        public static Guid GetImageId(this IImageFile file)
        {
            // 識別子プロパティ
            object id = file.GetProperty("Id");
            // A missing value, or a Guid stored as text, falls through to Guid.Empty.
            if(id is Guid)
            {
                return (Guid)id;
            }

            return Guid.Empty;
        }
    }
}
