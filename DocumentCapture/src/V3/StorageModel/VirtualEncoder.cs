/*
 * Stands in for a file encoder by building virtual files in a directory tree instead of writing
 * images. Images are collected through AddFile. Save then asks the name generator for paths and
 * resolves each path's directory node. It creates DcpVirtualImageFile objects, adds them to that
 * node's Files, and finally reports progress 100. Multi-page settings produce one file holding
 * every collected image; otherwise each image becomes its own file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Mivolix.DocumentCaptureCore;
using Mivolix.Imaging.IO;

namespace DocumentCapture.V3.StorageModel
{
    internal class VirtualEncoder : IFileEncoder
    {
        /// <summary>
        /// 仮想ファイルの保存先ディレクトリ
        /// </summary>
        private IStorageDirectory directory;

        /// <summary>
        /// 保存設定
        /// </summary>
        private SaveSetting setting;

        /// <summary>
        /// このイメージデータが単一ページ用なのかマルチページ用なのかを返す
        /// </summary>
        private bool IsMultPageFile { get; set; }

        /// <summary>
        /// このイメージデータが単一ページ用なのかマルチページ用なのかを返す
        /// </summary>
        private bool IsSinglePageFile { get { return !IsMultPageFile; } }

        /// <summary>
        /// 進捗が変更した時のイベント通知
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;

        private List<IImageFile> files = new List<IImageFile>();

        public VirtualEncoder(SaveSetting setting, IStorageDirectory directory)
        {
            this.directory = directory;
            this.setting = setting;
            IsMultPageFile = setting.IsMultiPageFormat;
        }

        /// <summary>
        /// ファイルを追加する
        /// </summary>
        /// <param name="imageFile"></param>
        public void AddFile(IImageFile imageFile)
        {
            files.Add(imageFile);
        }

        /// <summary>
        /// ファイルの保存を中断する
        /// </summary>
        public void Cancel()
        {
            // Cancelling is not supported, and this call always throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// 保存する
        /// </summary>
        /// <param name="nameSource">保存時に利用するファイル名を作成するクラス</param>
        /// <param name="nameStore"></param>
        public void Save(IFileNameGenerator nameSource, IFileNameStore nameStore)
        {
            // singleF is the negation of IsMultPageFile, so the first branch runs exactly when the
            // setting is multi-page.
            bool singleF = IsSinglePageFile;

            if (IsMultPageFile && !singleF)
            {
                // With no collected images in multi-page mode no file is created, though progress
                // is still reported.
                if (files.Count > 0)
                {
                    try
                    {
                        // The whole set is named with index 0.
                        string filePath = nameSource?.CreateFileName(0) ?? string.Empty;
                        if (string.IsNullOrEmpty(filePath))
                        {
                            // OperationCanceledException is not caught by the handler below. An
                            // empty name therefore ends Save before progress is reported, and
                            // files already added stay in place.
                            throw new OperationCanceledException();
                        }

                        string dir = Path.GetDirectoryName(filePath);
                        IStorageDirectory d = GetImageDirectory(dir);
                        var file = new DcpVirtualImageFile(files, filePath, null, setting, d);
                        d.Files.Add(file);
                    }
                    catch (DocumentCaptureCore.SkipFileSaveException e)
                    {
                        // A skipped save is only logged, and the next image is still processed.
                        DCPLog.Info(e?.Message);
                    }
                }
            }
            else
            {
                var i = 0;
                foreach (var x in files)
                {
                    try
                    {
                        // Each image is named with its zero-based position among the collected
                        // images; the index advances even after a skipped save, so later names
                        // keep their positions.
                        string filePath = nameSource?.CreateFileName(i) ?? string.Empty;
                        if (string.IsNullOrEmpty(filePath))
                        {
                            throw new OperationCanceledException();
                        }

                        string dir = Path.GetDirectoryName(filePath);
                        IStorageDirectory d = GetImageDirectory(dir);
                        var file = new DcpVirtualImageFile(new List<IImageFile>() { x }, filePath, null, setting, d);
                        // The file is added to Files directly, so the directory's Children
                        // notification is not raised here; the collection's own change
                        // notification still fires.
                        d.Files.Add(file);
                    }
                    catch (DocumentCaptureCore.SkipFileSaveException e)
                    {
                        DCPLog.Info(e?.Message);
                    }
                    i++;
                }
            }
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(100, null));
        }

        private IStorageDirectory GetImageDirectory(string directoryPath)
        {
            // The path comparison is exact. Any other path is resolved through GetChildNode, which
            // creates missing directory nodes and throws ArgumentException when the path does not
            // contain the root directory's path.
            if (directory.Path == directoryPath)
            {
                return directory;
            }
            else
            {
                return (DcpImageStorageDirectory)directory.GetChildNode(directoryPath);
            }
        }

        public void SetEncoderProperty(string key, object value)
        {
            // 何もしない
        }
    }
}
