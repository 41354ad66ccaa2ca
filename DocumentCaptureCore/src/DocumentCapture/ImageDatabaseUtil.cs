/*
 * Writes a plain-text dump of an image database when logging is enabled: a header with the runtime
 * type name, then for each item its index and file name followed by one indented key:value line
 * per property. The file is created under the log directory, and any exception while writing ends
 * the dump silently.
 */
using Mivolix.Imaging.IO;
using System.IO;

namespace DocumentCapture
{
    /// <summary>
    /// IImageDatabase を確認するためのメソッドを用意しました。
    /// </summary>
    public class ImageDatabaseUtil
    {
        /// <summary>
        /// パラメーターに指定された IImageDatabase の情報を、
        /// パラメーターに指定されたファイル名に出力します。
        /// </summary>
        /// <remarks>
        /// ログのディレクトリ直下に出力されます。
        /// ログが無効な場合は何も出力しません。
        /// </remarks>
        /// <param name="imageDatabase">確認したい IImageDatabase</param>
        /// <param name="filename">
        /// 出力したいファイル名を指定してください。
        /// </param>
        public static void DumpImageDatabase(IImageDatabase imageDatabase, string filename)
        {
            #region Debug
            try
            {
                // Checked first so that no file is created at all when logging is off.
                if (!Mivolix.DocumentCaptureCore.DCPLogSetting.Instance.IsEnableLog)
                {
                    return;
                }
                string path = Path.Combine(Mivolix.DocumentCaptureCore.DCPLog.LogDirectory, filename);
                // File.CreateText replaces an existing file of the same name, so repeated dumps
                // with one filename keep only the latest.
                StreamWriter log = File.CreateText(path);
                log.WriteLine("<<Instance:{0}>>", imageDatabase.GetType().Name);
                for (int i = 0; i < imageDatabase.ItemCount; i++)
                {
                    IImageFile file = imageDatabase.GetImageFile(i);
                    log.WriteLine("[{0}] {1}", i, file.FileName);
                    foreach (string key in file.GetPropertyKeys())
                    {
                        object value = file.GetProperty(key);
                        string stringvalue = value.ToString();
                        log.WriteLine(" {0}:{1}", key, value.ToString());
                    }
                }
                log.Close();
            }
            catch { }
            #endregion Debug
        }
    }
}
