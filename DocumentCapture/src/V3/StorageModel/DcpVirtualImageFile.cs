/*
 * Represents one output file before it is saved: an ordered list of DcpImagePage objects built
 * from image files, a full path, the save setting that fixes its format, and the parent directory
 * node. Renaming goes through the FileName setter. That setter checks the new name against invalid
 * characters, sibling files in the parent directory and existing files on disk, and only then
 * stores it and rebuilds FullPath. RenameCommand turns RenameMode on or off, and a successful
 * rename turns it off.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Mivolix.DocumentCaptureCore;
using Mivolix.Imaging.IO;
using DocumentCapture.Properties;

namespace DocumentCapture.V3.StorageModel
{
    public class DcpVirtualImageFile : IStorageFile, INotifyPropertyChanged
    {
        /// <summary>
        /// 保存済みのイメージファイルの場合、
        /// 変更後のファイル名
        /// </summary>
        private string fileName;

        /// <summary>
        /// 保存済みのイメージファイルの場合、
        /// 変更前のファイル名を示す。
        /// 変更前のファイルは必要性が高い。
        /// 変更前のファイルがなければ、
        /// 元のファイルにアクセスすることができず、
        /// ファイルが破棄されてしまう。
        /// </summary>
        private string srcFileName;

        private bool isRenameMode;

        private bool isSelected;

        public ICommand RenameCommand { get; set; }

        public DcpVirtualImageFile(IEnumerable<IImageFile> files, string filePath, string srcFilePath, SaveSetting saveSetting, IStorageDirectory parent)
        {
            // A null sequence is treated as empty, giving a file with no pages.
            if (files == null) files = new List<IImageFile>();

            this.Parent = parent;
            this.Pages = new ObservableCollection<IPage>();
            var i = 0;

            foreach (var imageFile in files)
            {
                // Page numbers are 1-based and follow the order of the sequence.
                Pages.Add(new DcpImagePage(imageFile, i + 1));
                i++;
            }

            RenameCommand = new DelegateCommand
            (
                arg =>
                {
                    // An argument that reads as "true" or "false" sets the mode to that value;
                    // null or any other text switches rename mode on.
                    if (bool.TryParse(arg?.ToString(), out bool b))
                    {
                        RenameMode = b;
                    }
                    else
                    {
                        RenameMode = true;
                    }
                },
                () => true
            );

            this.SaveSetting = saveSetting;
            this.IsMultiPageFormat = saveSetting.IsMultiPageFormat;
            // FullPath and Parent must be set before FileName, because the FileName setter
            // validates against both and takes the directory part of the current FullPath.
            this.FullPath = filePath;

            this.FileName = Path.GetFileName(filePath);
            // srcFileName is assigned after FileName because the setter also overwrites it; when a
            // source path is given, its file name is kept here.
            if (srcFilePath != null)
            {
                srcFileName = Path.GetFileName(srcFilePath);
            }
            else
            {
                srcFileName = FileName;
            }
        }

        /// <summary>
        /// このファイルに属するページを取得する
        /// </summary>
        public IEnumerable<IPage> Children
        {
            get { return Pages; }
        }

        /// <summary>
        /// リネームモードに設定されているかどうかを取得する
        /// </summary>
        public bool RenameMode
        {
            get
            {
                return isRenameMode;
            }
            set
            {
                isRenameMode = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RenameMode)));
            }
        }

        /// <summary>
        /// このファイルが選択されているかどうかを取得・設定する
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        /// <summary>
        /// ファイル名を取得する
        /// </summary>
        public string FileName
        {
            get
            {
                return fileName;
            }
            set
            {
                // Null or blank names are ignored without any notification.
                if (value == null || value.Trim().Length == 0) return;
                try
                {
                    ValidateFileName(value);
                    this.fileName = value;
                    this.srcFileName = this.fileName;
                    this.RenameMode = false;
                }
                catch (Exception e)
                {
                    // On a failed check the stored name, srcFileName and rename mode stay as they
                    // were. The log gets the exception message, and the user sees the
                    // duplicate-name message whatever the cause.
                    DCPLog.Info(e.Message);
                    MessageBox.Show(Resources.Message_SameNameExist);
                }
                // The notifications are raised in both outcomes, so bound views show the current
                // name even after a rejected edit.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FileName)));
                // fileName is still null only when the first assignment, in the constructor,
                // failed validation; FullPath is then left as given.
                if (fileName != null)
                {
                    // The new name keeps the directory of the current FullPath.
                    FullPath = System.IO.Path.Combine(Path.GetDirectoryName(FullPath), System.IO.Path.GetFileName(fileName));
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FullPath)));
            }
        }

        public string SrcFileName
        {
            get
            {
                return this.srcFileName;
            }
        }

        /// <summary>
        /// 親のディレクトリを取得する
        /// </summary>
        public IStorageDirectory Parent { get; set; }

        public Uri FileTypeIcon
        {
            get
            {
                try
                {
                    switch (Format)
                    {
                        case SaveFormat.BMP:
                            return new Uri("Resources/BMP.png", UriKind.Relative);
                        case SaveFormat.DOCX:
                            return new Uri("Resources/DOCX.png", UriKind.Relative);
                        case SaveFormat.JPEG:
                            return new Uri("Resources/JPEG.png", UriKind.Relative);
                        case SaveFormat.MultiTiff:
                            return new Uri("Resources/MultiTIFF.png", UriKind.Relative);
                        case SaveFormat.PDF:
                            return new Uri("Resources/PDF.png", UriKind.Relative);
                        case SaveFormat.PNG:
                            return new Uri("Resources/PNG.png", UriKind.Relative);
                        case SaveFormat.PPTX:
                            return new Uri("Resources/PPTX.png", UriKind.Relative);
                        case SaveFormat.TIFF:
                            return new Uri("Resources/TIFF.png", UriKind.Relative);
                        case SaveFormat.XLSX:
                            return new Uri("Resources/XLSX.png", UriKind.Relative);
                        case SaveFormat.JPEG2000:
                            return new Uri("Resources/i_file_j2k_32.png", UriKind.Relative);
                        default:
                            break;
                    }
                }
                catch { }

                // Formats without a case get no icon, and null is returned.
                return null;
            }
        }

        public SaveSetting SaveSetting
        {
            get;
            private set;
        }

        public SaveFormat Format
        {
            // Format is read from SaveSetting on every access rather than stored.
            get { return SaveSetting.Format; }
        }

        /// <summary>
        /// フルパスを取得する
        /// </summary>
        public string FullPath { get; set; }

        /// <summary>
        /// マルチページ対応かどうかを取得する
        /// </summary>
        public bool IsMultiPageFormat { get; private set; }

        /// <summary>
        /// ページ数を取得する
        /// </summary>
        public int PageCount { get { return Pages.Count; } }

        public ObservableCollection<IPage> Pages { get; private set; }

        private void ValidateFileName(string value)
        {
            // The checks run in order. Invalid file-name characters raise IOException, and the
            // parent may then reject a name used by another of its files. Finally the name plus
            // the format's extension is tested on disk. Example: with FullPath in "C:\out" and
            // value "report", the disk check is "C:\out\report" followed by the extension for
            // Format.
            if (value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                throw new IOException("Invalid FileName Format");
            }

            Parent?.ValidateFileName(this, value);

            var fileName = Path.Combine(Path.GetDirectoryName(FullPath), value) + SaveSetting.GetFileExtension(Format);

            if (File.Exists(fileName))
            {
                throw new ArgumentException("Message_SameNameExist");
            }
        }

        /// <summary>
        /// ファイルの名前を返す
        /// </summary>
        public string Name
        {
            get { return FileName; }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
