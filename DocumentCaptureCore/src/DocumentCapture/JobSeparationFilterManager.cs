/*
 * Runs a save setting's recognition filters over the pages of an image database and stores what
 * they find as per-page properties that separate jobs into folders, name files and fill user
 * indexes. The constructor gathers up to two folder-separation settings, the file-naming settings
 * and the user-index settings, and gives each setting a unique index key. Each ProcessFilter call
 * then creates fresh filters from those settings and runs folder, file and index filters on every
 * target page, in that order. It reports progress and ends with confirmation dialogs whose result
 * it returns. Results are written under keys built from a target prefix ("Folder", "Folder.1",
 * "File", "User"), the naming-item id mapped from the setting's type id, and a two-digit hit
 * number. Separator pages are marked with "IsSeparator" and counted in "SeparatorCount", which the
 * static reference helpers also adjust when values are edited by hand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using DocumentCaptureCore;
using DocumentCaptureCore.Properties;
using Mivolix.DocumentCaptureCore.ImagingCore;
using Mivolix.Imaging.Filter;
using log4net;
using Application = System.Windows.Application;

namespace DocumentCapture
{
    /// <summary>
    /// Holds the settings for one save setting and the database they run against; the filters exist
    /// only for the length of one ProcessFilter call and are disposed at its end.
    /// </summary>
    public class JobSeparationFilterManager
    {
        /// <summary>
        /// Maps each recognition filter-setting type id to the id of its matching naming item. The
        /// value becomes the middle segment of property keys: a barcode hit on a file-naming pass,
        /// for example, is stored under "File.&lt;barcode naming id&gt;.00.Text". Setting types not
        /// in this map write only the plain "&lt;target&gt;.Text" key and no per-hit keys.
        /// </summary>
        private readonly static Dictionary<Guid, Guid> filterGuid = new Dictionary<Guid, Guid>()
        {
            [BarcodeFilterSetting.GetTypeId()] = BarcodeCharacterNamingItem.GetTypeId(),
            [OcrFilterSetting.GetTypeId()] = OcrCharacterNamingItem.GetTypeId(),
            [FormFilterSetting.GetTypeId()] = FormCharacterNamingItem.GetTypeId(),
            [PassportFilterSetting.GetTypeId()] = PassportCharacterNamingItem.GetTypeId(),
            [TD1DocFilterSetting.GetTypeId()] = TD1DocCharacterNamingItem.GetTypeId()
        };
        /// <summary>
        /// Database whose pages are read and whose per-page properties receive every result; it is
        /// shared by all instance methods and read again during the confirmation pass.
        /// </summary>
        private IImageDatabase _imageDatabase;
        /// <summary>
        /// Folder-separation settings, with index 0 for the first level and index 1 for the child
        /// level. The list is null when job separation is off or has no filter, and every folder
        /// step checks for that null.
        /// </summary>
        private List<IImageFilterSetting> _folderFilterSettings;
        /// <summary>
        /// File-naming settings, at most one per type id. The helper always returns an array, so
        /// after construction this list is set but may be empty.
        /// </summary>
        private List<IImageFilterSetting> _fileFilterSettings;
        /// <summary>
        /// User-index settings in the order of the index setting; like the file list, it is always
        /// set after construction, possibly empty.
        /// </summary>
        private List<IImageFilterSetting> _indexFilterSettings;
        /// <summary>
        /// Save setting kept for the one-file PDF check made before a size split.
        /// </summary>
        private SaveSetting _saveSetting;
        /// <summary>
        /// Appended to "&lt;target&gt;.&lt;id&gt;.&lt;nn&gt;" to form the key that holds a
        /// barcode's symbol name.
        /// </summary>
        private const string SymbolTypePostFix = ".SymbolType";
        /// <summary>
        /// Builds the three setting lists and gives every setting a unique index key here, once,
        /// rather than on each run. The lists hold the same setting objects the helpers returned,
        /// so the keys are set on those objects wherever else they are referenced. A null save
        /// setting, or a null job separation, naming or index setting, makes the helpers throw a
        /// NullReferenceException.
        /// </summary>
        public JobSeparationFilterManager(IImageDatabase dataBase, SaveSetting saveSetting)
        {
            var folderFilter = GetFolderNameFilterSettings(saveSetting.JobSeparationSettings);
            var fileFilter = GetFileNameFilterSettings(saveSetting.FileNamingScheme);
            var indexFilter = GetIndexFilterSettings(saveSetting.UserIndexSettings);
            _imageDatabase = dataBase;
            if (folderFilter != null)
            {
                _folderFilterSettings = new List<IImageFilterSetting>(folderFilter);
                foreach (var v in _folderFilterSettings)
                {
                    // This key is later written as a property name on each page the setting
                    // separates, and it is copied onto the clone shown in the confirmation window.
                    v.CreateUniqueIndexKey();
                }
            }
            if (fileFilter != null)
            {
                _fileFilterSettings = new List<IImageFilterSetting>(fileFilter);
                foreach (var v in _fileFilterSettings)
                {
                    v.CreateUniqueIndexKey();
                }
            }
            if (indexFilter != null)
            {
                _indexFilterSettings = new List<IImageFilterSetting>(indexFilter);
                foreach (var item in _indexFilterSettings)
                {
                    item.CreateUniqueIndexKey();
                }
            }
            _saveSetting = saveSetting;
        }

        /// <summary>
        /// Processes every page, indexes 0 through ItemCount - 1; with an empty database no page is
        /// filtered, yet the confirmation pass still runs. Filters are created anew on each call
        /// from the stored settings. The finally block disposes all three sets even when filtering
        /// or confirmation throws.
        /// </summary>
        public ProcessResult ProcessFilter()
        {
            var fileFilter = _fileFilterSettings?.Select(s => s.CreateFilter()).ToArray();
            var folderFilter = PreProcessFolderFilter();
            var indexFilter = _indexFilterSettings?.Select(s => s.CreateFilter()).ToArray();
            try
            {
                return ExecFilter(fileFilter, folderFilter, indexFilter, Enumerable.Range(0, _imageDatabase.ItemCount));
            }
            finally
            {
                DisposeFilterList(fileFilter);
                DisposeFilterList(folderFilter);
                DisposeFilterList(indexFilter);
            }
        }

        /// <summary>
        /// Same as the full run, but for the single page itemIndex, which must be a valid page
        /// index. Progress is reported once, with that page's position. The confirmation pass and
        /// the carry-forward of recognized file names still walk the whole database.
        /// </summary>
        public ProcessResult ProcessFilter(int itemIndex)
        {
            var fileFilter = _fileFilterSettings?.Select(s => s.CreateFilter()).ToArray();
            var folderFilter = PreProcessFolderFilter();
            var indexFilter = _indexFilterSettings?.Select(s => s.CreateFilter()).ToArray();
            try
            {
                // Enumerable.Range(itemIndex, 1) yields only itemIndex; 5, for example, gives the
                // sequence {5}.
                return ExecFilter(fileFilter, folderFilter, indexFilter, Enumerable.Range(itemIndex, 1));

            }
            finally
            {
                DisposeFilterList(fileFilter);
                DisposeFilterList(folderFilter);
                DisposeFilterList(indexFilter);
            }
        }

        /// <summary>
        /// Raised once per processed page with the percentage (page index × 100) / ItemCount,
        /// computed in integer math. With 4 pages the values are 0, 25, 50 and 75, so this event
        /// does not report 100. Handlers run on the thread that called ProcessFilter.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;
        /// <summary>
        /// Accepts a null array, which is what the folder set is when separation is off. It
        /// disposes each member through DisposeFilter, so a failing Dispose does not stop the rest.
        /// </summary>
        private static void DisposeFilterList(IImageFilter[] filterList)
        {
            if(filterList != null)
            {
                 foreach (var filter in filterList)
                 {
                     DisposeFilter(filter);
                 }
            }
        }

        /// <summary>
        /// True only for PDF output whose "CreateAll" PDF option parses as the boolean true. A
        /// value that does not parse, or that parses as false, gives false, and a null setting
        /// gives false through the null-conditional comparison.
        /// </summary>
        private static bool IsOneFilePdf(SaveSetting setting)
        {
            if (setting?.Format == SaveFormat.PDF)
            {
                var createOneFile = false;
                if (bool.TryParse(setting.FileFormatSettings.GetData(SaveFormat.PDF, "CreateAll", "true"), out createOneFile) && createOneFile)
                {
                    return createOneFile;
                }
            }
            return false;
        }
        /// <summary>
        /// Creates the folder filters aligned with _folderFilterSettings, as [depth 0] or [depth 0,
        /// depth 1], or returns null when there are no folder settings. When the first level is a
        /// size setting and the output is a single PDF file, the first-level filter is made as a
        /// SizeSplitFilter. Its ProcessImages then runs over the whole database up front, before
        /// any page is filtered one by one.
        /// </summary>
        private IImageFilter[] PreProcessFolderFilter()
        {
            IImageFilter splitfilter = null;
            if (_folderFilterSettings != null && _folderFilterSettings.Count > 0)
            {
                var sizeFilter = _folderFilterSettings[0] as SizeFilterSetting;
                if (sizeFilter != null && (_saveSetting != null && IsOneFilePdf(_saveSetting)) )
                {
                    var sizeSplit = (SizeSplitFilter)_folderFilterSettings[0].CreateFilter();
                    try
                    {
                        // splitfilter is set before ProcessImages, so even when the split throws,
                        // this same instance becomes the first-level filter and no second one is
                        // created below.
                        splitfilter = (IImageFilter)sizeSplit;
                        sizeSplit.ProcessImages(_imageDatabase, _saveSetting);
                    }
                    catch (OperationCanceledException)
                    {
                        // A cancelled split is recorded on the setting object itself.
                        // ShowConfirmation later passes this same object to
                        // ShowFilterResultConfirmation, which then shows a warning and returns
                        // Cancel.
                        sizeFilter.ShowSplitError = true;
                    }
                    catch
                    {
                        // Do nothing.
                    }
                }
                // Reached for every first-level setting except a size setting with one-file PDF
                // output, whose filter was already created above; this creates the filter the
                // usual way.
                if (splitfilter == null)
                {
                    splitfilter = _folderFilterSettings[0].CreateFilter();
                }
                var filterList = new List<IImageFilter>(new[] { splitfilter });
                // The second level is added only when it exists and is non-null, so the filter at
                // index n belongs to the setting at depth n, which ExecuteFolderFilter relies on
                // when it reads folderFilter[currentDepth].
                if (_folderFilterSettings.Count > 1 && _folderFilterSettings[1] != null)
                {
                    filterList.Add(_folderFilterSettings[1].CreateFilter());
                }
                return filterList.ToArray();
            }
            return null;
        }

        /// <summary>
        /// Disposes only filters that implement IDisposable. A null filter is skipped by the
        /// null-conditional call, and any exception from Dispose is discarded.
        /// </summary>
        private static void DisposeFilter(IImageFilter filter)
        {
            try
            {
                (filter as IDisposable)?.Dispose();
            }
            catch
            {
                // Ignore error.
            }
        }
        /// <summary>
        /// Runs the filters on each target page in a fixed order: folder separation first, then
        /// file naming, then user index. A page whose filters throw OutOfMemoryException or
        /// DivideByZeroException keeps whatever was written before the failure, and processing
        /// moves on to the next page. Other exceptions that escape the per-list methods end the
        /// whole run. After the last page, the file filters are released and the confirmation pass
        /// decides the returned result.
        /// </summary>
        private ProcessResult ExecFilter(IImageFilter[] fileFilter, IImageFilter[] folderFilter, IImageFilter[] indexFilter,
        IEnumerable<int> targetIndexList)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            foreach (var item in targetIndexList)
            {
                // Reset for each page; it receives the last folder setting processed for that
                // page.
                IImageFilterSetting prevFilter = null;
                try
                {
                    // Each list is skipped when null; after construction only the folder list can
                    // be null.
                    if (_folderFilterSettings != null)
                    {
                        prevFilter = ExecuteFolderFilter(folderFilter, item, prevFilter);
                    }
                    if (_fileFilterSettings != null)
                    {
                        ExecuteFileFilter(fileFilter, item);
                    }
                    if (_indexFilterSettings != null)
                    {
                        ExecuteIndexFilter(indexFilter, item);
                    }
                }
                catch (OutOfMemoryException) { }
                catch (DivideByZeroException) { }
                // Progress is reported even for a page that failed. For example, page 2 of 8 gives
                // 2 × 100 / 8 = 25.
                ProgressChanged?.Invoke(this, new ProgressChangedEventArgs((item * 100) / _imageDatabase.ItemCount, null));
            }
            sw.Stop();
            // The file filters are released before the dialogs open.
            DisposeFilterList(fileFilter);
            // Filtering itself returns no status; the value comes entirely from the dialogs, or is
            // Cancel after a cancelled size split.
            return ShowConfirmation();
        }

        /// <summary>
        /// Runs each file-naming setting on the page with the filter at the same position, since
        /// both arrays come from _fileFilterSettings in order. Any exception silently ends the
        /// file-naming pass for this page, so settings after the failing one are not run on it,
        /// while later pages still get the full pass.
        /// </summary>
        private void ExecuteFileFilter(IImageFilter[] fileFilter, int imageIndex)
        {
            try
            {
                for (var filterDepth = 0; filterDepth < _fileFilterSettings.Count; filterDepth++)
                {
                    // For TableType 
                    if (_fileFilterSettings[filterDepth] is FormFilterSetting ff)
                    {
                        // A form setting is refreshed from its own filter before that filter runs.
                        ff.UpdateSettings(fileFilter[filterDepth]);
                    }
                    DoFilenameFilter(_fileFilterSettings[filterDepth], fileFilter[filterDepth], imageIndex);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs at most MaxSeparationDepth levels, and no more levels than there are settings,
        /// writing each level's results under its own key ("Folder" for the first, "Folder.1" for
        /// the second). A failing UpdateSettings on a form setting is ignored for that level only.
        /// Exceptions from the separation step itself are not caught here. Returns the last setting
        /// that ran.
        /// </summary>
        private IImageFilterSetting ExecuteFolderFilter(IImageFilter[] folderFilter, int imageIndex, IImageFilterSetting prevFilter)
        {
            for (var currentDepth = 0; currentDepth < _folderFilterSettings.Count && currentDepth < JobSeparationConstants.MaxSeparationDepth; currentDepth++)
            {
                var folderSeparateFilter = _folderFilterSettings[currentDepth];
                // For TableType 
                try
                {
                    (folderSeparateFilter as FormFilterSetting)?.UpdateSettings(folderFilter[currentDepth]);
                }
                catch
                {

                }
                // For example, depth 1 gives the prefix "Folder.1".
                var propertyKey = CreateFolderPropertyKey(currentDepth);
                DoSeparationFilter(folderSeparateFilter, folderFilter[currentDepth], propertyKey, imageIndex);
                prevFilter = folderSeparateFilter;
            }
            return prevFilter;
        }

        /// <summary>
        /// Runs the user-index settings in order, but only the first passport setting and the first
        /// TD1 setting in the list; later settings of either type are skipped on every page. For
        /// example, [Passport, Ocr, Passport, TD1] runs positions 0, 1 and 3. The array passed in
        /// holds the index filters created by ProcessFilter, matched by position. Any exception
        /// silently ends the index pass for this page.
        /// </summary>
        private void ExecuteIndexFilter(IImageFilter[] fileFilter, int imageIndex)
        {
            try
            {
                var passport = 0;
                var td1 = 0;
                // For TableType
                for (var filterDepth = 0; filterDepth < _indexFilterSettings.Count; filterDepth++)
                {
                    // Index chk OCR MRZ must be recognized from left side chars
                    if (_indexFilterSettings[filterDepth] is PassportFilterSetting)
                    {
                        if (passport != 0)
                        {
                            // continue skips DoIndexFilter but still advances filterDepth, so
                            // later settings stay paired with their own filters.
                            continue;
                        }
                        passport++;
                    }
                    if (_indexFilterSettings[filterDepth] is TD1DocFilterSetting)
                    {
                        if (td1 != 0)
                        {
                            continue;
                        }
                        td1++;
                    }
                    DoIndexFilter(_indexFilterSettings[filterDepth], fileFilter[filterDepth], imageIndex);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Depth 0 gives "Folder", depth 1 gives "Folder.1" and depth 2 gives "Folder.2". The
        /// invariant culture keeps the number in plain digits. The result is the processingTarget
        /// prefix for all of that level's keys.
        /// </summary>
        private static string CreateFolderPropertyKey(int depth)
        {
            var postFix = string.Empty;
            // 1つ目のディレクトリの場合，POSTFIXを空にして階層なしとする
            if (depth > 0)
            {
                postFix = "." + depth.ToString(CultureInfo.InvariantCulture);
            }
            var propertyKey = "Folder" + postFix;
            return propertyKey;
        }

        /// <summary>
        /// Show confirmation dialog on design time.
        /// </summary>
        /// <returns>ProcessResult</returns>
        private ProcessResult ShowConfirmation()
        {
            // Asks for confirmation level by level and stops at the first result that is not OK.
            // It checks the first folder level (a null setting there simply yields OK), then the
            // second folder level when present, then each file-naming setting. When every step is
            // OK, the last result, OK, is returned.
            ProcessResult result;
            IImageFilterSetting filterSettings = null;
            if (_folderFilterSettings != null)
            {
                filterSettings = _folderFilterSettings[0];
            }
            result = ShowFilterResultConfirmation(null, filterSettings, _imageDatabase, DcImageFilterType.FolderDepth0);
            if (result != ProcessResult.OK)
            {
                return result;
            }
            if (_folderFilterSettings?.Count > 1)
            {
                filterSettings = _folderFilterSettings[1];
                result = ShowFilterResultConfirmation(null, filterSettings, _imageDatabase, DcImageFilterType.FolderDepth1);
                if (result != ProcessResult.OK)
                {
                    return result;
                }
            }
            // With a null list, the comparison against the null count is false, so the loop body
            // does not run.
            for (var i = 0; i < _fileFilterSettings?.Count; i++)
            {
                // The setting is passed as a clone, which ShowFilterResultConfirmation clones
                // again on the UI thread.
                result = ShowFilterResultConfirmation(null, (IImageFilterSetting)_fileFilterSettings[i]?.Clone(), _imageDatabase, DcImageFilterType.FileName);
                if (result == ProcessResult.OK) // continue confirmation
                {
                    // Only the recognition types in filterGuid get the carry-forward; form
                    // settings are included because FormFilterSetting is in the map.
                    if (_fileFilterSettings != null && filterGuid.ContainsKey(_fileFilterSettings[i].TypeId))
                    {
                        // This is the un-numbered key that DoFilter writes from a page's first
                        // hit, for example "File.<ocr naming id>.Text".
                        var target = "File." + filterGuid[_fileFilterSettings[i].TypeId].ToString() + ".Text";
                        UpdateFileNameForRecoginition(target);
                    }
                }
                else
                {
                    return result;
                }
            }
            return result;
        }

        /// <summary>
        /// Walks the pages in order and copies the last recognized text into following pages that
        /// have none, starting over at separators. Any non-null "IsSeparator" value, false
        /// included, clears the carried text, and a page's own string value then replaces it.
        /// Example: page 0 is a separator with "A", pages 1 and 2 are empty, page 3 is a separator
        /// without text, and page 4 has "B". Pages 1 and 2 get "A", page 3 stays unset, and page 4
        /// keeps "B".
        /// </summary>
        private void UpdateFileNameForRecoginition(string target)
        {
            var value = string.Empty;
            for (var i = 0; i < _imageDatabase.ItemCount; i++)
            {
                var sep = _imageDatabase.GetImageProperty(i, "IsSeparator");
                if (sep != null)
                {
                    value = string.Empty;
                }
                var str = _imageDatabase.GetImageProperty(i, target);
                if (str != null && str is string)
                {
                    value = (string)str;
                }
                if (!string.IsNullOrEmpty(value))
                {
                    // Pages that already had text are rewritten with the same value.
                    _imageDatabase.SetImageProperty(i, target, value);
                }
            }
        }

        /// <summary>
        /// The program's result window for a recognition setting (null: none), which
        /// ShowFilterResultConfirmation shows; the program hands it in at its start.
        /// </summary>
        public static CreateFilterRecognitionResultWindowDelegate CreateRecognitionResultWindow { get; set; }

        /// <summary>
        /// A dialog is offered only for recognition settings whose ShowConfirmationDialog is true,
        /// in the window CreateRecognitionResultWindow gives (OK where it gives none).
        /// A SizeFilterSetting whose split was cancelled shows a warning and returns Cancel. Every
        /// other setting returns OK.
        /// </summary>
        public static ProcessResult ShowFilterResultConfirmation(FrameworkElement window,IImageFilterSetting setting, IImageDatabase database, DcImageFilterType imageFilterType)
        {
            // The == true comparisons make a null inner settings object count the same as a
            // disabled dialog, so such settings fall through to the later branches and return OK.
            if (setting != null && (
                    (setting is BarcodeFilterSetting bc && bc.BarcodeSettings?.ShowConfirmationDialog == true)
                 || (setting is OcrFilterSetting ocr && ocr.OcrSettings?.ShowConfirmationDialog == true)
                 || (setting is PassportFilterSetting passport && passport.PassportSettings?.ShowConfirmationDialog == true) 
                 || (setting is TD1DocFilterSetting td1doc && td1doc.TD1DocSettings?.ShowConfirmationDialog == true)
                 || (setting is FormFilterSetting form && form.FormSettings?.ShowConfirmationDialog == true)))
            {
                // Stays OK unless the window returns something else.
                ProcessResult res = ProcessResult.OK;
                // resolve for the deadlock
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // The index key is read before cloning and set again on the clone. The window
                    // therefore sees the same key that separation wrote as a page property name
                    // for this setting, whatever Clone does with it.
                    var id = setting.IndexKey;
                    setting = (IImageFilterSetting)setting.Clone();
                    (setting as BarcodeFilterSetting)?.SetIndexKey(id);
                    (setting as OcrFilterSetting)?.SetIndexKey(id);
                    (setting as PassportFilterSetting)?.SetIndexKey(id);
                    (setting as TD1DocFilterSetting)?.SetIndexKey(id);
                    (setting as FormFilterSetting)?.SetIndexKey(id);
                    // Dispatcher.Invoke runs the lambda synchronously on the UI thread, so res is
                    // assigned before it is returned. With no window factory, or with a factory
                    // that returns null, the result is OK.
                    res = CreateRecognitionResultWindow?.Invoke(setting)?.ShowConfirmation(setting, database, imageFilterType) ?? ProcessResult.OK;
                });
                return res;
            }
            else if ((setting as SizeFilterSetting)?.ShowSplitError == true)
            {
                // The warning is shown on the UI thread, and this call blocks until it is
                // dismissed.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    MessageBox.Show(Resources.Message_PDFSplitError, Resources.String_AppName, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions());
                });
                // Returning Cancel here makes ShowConfirmation stop before any later dialog.
                return ProcessResult.Cancel;
            }
            return ProcessResult.OK;
        }
        /// <summary>
        /// File-naming results go under the "File" prefix and never mark separators.
        /// </summary>
        private void DoFilenameFilter(IImageFilterSetting setting, IImageFilter filter, int imageIndex)
        {
            DoFilter(setting, filter, imageIndex, "File", false);
        }

        /// <summary>
        /// Folder results go under targetKey and may mark the page as a separator. Blank-page and
        /// fixed-page settings first check whether this page is to be left out.
        /// </summary>
        private void DoSeparationFilter(IImageFilterSetting setting, IImageFilter filter, string targetKey, int imageIndex)
        {
            if (ShouldSkipFilter(setting, imageIndex))
            {
                return;
            }
            DoFilter(setting, filter, imageIndex, targetKey, true);
        }

        /// <summary>
        /// Index results go under the "User" prefix. For barcode, OCR, passport and TD1 settings,
        /// DoFilter also inserts each setting's two-digit index.
        /// </summary>
        private void DoIndexFilter(IImageFilterSetting setting, IImageFilter filter, int imageIndex)
        {
            DoFilter(setting, filter, imageIndex, "User", false);
        }

        /// <summary>
        /// A page counts as blank only if its "IsBlank" property is the boolean true and no
        /// recognized text is stored for it. Any other value, including a missing one, means not
        /// blank.
        /// </summary>
        private bool IsBlankPage(int fileIndex)
        {
            var value = _imageDatabase.GetImageProperty(fileIndex, "IsBlank");
            if (value != null && value is bool && (bool)value)
            {
                return HasImageText(fileIndex) ? false : true;
            }
            return false;
        }

        /// <summary>
        /// For each naming-item id in filterGuid, looks at three keys, "File.&lt;id&gt;.00.Text",
        /// "Folder.&lt;id&gt;.00.Text" and "Folder.&lt;id&gt;.01.Text", and returns true when any
        /// of them is set. Within a run, a page's file filters have not yet run when this is
        /// checked, so any File key seen here was written earlier.
        /// </summary>
        private bool HasImageText(int fileIndex)
        {
            bool written = false;
            foreach (var item in filterGuid.Values)
            {
                // 0.ToString("D2") gives "00", so the first key here reads "File.<id>.00.Text".
                written |= _imageDatabase.GetImageProperty(fileIndex, "File." + item.ToString() + "." + 0.ToString("D2", CultureInfo.InvariantCulture) + ".Text") != null ? true : false;
            }
            foreach (var item in filterGuid.Values)
            {
                written |= _imageDatabase.GetImageProperty(fileIndex, "Folder." + item.ToString() + "." + 0.ToString("D2", CultureInfo.InvariantCulture) + ".Text") != null ? true : false;
            }
            foreach (var item in filterGuid.Values)
            {
                written |= _imageDatabase.GetImageProperty(fileIndex, "Folder." + item.ToString() + "." + 1.ToString("D2", CultureInfo.InvariantCulture) + ".Text") != null ? true : false;
            }
            return written;
        }

        /// <summary>
        /// A blank-page setting is skipped only on the back side of a duplex sheet, and only when
        /// ApplyBacksideOfDuplex is off. A page without "Duplex.Backside", or whose value cannot be
        /// read as a bool, is processed. Fixed-page settings are skipped on blank pages without
        /// recognized text. Every other setting runs on every page.
        /// </summary>
        private bool ShouldSkipFilter(IImageFilterSetting folderFilter, int imageIndex)
        {
            if (folderFilter is BlankPageFilterSetting blankPageFilterSetting)
            {
                try
                {
                    var blankPageSetting = (BlankPageFilterSetting)folderFilter;
                    var value = _imageDatabase.GetImageProperty(imageIndex, "Duplex.Backside");
                    if (value != null)
                    {
                        // The unboxing cast throws for a non-bool value, and the catch turns that
                        // into "do not skip".
                        return (bool)value == true && !blankPageSetting.ApplyBacksideOfDuplex;
                    }
                }
                catch
                {

                }
                return false;
            }
            if (folderFilter is FixedPageFilterSetting fixedPageFilterSetting)
            {
                return IsBlankPage(imageIndex);
            }
            return false;
        }

        /// <summary>
        /// Runs one filter on one page and writes its results under processingTarget ("File",
        /// "User" or a folder key). A failure in ProcessImage is swallowed, so the filter's earlier
        /// or empty results are not written for this page.
        /// </summary>
        private void DoFilter(IImageFilterSetting filterSetting, IImageFilter filter, int imageIndex, string processingTarget, bool isSeparator)
        {
            try
            {
                // Both calls share one try, so a failure while reading metadata also discards the
                // results already found in the image.
                filter.ProcessImage(_imageDatabase.GetImage(imageIndex));
                (filter as IImageMetadataProcessor)?.Process(_imageDatabase.GetImageFile(imageIndex));
            }
            catch(Exception)
            {
                return;
            }
           // dispose part
            GC.Collect();
            // A form setting whose filter found nothing is handled as unclassified before the
            // regular output. The regular output then writes no text, because there are no
            // properties to loop over.
            if (IsUnclassifed(filterSetting, filter))
            {
                SetAsUnclassified(filterSetting, imageIndex, processingTarget, isSeparator);
            }

            // output filter property
            OutputFilterProperty(imageIndex, filterSetting, filter, processingTarget);
            // targetIndex numbers only the text hits of the mapped recognition types, so hits
            // without string text leave no gap: properties [text, no text, text] become 00 and 01.
            // separatorCounted limits the count increase to one per call.
            var targetIndex = 0;
            var separatorCounted = false;
            // output extracted text and each metadata
            for (var i = 0; i < filter.PropertyCount; i++)
            {
                var property = filter.GetProperty(i);
                var txt = property.GetData("Text");
                // Properties without a string "Text" are skipped and do not mark a separator.
                if (txt != null && txt is string)
                {
                    if (isSeparator)
                    {
                        // Each separation hit marks the page as a separator; the first hit of this
                        // filter increments "SeparatorCount". Two folder depths firing on the same
                        // page give a count of 2.
                        _imageDatabase.SetImageProperty(imageIndex, filterSetting.IndexKey.ToString(), true);
                        _imageDatabase.SetImageProperty(imageIndex, "IsSeparator", true);
                        if (!separatorCounted)
                        {
                            separatorCounted = true;
                            // A missing or non-int count is read as 0.
                            var count = _imageDatabase.GetImageProperty(imageIndex, "SeparatorCount") as int? ?? 0;
                            _imageDatabase.SetImageProperty(imageIndex, "SeparatorCount", count + 1);
                        }
                    }

                    // Every hit overwrites this plain key, so it ends up holding the last hit's
                    // text. With hits "A" then "B" on a file pass, the results are "File.Text" =
                    // "B", "File.<id>.Text" = "A", "File.<id>.00.Text" = "A" and
                    // "File.<id>.01.Text" = "B".
                    _imageDatabase.SetImageProperty(imageIndex, processingTarget + ".Text", txt);
                    if (filterGuid.ContainsKey(filterSetting.TypeId))
                    {
                        var id = filterGuid[filterSetting.TypeId];
                        var base_param_str = processingTarget + "." + id.ToString();

                        // For user indexes the setting's own index is inserted, so an OCR setting
                        // whose GetIndex() is 3 writes "User.<id>.03.00.Text". Form settings get
                        // no index segment.
                        if(processingTarget.Equals("User"))
                        {
                            // sub directory or file name
                            if (filterSetting is BarcodeFilterSetting)
                            {
                                var sF = filterSetting as BarcodeFilterSetting;
                                base_param_str += "." + sF.GetIndex().ToString("D2", CultureInfo.InvariantCulture);
                            }

                            if (filterSetting is OcrFilterSetting)
                            {
                                var sF = filterSetting as OcrFilterSetting;
                                base_param_str += "." + sF.GetIndex().ToString("D2", CultureInfo.InvariantCulture);
                            }
                            if(filterSetting is PassportFilterSetting)
                            {
                                var sF = filterSetting as PassportFilterSetting;
                                base_param_str += "." + sF.GetIndex().ToString("D2", CultureInfo.InvariantCulture);
                            }

                            if (filterSetting is TD1DocFilterSetting td1FilterSetting)
                            {
                                base_param_str += "." + td1FilterSetting.GetIndex().ToString("D2", CultureInfo.InvariantCulture);
                            }
                        }

                        // Only the first hit also gets the key without a hit number.
                        if (targetIndex == 0)
                        {
                            _imageDatabase.SetImageProperty(imageIndex, base_param_str+ ".Text", txt);
                        }
                        _imageDatabase.SetImageProperty(imageIndex, base_param_str + "." + targetIndex.ToString("D2", CultureInfo.InvariantCulture) + ".Text", txt);
                        
                        if (filterSetting is BarcodeFilterSetting)
                        {
                            // The symbol name is stored beside the same numbered text, for example
                            // "File.<id>.00.SymbolType".
                            OutputBarcodeType(imageIndex, processingTarget, targetIndex, property, id);
                        }

                        // Passport dose output information separately to TD1
                        if (filterSetting is PassportFilterSetting)
                        {
                            // The hit's rectangle is divided by the image resolution on each axis,
                            // so a left edge of 600 at a horizontal resolution of 300 becomes 2.0.
                            // The new area is stored on the setting, and the passport property
                            // output runs again, replacing the TargetArea written for this page by
                            // OutputFilterProperty. The changed area stays on the setting, so the
                            // next page's first output starts from it. Then the matched elements
                            // are written with a fixed id.
                            Match m = PassportFilterSetting.GetMatch(txt.ToString());
                            var rect = (DcRectangle)property.GetData("Rectangle");
                            var img = _imageDatabase.GetImage(imageIndex);
                            var targetArea = new DcRectangleF(rect.Left / img.HorizontalResolution,
                                                            rect.Top / img.VerticalResolution,
                                                            (double)(rect.Width / img.HorizontalResolution),
                                                            (double)(rect.Height / img.VerticalResolution));
                            (filterSetting as PassportFilterSetting).PassportSettings.TargetArea = targetArea;
                            OutputPassportProperty(imageIndex, filterSetting, filter, processingTarget, filterSetting as PassportFilterSetting);
                            (filterSetting as PassportFilterSetting).OutputElements(_imageDatabase, imageIndex, processingTarget, m, Guid.Parse("a43db0e6-c094-46fc-8f77-79a8428f91c0"));
                        }

                        // TD1Doc dose output information separately to Passport
                        if (filterSetting is TD1DocFilterSetting)
                        {
                            // Mirrors the passport branch: the same resolution conversion, area
                            // update and property re-output, and element output with its own fixed
                            // id.
                            Match m = TD1DocFilterSetting.GetMatch(txt.ToString());
                            var rect = (DcRectangle)property.GetData("Rectangle");
                            var img = _imageDatabase.GetImage(imageIndex);
                            var targetArea = new DcRectangleF(rect.Left / img.HorizontalResolution,
                                                            rect.Top / img.VerticalResolution,
                                                            (double)(rect.Width / img.HorizontalResolution),
                                                            (double)(rect.Height / img.VerticalResolution));
                            (filterSetting as TD1DocFilterSetting).TD1DocSettings.TargetArea = targetArea;
                            OutputTD1DocProperty(imageIndex, filterSetting, filter, processingTarget, filterSetting as TD1DocFilterSetting);
                            (filterSetting as TD1DocFilterSetting).OutputElements(_imageDatabase, imageIndex, processingTarget, m, Guid.Parse("e3a04858-9b26-4ed0-9b2a-b95273432f88"));
                        }

                        // Advances only for the mapped recognition types, after all keys for this
                        // hit are written.
                        targetIndex++;
                    }
                }
            }
        }

        /// <summary>
        /// Writes area and detection details before the text loop, picked by setting type. It runs
        /// even when the filter found nothing, so barcode, OCR, passport and TD1 settings write
        /// TargetArea on every processed page, while DetectCount appears only with at least one
        /// property. Settings of other types write nothing here.
        /// </summary>
        private void OutputFilterProperty(int imageIndex, IImageFilterSetting filterSetting, IImageFilter filter, string processingTarget)
        {
            if (filterSetting is BarcodeFilterSetting barcodeFilterSetting)
            {
                OutputBarcodeProperty(imageIndex, filterSetting, filter, processingTarget, barcodeFilterSetting);
            }
            if (filterSetting is OcrFilterSetting ocrFilterSetting)
            {
                OutputOcrProperty(imageIndex, filterSetting, filter, processingTarget, ocrFilterSetting);
            }
            if (filterSetting is PassportFilterSetting passportFilterSetting)
            {
                OutputPassportProperty(imageIndex, filterSetting, filter, processingTarget, passportFilterSetting);
            }
            if (filterSetting is TD1DocFilterSetting td1DocFilterSetting)
            {
                OutputTD1DocProperty(imageIndex, filterSetting, filter, processingTarget, td1DocFilterSetting);
            }
            if (filterSetting is FormFilterSetting formFilterSetting)
            {
                OutputFormProperty(imageIndex, filterSetting, filter, processingTarget, formFilterSetting);
            }
        }
        /// <summary>
        /// Reads the filter's summary property at index -1 and copies the form candidates to keys
        /// "&lt;target&gt;.&lt;id&gt;.TargetFormCount", "FormName.&lt;n&gt;" and
        /// "FormPicture.&lt;n&gt;", where n is in plain digits, not the two-digit form. For
        /// example, a count of 2 writes FormName.0, FormPicture.0, FormName.1 and FormPicture.1. A
        /// missing or non-int count throws inside the try, so nothing is written, while an error
        /// after the count keeps the keys already written.
        /// </summary>
        private void OutputFormProperty(int imageIndex, IImageFilterSetting filterSetting, IImageFilter filter, string processingTarget, FormFilterSetting formSetting)
        {
            var guid = filterGuid[filterSetting.TypeId];
            string base_param_str = processingTarget + "." + guid.ToString() + ".";
            var prop = filter.GetProperty(-1);
            try
            {
                if (prop != null)
                {
                    var candidate_count = (int)prop.GetData("TargetFormCount");
                    _imageDatabase.SetImageProperty(imageIndex, base_param_str + "TargetFormCount", candidate_count);
                    for (var candidateIndex = 0; candidateIndex < candidate_count; candidateIndex++)
                    {
                        var fName = "FormName." + candidateIndex.ToString(CultureInfo.InvariantCulture);
                        var fNameVal = prop.GetData(fName);
                        _imageDatabase.SetImageProperty(imageIndex, base_param_str + fName, fNameVal);

                        var fPicture = "FormPicture." + candidateIndex.ToString(CultureInfo.InvariantCulture);
                        var fPictureVal = prop.GetData(fPicture);
                        _imageDatabase.SetImageProperty(imageIndex, base_param_str + fPicture, fPictureVal);
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Writes the OCR target area and, when there are hits, the hit count and one
        /// "nn.Rectangle" key per property. Here every property is numbered, including those
        /// without text, so the numbers can differ from DoFilter's text numbering. For user indexes
        /// the setting's index is added, as in "User.&lt;id&gt;.03.00.Rectangle".
        /// </summary>
        private void OutputOcrProperty(int imageIndex, IImageFilterSetting filterSetting, IImageFilter filter, string processingTarget, OcrFilterSetting ocrSetting)
        {
            var guid = filterGuid[filterSetting.TypeId];
            string base_param_str = processingTarget + "." + guid.ToString() + ".";
            if (processingTarget.Equals("User"))
            {
                base_param_str += ocrSetting.GetIndex().ToString("D2", CultureInfo.InvariantCulture) + ".";
            }
            // Target Area
            _imageDatabase.SetImageProperty(imageIndex, base_param_str + "TargetArea", ocrSetting.OcrSettings.TargetArea);
            if (filter.PropertyCount > 0)
            {
                _imageDatabase.SetImageProperty(imageIndex, base_param_str + "DetectCount", filter.PropertyCount);
                for (var propertyIndex = 0; propertyIndex < filter.PropertyCount; propertyIndex++)
                {
                    var property = filter.GetProperty(propertyIndex);
                    _imageDatabase.SetImageProperty(imageIndex, base_param_str + propertyIndex.ToString("D2", CultureInfo.InvariantCulture) + ".Rectangle", property.GetData("Rectangle"));
                }
            }
        }

        /// <summary>
        /// Follows the OCR layout, except that user indexes always use the fixed segment "00"
        /// instead of the setting's index.
        /// </summary>
        private void OutputPassportProperty(int imageIndex, IImageFilterSetting filterSetting, IImageFilter filter, string processingTarget, PassportFilterSetting passportSetting)
        {
            var guid = filterGuid[filterSetting.TypeId];
            string base_param_str = processingTarget + "." + guid.ToString() + ".";
            if (processingTarget.Equals("User"))
            {
                base_param_str += "00" + ".";
            }
            // Target Area
            _imageDatabase.SetImageProperty(imageIndex, base_param_str + "TargetArea", passportSetting.PassportSettings.TargetArea);
            if (filter.PropertyCount > 0)
            {
                _imageDatabase.SetImageProperty(imageIndex, base_param_str + "DetectCount", filter.PropertyCount);
                for (var propertyIndex = 0; propertyIndex < filter.PropertyCount; propertyIndex++)
                {
                    var property = filter.GetProperty(propertyIndex);
                    _imageDatabase.SetImageProperty(imageIndex, base_param_str + propertyIndex.ToString("D2", CultureInfo.InvariantCulture) + ".Rectangle", property.GetData("Rectangle"));
                }
            }
        }
        /// <summary>
        /// Same layout as the passport output, using the TD1 settings' target area.
        /// </summary>
        private void OutputTD1DocProperty(int imageIndex, IImageFilterSetting filterSetting, IImageFilter filter, string processingTarget, TD1DocFilterSetting td1DocSetting)
        {
            var guid = filterGuid[filterSetting.TypeId];
            string base_param_str = processingTarget + "." + guid.ToString() + ".";
            if (processingTarget.Equals("User"))
            {
                base_param_str += "00" + ".";
            }
            // Target Area
            _imageDatabase.SetImageProperty(imageIndex, base_param_str + "TargetArea", td1DocSetting.TD1DocSettings.TargetArea);
            if (filter.PropertyCount > 0)
            {
                _imageDatabase.SetImageProperty(imageIndex, base_param_str + "DetectCount", filter.PropertyCount);
                for (var propertyIndex = 0; propertyIndex < filter.PropertyCount; propertyIndex++)
                {
                    var property = filter.GetProperty(propertyIndex);
                    _imageDatabase.SetImageProperty(imageIndex, base_param_str + propertyIndex.ToString("D2", CultureInfo.InvariantCulture) + ".Rectangle", property.GetData("Rectangle"));
                }
            }
        }
        /// <summary>
        /// Uses the OCR layout, including the setting's two-digit index for user indexes, and adds
        /// "DetectAllArea".
        /// </summary>
        private void OutputBarcodeProperty(int imageIndex, IImageFilterSetting filterSetting, IImageFilter filter, string processingTarget, BarcodeFilterSetting barcodeSetting)
        {
            var guid = filterGuid[filterSetting.TypeId];
            var base_param_str = processingTarget + "." + guid.ToString() + ".";
            if (processingTarget.Equals("User"))
            {
                base_param_str += barcodeSetting.GetIndex().ToString("D2", CultureInfo.InvariantCulture) + ".";
            }
            _imageDatabase.SetImageProperty(imageIndex, base_param_str + "DetectAllArea", barcodeSetting.BarcodeSettings.DetectAllArea);
            _imageDatabase.SetImageProperty(imageIndex, base_param_str + "TargetArea", barcodeSetting.BarcodeSettings.TargetArea);
            if (filter.PropertyCount > 0)
            {
                _imageDatabase.SetImageProperty(imageIndex, base_param_str + "DetectCount", filter.PropertyCount);
                for (var propertyIndex = 0; propertyIndex < filter.PropertyCount; propertyIndex++)
                {
                    var property = filter.GetProperty(propertyIndex);
                    _imageDatabase.SetImageProperty(imageIndex, base_param_str + propertyIndex.ToString("D2", CultureInfo.InvariantCulture) + ".Rectangle", property.GetData("Rectangle"));
                }
            }
        }

        /// <summary>
        /// Writes the barcode's symbol name for hit currentIndex under
        /// "&lt;target&gt;.&lt;id&gt;.&lt;nn&gt;.SymbolType". A code not listed writes nothing, and
        /// a missing or non-int "SymbolType" throws on the unboxing cast, which is ignored.
        /// </summary>
        private void OutputBarcodeType(int imageIndex, string processingTarget, int currentIndex, IImageProperty property, Guid id)
        {
            try
            {
                switch ((int)property.GetData("SymbolType"))
                {
                    case 1: // Codebar
                        _imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + "." + currentIndex.ToString("D2", CultureInfo.InvariantCulture) + SymbolTypePostFix, "CODABAR");
                        break;
                    case 2: // Code128
                        _imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + "." + currentIndex.ToString("D2", CultureInfo.InvariantCulture) + SymbolTypePostFix, "CODE128");
                        break;
                    case 4: // Code39
                        _imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + "." + currentIndex.ToString("D2", CultureInfo.InvariantCulture) + SymbolTypePostFix, "CODE39");
                        break;
                    case 32: // Code93
                        _imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + "." + currentIndex.ToString("D2", CultureInfo.InvariantCulture) + SymbolTypePostFix, "CODE93");
                        break;
                    case 524296: // EAN13
                        _imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + "." + currentIndex.ToString("D2", CultureInfo.InvariantCulture) + SymbolTypePostFix, "EAN13");
                        break;
                    case 262152: // EAN8
                        _imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + "." + currentIndex.ToString("D2", CultureInfo.InvariantCulture) + SymbolTypePostFix, "EAN8");
                        break;
                    case 16: // ITF
                        _imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + "." + currentIndex.ToString("D2", CultureInfo.InvariantCulture) + SymbolTypePostFix, "ITF");
                        break;
                    case 512: // PDF417
                        _imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + "." + currentIndex.ToString("D2", CultureInfo.InvariantCulture) + SymbolTypePostFix, "PDF417");
                        break;
                    case 256: // QR
                        _imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + "." + currentIndex.ToString("D2", CultureInfo.InvariantCulture) + SymbolTypePostFix, "QR");
                        break;
                    case 8: // UPC
                        _imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + "." + currentIndex.ToString("D2", CultureInfo.InvariantCulture) + SymbolTypePostFix, "UPC");
                        break;
                    case 65544: // UPCA
                        _imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + "." + currentIndex.ToString("D2", CultureInfo.InvariantCulture) + SymbolTypePostFix, "UPCA");
                        break;
                    case 131080: // UPCE
                        _imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + "." + currentIndex.ToString("D2", CultureInfo.InvariantCulture) + SymbolTypePostFix, "UPCE");
                        break;
                    case 4096: // DataMatrix
                        _imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + "." + currentIndex.ToString("D2", CultureInfo.InvariantCulture) + SymbolTypePostFix, "DataMatrix");
                        break;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Writes the localized "unsorted" label in square brackets as the page's text under the
        /// plain key, the id key and the first-hit key, but only when the form setting asks for
        /// unclassified forms. As a separator it sets "IsSeparator", but unlike a real hit it
        /// leaves "SeparatorCount" and the setting's index-key property unchanged. The cast holds
        /// because IsUnclassifed returns true only for form settings.
        /// </summary>
        private void SetAsUnclassified(IImageFilterSetting filterSetting, int imageIndex, string processingTarget, bool isSeparator)
        {
            if (((FormFilterSetting)filterSetting).FormSettings.GenerateUnclassifiedForm)
            {

                if (isSeparator)
                {
                    _imageDatabase.SetImageProperty(imageIndex, "IsSeparator", true);
                }
                var s = "[" + Resources.String_Unsorted + "]";
                _imageDatabase.SetImageProperty(imageIndex, processingTarget + ".Text", s);
                if (filterGuid.ContainsKey(filterSetting.TypeId))
                {
                    var id = filterGuid[filterSetting.TypeId];
                    _imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + ".Text", s);
                    _imageDatabase.SetImageProperty(imageIndex, processingTarget + "." + id.ToString() + "." + 0.ToString("D2", CultureInfo.InvariantCulture) + ".Text", s);

                }
            }
        }

        /// <summary>
        /// True when the filter returned no properties and the setting is a form setting.
        /// </summary>
        private static bool IsUnclassifed(IImageFilterSetting filterSetting, IImageFilter filter)
        {
            return filter.PropertyCount == 0 && filterSetting is FormFilterSetting;
        }

        /// <summary>
        /// A separation value was given to a page by hand (the recognition result windows): the
        /// page counts one more separator key, as the filter counts a key once. A key that already
        /// has a value is counted once.
        /// </summary>
        public static void AddSeparatorKeyReference(IImageDatabase database, int index, string key)
        {
            // A key that already holds text was counted when it got that text, so it is not
            // counted twice. Since only the key's current value is checked, this must be called
            // before the new value is stored. Example: a count of 1 and an empty key give a count
            // of 2 and a separator page.
            if (!string.IsNullOrEmpty(database.GetImageProperty(index, key) as string))
            {
                return;
            }
            var count = database.GetImageProperty(index, "SeparatorCount") as int? ?? 0;
            database.SetImageProperty(index, "SeparatorCount", count + 1);
            database.SetImageProperty(index, "IsSeparator", true);
        }

        /// <summary>
        /// A page's separation value was removed by hand: the page counts one separator key less
        /// and stops being a separator at none.
        /// </summary>
        public static void DecreaseSeparatorkeyReference(IImageDatabase database, int index, string key)
        {
            // An empty key has nothing to uncount. Because this reads the current value, it must
            // run before the value is cleared.
            if (string.IsNullOrEmpty(database.GetImageProperty(index, key) as string))
            {
                return;
            }
            var count = database.GetImageProperty(index, "SeparatorCount") as int? ?? 0;
            // The count never drops below zero: 2 → 1 keeps the page a separator, 1 → 0 clears
            // "IsSeparator", and 0 stays 0 with nothing written.
            if (count >= 1)
            {
                count--;
                database.SetImageProperty(index, "SeparatorCount", count);
                if (count == 0)
                {
                    database.SetImageProperty(index, "IsSeparator", false);
                }
            }
        }

        /// <summary>
        /// Collects a filter setting from each non-directory naming item and from each member of
        /// such an item when it is a naming group. Settings are keyed by type id, so a later item
        /// of a type replaces an earlier one and at most one setting per type remains. Items that
        /// are not setting factories, or that create no setting, are passed over. Always returns an
        /// array, empty when nothing qualifies.
        /// </summary>
        public static IImageFilterSetting[] GetFileNameFilterSettings(FileNamingScheme fileNamingScheme)
        {
            var fileFilters = new Dictionary<Guid, IImageFilterSetting>();

            for (var i = 0; i < fileNamingScheme.Count; i++)
            {
                var dir = fileNamingScheme.GetItem(i);
                if (dir.IsDirectory == false)
                {
                    AppendFileNameFilterItem(fileFilters, dir as IImageFilterSettingFactory);

                    if (dir is NamingGroupSchemeItem group)
                    {
                        foreach (var item in group.Items)
                        {
                            AppendFileNameFilterItem(fileFilters, item as IImageFilterSettingFactory);
                        }
                    }
                }
            }

            return fileFilters.Values.ToArray();
        }

        /// <summary>
        /// Returns null when job separation is off or has no filters. Otherwise it returns the
        /// current filter as the first level and, when a child level with a current filter exists,
        /// that filter as the second level; deeper child levels are not read.
        /// </summary>
        private static IImageFilterSetting[] GetFolderNameFilterSettings(JobSeparationSetting jobSeparationSetting)
        {
            List<IImageFilterSetting> folderFilterSettings = null;
            if (jobSeparationSetting.UseJobSeparation && jobSeparationSetting.FilterCount > 0)
            {
                folderFilterSettings =
                    new List<IImageFilterSetting>()
                    {
                        jobSeparationSetting.CurrentFilter
                    };
                if (jobSeparationSetting.Child != null && jobSeparationSetting.Child.CurrentFilter != null)
                {
                    folderFilterSettings.Add(jobSeparationSetting.Child.CurrentFilter);
                }
            }

            return folderFilterSettings?.ToArray();
        }

        /// <summary>
        /// Copies every index setting in order, so the result is never null.
        /// </summary>
        private static IImageFilterSetting[] GetIndexFilterSettings(UserIndexSetting userIndexSetting)
        {
            List<IImageFilterSetting> indexFilterSettings = new List<IImageFilterSetting>();
            for (int i = 0; i < userIndexSetting.FilterCount; i++)
            {
                IImageFilterSetting filterSetting = userIndexSetting.GetItem(i);
                indexFilterSettings.Add(filterSetting);
            }
            return indexFilterSettings?.ToArray();
        }

        /// <summary>
        /// Does nothing for a null factory or a null setting; otherwise stores the setting under
        /// its type id, replacing any earlier one.
        /// </summary>
        private static void AppendFileNameFilterItem(Dictionary<Guid, IImageFilterSetting> fileFilter, IImageFilterSettingFactory factory)
        {
            IImageFilterSetting filter = factory?.CreateFilterSetting();
            if (filter != null)
            {
                fileFilter[filter.TypeId] = filter;
            }
        }

        /// <summary>
        /// Returns the live folder setting list, not a copy, so changes made to it affect later
        /// runs; the list is null when job separation is off.
        /// </summary>
        public List<IImageFilterSetting> GetSeparationSettings()
        {
            return _folderFilterSettings;
        }
    }
}
