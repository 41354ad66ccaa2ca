/*
 * Key under which an image file's properties hold view-model page info.
 */
namespace DocumentCapture.V3.StorageModel {
    /// <summary>
    /// ImageFile.PropertyルールのCAPコード
    /// </summary>
    internal static class ImageFilePropertyKeyConstants {
        public const string ViewModelPageInfoKey = "ViewModel.PageInfo";
    }
}
