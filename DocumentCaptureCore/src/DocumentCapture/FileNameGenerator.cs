/*
 * Builds output paths for captured pages from a FileNamingScheme, a base directory and per-page
 * metadata stored through SetValue. A job runs in this order: Initialize binds counter items to
 * shared counter sources, Begin stamps one time on folder date items, CreateFileName runs once per
 * page (with SetSkipped marking pages that are not saved), and End advances folder counters and
 * clears the page data. CreateFileName loads folder and file text into the scheme items, renders a
 * name, and resolves collisions with counters, "(n)" suffixes, an extra "_" counter, or the
 * FileNameRequired handler. It then creates the folder and records the path so GetSavedFileName
 * can find it later. directoryCounter and outputFilenameDict keep their contents after End, so
 * per-folder numbering continues across jobs on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using DocumentCaptureCore;
using Mivolix.Imaging.IO;

namespace DocumentCapture
{
    public class FileNameGenerator : IFileNameGenerator
    {
        /// <summary>
        /// Gets or sets file system accessor. Used for unit test.
        /// </summary>
        public IFileSystem FileSystem { get; set; } = new NetFxFileSystem();

        /// <summary>
        /// Base directory path
        /// </summary>
        public string BaseDirectory { get; set; }

        /// <summary>
        /// Start separation depth.
        /// </summary>
        public int StartSeparationDepth { get; set; }

        /// <summary>
        /// 現在保存中のファイルのベースになる番号をゲット・セットします。
        /// [Property File Base Number] に入る番号です。
        /// </summary>
        public int FileBaseIndex { get; set; }

        /// <summary>
        /// 保存中のファイルのフォーマットを取得・設定します。フィルタの取得を正しく行うために必要です。
        /// </summary>
        public SaveFormat Format { get; set; }

        /// <summary>
        /// Collision policy in force. It starts at the enum's default value and is only replaced in
        /// FindNewFileName when it equals ShowConfirmDialog. After that the chosen mode stays for
        /// the life of the instance, because ClearPageInfo does not reset it.
        /// </summary>
        private FileNameCreationMode creationMode;

        /// <summary>
        /// Only passed to FileNameRequired as the suggested answer; it is never applied as the
        /// policy by itself.
        /// </summary>
        public FileNameCreationMode DefaultFileNameCreationMode { get; set; }

        /// <summary>
        /// Maps a rendered directory path to the last counter value used in it, so file numbering
        /// continues per folder from page to page.
        /// </summary>
        private readonly Dictionary<string, int> directoryCounter = new Dictionary<string, int>();

        /// <summary>
        /// Page index to metadata. The keys read here are "Folder.[depth.]&lt;id&gt;.Text",
        /// "File.&lt;id&gt;.Text" and "Duplex.Backside"; a missing backside flag is treated as
        /// front.
        /// </summary>
        private Dictionary<int, Dictionary<string, object>> pageInfoList = new Dictionary<int, Dictionary<string, object>>();
        /// <summary>
        /// Holds the full saved path plus extension, keyed by FileBaseIndex plus the actual page
        /// index. An empty string, written by SetSkipped, marks a skipped source.
        /// </summary>
        private readonly Dictionary<int, string> outputFilenameDict = new Dictionary<int, string>();
        /// <summary>
        /// Only the keys are used: they are the page indexes that were not saved, and
        /// GetActualPageIndex uses them to shift later indexes.
        /// </summary>
        private Dictionary<int, string> skippedPageDict = new Dictionary<int, string>();
        private const string TextPropertyKey = "Text";
        /// <summary>
        /// Maps separation depth to item TypeId to folder text. Entries are only added or
        /// overwritten, so a folder name read for one page stays in effect for later pages until
        /// ClearPageInfo runs.
        /// </summary>
        private Dictionary<int, Dictionary<Guid, string>> folderNameDict = new Dictionary<int, Dictionary<Guid, string>>();

        /// <summary>
        /// Drops the per-job page data only; directoryCounter, outputFilenameDict, creationMode and
        /// the counter sources survive.
        /// </summary>
        private void ClearPageInfo()
        {
            skippedPageDict = new Dictionary<int, string>();
            pageInfoList = new Dictionary<int, Dictionary<string, object>>();
            folderNameDict.Clear();
        }

        /// <summary>
        /// Raised only when a collision is found while creationMode is ShowConfirmDialog. Its
        /// return value becomes creationMode.
        /// </summary>
        public event FileNameRequiredDelegate FileNameRequired;

        /// <summary>
        /// Compared against the path before the extension is added, so the final file name can be
        /// longer than this.
        /// </summary>
        private const int MAX_PATH = 259;
        /// <summary>
        /// Folder metadata is read for each depth from StartSeparationDepth up to 1; no other
        /// depths are read.
        /// </summary>
        const int MaxSeparationDepth = 2;

        /// <summary>
        /// Returns the full path without extension, or an empty string when no name could be built.
        /// Page numbering adds FileBaseIndex to the actual index. Example: FileBaseIndex 10,
        /// pageIndex 2 and skipped page 1 give actual index 3, so number 13 is used both for naming
        /// and as the recorded key.
        /// </summary>
        public string CreateFileName(int pageIndex)
        {
            Debug.Assert(NamingScheme != null);

            if (NamingScheme == null)
            {
                // Fallback with no scheme: BaseDirectory plus "img" plus the base number, for
                // example "img5". The page index is ignored, no extension is added, nothing is
                // recorded and no folder is created.
                return Path.Combine(BaseDirectory, DefaultPrefix + FileBaseIndex.ToString(CultureInfo.InvariantCulture));
            }

            // Must run before FindNewFileName so that directory and file items hold this page's
            // text when the scheme is rendered.
            UpdateNamingScheme(pageIndex);
            try
            {
                // The sum passed here is also the index FindNewFileName uses to read
                // "Duplex.Backside".
                var pageName = FindNewFileName(FileBaseIndex + GetActualPageIndex(pageIndex));
                if (string.IsNullOrEmpty(pageName))
                {
                    return string.Empty;
                }

                // Because Path.Combine is used, a rooted pageName replaces BaseDirectory.
                string path = Path.Combine(BaseDirectory, pageName);
                path = GetSafeEncodedStringForACP(path);

                if (path.Length >= MAX_PATH) // Full path name is too long to save
                {
                    throw new PathTooLongException();
                }

                // The directory comes from the rendered name, so folders produced by directory
                // items in the scheme are created here before the caller writes the file.
                var dir = Path.GetDirectoryName(path);
                VerifyDirectory(dir);

                // Stores the path with its extension so GetSavedFileName returns the real file
                // name.
                outputFilenameDict[FileBaseIndex + GetActualPageIndex(pageIndex)] = path + SaveSetting.GetFileExtension(Format);
                return path;
            }
            catch (Exception e)
            {
                if (e is SkipFileSaveException) throw;
                if (e is OperationCanceledException) throw;
                if (e is PathTooLongException longEx) throw;
                throw;
            }
        }

        /// <summary>
        /// 指定されたディレクトリが無ければフォルダを作成する
        /// </summary>
        /// <param name="dir">ディレクトリ</param>
        private void VerifyDirectory(string dir)
        {
            if (FileSystem.ExistsDirectory(dir))
            {
                return;
            }

            FileSystem.CreateDirectory(dir);
        }

        /// <summary>
        /// pageIndex 回目の Get[Filename] メソッドの呼ばれた回数から保存しない
        /// ページの数を引いた回数を返す。
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        private int GetActualPageIndex(int pageIndex)
        {
            // actual grows while the keys are visited, so later keys are compared against the
            // shifted value. Example: keys 0 then 2 with pageIndex 1: 0<=1 gives 2, then 2<=2
            // gives 3.
            int actual = pageIndex;

            var indexes = skippedPageDict.Keys;
            foreach (var index in indexes)
            {
                if (index <= actual)
                {
                    actual++;
                }
            }

            return actual;
        }
        #region ACP

        /// <summary>
        /// Returns path as given; no conversion is done here.
        /// </summary>
        private static string GetSafeEncodedStringForACP(string path)
        {
            return path;
        }

        #endregion

        /// <summary>
        /// Used only by the CreateFileName fallback when NamingScheme is null.
        /// </summary>
        private const string DefaultPrefix = "img";

        /// <summary>
        /// Returns a name relative to BaseDirectory without extension. A scheme counter lets
        /// FindNewFileNameWithCounter search for a free number; without one, only existence is
        /// checked. The collision policy is then applied, which may rename the file, throw
        /// SkipFileSaveException, or return empty.
        /// </summary>
        private string FindNewFileName(int pageIndex)
        {
            var extenstion = SaveSetting.GetFileExtension(Format);

            // FilePageCounter, once set by Initialize, takes precedence over any counter item
            // found in the scheme.
            var counter = FindFilePageCounter();
            UpdateFileTime();

            var bFindOverflow = false;

            // This pre-render is replaced inside FindNewFileNameWithCounter, but its directory
            // part is what that method uses to pick the directoryCounter entry.
            var name = NamingScheme.ToString();
            if (counter != null)
            {
                bFindOverflow = FindNewFileNameWithCounter(extenstion, counter, ref name, pageIndex);
            }
            else
            {
                name = GetFilenameWithFrontBack(name, pageIndex);

                var path = string.Empty;

                // With no base directory the name is taken as a complete path. Collisions are
                // settled here with "(n)" suffixes, so bFindOverflow stays false and no policy
                // applies.
                if (string.IsNullOrEmpty(BaseDirectory))
                {
                    if (string.IsNullOrEmpty(name))
                    {
                        return string.Empty;
                    }

                    path = name;
                    name = Path.Combine(Path.GetDirectoryName(name), Path.GetFileName(name));

                    FindUniqueFilename(extenstion, ref name);
                }
                else
                {
                    // With a base directory only existence is checked; how the collision is
                    // resolved is left to the policy below.
                    path = Path.Combine(BaseDirectory, name + extenstion);
                    bFindOverflow = FileSystem.ExistsFile(path);
                }
            }

            // The answer is stored in creationMode, so the user is asked at most once and later
            // collisions reuse the choice. With no handler attached, Counter is used.
            if (bFindOverflow && creationMode == FileNameCreationMode.ShowConfirmDialog)
            {
                // With no handler attached, Counter is used.
                creationMode = FileNameRequired?.Invoke(DefaultFileNameCreationMode) ??
                               FileNameCreationMode.Counter;
            }

            if (bFindOverflow && creationMode == FileNameCreationMode.DontSave)
            {
                // Propagates out of CreateFileName, which rethrows it to the caller.
                throw new SkipFileSaveException();
            }

            if (bFindOverflow && creationMode == FileNameCreationMode.Counter)
            {
                if (counter != null)
                {
                    // Pins the counter at the largest value it can show in NumberOfDigit digits (4
                    // digits gives 9999) before the "_" suffix name is built.
                    counter.Counter = (int)Math.Pow(10, counter.NumberOfDigit) - 1;
                }

                try
                {
                    name = FineNewOverflowName(extenstion, name, pageIndex);
                }
                catch (Exception)
                {
                    // Any failure, including exhaustion of the suffix counter, turns into an empty
                    // name, which CreateFileName returns unchanged.
                    return string.Empty;
                }
            }

            if (bFindOverflow && creationMode == FileNameCreationMode.Overwrite)
            {
                // Renders the next counter number for the folder, or the same name if there is no
                // counter. Existence is not checked again, so an existing file may be overwritten.
                name = CreateOverwriteFileName(counter, name, pageIndex);
            }

            return name;
        }

        // At start of FileNaming, update DateTimeCharacterNamingItem UseCurrentTime property to true
        // Because of standard SaveFlieAction.
        private void UpdateFileTime()
        {
            // Only top-level file items and the direct children of file-level groups are switched.
            // Directory items keep the time set in Begin.
            for (int i = 0; i < NamingScheme.Count; i++)
            {
                var item = NamingScheme.GetItem(i);
                if (item.IsDirectory)
                {
                    continue;
                }

                if (item is DateTimeCharacterNamingItem dItem)
                {
                        dItem.UseCurrentTime = true;
                    }

                if (item is NamingGroupSchemeItem groupScheme)
                {
                    foreach (var subItem in groupScheme.Items)
                    {
                        if (subItem is DateTimeCharacterNamingItem subCounter)
                        {
                            subCounter.UseCurrentTime = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When the scheme holds several counter items, the last one in scheme order wins,
        /// including counters inside file-level groups.
        /// </summary>
        private ICounterSource FindFilePageCounter()
        {
            ICounterSource counter = null;
            for (var i = 0; i < NamingScheme.Count; i++)
            {
                var item = NamingScheme.GetItem(i);
                if (item.IsDirectory)
                {
                    continue;
                }

                if (item is CounterCharacterNamingItem)
                {
                    counter = (CounterCharacterNamingItem)item;
                }

                if (item is NamingGroupSchemeItem groupScheme)
                {
                    foreach (var subItem in groupScheme.Items)
                    {
                        if (subItem is CounterCharacterNamingItem)
                        {
                            counter = (CounterCharacterNamingItem)subItem;
                        }
                    }
                }
            }

            if (FilePageCounter != null)
            {
                counter = FilePageCounter;
            }

            return counter;
        }

        /// <summary>
        /// Continues the folder's sequence without checking for existing files. Example: a stored
        /// value of 7 renders 8 and stores 8; a folder not seen before renders StartNumber + 1.
        /// </summary>
        private string CreateOverwriteFileName(ICounterSource counter, string name, int pageIndex)
        {
            if (counter != null)
            {
                var dir = Path.GetDirectoryName(Path.Combine(BaseDirectory, name));
                if (directoryCounter.ContainsKey(dir))
                {
                    counter.Counter = directoryCounter[dir];
                }
                else
                {
                    counter.Counter = counter.StartNumber;
                }

                counter.Counter = counter.Counter + 1;
                directoryCounter[dir] = counter.Counter;
            }

            name = NamingScheme.ToString();
            name = GetFilenameWithFrontBack(name, pageIndex);
            return name;
        }

        /// <summary>
        /// Appends "_" and a new counter item created with (4, 1) to a scheme built from
        /// NamingScheme. It then increments that counter until no file exists at the path, and
        /// throws once the attempts reach the counter's Max.
        /// </summary>
        private string FineNewOverflowName(string extenstion, string name, int pageIndex)
        {
            var newNumberNamingItem = new CounterCharacterNamingItem(4, 1);
            var newNamingScheme = new FileNamingScheme(NamingScheme);
            var fixedStringItem = new FixedStringCharacterNamingItem("_", false);

            newNamingScheme.Add(fixedStringItem);
            newNamingScheme.Add(newNumberNamingItem);

            name = newNamingScheme.ToString();
            name = GetFilenameWithFrontBack(name, pageIndex);

            var path = Path.Combine(BaseDirectory, name) + extenstion;

            var counter = 0;
            while (FileSystem.ExistsFile(path))
            {
                counter++;
                if (counter >= newNumberNamingItem.Max)
                {
                    throw new IndexOutOfRangeException();
                }

                newNumberNamingItem.Counter = newNumberNamingItem.Counter + 1;

                name = newNamingScheme.ToString();
                name = GetFilenameWithFrontBack(name, pageIndex);

                path = Path.Combine(BaseDirectory, name) + extenstion;
            }

            return name;
        }

        /// <summary>
        /// Starting value: stored value + 1 for a known folder, otherwise StartNumber. Example:
        /// StartNumber 1 with files 1 and 2 present tries 1, 2, 3, then uses 3 and stores 3. It
        /// returns true after Max attempts and stores Max for the folder.
        /// </summary>
        private bool FindNewFileNameWithCounter(string extenstion, ICounterSource counter, ref string name, int pageIndex)
        {
            var isMaxOveflow = false;

            var dir = Path.GetDirectoryName(Path.Combine(BaseDirectory, name));
            if (directoryCounter.ContainsKey(dir))
            {
                counter.Counter = directoryCounter[dir];
                counter.Counter = counter.Counter + 1;
            }
            else
            {
                counter.Counter = counter.StartNumber;
            }

            name = NamingScheme.ToString();
            name = GetFilenameWithFrontBack(name, pageIndex);

            var path = Path.Combine(BaseDirectory, name) + extenstion;
            var occurCounter = 0;
            while (FileSystem.ExistsFile(path))
            {
                occurCounter++;
                if (occurCounter >= counter.Max)
                {
                    isMaxOveflow = true;
                    directoryCounter[dir] = counter.Max;
                    break;
                }

                counter.Counter = counter.Counter + 1;

                name = NamingScheme.ToString();
                name = GetFilenameWithFrontBack(name, pageIndex);

                path = Path.Combine(BaseDirectory, name) + extenstion;
            }

            if (!isMaxOveflow)
            {
                // In duplex mode the value is not stored when the next page is a back side. The
                // back page then reads the same stored value + 1, so front and back share one
                // number and differ only by the [Side] code.
                if (counter.IsDuplex)
                {
                    var backSidePage = GetValue(pageIndex + 1, "Duplex.Backside");
                    if (backSidePage == null || (bool)backSidePage == false)
                    {
                        directoryCounter[dir] = counter.Counter;
                    }
                }
                else
                {
                    directoryCounter[dir] = counter.Counter;
                }
            }

            return isMaxOveflow;
        }

        /// <summary>
        /// The front and back codes come from the last FrontBackCharacterNamingItem in the scheme.
        /// If there is none, "[Side]" is replaced with an empty string. A missing or false backside
        /// flag selects the front code.
        /// </summary>
        private string GetFilenameWithFrontBack(string name, int pageIndex)
        {
            //  Replace [Side] with front or back
            var frontCode = string.Empty;
            var backCode = string.Empty;
            for (var i = 0; i < NamingScheme.Count; i++)
            {
                var item = NamingScheme.GetItem(i);
                if (item.IsDirectory)
                {
                    continue;
                }

                if (item is FrontBackCharacterNamingItem)
                {
                    frontCode = ((FrontBackCharacterNamingItem)item).FrontCode;
                    backCode = ((FrontBackCharacterNamingItem)item).BackCode;
                }

                if (item is NamingGroupSchemeItem groupScheme)
                {
                    foreach (var subItem in groupScheme.Items)
                    {
                        if (subItem is FrontBackCharacterNamingItem)
                        {
                            frontCode = ((FrontBackCharacterNamingItem)subItem).FrontCode;
                            backCode = ((FrontBackCharacterNamingItem)subItem).BackCode;
                        }
                    }
                }
            }

            var backside = GetValue(pageIndex, "Duplex.Backside");
            var tagCode = backside == null || (bool)backside == false ? frontCode : backCode;
            return name.Replace("[Side]", tagCode);
        }

        /// <summary>
        /// Tries "(1)", "(2)" and so on until the path is free. Example: with "a.pdf" and
        /// "a(1).pdf" present, the name becomes "a(2)". An absent file leaves the name unchanged.
        /// </summary>
        private void FindUniqueFilename(string extenstion, ref string pathWithoutExtension)
        {
            var path = pathWithoutExtension + extenstion;

            if (!FileSystem.ExistsFile(path))
            {
                return;
            }

            var i = 0;
            while (FileSystem.ExistsFile(path))
            {
                i++;
                if (i >= int.MaxValue)
                {
                    break;
                }

                path = pathWithoutExtension + "(" + i + ")" + extenstion;
            }

            pathWithoutExtension = pathWithoutExtension + "(" + i + ")";
        }

        public FileNamingScheme NamingScheme { get; set; }

        /// <summary>
        /// Update Naming scheme with page info from device
        /// </summary>
        private void UpdateNamingScheme(int pageIndex)
        {
            // Folder text is looked up by the raw pageIndex, while file text uses the actual index
            // that accounts for skipped pages.
            NamingScheme.PageIndex = pageIndex;
            UpdateFolderNaming(pageIndex);

            var fileInfoDict = GetFileInfoDictionary(GetActualPageIndex(pageIndex));
            // Each directory item takes the next depth in scheme order, so with
            // StartSeparationDepth 1 the first directory item reads depth 1.
            var separationDepth = StartSeparationDepth;
            for (int i = 0; i < NamingScheme.Count; i++)
            {
                var item = NamingScheme.GetItem(i);
                if (!item.IsDirectory && fileInfoDict != null)
                {
                    // With no metadata for the page, file items keep the text they were given for
                    // an earlier page.
                    UpdateFileNameItem(fileInfoDict, item);
                }

                if (item.IsDirectory)
                {
                    UpdateDirectoryNameItem(separationDepth, item);
                    separationDepth++;
                }
            }
        }

        /// <summary>
        /// Update folder item by folder info in pageInfo
        /// </summary>
        /// <param name="separationDepth"></param>
        /// <param name="item"></param>
        private void UpdateDirectoryNameItem(int separationDepth, INamingSchemeItem item)
        {
            // Text is set only when an entry exists for the depth and TypeId. The item itself and
            // each child of a group are matched separately by their own TypeId.
            if (folderNameDict.ContainsKey(separationDepth))
            {
                if (folderNameDict[separationDepth].ContainsKey(item.TypeId))
                {
                    item.SetProperty(TextPropertyKey, folderNameDict[separationDepth][item.TypeId]);
                }
            }

            if (item is NamingGroupSchemeItem groupScheme)
            {
                foreach (var scheme in groupScheme.Items)
                {
                    if (folderNameDict.ContainsKey(separationDepth))
                    {
                        if (folderNameDict[separationDepth].ContainsKey(scheme.TypeId))
                        {
                            scheme.SetProperty(TextPropertyKey, folderNameDict[separationDepth][scheme.TypeId]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Update filename item by file info in pageInfo
        /// </summary>
        /// <param name="fileInfoDict"></param>
        /// <param name="item"></param>
        private static void UpdateFileNameItem(Dictionary<string, object> fileInfoDict, INamingSchemeItem item)
        {
            // Example key: "File.<TypeId>.Text", where the TypeId is formatted with Guid.ToString.
            var key = "File." + item.TypeId.ToString() + ".Text";
            if (fileInfoDict.ContainsKey(key))
            {
                item.SetProperty(TextPropertyKey, fileInfoDict[key]);
            }

            if (item is NamingGroupSchemeItem groupScheme)
            {
                foreach (var scheme in groupScheme.Items)
                {
                    key = "File." + scheme.TypeId.ToString() + ".Text";
                    if (fileInfoDict.ContainsKey(key))
                    {
                        scheme.SetProperty(TextPropertyKey, fileInfoDict[key]);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the page has no metadata; the caller then skips updating file items.
        /// </summary>
        private Dictionary<string, object> GetFileInfoDictionary(int pageIndex)
        {
            Dictionary<string, object> fileInfoDic = null;

            if (pageInfoList.ContainsKey(pageIndex))
            {
                fileInfoDic = pageInfoList[pageIndex];
            }

            return fileInfoDic;
        }

        private void UpdateFolderNaming(int pageIndex)
        {
            Dictionary<string, object> pageInfo = null;
            if (pageInfoList.ContainsKey(pageIndex))
            {
                pageInfo = pageInfoList[pageIndex];
            }

            if (pageInfo != null)
            {
                // Updating here only adds or overwrites entries in folderNameDict, so depths
                // missing from this page keep earlier names.
                for (int separationDepth = StartSeparationDepth; separationDepth < MaxSeparationDepth; separationDepth++)
                {
                    UpdateFolderNameInfo(pageInfo, separationDepth);
                }
            }
        }

        private void UpdateFolderNameInfo(Dictionary<string, object> pageInfo, int separationDepth)
        {
            // Depth 0 uses "Folder.<id>.Text" and depth 1 uses "Folder.1.<id>.Text". The id list
            // comes from NamingSchemeManager.ItemIDs, and each value is cast to string.
            var separationDepthText = string.Empty;
            if (separationDepth > 0)
            {
                separationDepthText = separationDepth.ToString(CultureInfo.InvariantCulture) + ".";
            }

            foreach (var id in NamingSchemeManager.ItemIDs)
            {
                var key = "Folder." + separationDepthText + id.ToString() + ".Text";
                if (pageInfo.ContainsKey(key))
                {
                    if (!folderNameDict.ContainsKey(separationDepth))
                    {
                        folderNameDict[separationDepth] = new Dictionary<Guid, string>();
                    }
                    
                    folderNameDict[separationDepth][id] = (string)pageInfo[key];
                }
            }
        }

        /// <summary>
        /// Creates the page entry on first use; a later call with the same key overwrites the
        /// earlier value.
        /// </summary>
        internal void SetValue(int pageIndex, string key, object value)
        {
            if (!pageInfoList.ContainsKey(pageIndex))
            {
                pageInfoList[pageIndex] = new Dictionary<string, object>();
            }

            pageInfoList[pageIndex][key] = value;
        }

        /// <summary>
        /// Returns null for an unknown page or key, which callers read as "not set".
        /// </summary>
        internal object GetValue(int pageIndex, string key)
        {
            if (!pageInfoList.ContainsKey(pageIndex))
            {
                return null;
            }

            if (!pageInfoList[pageIndex].ContainsKey(key))
            {
                return null;
            }

            return pageInfoList[pageIndex][key];
        }

        /// <summary>
        /// An exact non-empty entry is returned directly. Otherwise, unless the source was
        /// explicitly skipped, the nearest earlier index with a name is used. Example: 5 absent and
        /// 4 recorded returns the path for 4. Keys include the FileBaseIndex offset.
        /// </summary>
        internal string GetSavedFileName(int sourceIndex)
        {
            if (outputFilenameDict.ContainsKey(sourceIndex))
            {
                var s = outputFilenameDict[sourceIndex];
                if (!string.IsNullOrEmpty(s))
                {
                    return s;
                }
            }

            if (!IsSkippedFile(sourceIndex))
            {
                for (var i = sourceIndex; i >= 0; i--)
                {
                    if (outputFilenameDict.ContainsKey(i))
                    {
                        var s = outputFilenameDict[i];
                        if (!string.IsNullOrEmpty(s))
                        {
                            return s;
                        }
                    }
                }
            }
            return string.Empty;
        }

        private bool IsSkippedFile(int sourceIndex)
        {
            // Only an entry that is present and empty counts as skipped; an absent entry does not.
            if (!outputFilenameDict.ContainsKey(sourceIndex))
            {
                return false;
            }

            var s = outputFilenameDict[sourceIndex];
            return s == string.Empty;
        }

        /// <summary>
        /// Uses two different indexes: pageIndex shifts numbering through GetActualPageIndex, and
        /// sourceIndex blocks the fallback lookup in GetSavedFileName.
        /// </summary>
        internal void SetSkipped(int sourceIndex, int pageIndex)
        {
            skippedPageDict[pageIndex] = string.Empty;
            outputFilenameDict[sourceIndex] = string.Empty;
        }

        private Version version = new Version(2, 5);

        /// <summary>
        /// version is set to 2.5 and never changed in this class, so the shared counter sources are
        /// always created here.
        /// </summary>
        internal void Initialize()
        {
            if (version > new Version(2, 5))
            {
                // create counter item instance in other place
                return;
            }

            CreateSharedCounterSource();
        }

        /// <summary>
        /// A null NamingScheme makes the loop condition false, so nothing is bound. The depth rises
        /// after each directory item, starting from StartSeparationDepth.
        /// </summary>
        private void CreateSharedCounterSource()
        {
            var separationDepth = StartSeparationDepth;
            for (var i = 0; i < NamingScheme?.Count; i++)
            {
                var item = NamingScheme.GetItem(i);

                SetCounterSource(item, item.IsDirectory, separationDepth);

                if (item is NamingGroupSchemeItem groupItem)
                {
                    foreach (var inItem in groupItem.Items)
                    {
                        // Group children take the directory flag of their parent group.
                        SetCounterSource(inItem, item.IsDirectory, separationDepth);
                    }
                }

                if (item is FixedStringCharacterNamingItem fixItem)
                {
                    // FixedString items can hold counter sub-items; these are bound the same way
                    // as top-level counters.
                    for (var j = 0; j < fixItem.Count; j++)
                    {
                        var inItem = fixItem.GetItem(j);
                        SetCounterSource(inItem, item.IsDirectory, separationDepth);
                    }
                }

                if (item.IsDirectory)
                {
                    separationDepth++;
                }
            }
        }

        /// <summary>
        /// All file counters share one FilePageCounter cloned from the first found. Directory
        /// counters at depth 0 share FolderPageCounter and those at depth 1 share
        /// FolderPageCounter2. Directory counters at other depths get no source.
        /// </summary>
        private void SetCounterSource(INamingSchemeItem item, bool isDirectory, int directoryDepth)
        {
            if (!(item is CounterCharacterNamingItem counterItem))
            {
                return;
            }

            if (!isDirectory)
            {
                if (FilePageCounter == null)
                {
                    FilePageCounter = new CounterSource(counterItem);
                }

                counterItem.SetCounterSource(FilePageCounter);
            }
            else
            {
                if (isDirectory)
                {
                    if (FolderPageCounter == null && directoryDepth == 0)
                    {
                        FolderPageCounter = new CounterSource(counterItem);
                    }

                    if (FolderPageCounter2 == null && directoryDepth == 1)
                    {
                        FolderPageCounter2 = new CounterSource(counterItem);
                    }

                    if (directoryDepth == 0)
                    {
                        counterItem.SetCounterSource(FolderPageCounter);
                    }

                    if (directoryDepth == 1)
                    {
                        counterItem.SetCounterSource(FolderPageCounter2);
                    }
                }
            }
        }

#region Compatibility for CounterCharacterNamingItem from 2.5.0.5 to 2.5.0.6

        /// <summary>
        /// Handle file counter that is from 1 to 2 digit.
        /// When file number does not reach two digit, Naming save file with 1 digit. 
        /// When file number does reach two digit, Naming save file with two digit. 
        /// </summary>
        private class CounterSource : ICounterSource
        {
            private CounterCharacterNamingItem counterValue = new CounterCharacterNamingItem();

            /// <summary>
            /// Holds a clone of the first counter item, and the bound items then read their counter
            /// through this source. Because of that, setting Counter here is how the file and
            /// folder numbering is advanced.
            /// </summary>
            public CounterSource(CounterCharacterNamingItem source)
            {
                counterValue = (CounterCharacterNamingItem)source.Clone();
            }

            public CounterSource()
            {
            }

            /// <summary>
            /// Counter is the only writable value; the digit count, start number, Max and duplex
            /// flag come from the cloned item.
            /// </summary>
            public int Counter
            {
                get
                {
                    return counterValue.Counter;
                }
                set
                {
                    counterValue.Counter = value;
                }
            }

            public int NumberOfDigit
            {
                get
                {
                    return counterValue.NumberOfDigit;
                }
            }

            public int StartNumber
            {
                get
                {
                    return counterValue.StartNumber;
                }
            }

            public int Max
            {
                get
                {
                    return counterValue.Max;
                }
            }

            public bool IsDuplex
            {
                get
                {
                    return counterValue.IsDuplex;
                }
            }
        }

        /// <summary>
        /// Set by SetCounterSource; while non-null, FindFilePageCounter returns it in preference to
        /// any scheme counter item.
        /// </summary>
        private CounterSource FilePageCounter { get; set; }

        private CounterSource FolderPageCounter { get; set; }

        private CounterSource FolderPageCounter2 { get; set; }
#endregion

        /// <summary>
        /// Takes one DateTime.Now for all top-level directory date items and for date items inside
        /// any group, so every folder name in the job shares one timestamp.
        /// </summary>
        internal void Begin()
        {
            var time = DateTime.Now;
            for (var i = 0; i < NamingScheme.Count; i++)
            {
                var item = NamingScheme.GetItem(i);
                if (item.IsDirectory)
                {
                    if (item is DateTimeCharacterNamingItem dateItem)
                    {
                        dateItem.UpdateTime(time);
                    }
                }

                if (item is NamingGroupSchemeItem groupScheme)
                {
                    foreach (var it in groupScheme.Items)
                    {
                        if (it is DateTimeCharacterNamingItem dateItem)
                        {
                            dateItem.UpdateTime(time);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counters must be advanced before ClearPageInfo, which leaves directoryCounter and the
        /// counter sources in place.
        /// </summary>
        internal void End(bool hasPage)
        {
            UpdateNamingScheme(hasPage);
            ClearPageInfo();
        }

        /// <summary>
        /// Update naming scheme item after storage file.
        /// </summary>
        /// <param name="hasPage"></param>
        private void UpdateNamingScheme(bool hasPage)
        {
            // When a shared folder counter exists and pages were saved, that counter is advanced
            // and the per-item increment below is turned off, so folder numbers move by exactly
            // one. Barcode and OCR text is cleared in every case.
            var existsOutputPage = hasPage;

            if (hasPage)
            {
                if (FolderPageCounter != null)
                {
                    FolderPageCounter.Counter = FolderPageCounter.Counter + 1;
                    existsOutputPage = false; // Have saved at least one page
                }

                if (FolderPageCounter2 != null)
                {
                    FolderPageCounter2.Counter = FolderPageCounter2.Counter + 1;
                    existsOutputPage = false; // Have saved at least one page
                }
            }

            for (int i = 0; i < NamingScheme.Count; i++)
            {
                var item = NamingScheme.GetItem(i);
                UpdateItemProperty(existsOutputPage, item, item.IsDirectory);

                if (item is NamingGroupSchemeItem groupScheme)
                {
                    foreach (var subItem in groupScheme.Items)
                    {
                        UpdateItemProperty(existsOutputPage, subItem, item.IsDirectory);
                    }
                }
            }
        }

        /// <summary>
        /// Update item' property.
        /// </summary>
        /// <param name="updateConter"></param>
        /// <param name="item"></param>
        /// <param name="isDirectory"></param>
        private void UpdateItemProperty(bool updateConter, INamingSchemeItem item, bool isDirectory)
        {
            (item as BarcodeCharacterNamingItem)?.SetText(string.Empty);
            (item as OcrCharacterNamingItem)?.SetText(string.Empty);

            // Only counter items inside FixedString items that are directories are incremented,
            // and only when the shared folder counters were not advanced.
            if (updateConter)
            {
                if (isDirectory)
                {
                    if (item is FixedStringCharacterNamingItem fixItem)
                    {
                        for (var subIndex = 0; subIndex < fixItem.Count; subIndex++)
                        {
                            if (fixItem.GetItem(subIndex) is CounterCharacterNamingItem countItem)
                            {
                                countItem.Counter = countItem.Counter + 1;
                            }
                        }
                    }
                }
            }
        }
    }
}
