/*
 * Turns a list of scanned pages into one or more output files, splitting them at separator pages
 * and passing each batch to a format-specific encoder. Callers add pages with AddSourceFile and
 * then call Save. Save builds a FileNameGenerator and walks the pages in order. For each page it
 * decides whether to skip it (deleted separator, blank page, duplex backside of a separator) or
 * encode it. It flushes the current encoder into a file whenever a separator starts a new job.
 * Per-page text properties are copied into the name generator for naming, encoders come from a
 * cached factory keyed by MIME type and configured from SaveSetting, and the manager passes itself
 * to each encoder as the store behind ResultFiles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Text;
using Mivolix.Imaging;
using Mivolix.Imaging.IO;
using Mivolix.DocumentCaptureCore;
using System.ComponentModel;
using System.Globalization;
using System.Diagnostics;
using DocumentCaptureCore;

namespace DocumentCapture
{
    /// <summary>
    /// An encoder manager represents a directory to save a file.
    /// </summary>
    public class FileEncodeManager : IFileNameStore
    {
        /// <summary>
        /// Cached encoder factory; it stays null until CreateFactory loads it successfully, so a
        /// failed load is tried again on the next call.
        /// </summary>
        private IFileEncoderFactory2 _factory;

        #region Fields

        /// <summary>
        /// The default file name multi-pages encoder can save.
        /// </summary>
        public const int MultiPageMax = 999;

        /// <summary>
        /// Pages to save, in the order added through AddSourceFile; every index used by Save, the
        /// name generator and the property helpers refers to this list.
        /// </summary>
        private readonly List<IImageFile> sources = new List<IImageFile>();
        /// <summary>
        /// Number of pages actually passed to the current encoder; SavePages resets it to zero, and
        /// DoSave reads it to tell the name generator whether the file just written has any pages.
        /// </summary>
        private int pageCount;
        /// <summary>
        /// Used as a set of output file names: keys are the names, values are always empty, and
        /// AddFileName ignores duplicates.
        /// </summary>
        private readonly Dictionary<string, string> fileNames = new Dictionary<string, string>();
        /// <summary>
        /// When not null, SetupNamingEngine uses it in place of the setting's naming scheme and
        /// clears the base directory.
        /// </summary>
        private readonly FileNamingScheme customNameScheme;
        /// <summary>
        /// Fraction of pages reached so far, (i + 1) / count, updated at the top of each Save
        /// iteration.
        /// </summary>
        private double totalProgress;
        /// <summary>
        /// Fraction of pages already written to finished files, set by DoSave after each flush;
        /// with totalProgress it bounds the range an encoder's own percentage is mapped into.
        /// </summary>
        private double prevProgress;
        #endregion

        #region Events
        /// <summary>
        /// A listener of this event will get noticed the progress when encoding.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;
        #endregion

        #region Properties

        /// <summary>
        /// The list of result files.
        /// </summary>
        public IEnumerable<string> ResultFiles
        {
            get
            {
                // Only keys are returned; the values in fileNames carry no data.
                foreach (string fileName in this.fileNames.Keys)
                {
                    yield return fileName;
                }
            }
        }

        /// <summary>
        /// Registry root to save user preference.
        /// </summary>
        public string SaveRegistryRoot { get; set; }

        #endregion

        public FileEncodeManager(FileNamingScheme customNameScheme)
        {
            // Formatting 0 with D4 gives a four-digit suffix, 0000.
            this.SaveRegistryRoot = "Software\\Mivolix\\Easy Photo Scan\\CustomProject" + 0.ToString("D4", CultureInfo.InvariantCulture);
            this.customNameScheme = customNameScheme;
        }

        public FileEncodeManager()
        {
            this.SaveRegistryRoot = "Software\\Mivolix\\Document Capture\\CustomProject" + 0.ToString("D4", CultureInfo.InvariantCulture);
        }

        #region Sync
        /// <summary>
        /// UIからFilter情報を取得します。
        /// </summary>
        /// <param name="setting"></param>
        /// <param name="encoderUI"></param>
        public static void SyncFromUI(SaveSetting setting, IFileEncoderUI encoderUI)
        {
            // Copies every encoder UI setting into the save setting as a string under the current
            // format, the reverse direction of SyncToUI.
            for (int i = 0; i < encoderUI.Settings.Count; i++)
            {
                string key = encoderUI.Settings.GetKey(i);
                object value = encoderUI.Settings.GetValue(key);

                // Do not include the search language to the old file format setting.
                if ((setting.Format == SaveFormat.PDF)
                    && !OcrEngineConfiguration.Instance.IsSearchablePDFSuppoted
                    && key == "LanguageName" && value.ToString() == "n/a")
                {
                    // Do nothing.
                }
                else
                {
                    // Reached for every key except the placeholder language value that SyncToUI
                    // writes for PDF when searchable PDF is unavailable, so that placeholder is
                    // never stored.
                    setting.FileFormatSettings.SetData(setting.Format,
                                                       key,
                                                       value.ToString());
                }
            }
        }

        /// <summary>
        /// Looks up a version-specific default first and falls back to the plain key; for example
        /// key X with version 3 tries V3_X, then X. Version 1 only ever uses the plain key.
        /// </summary>
        private static object GetCustomValue(IFileEncoderUI encoderUI, string key, int version)
        {
            object value = null;
            if (version != 1)
            {
                value = encoderUI.Settings.GetValue("V" + version.ToString() + "_" + key);
            }

            if (value == null)
            {
                value = encoderUI.Settings.GetValue(key);
            }
            return value;
        }

        /// <summary>
        /// Filter情報をUIにセットします。
        /// </summary>
        /// <param name="setting"></param>
        /// <param name="encoderUI"></param>
        public static void SyncToUI(SaveSetting setting, IFileEncoderUI encoderUI)
        {
            // For each UI key, the current UI value serves as the default and also decides how the
            // stored string is parsed.
            for (int i = 0; i < encoderUI.Settings.Count; i++)
            {
                string key = encoderUI.Settings.GetKey(i);
                object defaultValue = GetCustomValue(encoderUI, key, setting.FileFormatSettingsVer);

                // Do not include the search language to the old file format setting.
                if ((setting.Format == SaveFormat.PDF)
                    && !OcrEngineConfiguration.Instance.IsSearchablePDFSuppoted
                    && key == "LanguageName")
                {
                    // PDF without searchable-PDF support gets the placeholder language instead of
                    // a stored value, matching what SyncFromUI leaves out.
                    encoderUI.Settings.SetValue(key, "n/a");
                }
                else
                {
                    // Returns the stored string for this format and key, or the default's text
                    // when nothing is stored.
                    string text = setting.FileFormatSettings.GetData(setting.Format,
                                                                     key, defaultValue.ToString());
                    // A malformed stored string throws during parsing and is caught below, so the
                    // UI keeps its current value for that key.
                    try
                    {
                        // Only int, bool and string defaults are written back; a value of any
                        // other type leaves the UI setting as it was.
                        if (defaultValue is int)
                        {
                            encoderUI.Settings.SetValue(key, int.Parse(text, CultureInfo.InvariantCulture));
                        }
                        else if (defaultValue is bool)
                        {
                            encoderUI.Settings.SetValue(key, bool.Parse(text));
                        }
                        else if (defaultValue is string)
                        {
                            encoderUI.Settings.SetValue(key, text);
                        }
                    }
                    catch (Exception)
                    {
                        // to avoid app down
                    }
                }
            }
        }
        #endregion

        #region Factory methods

        /// <summary>
        /// Loads the factory type from ImageEncoder.dll on first use and caches it; every
        /// exception, including a missing or invalid assembly, is swallowed and yields null, which
        /// CreateEncoderUI and IsValidEncoder check for.
        /// </summary>
        protected virtual IFileEncoderFactory2 CreateFactory()
        {
            try
            {
                if (_factory != null)
                    return _factory;

                return _factory = (IFileEncoderFactory2)ProjectUtility.CreateInstance
                                  (
                                      "ImageEncoder.dll", "Mivolix.Imaging.IO.FileEncoderFactory2"
                                  );
            }
            catch (IOException) { }
            catch (BadImageFormatException) { }
            catch (TypeLoadException) { }
            catch (Exception) { }
            return null;
        }

        #endregion

        #region JobSeparation
        /// <summary>
        /// True only when the page carries a bool IsSeparator property set to true and job
        /// separation is enabled; a missing or non-bool property counts as a normal page.
        /// </summary>
        private static bool IsSeparatorObject(SaveSetting setting, object oIsSeparator)
        {
            return oIsSeparator != null && oIsSeparator is bool
                   && setting.JobSeparationSettings.UseJobSeparation && (bool)oIsSeparator;
        }
        #endregion

        /// <summary>
        /// Annotation data created when saving images processed.
        /// </summary>
        public PageAnnotationList Annotations { get; private set; }

        /// <summary>
        /// Do saving process.
        /// </summary>
        public void Save(SaveSetting setting, FileNameRequiredDelegate fileNameRequired)
        {
            DCPLog.Info("FileEncoderManager.Save[START]");
            // The first encoder is created before the loop; SavePages replaces it after each
            // flush, so each output file gets a fresh encoder.
            IFileEncoder encoder = CreateEncoder(setting);
            var nameGenerator = this.SetupNamingEngine(setting, fileNameRequired);
            // Backside flags are copied into the name generator by source index before any page is
            // processed.
            this.SetBacksidePageOfDuplex(nameGenerator);
            int i = 0;
            // pageIndex counts pages offered to the current output file while i indexes sources;
            // pageIndex drops back to 0 whenever a file is flushed.
            int pageIndex = 0;
            this.prevProgress = 0;
            // when filter is OR condition, branch saving of different PageProperty. pre=key valid cur=key invalid, save per file as separate
            Dictionary<Guid, bool> curPageHasKeys = new Dictionary<Guid, bool>();
            // support multi filter setting, use 2 level key store property.
            Guid prevFilterKey = (setting.JobSeparationSettings?.CurrentFilter?.IndexKey is Guid key) ? key : Guid.Empty;
            // Child filter key for nested separation, or Guid.Empty without a child filter; when
            // both keys are Guid.Empty they share one dictionary entry below.
            Guid prevFilterKeyChild = (setting.JobSeparationSettings?.Child?.CurrentFilter?.IndexKey is Guid key2) ? key2: Guid.Empty;
            for (; i < this.sources.Count; i++)
            {
                // Example: with 4 sources, page i = 1 sets totalProgress to 0.5.
                this.totalProgress = (double)(i + 1) / this.sources.Count;

                if (i > 0)
                {
                    // 前ページのファイル保存条件を取得
                    curPageHasKeys[prevFilterKey] = (this.sources[i - 1].GetProperty(prevFilterKey.ToString()) is bool);
                    // A page has a key when it holds a bool property named by the filter's Guid;
                    // ShouldDeleteBacksideOfDuplexSeparator reads these flags for the current
                    // page. When both keys are equal, this line overwrites the previous one.
                    curPageHasKeys[prevFilterKeyChild] = (this.sources[i - 1].GetProperty(prevFilterKeyChild.ToString()) is bool);
                }
                bool isSeparator = false;
                // Filter条件でSeparatorの場合
                object oIsSeparator = this.sources[i].GetProperty("IsSeparator");
                if (IsSeparatorObject(setting, oIsSeparator))
                {
                    isSeparator = true;
                    // A separator first flushes the pages collected so far, then is itself offered
                    // as page 0 of the next file, where it may still be skipped.
                    if (pageIndex > 0)
                    {
                        // SavePages receives i, so the name generator's file base index becomes
                        // the index of the separator page.
                        encoder = this.SavePages(setting, encoder, nameGenerator, i);
                        pageIndex = 0;
                    }
                }
                else if (this.IsMultiPageMax(setting, pageIndex))
                {
                    // multipage上限時
                    encoder = this.SavePages(setting, encoder, nameGenerator, i);
                    pageIndex = 0;
                }
                // Skipped pages still advance pageIndex, so pageIndex counts pages offered to this
                // file while pageCount counts those encoded.
                this.AddImageSourceToEncoder(this.sources[i], setting, encoder, nameGenerator, i, pageIndex, curPageHasKeys, isSeparator);
                // Properties are stored under pageIndex, the position within the current file, not
                // under the source index.
                this.UpdateFilePropertyDatabase(nameGenerator, i, pageIndex);
                pageIndex++;
            }
            // Flushes the last batch with i equal to sources.Count; with no sources nothing is
            // saved here.
            if (pageIndex > 0)
            {
                encoder = this.SavePages(setting, encoder, nameGenerator, i);
            }
            // Built after all files are written, pairing each source page with the file name the
            // generator reports for it.
            this.Annotations = AnnotationGenerator.CreateAnnotationList(setting, this.sources, GetOutputFileNamesForPage(this.sources, nameGenerator));
            DCPLog.Info("FileEncoderManager.Save[END]");
        }


        /// <summary>
        /// Returns one entry per source page, in source order, so index i of the result matches
        /// sources[i].
        /// </summary>
        private static List<string> GetOutputFileNamesForPage(List<IImageFile> pages, FileNameGenerator fgn)
        {
            var result = new List<string>();
            for (int i = 0; i < pages.Count; i++)
            {
                result.Add(fgn.GetSavedFileName(i));
            }
            return result;
        }

        /// <summary>
        /// Deleted separators and blank pages are marked skipped in the name generator; any other
        /// page goes to the encoder and increments pageCount. The separator rule is checked before
        /// the blank rule.
        /// </summary>
        private void AddImageSourceToEncoder(IImageFile file, SaveSetting setting, IFileEncoder encoder, FileNameGenerator fgn, int sourceIndex, int pageIndex, Dictionary<Guid, bool> prevPageHasKeys, bool isSeparator)
        {
            if (ShouldDeleteSeparatorPage(file, setting.JobSeparationSettings, isSeparator, sourceIndex, prevPageHasKeys))
            {
                fgn.SetSkipped(sourceIndex, pageIndex);
            }
            else if (IsBlankPage(sourceIndex))
            {
                fgn.SetSkipped(sourceIndex, pageIndex);
            }
            else
            {
                encoder.AddFile(this.sources[sourceIndex]);
                pageCount++;
            }
        }

        /// <summary>
        /// A page is dropped as blank only when its IsBlank property is true and it carries none of
        /// the recognized text properties; a blank-flagged page with text is kept.
        /// </summary>
        private bool IsBlankPage(int sourceIndex)
        {
            var file = sources[sourceIndex];
            object isBlank = file.GetProperty("IsBlank");

            if (isBlank != null && isBlank is bool && (bool)isBlank)
            {
                if (IsBlankImageFile(file))
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when the page holds any first-slot text property: a folder or file entry
        /// for each naming item ID, or the file barcode or OCR text. A property present with a null
        /// value counts as absent.
        /// </summary>
        private static bool IsBlankImageFile(IImageFile file)
        {
            bool hasNoBlankTargetText = false;

            // when no results enabled by filter, result is empty, all filter output kv is not exist, or exist but null.
            foreach (var id in NamingSchemeManager.ItemIDs)
            {
                hasNoBlankTargetText |= file.GetProperty($"Folder.{id}.00.Text") != null;
            }
            foreach (var id in NamingSchemeManager.ItemIDs)
            {
                hasNoBlankTargetText |= file.GetProperty($"File.{id}.00.Text") != null;
            }
            return file.GetProperty($"File.Barcode.00.Text") != null
                    || file.GetProperty($"File.OCR.00.Text") != null
                   || hasNoBlankTargetText;
        }

        /// <summary>
        /// Deletes a duplex backside when the previous page held the parent or child filter's key,
        /// the current page is a backside, and that level's DeleteBacksideOfSeparator is on; a
        /// fixed-page filter keeps the page. The parent level is checked first.
        /// </summary>
        private bool ShouldDeleteBacksideOfDuplexSeparator(IImageFile file, JobSeparationSetting setting, int sourceIndex, Dictionary<Guid, bool> prevPageHasKeys)
        {
            Guid prevFilterKey = setting.CurrentFilter?.IndexKey ?? Guid.Empty;
            // 前ページのファイル保存条件を取得
            bool isSeparatorOfDuplex = IsBacksidePageOfDuplex(sourceIndex) && setting.DeleteBacksideOfSeparator;
            if (prevPageHasKeys.ContainsKey(prevFilterKey) && prevPageHasKeys[prevFilterKey] && isSeparatorOfDuplex)
            {
                // Equivalent to returning whether the filter is not a fixed-page filter.
                return setting.CurrentFilter is FixedPageFilterSetting fix ? false : true;
            }

            Guid prevFilterKeyChild = setting.Child?.CurrentFilter?.IndexKey ?? Guid.Empty;
            isSeparatorOfDuplex = IsBacksidePageOfDuplex(sourceIndex) && (setting.Child?.DeleteBacksideOfSeparator ?? false);
            if (prevPageHasKeys.ContainsKey(prevFilterKeyChild) && prevPageHasKeys[prevFilterKeyChild] && isSeparatorOfDuplex)
            {
                return setting.Child?.CurrentFilter is FixedPageFilterSetting fix2 ? false : true;
            }
            return false;
        }

        /// <summary>
        /// Copies each known string property of sources[sourceIndex] into the name generator under
        /// pageIndex; missing or non-string values are left untouched. Barcode slots 00 to 03 are
        /// copied at both folder and file level.
        /// </summary>
        private void UpdateFilePropertyDatabase(FileNameGenerator fgn, int sourceIndex, int pageIndex)
        {
            for (int i = 0; i < 4; i++)
            {
                this.UpdateKey(fgn, sourceIndex, pageIndex,
                                "Folder.Barcode." + i.ToString("D2", CultureInfo.InvariantCulture) + ".Text");
            }

            foreach (Guid id in NamingSchemeManager.ItemIDs)
            {
                this.UpdateKey
                    (fgn, sourceIndex, pageIndex, "Folder." + id.ToString() + ".Text");
            }

            foreach (Guid id in NamingSchemeManager.ItemIDs)
            {
                // Second set of folder-level keys, with the same item IDs under the Folder.1
                // prefix.
                this.UpdateKey
                    (fgn, sourceIndex, pageIndex, "Folder.1." + id.ToString() + ".Text");
            }

            for (int i = 0; i < 4; i++)
            {
                this.UpdateKey(fgn, sourceIndex, pageIndex,
                                "File.Barcode." + i.ToString("D2", CultureInfo.InvariantCulture) + ".Text");
            }

            foreach (Guid id in NamingSchemeManager.ItemIDs)
            {
                this.UpdateKey
                    (fgn, sourceIndex, pageIndex, "File." + id.ToString() + ".Text");
            }

            // Only the first OCR slot, 00, is copied at file level.
            this.UpdateKey(fgn, sourceIndex, pageIndex,
                            "File.OCR." + 0.ToString("D2", CultureInfo.InvariantCulture) + ".Text");

            // Re-applies all backside flags by source index after each page's properties are
            // stored.
            SetBacksidePageOfDuplex(fgn);
        }

        /// <summary>
        /// sequencial check of separation setting value
        /// </summary>
        private bool ShouldDeleteSeparatorPage(IImageFile file, JobSeparationSetting setting, bool currentIsSeparator, int sourceIndex, Dictionary<Guid, bool> prevPageHasKeys)
        {
            // Checks the parent level, then the child level, then the duplex-backside rule; a
            // fixed-page filter at an enabled level returns false at once and keeps the page.
            if (setting.UseJobSeparation && setting.DeleteSeparatorPage)
            {
                // item:logo, format:JPEG, deleteseparartor:false => save separated page
                if (setting.CurrentFilter is FixedPageFilterSetting)
                {
                    return false;
                }

                // 自ページのファイル保存条件を取得
                if (file.GetProperty(setting.CurrentFilter?.IndexKey.ToString() ?? Guid.Empty.ToString()) is bool)
                {
                    // The page is the separator matched by the filter when it holds a bool under
                    // the filter's Guid; without a filter, the Guid.Empty string is looked up.
                    return true;
                }
            }

            // Runs whether or not the parent level is enabled; the null-conditional chain makes it
            // false when there is no child setting.
            if (setting?.Child?.DeleteSeparatorPage is true)
            {
                // item:logo, format:JPEG, deleteseparartor:false => save separated page
                if (setting.Child?.CurrentFilter is FixedPageFilterSetting)
                {
                    return false;
                }
                if (file.GetProperty(setting.Child?.CurrentFilter?.IndexKey.ToString() ?? Guid.Empty.ToString()) is bool)
                {
                    return true;
                }
            }
            return this.ShouldDeleteBacksideOfDuplexSeparator(file, setting, sourceIndex, prevPageHasKeys);
        }

        /// <summary>
        /// Writes the pending pages to a file and returns a new encoder for the next file.
        /// </summary>
        private IFileEncoder SavePages(SaveSetting setting, IFileEncoder encoder, FileNameGenerator fgn, int sourceIndex)
        {
            DCPLog.Info("");
            DoSave(encoder, fgn, sourceIndex);

            encoder = this.CreateEncoder(setting);
            // Reset only after DoSave, which reads pageCount to report whether the file had pages.
            this.pageCount = 0;
            return encoder;
        }

        /// <summary>
        /// Integer percentage of sources handled; 3 of 4 gives 75, and an empty list gives 100
        /// instead of dividing by zero.
        /// </summary>
        private int GetProgressPercentage(int sourceIndex)
        {
            if (this.sources.Count == 0)
            {
                return 100;
            }
            return sourceIndex * 100 / this.sources.Count;
        }

        /// <summary>
        /// True only for a bool true Duplex.Backside property; a missing value counts as a front
        /// side.
        /// </summary>
        private bool IsBacksidePageOfDuplex(int sourceIndex)
        {
            object oIsBackside = this.sources[sourceIndex].GetProperty("Duplex.Backside");
            return oIsBackside is bool && (bool)oIsBackside;
        }

        /// <summary>
        /// Always returns false, so Save starts a new file only at separators.
        /// </summary>
        private bool IsMultiPageMax(SaveSetting setting, int pageIndex)
        {
            return false;
        }

        /// <summary>
        /// Stores each page's Duplex.Backside flag in the generator under its source index; pages
        /// without a bool flag are left out.
        /// </summary>
        private void SetBacksidePageOfDuplex(FileNameGenerator fgn)
        {

            for (int i = 0; i < this.sources.Count; i++)
            {
                object oIsBackside = this.sources[i].GetProperty("Duplex.Backside");

                if (oIsBackside is bool)
                {
                    fgn.SetValue(i, "Duplex.Backside", oIsBackside);
                }
            }
        }

        /// <summary>
        /// Begin and End bracket one output file in the name generator, End getting whether any
        /// page was encoded; afterwards FileBaseIndex and prevProgress move to the page that starts
        /// the next file.
        /// </summary>
        private void DoSave(IFileEncoder encoder, FileNameGenerator nameGenerator, int sourceIndex)
        {
            Stopwatch sw = new Stopwatch();
            nameGenerator?.Begin();
            DCPLog.Info("FileEncoderManager.DoSave [START]");
            if (this.sources.Count > 0)
            {
                sw.Start();
                // The manager is passed as the file name store, so written names can land in
                // fileNames.
                encoder.Save(nameGenerator, this);
                sw.Stop();
            }
            DCPLog.Info($"FileEncoderManager.DoSave[{sw.ElapsedMilliseconds}ms]");
            nameGenerator?.End(this.pageCount > 0);
            nameGenerator.FileBaseIndex = sourceIndex;
            // Example: sourceIndex 1 of 4 sources sets prevProgress to 0.5.
            this.prevProgress = (double)(sourceIndex + 1) / (double)this.sources.Count;
        }

        #region Save CSV Log
        /// <summary>
        /// Writes one CSV header and then one row per source page, using the generator's saved name
        /// for each page.
        /// </summary>
        private void OutputCSVLog(SaveSetting setting, FileNameGenerator fng)
        {
            // Logger drops every write when logging is off or the file cannot be opened, so this
            // code runs the same either way.
            using (Logger log = new Logger(setting))
            {
                int i = 0;
                log.Write("Page,IsSeparator,IsDeleted,SeparatorBarcode0,SeparatorBarcode1,SeparatorBarcode2,SeparatorBarcode3,SeparatorOCR,FileBarcode0,FileBarcode1,FileBarcode2,FileBarcode3,FileOCR,Date,OutputFile");
                for (; i < sources.Count; i++)
                {
                    bool isSeparator = AnnotationGenerator.IsSeparator(setting, sources[i]);
                    bool isDeleted = AnnotationGenerator.IsDeleted(setting, isSeparator);
                    this.WriteLog(log, i, isSeparator, isDeleted, fng.GetSavedFileName(i));
                }
            }
        }

        /// <summary>
        /// Each field is quoted and followed by a comma; empty properties become a bare comma and
        /// deleted pages get an empty file name, so every row keeps the header's fifteen columns.
        /// Example start: "1","False","False",
        /// </summary>
        private void WriteLog(Logger log, int sourceIndex, bool isSeparator, bool isDeleted, string fileName)
        {
            StringBuilder csv = new StringBuilder(
                    "\"" + (sourceIndex + 1).ToString(CultureInfo.InvariantCulture)
                    + "\",\"" + isSeparator.ToString() + "\",");


            csv.Append("\"" + isDeleted.ToString() + "\",");

            for (int i = 0; i < 4; i++)
            {
                string prop = "Folder.Barcode." + i.ToString("D2", CultureInfo.InvariantCulture) + ".Text";
                csv.Append(GetCSVFormatedProperty(sourceIndex, prop));
            }

            {
                string prop = "Folder.OCR." + 0.ToString("D2", CultureInfo.InvariantCulture) + ".Text";
                csv.Append(GetCSVFormatedProperty(sourceIndex, prop));
            }

            for (int i = 0; i < 4; i++)
            {
                string prop = "File.Barcode." + i.ToString("D2", CultureInfo.InvariantCulture) + ".Text";
                csv.Append(GetCSVFormatedProperty(sourceIndex, prop));
            }

            {
                string prop = "File.OCR." + 0.ToString("D2", CultureInfo.InvariantCulture) + ".Text";
                csv.Append(GetCSVFormatedProperty(sourceIndex, prop));
            }


            {
                // Time the row is written, in ISO 8601 form with offset.
                DateTime date = DateTime.Now;
                csv.Append("\"" + date.ToString("yyyy-MM-ddTHH:mm:ssK", CultureInfo.InvariantCulture) + "\",");
            }

            if (!isDeleted)
            {
                csv.Append("\"" + fileName + "\"");
            }

            // Line breaks inside recognized text become the two characters backslash and n,
            // keeping each page on one CSV line.
            log.Write(csv.ToString().Replace(Environment.NewLine, "\\n"));
        }

        /// <summary>
        /// Casts the property to string; null or empty gives an empty field.
        /// </summary>
        private string GetCSVFormatedProperty(int sourceIndex, string prop)
        {
            prop = (string)sources[sourceIndex].GetProperty(prop);
            if (String.IsNullOrEmpty(prop))
            {
                return ",";
            }
            return "\"" + prop + "\",";
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Maps the encoder's 0 to 100 into the slice of overall progress between prevProgress and
        /// totalProgress; example: prevProgress 0.5, totalProgress 1.0 and encoder 40 give 0.5 × 40
        /// + 50 = 70. The result is capped at 100.
        /// </summary>
        private void encoder_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            int progress = (int)((((this.totalProgress - this.prevProgress) * e.ProgressPercentage) + (this.prevProgress * 100)));
            progress = Math.Min(100, progress);

            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(progress, null));
        }
        #endregion

        /// <summary>
        /// Out-of-range indexes and non-string values are ignored, so the generator keeps any
        /// earlier value for that key and page.
        /// </summary>
        private void UpdateKey(FileNameGenerator fgn, int sourceIndex, int pageIndex, string key)
        {
            if (sourceIndex >= 0 && sourceIndex < this.sources.Count)
            {
                object oValue = this.sources[sourceIndex].GetProperty(key);

                if (oValue != null && oValue is string)
                {
                    fgn.SetValue(pageIndex, key, oValue);
                }
            }
        }

        /// <summary>
        /// Create a FileNameGenerator.
        /// </summary>
        /// <param name="saveSetting">A SaveSetting reference.</param>
        /// <param name="fileNameRequired">Event handler for filenaem request.</param>
        public static FileNameGenerator CreateFileNameGenerator(SaveSetting saveSetting, FileNameRequiredDelegate fileNameRequired)
        {
            // Depth is 1 only when the parent separation creates folders and a child separation is
            // also enabled; otherwise it is 0.
            int startSeparationDepth = 0;

            if (saveSetting.JobSeparationSettings.UseJobSeparation
                && saveSetting.JobSeparationSettings.Action == SeparatorAction.CreateFolder)
            {
                if (saveSetting.JobSeparationSettings.Child?.UseJobSeparation ?? false)
                {
                    startSeparationDepth++;
                }
            }

            // Changes the naming scheme items inside saveSetting before the generator takes the
            // scheme.
            UpdateSeparationToNameFilterProperty(saveSetting);

            FileNameGenerator fileNameGenerator = new FileNameGenerator
            {
                Format = saveSetting.Format,
                BaseDirectory = saveSetting.GetSaveFolder(),
                NamingScheme = saveSetting.FileNamingScheme,
                StartSeparationDepth = startSeparationDepth,
                DefaultFileNameCreationMode = saveSetting.FileNameCreationMode,
            };
            if (fileNameRequired != null)
            {
                fileNameGenerator.FileNameRequired += fileNameRequired;
            }

            return fileNameGenerator;
        }

        /// <summary>
        /// Walks the scheme in order: the first directory item gets the parent filter's recognition
        /// settings and every directory item gets the child filter's. Example: items [dir, file,
        /// dir] with both levels on give item 0 parent then child, item 2 child, item 1 nothing.
        /// </summary>
        private static void UpdateSeparationToNameFilterProperty(SaveSetting saveSetting)
        {
            int separationDepth = 0;
            for (int i = 0; i < saveSetting.FileNamingScheme.Count; i++)
            {
                if (saveSetting.FileNamingScheme.GetItem(i).IsDirectory)
                {
                    if (saveSetting.JobSeparationSettings.UseJobSeparation && separationDepth == 0)
                    {
                        ApplyTextLimit(saveSetting.JobSeparationSettings.CurrentFilter, saveSetting.FileNamingScheme.GetItem(i));
                    }
                    if (saveSetting.JobSeparationSettings.Child?.UseJobSeparation ?? false)
                    {
                        ApplyTextLimit(saveSetting.JobSeparationSettings.Child?.CurrentFilter, saveSetting.FileNamingScheme.GetItem(i));
                    }

                    separationDepth++;
                }
            }
        }

        /// <summary>
        /// Recurses into group items first, then copies barcode or OCR settings only when the
        /// filter type matches the item type; mismatched pairs stay unchanged.
        /// </summary>
        private static void ApplyTextLimit(IImageFilterSetting currentFilter, INamingSchemeItem item)
        {
            if (item is NamingGroupSchemeItem group)
            {
                foreach (var child in group.Items)
                {
                    ApplyTextLimit(currentFilter, child);
                }
            }
            if (item is BarcodeCharacterNamingItem barcodeItem)
            {
                if (currentFilter is BarcodeFilterSetting barcodeSetting)
                {
                    barcodeItem.BarcodeSettings = barcodeSetting.BarcodeSettings;
                }
            }
            if (item is OcrCharacterNamingItem ocrItem)
            {
                if (currentFilter is OcrFilterSetting ocrSetting)
                {
                    ocrItem.OcrSettings = ocrSetting.OcrSettings;
                }
            }
        }

        /// <summary>
        /// The file system, base directory and scheme are all set before Initialize, which runs
        /// last so it sees the final values.
        /// </summary>
        private FileNameGenerator SetupNamingEngine(SaveSetting setting, FileNameRequiredDelegate fileNameRequired)
        {
            var fileNameGenerator = CreateFileNameGenerator(setting, fileNameRequired);
            if (this.FileSystem != null)
            {
                fileNameGenerator.FileSystem = this.FileSystem;
            }

            // BuildFile do not have job separation settings
            if (customNameScheme != null)
            {
                // A custom scheme replaces the setting's scheme and clears the base directory to
                // empty.
                fileNameGenerator.BaseDirectory = string.Empty;
                fileNameGenerator.NamingScheme = this.customNameScheme;
            }
            else
            {
                fileNameGenerator.NamingScheme = setting.FileNamingScheme;
            }

            fileNameGenerator.Initialize();
            return fileNameGenerator;
        }

        /// <summary>
        /// VSTS2450: For testing purpose, application will set a customized factory when this property set. 
        /// Otherwise, the application will call FileEncoderFactory instead.
        /// </summary>
        public Func<IFileEncoder> EncoderFactoryMethod { get; set; }

        /// <summary>
        /// When set, replaces the file system the name generator uses.
        /// </summary>
        public IFileSystem FileSystem { get; set; }

        /// <summary>
        /// Create a file encoder.
        /// </summary>
        /// <param name="setting">The save setting holding the target file format.</param>
        public IFileEncoder CreateEncoder(SaveSetting setting)
        {
            IFileEncoder encoder = null;

            // VSTS2450:
            if (this.EncoderFactoryMethod != null)
            {
                // A caller-supplied factory takes precedence; encoders from it get no progress
                // handler, format settings or registry base from here.
                return this.EncoderFactoryMethod();
            }

            if (setting.Format == SaveFormat.PNG)
            {
                // PNG bypasses the factory and its MIME mapping.
                return this.CreatePngEncoder();
            }

            string mimeType = GetMimeType(setting.Format);
            // CreateFactory is called again for the UI; it is cached, so both calls use the same
            // instance.
            encoder = this.CreateFactory().CreateEncoder(mimeType);
            if (encoder != null)
            {
                IFileEncoderUI ui = this.CreateFactory().CreateEncoderUI(mimeType);
                if (ui != null)
                {
                    // Saved settings are loaded into a fresh encoder UI, whose settings go to the
                    // encoder as FormatSettings.
                    SyncToUI(setting, ui);
                    encoder.SetEncoderProperty("FormatSettings", ui.Settings);
                }
                encoder.ProgressChanged += this.encoder_ProgressChanged;
                encoder.SetEncoderProperty("RegistryBase", SaveRegistryRoot);
            }
            return encoder;
        }

        private IFileEncoder CreatePngEncoder()
        {
            PngEncoder encoder = new PngEncoder();
            encoder.ProgressChanged += this.encoder_ProgressChanged;
            return encoder;
        }

        public IFileEncoderUI CreateEncoderUI(SaveFormat format)
        {
            IFileEncoderFactory2 factory = this.CreateFactory();
            if (factory != null)
            {
                return factory.CreateEncoderUI(GetMimeType(format));
            }
            return null;
        }

        /// <summary>
        /// For DOCX, PPTX and XLSX without built-in office support, asks the factory to validate
        /// the encoder with the window's handle; every other case, including a null factory,
        /// returns true.
        /// </summary>
        public bool IsValidEncoder(SaveFormat format, FrameworkElement window)
        {
            //MSオフィスの利用有無を確認をする
            switch (format)
            {
                case SaveFormat.DOCX:
                case SaveFormat.PPTX:                
                case SaveFormat.XLSX:
                    if (!OcrEngineConfiguration.Instance.IsNuanceOfficeSupported)
                    {
                        IFileEncoderFactory2 factory = this.CreateFactory();
                        // Gets the native handle of the window hosting the given element, which
                        // the factory's validation takes.
                        HwndSource s = (HwndSource)PresentationSource.FromVisual(window);
                        if (factory != null)
                        {
                            return factory.ValidateEncoder(GetMimeType(format), s.Handle);
                        }
                    }
                    break;
                default:
                    break;

            }
            return true;
        }

        /// <summary>
        /// Maps a format to the MIME type the factory is keyed by; PNG shares the BMP type, the /2
        /// variants are chosen when the matching OcrEngineConfiguration flag is set, and unknown
        /// formats give an empty string.
        /// </summary>
        private static string GetMimeType(SaveFormat format)
        {
            switch (format)
            {
                case SaveFormat.BMP:
                case SaveFormat.PNG:
                    return "image/bmp";
                case SaveFormat.PDF:
                    if (OcrEngineConfiguration.Instance.IsNuanceOcrEnabled)
                    {
                        return "application/pdf/2";
                    }
                    return "application/pdf";
                case SaveFormat.TIFF:
                    return "image/tiff";
                case SaveFormat.MultiTiff:
                    return "application/vnd.dcp.mtiff";
                case SaveFormat.JPEG:
                    return "image/jpeg";
                case SaveFormat.JPEG2000:
                    return "image/jp2";
                case SaveFormat.DOCX:
                    if (OcrEngineConfiguration.Instance.IsNuanceOfficeSupported)
                    {
                        return "application/vnd.openxmlformats-officedocument.wordprocessingml.document/2";
                    }
                    return "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
                case SaveFormat.XLSX:
                    if (OcrEngineConfiguration.Instance.IsNuanceOfficeSupported)
                    {
                        return "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet/2";
                    }
                    return "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                case SaveFormat.PPTX:
                    if (OcrEngineConfiguration.Instance.IsNuanceOfficeSupported)
                    {
                        return "application/vnd.openxmlformats-officedocument.presentationml.presentation/2";
                    }
                    return "application/vnd.openxmlformats-officedocument.presentationml.presentation";
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Pages must be added before Save; they are never removed.
        /// </summary>
        public void AddSourceFile(IImageFile imageFile)
        {
            sources.Add(imageFile);
        }

        /// <summary>
        /// Adding the same name twice keeps a single entry.
        /// </summary>
        public void AddFileName(string fileName)
        {
            if (!fileNames.ContainsKey(fileName))
            {
                fileNames.Add(fileName, string.Empty);
            }
        }

        #region Porting from PhotoScan.StagingArea

        /// <summary>
        /// Writes the CSV log; the file is opened only when logging is enabled, and writes are
        /// dropped when it is not open.
        /// </summary>
        internal class Logger : IDisposable
        {
            const string DefaultFileName = "savelog.csv";
            System.IO.StreamWriter sw = null;

            public Logger(SaveSetting setting)
            {
                string outputPath = setting.GetSaveFolder();
                // A non-zero mode selects the custom log folder, created if missing; an
                // IOException while creating it falls back to the save folder.
                if (AppGlobalSettings.Instance.LogLocationMode != 0)
                {
                    outputPath = AppGlobalSettings.Instance.CustomLogFolder;

                    if (!System.IO.Directory.Exists(outputPath))
                    {
                        try
                        {
                            System.IO.Directory.CreateDirectory(outputPath);
                        }
                        catch (System.IO.IOException)
                        {
                            outputPath = setting.GetSaveFolder();
                        }
                    }
                }

                string file = DefaultFileName;
                if (!string.IsNullOrEmpty(AppGlobalSettings.Instance.LogFileName))
                {
                    file = AppGlobalSettings.Instance.LogFileName;
                }

                if (AppGlobalSettings.Instance.ShouldOutputLog)
                {
                    try
                    {
                        // Overwrites any existing log and writes UTF-16; an IOException leaves sw
                        // null, so Write does nothing.
                        this.sw = new System.IO.StreamWriter(
                            System.IO.Path.Combine(outputPath, file), false, Encoding.Unicode);
                    }
                    catch (System.IO.IOException)
                    {
                    }
                }
            }

            public void Write(string text)
            {
                sw?.WriteLine(text);
            }

            public void Close()
            {
                if (this.sw != null)
                {
                    this.sw.Dispose();
                }
            }

            #region IDisposable Members
            public void Dispose()
            {
                Close();
            }
            #endregion
        }
        #endregion
    }
}
