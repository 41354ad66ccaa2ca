using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Mivolix.DocumentCaptureCore.ImagingCore;
using Mivolix.Imaging.Filter;
using Mivolix.Imaging.IO;

namespace DocumentCapture
{
    /// <summary>
    /// Splits the pages of one PDF into several files that each stay under a size. ProcessImages
    /// measures every page once up front; then each page that must start a new file reports one
    /// property whose Text marks it as a separator.
    /// </summary>
    public class SizeSplitFilter : IImageFilter, IImageMetadataProcessor
    {
        private readonly int threshold;
        private readonly HashSet<int> splitPages = new HashSet<int>();
        private bool isSplitPage;
        private bool cancelled;

        /// <param name="threshold">The largest size of one file, in bytes</param>
        public SizeSplitFilter(int threshold)
        {
            this.threshold = threshold;
        }

        public Guid Id => new Guid("FB936CD2-4021-41EF-8486-CAF6161F8B14");

        public event ProgressChangedEventHandler ProgressChanged;

        public int PropertyCount => isSplitPage ? 1 : 0;

        public void Cancel()
        {
            cancelled = true;
        }

        /// <summary>
        /// Adds the pages in order and starts a new file where the next page would take the file
        /// over the threshold. A page that alone is larger than the threshold cannot be split to
        /// size, and throws OperationCanceledException.
        /// </summary>
        public void ProcessImages(IImageDatabase imageDatabase, SaveSetting saveSetting)
        {
            splitPages.Clear();
            long fileSize = 0;
            for (int i = 0; i < imageDatabase.ItemCount; i++)
            {
                if (cancelled)
                {
                    throw new OperationCanceledException();
                }
                long pageSize = GetPageSize(imageDatabase.GetImageFile(i));
                if (pageSize > threshold)
                {
                    throw new OperationCanceledException();
                }
                if (fileSize > 0 && fileSize + pageSize > threshold)
                {
                    splitPages.Add(i);
                    fileSize = 0;
                }
                fileSize += pageSize;
                ProgressChanged?.Invoke(this, new ProgressChangedEventArgs((i + 1) * 100 / imageDatabase.ItemCount, null));
            }
        }

        /// <summary>
        /// The size a page takes in the PDF: its compressed JPEG when there is one, else its file.
        /// </summary>
        private static long GetPageSize(IImageFile file)
        {
            string path = file.CompressedJpegFileName;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                path = file.FileName;
            }
            return !string.IsNullOrEmpty(path) && File.Exists(path) ? new FileInfo(path).Length : 0;
        }

        public void ProcessImage(IBitmapImage bmp)
        {
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(100, null));
        }

        /// <summary>
        /// Looks up whether the page starts a new file; runs after ProcessImage for each page.
        /// </summary>
        public void Process(IImageFile file)
        {
            isSplitPage = file?.GetProperty("Index") is int index && splitPages.Contains(index);
        }

        public IImageProperty GetProperty(int index)
        {
            return isSplitPage ? new SplitProperty() : null;
        }

        public void SetFilterProperty(string key, object value)
        {
        }

        private class SplitProperty : IImageProperty
        {
            public object GetData(string keyName)
            {
                return keyName == "Text" ? "<FileSize>" : null;
            }
        }
    }
}
