/*
 * Builds an in-memory tree of directories that hold virtual image files, used to locate, select,
 * reorder and delete files and pages. GetChildNode walks a path below this node's own path and
 * creates missing subdirectory nodes on the way. It subscribes to each new node so that its
 * SelectedNode changes are re-raised from the parent. In single-page format selection is read from
 * each file's IsSelected; otherwise it is read from the pages of files in the selected directory.
 * Temporary files made through CreateTemporaryFile are deleted on Dispose, which also disposes
 * every subdirectory of this type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Mivolix.DocumentCaptureCore;
using Mivolix.Imaging.IO;
using DocumentCapture.Properties;

namespace DocumentCapture.V3.StorageModel
{
    public class DcpImageStorageDirectory : IStorageDirectory, INotifyPropertyChanged, IDisposable, IEnumerable<object>
    {
        private bool isSinglePageFormat;

        private string directoryPath;

        private bool isSelected;

        private bool disposedValue;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 選択されているページを含むファイルを取得する。
        /// </summary>
        /// <returns>選択されているページを含むファイル</returns>
        public DcpVirtualImageFile GetSelectedFile()
        {
            // In single-page format only the Files of this directory are scanned for a file
            // flagged IsSelected. In multi-page format the search moves to the directory returned
            // by SelectedNode and returns the first file there that has any selected page.
            if (IsSinglePageFormat)
            {
                foreach (IStorageFile files in Files)
                {
                    if ((files as DcpVirtualImageFile)?.IsSelected == true)
                    {
                        return files as DcpVirtualImageFile;
                    }
                }
            }
            else
            {
                // The cast throws when SelectedNode yields an IStorageDirectory of another type.
                return GetSelectedFile((DcpImageStorageDirectory)SelectedNode);
            }
            return null;
        }

        private DcpVirtualImageFile GetSelectedFile(DcpImageStorageDirectory dir)
        {
            foreach (IStorageFile file in dir.Files)
            {
                if (IsPagesSelected(file.Pages))
                {
                    return (DcpVirtualImageFile)file;
                }
            }
            return null;
        }

        private bool IsPagesSelected(ObservableCollection<IPage> pages)
        {
            foreach (IPage page in pages)
            {
                // Every page is assumed to be a DcpImagePage; any other IPage causes an
                // InvalidCastException.
                if (((DcpImagePage)page).IsSelected)
                {
                    return true;
                }
            }
            return false;
        }

        public ObservableCollection<IStorageDirectory> Directories { get; private set; } = new ObservableCollection<IStorageDirectory>();

        public ObservableCollection<IStorageFile> Files { get; private set; } = new ObservableCollection<IStorageFile>();

        public DcpImageStorageDirectory(string directoryPath, bool isSinglePageFormat)
        {
            this.directoryPath = directoryPath;
            Path = directoryPath;
            // Example: for "C:\out\scan" the parent "C:\out" has length 6, the substring is
            // "\scan", and trimming leaves "scan". A root such as "C:\" has no parent, so the
            // length is 0 and the name becomes "C:".
            var parentLength = System.IO.Path.GetDirectoryName(directoryPath)?.Length ?? 0;
            Name = Path.Substring(parentLength, directoryPath.Length - parentLength).Trim(System.IO.Path.DirectorySeparatorChar).Trim(System.IO.Path.AltDirectorySeparatorChar).Trim(System.IO.Path.PathSeparator).Trim();
            this.isSinglePageFormat = isSinglePageFormat;
        }

        public void DeleteFile(DcpVirtualImageFile file)
        {
            Files.Remove(file);
            // "Children" is announced because that property enumerates both Directories and Files.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Children"));
        }

        public void DeleteDirectory(DcpImageStorageDirectory dir)
        {
            Directories.Remove(dir);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Children"));
        }

        /// <summary>
        /// このディレクトリ以下にあるイメージファイルと子ディレクトリのオブジェクトを列挙する
        /// </summary>
        public IEnumerable<object> Children
        {
            get
            {
                // Directories are yielded before files, so in the combined sequence all
                // subdirectories come first.
                foreach (IStorageDirectory directory in Directories)
                {
                    yield return directory;
                }

                foreach (IStorageFile file in Files)
                {
                    yield return file;
                }
            }
        }

        /// <summary>
        /// 選択されているディレクトリを取得する。
        /// </summary>
        public IStorageDirectory SelectedNode
        {
            get
            {
                // The search checks direct subdirectories through their IsSelected flag and their
                // own subdirectories through a recursive SelectedNode call. Since SelectedNode
                // returns its own node when nothing below is selected, the IsSelected check on the
                // result decides a match. Example: this → A → B with only B selected: A fails,
                // B.SelectedNode is B and B.IsSelected is true, so B is returned.
                foreach (IStorageDirectory subDir in Directories)
                {
                    if (subDir.IsSelected)
                    {
                        return subDir;
                    }
                    foreach (IStorageDirectory subDir2 in subDir.Directories)
                    {
                        if (subDir2.SelectedNode != null && subDir2.SelectedNode.IsSelected)
                        {
                            return subDir2.SelectedNode;
                        }
                    }
                }
                // With no match the directory itself counts as selected, so this property never
                // returns null.
                return this;
            }
        }

        /// <summary>
        /// 単一ページの場合、選択されているファイルを削除する。
        /// 複数ページの場合、選択されているページを削除する。
        /// </summary>
        internal void DeleteSelectedPage()
        {
            if (IsSinglePageFormat)
            {
                var selectedFile = GetSelectedFile();
                Files.Remove(selectedFile);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Children)));
            }
            else
            {
                var selectedFile = GetSelectedFile();
                // ToList takes a copy so that pages can be removed from the live collection while
                // iterating; with no selected file the loop runs over an empty list.
                foreach (var page in selectedFile?.Pages?.ToList() ?? new List<IPage>())
                {
                    if (((DcpImagePage)page).IsSelected)
                    {
                        selectedFile.Pages.Remove(page);
                    }
                }
                if (selectedFile != null)
                {
                    // The notification is raised with the file as sender and the PageCount name,
                    // not with this directory.
                    PropertyChanged?.Invoke(selectedFile, new PropertyChangedEventArgs(nameof(selectedFile.PageCount)));
                    // A file whose last page was removed is dropped from the directory as well.
                    if (selectedFile.Pages.Count == 0)
                    {
                        Files.Remove(selectedFile);
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Children)));
                    }
                }
            }
        }

        /// <summary>
        /// イメージファイルかサブディレクトリを持っているか
        /// </summary>
        public bool HasChildren
        {
            get { return Directories.Count > 0 || Files.Count > 0; }
        }

        /// <summary>
        /// ディレクトリの名前を取得する。
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// このディレクトリのパスを取得する
        /// </summary>
        public string Path { get; private set; }

        public bool IsSinglePageFormat
        {
            get { return isSinglePageFormat; }
        }

        /// <summary>
        /// このディレクトリが選択されているかどうかを取得・設定する
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                // SelectedNode is announced as well, so a parent that created this node through
                // CreateDirectoryNode re-raises it up the tree.
                isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedNode)));
            }
        }

        /// <summary>
        /// 指定したパス上のディレクトリを取得する
        /// </summary>
        /// <param name="targetPath"></param>
        /// <returns></returns>
        public IStorageDirectory GetChildNode(string targetPath)
        {
            // The check is a plain substring test, so targetPath only has to contain this node's
            // path somewhere, not begin with it.
            if (!targetPath.Contains(directoryPath))
            {
                throw new ArgumentException("targetPath");
            }

            // Example with this node at "C:\out" and target "C:\out\a\b": the elements are "a" and
            // "b". "a" is found by name or created as "C:\out\a", and that node repeats the lookup
            // with the full target. There only "b" is left, and it is found or created as
            // "C:\out\a\b".
            var elements = GetPathElements(targetPath);
            if (elements.Length == 0)
            {
                return this;
            }

            if (elements.Length == 1)
            {
                // Matching is by exact Name equality; the first match wins if names repeat.
                var dirs = Directories.Where(d => d.Name == elements[0]);

                if (dirs.Count() > 0)
                {
                    return dirs.First();
                }

                // The single remaining element is created with the full target path, so its Name
                // comes from the last path segment.
                return CreateDirectoryNode(targetPath);
            }

            DcpImageStorageDirectory directoryNode;
            var subDirs = Directories.Where(d => d.Name == elements[0]);

            if (subDirs.Count() > 0)
            {
                directoryNode = (DcpImageStorageDirectory)subDirs.First();
            }
            else
            {
                directoryNode = CreateDirectoryNode(System.IO.Path.Combine(Path, elements[0]));
            }

            return directoryNode.GetChildNode(targetPath);
        }

        private DcpImageStorageDirectory CreateDirectoryNode(string targetPath)
        {
            var node = new DcpImageStorageDirectory(targetPath, isSinglePageFormat);
            Directories.Add(node);
            // Only nodes created here are subscribed; directories added to Directories any other
            // way do not forward their SelectedNode changes.
            node.PropertyChanged += Children_PropertyChanged;
            return node;
        }

        private void Children_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only SelectedNode changes are forwarded. The original event args are passed on
            // unchanged with this node as sender, so a change deep in the tree reaches the root
            // one level at a time.
            if (e.PropertyName == nameof(SelectedNode))
            {
                PropertyChanged?.Invoke(this, e);
            }
        }

        private string[] GetPathElements(string directoryPath)
        {
            // Replace removes every occurrence of this node's path, then leading and trailing
            // separators are trimmed; an empty remainder means the target is this node.
            var elementPath = directoryPath.Replace(this.directoryPath, string.Empty);
            elementPath = elementPath.Trim(System.IO.Path.DirectorySeparatorChar);

            if (string.IsNullOrEmpty(elementPath))
            {
                return new string[0];
            }
            return elementPath.Split(System.IO.Path.DirectorySeparatorChar);
        }

        private List<string> tempFiles = new List<string>();

        /// <summary>
        /// 一時ファイルの名前を作成する
        /// </summary>
        /// <returns></returns>
        internal string CreateTemporaryFile()
        {
            // GetTempFileName creates an empty file on disk and returns its path; the path is
            // recorded so Dispose can delete it.
            tempFiles.Add(System.IO.Path.GetTempFileName());
            return tempFiles[tempFiles.Count - 1];
        }

        public void ValidateFileName(IStorageFile file, string value)
        {
            // Every entry in Files is cast to DcpVirtualImageFile here. The file being renamed is
            // skipped by reference, so keeping its own name does not count as a clash.
            foreach (DcpVirtualImageFile targetFile in Files)
            {
                if ((object)targetFile != (object)file && targetFile.FileName == value)
                {
                    throw new ArgumentException("Message_SameNameExist");
                }
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Each deletion is attempted separately and failures are ignored, so one file
                    // that cannot be deleted does not stop the rest from being removed.
                    lock (tempFiles)
                    {
                        foreach (string item in tempFiles)
                        {
                            try
                            {
                                if (File.Exists(item))
                                {
                                    File.Delete(item);
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    // Subdirectories of other IStorageDirectory types are skipped by the as cast.
                    foreach (IStorageDirectory directory in Directories)
                    {
                        (directory as DcpImageStorageDirectory)?.Dispose();
                    }
                }
                // Set whether or not disposing is true, so repeated Dispose calls do nothing.
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }

        public IEnumerator<object> GetEnumerator()
        {
            // Enumeration yields exactly one element: this directory itself.
            yield return this;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            yield return this;
        }

        internal DcpVirtualImageFile FindFile(Guid imageId)
        {
            // The search is depth-first, with the files of this directory checked before any
            // subdirectory. A file matches when any of its pages has an image whose "Id" equals
            // imageId.
            foreach (IStorageFile file in Files)
            {
                foreach (var page in file.Pages)
                {
                    if ((Guid)((DcpImagePage)page).ImageFile.GetProperty("Id") == imageId)
                    {
                        return (DcpVirtualImageFile)file;
                    }
                }
            }
            foreach (var directory in Directories)
            {
                var value = ((DcpImageStorageDirectory)directory).FindFile(imageId);
                if (value != null)
                {
                    return value;
                }
            }
            return null;
        }

        internal DcpImageStorageDirectory FindDirectory(DcpVirtualImageFile file)
        {
            // Files are compared by reference. The result is the directory that directly holds the
            // file, found by searching this node and then each subtree in order.
            if (Files.Where((f) => f == file).FirstOrDefault() != null)
            {
                return this;
            }
            foreach (var directory in Directories)
            {
                var value = ((DcpImageStorageDirectory)directory).FindDirectory(file);
                if (value != null)
                {
                    return value;
                }
            }
            return null;
        }

        internal DcpImageStorageDirectory FindParentDirectory(DcpImageStorageDirectory dir)
        {
            // Returns the directory whose Directories list holds dir, or null when dir is not
            // found anywhere below this node, including when dir is this node.
            if (Directories.Where((f) => f == dir).FirstOrDefault() != null)
            {
                return this;
            }
            foreach (var directory in Directories)
            {
                var value = ((DcpImageStorageDirectory)directory).FindParentDirectory(dir);
                if (value != null)
                {
                    return value;
                }
            }
            return null;
        }

        internal void AddFile(DcpVirtualImageFile f)
        {
            Files.Add(f);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Children)));
        }

        internal void InsertFile(int index, DcpVirtualImageFile f)
        {
            Files.Insert(index, f);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Children)));
        }

        internal void MoveFile(int index, DcpVirtualImageFile f)
        {
            // The index is applied after the removal, so for files [a, b, c] moving a to index 2
            // gives [b, c, a].
            var capturedF = f;
            Files.Remove(f);
            Files.Insert(index, capturedF);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Children)));
        }

        internal void RemoveFile(int index)
        {
            Files.RemoveAt(index);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Children)));
        }
    }
}
