using System.Globalization;
using System.IO;
using System.Linq;
using DocumentCapture.V3.StorageModel;

namespace DocumentCapture.V3.ViewModel
{
    /// <summary>
    /// What the file tree of a save confirmation says about one page: the file it goes to and its
    /// place there, as text for the page's properties. Each gives an empty string where the tree
    /// does not hold the page.
    /// </summary>
    internal static class PreviewUtilities
    {
        /// <summary>
        /// The page's number (from 1) within its file.
        /// </summary>
        public static string GetDocumentPageNumber(IStorageDirectory directory, PageInfo page, CultureInfo culture)
        {
            var file = FindFile(directory, page);
            if (file == null)
            {
                return string.Empty;
            }
            int index = file.Pages.Cast<DcpImagePage>().ToList().FindIndex(p => p.ImageFile.GetImageId() == page.ImageId);
            return (index + 1).ToString(culture);
        }

        /// <summary>
        /// The number of pages of the page's file.
        /// </summary>
        public static string GetTotalDocumentPageCount(IStorageDirectory directory, PageInfo page, CultureInfo culture)
        {
            var file = FindFile(directory, page);
            return file == null ? string.Empty : file.PageCount.ToString(culture);
        }

        /// <summary>
        /// The name (with extension) of the page's file.
        /// </summary>
        public static string GetFileName(IStorageDirectory directory, PageInfo page, CultureInfo culture)
        {
            var file = FindFile(directory, page);
            return file == null ? string.Empty : file.FileName + SaveSetting.GetFileExtension(file.Format);
        }

        /// <summary>
        /// The full path (with extension) of the page's file.
        /// </summary>
        public static string GetFilePath(IStorageDirectory directory, PageInfo page, CultureInfo culture)
        {
            var file = FindFile(directory, page);
            if (file == null)
            {
                return string.Empty;
            }
            return Path.Combine(Path.GetDirectoryName(file.FullPath) ?? string.Empty, file.FileName) + SaveSetting.GetFileExtension(file.Format);
        }

        private static DcpVirtualImageFile FindFile(IStorageDirectory directory, PageInfo page)
        {
            if (page == null)
            {
                return null;
            }
            return (directory as DcpImageStorageDirectory)?.FindFile(page.ImageId);
        }
    }
}
