/*
 * Converts one image file to a JPEG in the temp folder through the imaging library's encoder.
 * DoJpegCompression builds save settings with the requested quality, progressive flag and
 * ICC-profile flag, hands the original file to an encoder, and passes a NameGen for file names and
 * a NameStore that receives each saved path. NameStore writes that path back into the owning task
 * and deletes any JPEG the task recorded earlier, so the task holds a single current output.
 */
using Mivolix.DocumentCaptureCore.ImagingCore;
using Mivolix.Imaging.IO;
using System.IO;

namespace DocumentCapture
{
    // file name generator
    internal class NameGen : IFileNameGenerator
    {
        /// <summary>
        /// Ignores pageIndex; every call builds a path in the temp folder from ProjectUtility's
        /// temp JPEG name.
        /// </summary>
        public string CreateFileName(int pageIndex)
        {
            return Path.Combine(ProjectUtility.GetTempFolder(), ProjectUtility.GetTempJpegFileName());
        }
    }

    /// <summary>
    /// Jpegに圧縮変換します。
    /// </summary>
    public class JpegCompressTask
    {
        class NameStore : IFileNameStore
        {
            private JpegCompressTask parent;

            public NameStore(JpegCompressTask inst)
            {
                parent = inst;
            }
            /// <summary>
            /// Called by the encoder with the path it saved, which becomes the parent's
            /// CompressedFilePath.
            /// </summary>
            public void AddFileName(string fileName)
            {
                // 圧縮ファイルが既に生成されている場合、ファイルを削除する	
                if (!string.IsNullOrEmpty(parent.CompressedFilePath)
                    && File.Exists(parent.CompressedFilePath))
                {
                    File.Delete(parent.CompressedFilePath);
                }
                parent.CompressedFilePath = fileName;
            }
        }

        public JpegCompressTask(IImageFile originalFile)
        {
            this.OriginalFile = originalFile;
        }

        /// <summary> 
        /// 元ファイルを JPEG に変換します。
        /// </summary>
        public bool DoJpegCompression(int quality, bool isProgressive, bool hasICCProfile)
        {
            // If the file is missing or its pixel format is DontCare, nothing is encoded and
            // CompressedFilePath and the stored settings keep their previous values; the method
            // returns true on every path.
            if (File.Exists(this.OriginalFile.FileName))
            {
                if (this.OriginalFile.PixelFormat != DcPixelFormats.DontCare)
                {
                    try
                    {
                        FileEncodeManager manager = new FileEncodeManager();
                        SaveSetting setting = new SaveSetting(false);
                        //一時作業ファイル用の名前はワーニングになるが、使用しているメソッドに対する不正な引数の使用をしていなて、実行環境にも関係ないので、かまわないとの事。
                         
                        setting.Format = SaveFormat.JPEG;											//form
                        // Options are passed as strings keyed by name, e.g. quality 80 becomes
                        // "80" and a true flag becomes "True" through ToString.
                        setting.FileFormatSettings.SetData(SaveFormat.JPEG, "Quality", quality.ToString());
                        setting.FileFormatSettings.SetData(SaveFormat.JPEG, "IsProgressive", isProgressive.ToString());
                        setting.FileFormatSettings.SetData(SaveFormat.JPEG, "HasEmbedICCProfile", hasICCProfile.ToString());
                        setting.TargetFolder = ProjectUtility.GetTempFolder();										//saveFolder
                        setting.TargetFolderIndex = TargetFolderIndex.Custom;
                        setting.FileNamingScheme = new FileNamingScheme();
                        setting.FileNamingScheme.Add(new FixedStringCharacterNamingItem(ProjectUtility.GetTempJpegFileName(), false));
                        IFileEncoder encoder = manager.CreateEncoder(setting);
                        encoder.AddFile(this.OriginalFile);
                        encoder.Save(new NameGen(), new NameStore(this));
                        // Recorded only after Save returns without throwing, so these describe the
                        // last successful conversion.
                        this.Quality = quality;
                        this.IsProgressive = isProgressive;
                        this.HasICCProfile = hasICCProfile;
                    }
                    catch
                    {
                        // A failed encode clears the path so callers see no output file.
                        this.CompressedFilePath = string.Empty;
                    }
                }
            }
            return true;
        }
        public IImageFile OriginalFile { get; set; }

        /// <summary> 
        /// 圧縮後ファイル名
        /// </summary>
        public string CompressedFilePath { get; private set; }

        /// <summary> 
        /// JPEG 品質(0～100)
        /// </summary>
        public int Quality { get; private set; }

        /// <summary> 
        /// プログレッシブスキャンを行うかどうか
        /// </summary>
        public bool IsProgressive { get; private set; }

        public bool HasICCProfile { get; private set; }
    }
}
