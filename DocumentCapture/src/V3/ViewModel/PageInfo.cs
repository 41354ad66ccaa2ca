/*
 * Wraps one page of an ImageDatabase, identified by a Guid, as a bindable item for a preview list.
 * Size, resolution and index lookups go back to the database through FindIndex on that Guid, so
 * the page's position is recomputed on each read rather than stored. ApplyProperties rebuilds the
 * Properties collection from a JobContext's save settings. It reads recognition results (detected
 * text, rectangles, target areas, form candidates) from per-image keys shaped like
 * prefix.typeId[.NN].suffix and turns them into PageProperty items. The Bitmap getter serves a
 * weakly cached thumbnail; on a miss it loads one on a background task and raises PropertyChanged
 * when the load finishes. Drops of one page onto another are forwarded as a DropPageInfo to the
 * DoDropItem command.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.ObjectModel;
using DocumentCapture.V3.StorageModel;
using DocumentCaptureCore;
using DocumentCapture.V3.Behaviors;
using DocumentCapture.Utility;
using DcRectangle = Mivolix.DocumentCaptureCore.ImagingCore.DcRectangle;
using DcSize = Mivolix.DocumentCaptureCore.ImagingCore.DcSize;
using DcRectangleF = Mivolix.DocumentCaptureCore.ImagingCore.DcRectangleF;

namespace DocumentCapture.V3.ViewModel
{

    /// <summary>
    /// Change notifications are raised by hand from setters, from the dispatcher-aware helpers that
    /// rebuild Properties, and from background thumbnail continuations. Properties and Attributes
    /// are the collections the UI binds to.
    /// </summary>
    public class PageInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// First segment of database keys for job-separation results. Barcode and OCR builders
        /// append a nonzero depth after it, so a child level reads keys such as Folder.1.typeId.
        /// </summary>
        private const string FolderKey = "Folder";
        /// <summary>
        /// First segment of keys for file-naming results. Properties built with this prefix are
        /// created with isShow false.
        /// </summary>
        private const string FileKey = "File";
        /// <summary>
        /// First segment of user-index keys. The constant's text is User, so these keys look like
        /// User.typeId.NN.Text, with NN taken from the filter's index.
        /// </summary>
        private const string IndexKey = "User";

        private bool isFileBound = false;
        private bool isSepartor = false;
        private PreviewDropAcceptDescription dropAcceptDescription;
        private bool isSelected;
        private bool isDragEnable = true;
        /// <summary>
        /// Box the Bitmap getter fits thumbnails into. Pages larger than this in both directions
        /// are decoded at a reduced size.
        /// </summary>
        private Size thumbnialSize = new Size(200, 200);

        /// <summary>
        /// Page markers shown in the UI. AddJobSeparationProperty appends a BlankPage entry when a
        /// separator page was recorded as blank. ClearProperty does not touch this collection, so
        /// entries survive a call to ApplyProperties.
        /// </summary>
        public ObservableCollection<PageAttribute> Attributes { get; set; } = new ObservableCollection<PageAttribute>();

        /// <summary>
        /// Recognition results and page facts bound to the UI. ApplyProperties rebuilds the
        /// collection, UpdateForImageModified refreshes matching entries in place, and
        /// DetectedAreaBitmap scans it in order.
        /// </summary>
        public ObservableCollection<PageProperty> Properties { get; set; } = new ObservableCollection<PageProperty>();

        public event PropertyChangedEventHandler PropertyChanged;

        #region Init and Dispose

        /// <summary>
        /// Stores the database and id that every lookup keys on. It then attaches this page's
        /// drag-over and drop handlers to a fresh PreviewDropAcceptDescription, so each page acts
        /// as its own drop target.
        /// </summary>
        public PageInfo(ImageDatabase imageDatabase, System.Guid imageId)
        {
            this.database = imageDatabase;
            this.imageId = imageId;

            // For drag-and-drop
            this.PreviewDropAcceptDescription = new PreviewDropAcceptDescription();
            this.PreviewDropAcceptDescription.DragOver +=
                new PreviewDropAcceptDescription.PreviewDragEventHandler(DropAcceptDescription_DragOver);
            this.PreviewDropAcceptDescription.DragDrop +=
                new PreviewDropAcceptDescription.PreviewDragEventHandler(DropAcceptDescription_DragDrop);
        }

        /// <summary>
        /// Resolves the page's current index from its id on every call instead of caching it, then
        /// writes the key/value pair for that image.
        /// </summary>
        public void SetImageProperty(string key, object value)
        {
            var i = database.FindIndex(imageId);
            database.SetImageProperty(i, key, value);
        }

        /// <summary>
        /// Counterpart of SetImageProperty: resolves the index from the id and returns whatever
        /// object the database holds for the key, without any cast.
        /// </summary>
        public object GetImageProperty(string key)
        {
            var i = database.FindIndex(imageId);
            return database.GetImageProperty(i, key);
        }
        #endregion

        #region Drag and Drop

        /// <summary>
        /// Acts only on a PageInfo payload, and ignores a page dropped onto itself. Otherwise the
        /// dragged id, the target id and the insert position from the event args are packed into a
        /// DropPageInfo and passed to DoDropItem. Exceptions from reading the payload or running
        /// the command are swallowed, leaving the drop without effect.
        /// </summary>
        private void DropAcceptDescription_DragDrop(object sender, PreviewDragEventArgs e)
        {
            if (e.DragEventArgs.Data.GetDataPresent(typeof(PageInfo)))
            {
                try
                {
                    var draggedItem = (PageInfo)e.DragEventArgs.Data.GetData(typeof(PageInfo));
                    if (draggedItem == this) { return; }

                    var dropInfo = new PreviewWindowViewModel.DropPageInfo()
                    {
                        draggedId = draggedItem.ImageId,
                        droppedId = this.ImageId,
                        insertPos = e.InsertPos,
                    };
                    // DoDropItem may be unset. In that case the null-conditional call skips
                    // execution and nothing happens.
                    this.DoDropItem?.Execute(dropInfo);
                }
                catch { }
            }
        }
        /// <summary>
        /// Leaves the effects chosen by the drag source in place only when the drag allows Move and
        /// carries a PageInfo. Every other drag is marked None, so it cannot be dropped here.
        /// </summary>
        private void DropAcceptDescription_DragOver(object sender, PreviewDragEventArgs e)
        {
            if (e.DragEventArgs.AllowedEffects.HasFlag(DragDropEffects.Move)
                && e.DragEventArgs.Data.GetDataPresent(typeof(PageInfo)))
            {
                return;
            }

            e.DragEventArgs.Effects = DragDropEffects.None;
        }

        #endregion

        /// <summary>
        /// Update Image Properties (for the binding target resources)
        /// </summary>
        public void UpdateForImageModified(IStorageDirectory directory, int totalScanPageCount)
        {
            // The four directory-dependent values are computed once, with the invariant culture,
            // before the loop. They are then copied into whichever Properties entries carry a
            // matching id; entries with any other id keep their value.
            var dpn = PreviewUtilities.GetDocumentPageNumber(directory, this, CultureInfo.InvariantCulture);
            var tdpc = PreviewUtilities.GetTotalDocumentPageCount(directory, this, CultureInfo.InvariantCulture);
            var fnam = PreviewUtilities.GetFileName(directory, this, CultureInfo.InvariantCulture);
            var fpth = PreviewUtilities.GetFilePath(directory, this, CultureInfo.InvariantCulture);

            // Ids are compared with ordinal string equality against fixed names. Each check is a
            // separate if, but the names all differ, so each property receives at most one value.
            foreach (PageProperty p in this.Properties)
            {
                var id = p.PropertyId;
                if (id.Equals("DocumentPageNumber"))
                {
                    p.Value = dpn;
                }
                if (id.Equals("TotalDocumentPageCount"))
                {
                    p.Value = tdpc;
                }
                if (id.Equals("TotalScanPageCount"))
                {
                    // The scan page count comes from the caller rather than the directory and is
                    // formatted without culture separators, e.g. 1200 becomes "1200".
                    p.Value = totalScanPageCount.ToString(CultureInfo.InvariantCulture);
                }
                if (id.Equals("ImageWidth"))
                {
                    // Width and height are read live from the database through PageIndex, so they
                    // reflect the image as currently stored.
                    p.Value = this.PixelWidth.ToString(CultureInfo.InvariantCulture);
                }
                if (id.Equals("ImageHeight"))
                {
                    p.Value = this.PixelHeight.ToString(CultureInfo.InvariantCulture);
                }
                if (id.Equals("FileName"))
                {
                    p.Value = fnam;
                }
                if (id.Equals("FilePath"))
                {
                    p.Value = fpth;
                }
            }
        }

        /// <summary>
        /// The Conditional attribute drops calls to this method from builds that lack the DEBUG
        /// symbol. It appends six fixed sample properties without reading the database.
        /// </summary>
        [Conditional("DEBUG")]
        public void CreateProperties()
        {
            this.Properties.Add(new PageProperty("barcode", "value(Barcode)", "Barcode(FileName)", this));
            this.Properties.Add(new PageProperty("barcode", "value(Separation)", "Barcode(Separation)", this));
            this.Properties.Add(new PageProperty("ocr", "value(ocr)", "OCR(FileName)", this));
            this.Properties.Add(new PageProperty("ocr", "value(Separation)", "ocr(Separation)", this));
            this.Properties.Add(new PageProperty("index", "value(index1)", "OCR(index1)", this));
            this.Properties.Add(new PageProperty("index", "value(index2)", "ocr(index2)", this));
        }

        /// <summary>
        /// Identity of the page in the database. Every index-based lookup in this class resolves
        /// the position from it through FindIndex.
        /// </summary>
        public readonly Guid imageId;
        /// <summary>
        /// Image store holding pixels, sizes, resolutions and the per-image key/value properties
        /// this class reads and writes.
        /// </summary>
        public readonly ImageDatabase database;
        /// <summary>
        /// Decodes the page at the requested pixel size straight from the database, bypassing the
        /// Bitmap getter's cache. Returns null when the database returns no image data.
        /// </summary>
        public BitmapSource GetPageImage(int decodePixelWidth, int decodePixelHeight)
        {
            var pd = database.GetImage(PageIndex, decodePixelWidth, decodePixelHeight);
            return pd?.Bitmap;
        }

        /// <summary>
        /// Lets other code tell bindings to re-read DetectedAreaBitmap. Its getter derives the
        /// value from Properties and its setter stores nothing, so no change is raised otherwise.
        /// </summary>
        internal void FireDetectedAreaBitmapChange()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.DetectedAreaBitmap)));
        }

        #region private methods

        /// <summary>
        /// Returns defaultValue when the key is absent or holds null. It also returns defaultValue
        /// when the stored object cannot be unboxed to int: a boxed long, for example, throws on
        /// the cast and falls through to the default.
        /// </summary>
        private int GetProperty(int imageIndx, string key, int defaultValue)
        {
            try
            {
                object o = database.GetImageProperty(imageIndx, key);
                if (o != null)
                {
                    return (int)o;
                }
            }
            catch
            {
            }

            return defaultValue;
        }

        /// <summary>
        /// Same pattern for bools, but with a type test instead of a cast. A non-bool value yields
        /// defaultValue without an exception; the try only guards the database call itself.
        /// </summary>
        public bool GetBooleanProperty(int index, string keyword, bool defaultValue)
        {
            try
            {
                object o = database.GetImageProperty(index, keyword);
                if (o is bool b)
                {
                    return b;
                }
            }
            catch { }

            return defaultValue;
        }

        #endregion

        #region for Update Page Property
        /// <summary>
        /// Apply Settings to PageProperty and Update for DetectedArea
        /// </summary>
        /// <param name="jobContext">JobContext to apply</param>
        /// <param name="isSecondImage">isSecondimage flag - true then this page is Second page</param>
        internal void ApplyProperties(JobContext jobContext, bool isSecondImage = false, PreviewWindowViewModel.State state = PreviewWindowViewModel.State.ForRecognitionEdit)
        {
            // The flag is set before any work, so it reads true even when the rebuild below stops
            // partway.
            this.IsPropertiesApplied = true;
            // Existing properties are removed first, because every helper below only appends.
            this.ClearProperty(); // Reset

            // Primary save settings by default; the second image of a pair uses SaveSettings2.
            // Either ends up null if any link in the chain is missing.
            SaveSetting saveSetting = jobContext?.Project?.ScanProfile?.SaveSettings;
            if (isSecondImage)
            {
                saveSetting = jobContext?.Project?.ScanProfile?.SaveSettings2;
            }

            // The index is looked up once and shared by all helpers below, so they all read from
            // the same image slot for this rebuild.
            var imgIndx = this.database.FindIndex(this.imageId);
            // One try covers every step. An exception in any helper, such as a null saveSetting
            // being dereferenced, stops the remaining helpers but keeps the properties already
            // added.
            try
            {
                // IsSeparator is refreshed before the separation helpers run, because
                // AddJobSeparationProperty creates a blank-page attribute only for separator
                // pages.
                this.IsSeparator = this.GetBooleanProperty(imgIndx, "IsSeparator", false);

                // Recognition-edit mode builds confirmation properties in a fixed order. File
                // naming comes first, then the first job-separation level at depth 0, its child
                // level at depth 1, and the user indexes last.
                if (state == PreviewWindowViewModel.State.ForRecognitionEdit)
                {
                    // File Naming confirmation
                    this.AddFileNameConfirmationProperty(saveSetting, imgIndx);

                    // Job Separation confirmation
                    if (saveSetting?.JobSeparationSettings.UseJobSeparation == true)
                    {
                        // Depth 0 keeps the plain Folder prefix for barcode and OCR keys. The
                        // child level passes 1, so its keys become Folder.1.typeId.
                        this.AddJobSeparationProperty(saveSetting?.JobSeparationSettings, imgIndx, 0);
                    }
                    if (saveSetting?.JobSeparationSettings?.Child?.UseJobSeparation == true)
                    {
                        this.AddJobSeparationProperty(saveSetting?.JobSeparationSettings?.Child, imgIndx, 1);
                    }

                    // User Index(Barcode or OCR)
                    this.AddUserIndexProperty(saveSetting, imgIndx, jobContext);
                }
                // Result-edit mode instead lists the logged index values, and does so only for the
                // first image of a pair.
                if (state == PreviewWindowViewModel.State.ForResultEdit && !isSecondImage)
                {
                    this.AddIndexProperty(saveSetting, imgIndx, jobContext);
                }
            }
            catch
            {
                // do nothing
            }
        }

        /// <summary>
        /// Update for MRZ Filter Property
        /// </summary>
        /// <param name="jobContext">JobContext to apply</param>
        internal void ApplyMRZProperties(JobContext jobContext)
        {
            // Recomputes stored values for user-index entries whose keys contain one of two fixed
            // identifiers. Each identifier is handled by its own filter setting's static helper,
            // and the result is written back to the database under the same key. Other entries are
            // skipped, Properties is not touched, and any exception ends the loop silently.
            var imgIndx = this.database.FindIndex(this.imageId);
            try
            {
                LogSetting imagingLogSettings = jobContext?.Project?.LogSettings;
                if (imagingLogSettings != null)
                {
                    var ml = imagingLogSettings.GetUserIndexList();
                    foreach (var l in ml)
                    {
                        if (l.Key.Contains("a43db0e6-c094-46fc-8f77-79a8428f91c0"))
                        {
                            string value = PassportFilterSetting.GetPassportPropertyValue(l, imgIndx, database);
                            database.SetImageProperty(imgIndx, l.Key, value);
                        }
                        else if (l.Key.Contains("e3a04858-9b26-4ed0-9b2a-b95273432f88"))
                        {
                            string value = TD1DocFilterSetting.GetTD1DocPropertyValue(l, imgIndx, database);
                            database.SetImageProperty(imgIndx, l.Key, value);
                        }
                    }
                }
            }
            catch
            {
                // do nothing
            }
        }

        /// <summary>
        /// Adds one file-naming property per recognizer kind (barcode, OCR, form) when any item in
        /// the naming scheme, including items nested in groups, asks for a confirmation dialog.
        /// saveSetting is dereferenced directly, so a null value throws into ApplyProperties'
        /// catch.
        /// </summary>
        private void AddFileNameConfirmationProperty(SaveSetting saveSetting, int imgIndex)
        {
            // Barcode
            if (this.HasBarcodeFileNameConfirmation(saveSetting.FileNamingScheme))
            {
                // GetNameItem returns the first barcode naming item in depth-first order. Its
                // settings are passed through Clone into a new filter setting, which is what the
                // property is built from.
                var basketBarcodeItem = this.GetNameItem(saveSetting.FileNamingScheme.Items, BarcodeCharacterNamingItem.GetTypeId()) as BarcodeCharacterNamingItem;
                var fset = new BarcodeFilterSetting();
                fset.BarcodeSettings = basketBarcodeItem.BarcodeSettings.Clone() as BarcodeSetting;

                this.CreateBarcodeProperty(imgIndex, FileKey, fset);
            }

            // OCR
            if (this.HasOcrFileNameConfirmation(saveSetting.FileNamingScheme))
            {
                var basketOcrItem = this.GetNameItem(saveSetting.FileNamingScheme.Items, OcrCharacterNamingItem.GetTypeId()) as OcrCharacterNamingItem;
                var fset = new OcrFilterSetting();
                fset.OcrSettings = basketOcrItem.OcrSettings.Clone() as OcrSetting;

                this.CreateOcrProperty(imgIndex, FileKey, fset);
            }

            // Form
            if (this.HasFormFileNameConfirmation(saveSetting.FileNamingScheme))
            {
                var basketFormItem = this.GetNameItem(saveSetting.FileNamingScheme.Items, FormCharacterNamingItem.GetTypeId()) as FormCharacterNamingItem;
                var fset = new FormFilterSetting();
                fset.FormSettings = basketFormItem.FormSettings.Clone() as FormSetting;

                this.CreateFormProperty(imgIndex, FileKey, fset);
            }
        }

        /// <summary>
        /// Tests the level's CurrentFilter against each recognizer type in turn. Barcode and OCR
        /// results become properties under Folder with the given depth. A form result becomes a
        /// property under Folder with no depth segment, and a blank-page result becomes an
        /// Attributes entry instead of a property.
        /// </summary>
        private void AddJobSeparationProperty(JobSeparationSetting jobSeparationSettings, int imgIndex, int depth = 0)
        {
            // Barcode
            var bfSet = jobSeparationSettings.CurrentFilter as BarcodeFilterSetting;
            if (bfSet?.BarcodeSettings?.ShowConfirmationDialog == true)
            {
                this.CreateBarcodeProperty(imgIndex, FolderKey, bfSet, depth);
            }

            // OCR
            var ofSet = jobSeparationSettings.CurrentFilter as OcrFilterSetting;
            if (ofSet?.OcrSettings?.ShowConfirmationDialog == true)
            {
                this.CreateOcrProperty(imgIndex, FolderKey, ofSet, depth);
            }

            // BlankPage
            var blankPageSet = jobSeparationSettings.CurrentFilter as BlankPageFilterSetting;
            // Blank-page confirmation applies only to pages that ApplyProperties has already
            // flagged as separators.
            if (blankPageSet?.ShowConfirmationDialog == true && this.IsSeparator == true)
            {
                // if the page is a separate result
                try
                {
                    // The blank flag is stored under the filter's IndexKey as a boxed bool. If the
                    // key is missing, the cast of null throws, and the catch skips the attribute.
                    var blank = (bool)this.database.GetImageProperty(imgIndex, blankPageSet.IndexKey.ToString());
                    if (blank == true)
                    {
                        // HasAttributes is a plain auto-property whose setter raises nothing, so
                        // the change is announced here by hand.
                        this.HasAttributes = true;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasAttributes)));

                        this.CreateBlankPageProperty(imgIndex, FolderKey); // dummy value, since value is not used in the UI.
                    }
                }
                catch
                {
                    // do nothing
                }
            }

            // Form
            var fmSet = jobSeparationSettings.CurrentFilter as FormFilterSetting;
            if (fmSet?.FormSettings?.ShowConfirmationDialog == true)
            {
                this.CreateFormProperty(imgIndex, FolderKey, fmSet);
            }
        }

        /// <summary>
        /// Runs only when log settings exist and CreateLog is on. It walks each configured
        /// user-index filter and adds a confirmation property for any barcode, OCR, passport or
        /// TD1Doc filter that requests a dialog. The log settings are passed through so each
        /// builder can look up its display name in the user index list.
        /// </summary>
        private void AddUserIndexProperty(SaveSetting saveSetting, int imgIndex, JobContext jobContext)
        {
            var imagingLogSettings = jobContext?.Project?.LogSettings;
            if (imagingLogSettings != null && imagingLogSettings.CreateLog)
            {
                // GetItem is called once per type test. An item of none of the four types adds
                // nothing.
                var userIndexCnt = saveSetting.UserIndexSettings.FilterCount;
                for (int indx = 0; indx < userIndexCnt; indx++)
                {
                    // Barcode
                    var bfset = saveSetting.UserIndexSettings.GetItem(indx) as BarcodeFilterSetting;
                    if (bfset?.BarcodeSettings?.ShowConfirmationDialog == true)
                    {
                        this.CreateBarcodeProperty(imgIndex, IndexKey, bfset, 0, imagingLogSettings);
                    }

                    // OCR
                    var ofset = saveSetting.UserIndexSettings.GetItem(indx) as OcrFilterSetting;
                    if (ofset?.OcrSettings?.ShowConfirmationDialog == true)
                    {
                        this.CreateOcrProperty(imgIndex, IndexKey, ofset, 0, imagingLogSettings);
                    }

                    // Passport
                    var pport = saveSetting.UserIndexSettings.GetItem(indx) as PassportFilterSetting;
                    if (pport?.PassportSettings?.ShowConfirmationDialog == true)
                    {
                        this.CreatePassportProperty(imgIndex, IndexKey, pport, 0, imagingLogSettings);
                    }

                    // TD1Doc
                    var td1doc = saveSetting.UserIndexSettings.GetItem(indx) as TD1DocFilterSetting;
                    if (td1doc?.TD1DocSettings?.ShowConfirmationDialog == true)
                    {
                        this.CreateTD1DocProperty(imgIndex, IndexKey, td1doc, 0, imagingLogSettings);
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when logging is on. It adds one property per logged key with its stored text,
        /// then one per user-index entry. Log keys found in KeyExchange are shown and take their
        /// value from the paired key; all other log keys are added hidden.
        /// </summary>
        private void AddIndexProperty(SaveSetting saveSetting, int imgIndex, JobContext jobContext)
        {
            var imagingLogSettings = jobContext?.Project?.LogSettings;
            if (imagingLogSettings != null && imagingLogSettings.CreateLog)
            {
                // Pairs of (displayed key, source key). Where the two differ, the value under the
                // second key is copied into the first: for example, File.X.00.Text receives the
                // value of File.X.Text. Rows whose keys are identical re-save the same value but
                // still mark the property visible.
                string[,] KeyExchange = new string[,]
                {
                    { "File.da96a910-7429-4af0-abaa-60c76a7b99e0.00.Text", "File.da96a910-7429-4af0-abaa-60c76a7b99e0.Text" },
                    { "File.da96a910-7429-4af0-abaa-60c76a7b99e0.01.Text", "File.da96a910-7429-4af0-abaa-60c76a7b99e0.01.Text" },
                    { "File.da96a910-7429-4af0-abaa-60c76a7b99e0.02.Text", "File.da96a910-7429-4af0-abaa-60c76a7b99e0.02.Text" },
                    { "File.da96a910-7429-4af0-abaa-60c76a7b99e0.03.Text", "File.da96a910-7429-4af0-abaa-60c76a7b99e0.03.Text" },
                    { "File.6116993a-66de-4244-b8c1-4613495f19a4.00.Text", "File.6116993a-66de-4244-b8c1-4613495f19a4.Text" },
                    { "File.ff7236fb-7773-4947-9877-aa3f6df09397.00.Text", "File.ff7236fb-7773-4947-9877-aa3f6df09397.Text" },
                    { "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.00.Text", "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.Text" },
                    { "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.01.Text", "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.01.Text" },
                    { "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.02.Text", "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.02.Text" },
                    { "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.03.Text", "Folder.da96a910-7429-4af0-abaa-60c76a7b99e0.03.Text" },
                    { "Folder.6116993a-66de-4244-b8c1-4613495f19a4.00.Text", "Folder.6116993a-66de-4244-b8c1-4613495f19a4.Text" },
                    { "Folder.ff7236fb-7773-4947-9877-aa3f6df09397.00.Text", "Folder.ff7236fb-7773-4947-9877-aa3f6df09397.Text" }
                };

                // Stored values are cast straight to string. An unset key gives an empty string,
                // while a non-string value throws into ApplyProperties' catch.
                foreach (var key in imagingLogSettings.GetKeys())
                {
                    // GetFriendlyName supplies the label shown for each log key.
                    string name = DocumentCapture.Utility.Utilities.GetFriendlyName(key);
                    var property = this.database.GetImageProperty(imgIndex, key);
                    string value = property != null ? (string)property : string.Empty;
                    bool isShow = false;

                    for (int i = 0; i < KeyExchange.GetLength(0); i++)
                    {
                        if (KeyExchange[i, 0].Equals(key))
                        {
                            // Easy way to increment the value of the index, but assign a value of index with 0 suffix.

                            var property1 = this.database.GetImageProperty(imgIndex, KeyExchange[i, 1]);

                            value = property1 != null ? (string)property1 : string.Empty;
                            isShow = true;

                            // The value is written back under the displayed key, so the database
                            // and the property agree. The break stops at the first matching row.
                            this.database.SetImageProperty(imgIndex, KeyExchange[i, 0], value);
                            break;
                        }
                    }
                    PageProperty p = PageProperty.CreateIndexProperty(key, value, name, this, isShow);
                    this.AddProperty(p);
                }

                // User-index entries are always visible and are read directly under their own key,
                // with no remapping; the label comes from the entry's Name.
                foreach (var userIndex in imagingLogSettings.GetUserIndexList())
                {
                    var property = this.database.GetImageProperty(imgIndex, userIndex.Key);
                    string value = property != null ? (string)property : string.Empty;
                    bool isShow = true;
                    PageProperty p = PageProperty.CreateIndexProperty(userIndex.Key, value, userIndex.Name, this, isShow);
                    this.AddProperty(p);
                }
            }
        }

        /// <summary>
        /// Depth-first search that looks into a group's children before comparing the group itself.
        /// The first match in that order wins, and null is returned when no item has typeId.
        /// </summary>
        private INamingSchemeItem GetNameItem(IEnumerable<INamingSchemeItem> items, System.Guid typeId)
        {
            foreach (var item in items)
            {
                if (item is NamingGroupSchemeItem group)
                {
                    var res = this.GetNameItem(group.Items, typeId);
                    if (res != null) { return res; }
                }

                if (item.TypeId == typeId)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// True if any top-level item, or any item nested in groups beneath it, is a form naming
        /// item with ShowConfirmationDialog set.
        /// </summary>
        private bool HasFormFileNameConfirmation(FileNamingScheme fileNamingScheme)
        {
            foreach (var item in fileNamingScheme.Items)
            {
                if (HasFormFileNameConfirmation(item))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// OCR counterpart of the form check, with the same recursion through groups.
        /// </summary>
        private bool HasOcrFileNameConfirmation(FileNamingScheme fileNamingScheme)
        {
            foreach (var item in fileNamingScheme.Items)
            {
                if (HasOcrFileNameConfirmation(item))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// For a group, each child is checked directly, and child groups are searched recursively.
        /// A bare form item returns its own flag, and any other item type is false. A null
        /// FormSettings counts as false because the null-conditional comparison with true fails.
        /// </summary>
        private static bool HasFormFileNameConfirmation(INamingSchemeItem item)
        {
            if (item is NamingGroupSchemeItem group)
            {
                foreach (var child in group.Items)
                {
                    if (child is FormCharacterNamingItem fmItem &&
                        fmItem.FormSettings?.ShowConfirmationDialog == true)
                    {
                        return true;
                    }

                    if (child is NamingGroupSchemeItem && HasFormFileNameConfirmation(child))
                    {
                        return true;
                    }
                }
            }
            else if (item is FormCharacterNamingItem fmItem)
            {
                return fmItem.FormSettings?.ShowConfirmationDialog == true;
            }

            return false;
        }

        /// <summary>
        /// Same structure as the form check, but matches OCR naming items and their OcrSettings
        /// flag.
        /// </summary>
        private static bool HasOcrFileNameConfirmation(INamingSchemeItem item)
        {
            if (item is NamingGroupSchemeItem group)
            {
                foreach (var child in group.Items)
                {
                    if (child is OcrCharacterNamingItem ocrItem &&
                        ocrItem.OcrSettings?.ShowConfirmationDialog == true)
                    {
                        return true;
                    }

                    if (child is NamingGroupSchemeItem && HasOcrFileNameConfirmation(child))
                    {
                        return true;
                    }
                }
            }
            else if (item is OcrCharacterNamingItem ocrItem)
            {
                return ocrItem.OcrSettings?.ShowConfirmationDialog == true;
            }

            return false;
        }

        /// <summary>
        /// True when any top-level item or nested group contains a barcode naming item that asks
        /// for confirmation.
        /// </summary>
        private bool HasBarcodeFileNameConfirmation(FileNamingScheme fileNamingScheme)
        {
            foreach (var item in fileNamingScheme.Items)
            {
                if (HasBarcodeFileNameConfirmation(item))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same structure as the form and OCR checks, applied to barcode naming items and
        /// BarcodeSettings.
        /// </summary>
        private static bool HasBarcodeFileNameConfirmation(INamingSchemeItem item)
        {
            if (item is NamingGroupSchemeItem group)
            {
                foreach (var child in group.Items)
                {
                    if (child is BarcodeCharacterNamingItem barcodeItem &&
                        barcodeItem.BarcodeSettings?.ShowConfirmationDialog == true)
                    {
                        return true;
                    }

                    if (child is NamingGroupSchemeItem && HasBarcodeFileNameConfirmation(child))
                    {
                        return true;
                    }
                }
            }
            else if (item is BarcodeCharacterNamingItem barcodeItem)
            {
                return barcodeItem.BarcodeSettings?.ShowConfirmationDialog == true;
            }

            return false;
        }

        /// <summary>
        /// Appends a BlankPage marker to Attributes. The caller has already raised the
        /// HasAttributes change.
        /// </summary>
        private void CreateBlankPageProperty(int imgIndex, string value)
        {
            this.Attributes.Add(new PageAttribute
            {
                AttrType = PageAttributeType.BlankPage,
            });
        }
        /// <summary>
        /// Builds the form-recognition property. The stored text is passed through a temporary
        /// FormCharacterNamingItem to get its display string. The choices list starts with the
        /// display string of the same settings before any text is set, followed by each recognized
        /// form name.
        /// </summary>
        private void CreateFormProperty(int imgIndex, string targetProperty, FormFilterSetting filterSetting)
        {
            string name = DocumentCapture.Properties.Resources.String_Log_SeparationForm;
            // Form properties are hidden for file naming and shown for job separation. The label
            // also switches to the file-naming resource text for File.
            var isShow = targetProperty != FileKey;
            if (targetProperty == FileKey)
            {
                name = DocumentCapture.Properties.Resources.String_Log_FileForm;
            }

            var targetId =
                targetProperty + "." +
                FormCharacterNamingItem.GetTypeId();
            // The stored text is read from the .00 slot, e.g. Folder.typeId.00.Text, while the
            // property itself is bound to the slot-less key Folder.typeId.Text.
            var propertyName = targetId + "." + 0.ToString("D2", CultureInfo.InvariantCulture);

            var property = this.database.GetImageProperty(imgIndex, propertyName + ".Text");
            string value = property as string ?? string.Empty;
            var tmpItem = new FormCharacterNamingItem() { FormSettings = filterSetting.FormSettings };
            tmpItem.SetText(value);
            value = tmpItem.ToString();

            // C# evaluates arguments left to right, so GetFormNameList replaces formImgs through
            // its out parameter before formImgs is passed as the last argument. The initial empty
            // dictionary is never used.
            var formImgs = new Dictionary<string, object>();
            var prop = PageProperty.CreateFormProperty(
                targetId + ".Text", value, name, this, isShow, filterSetting,
                this.GetFormNameList(imgIndex, targetId, out formImgs, filterSetting), formImgs
            );

            this.AddProperty(prop);
        }
        /// <summary>
        /// Get Form Name List from Database.
        /// </summary>
        /// <remarks>DB format:
        /// // Form Name List
        /// property.[TypeId].TargetFormCount: Index of number of recognized Forms.
        /// property.[TypeId].FormName.[Index]: The name of recognized Form with Index.
        /// property.[TypeId].FormPicture.[Index]: The picture of recognized Form with Index.
        /// </remarks>
        /// <param name="imgIndex">target image index</param>
        /// <param name="targetId">target id</param>
        /// <param name="formImages">form images dictionary</param>
        /// <param name="filterSetting">filter setting</param>
        /// <returns>Form Name List</returns>
        private List<string> GetFormNameList(int imgIndex, string targetId, out Dictionary<string, object> formImages, FormFilterSetting filterSetting)
        {
            // Form Name List
            // property.[TypeId].TargetFormCount: Index of number of recognized Forms.
            // property.[TypeId].FormName.[Index]: The name of recognized Form with Index.
            // property.[TypeId].FormPicture.[Index]: The picture of recognized Form with Index.
            var nameList = new List<string>();
            // Entry 0 is always the default display string, so a stored count of 3 yields 4 names:
            // the default plus three recognized forms.
            var fItem = new FormCharacterNamingItem() { FormSettings = filterSetting.FormSettings };
            nameList.Add(fItem.ToString());

            formImages = new Dictionary<string, object>();
            try
            {
                // A missing count makes the int cast throw, and the catch then returns only the
                // default entry. If a later read fails, the names added so far are kept.
                var cnt = (int)this.database.GetImageProperty(imgIndex, targetId + ".TargetFormCount");
                for (int indx = 0; indx < cnt; indx++)
                {
                    var fName =
                        (string)this.database.GetImageProperty(
                            imgIndex, targetId + ".FormName." + indx.ToString(CultureInfo.InvariantCulture));
                    nameList.Add(fName);

                    var fImg = this.database.GetImageProperty(
                            imgIndex, targetId + ".FormPicture." + indx.ToString(CultureInfo.InvariantCulture));

                    // Pictures are keyed by form name. A repeated name keeps only the last
                    // picture, while the name list holds both copies.
                    formImages[fName] = fImg;
                }
            }
            catch
            {
                //do nothing
            }

            return nameList;
        }

        /// <summary>
        /// Builds a barcode property holding every detection on the page. The key is
        /// prefix[.depth].typeId, with .NN appended for user indexes. Detection i is read from
        /// key.ii.Text and key.ii.Rectangle, and the property is added only when
        /// ApplyBarcodeSettings finds its settings.
        /// </summary>
        private void CreateBarcodeProperty(int imgIndex, string targetProperty, IImageFilterSetting filterSetting,
            int depth = 0, LogSetting logSetting = null)
        {
            // Only folder-level results are shown, and only they receive the depth suffix: Folder
            // with depth 1 gives Folder.1.typeId, while File and User never get one.
            var isShow = targetProperty == FolderKey;
            var friendlyName = targetProperty;
            var depthItemName = string.Empty;
            if (isShow && depth > 0)
            {
                friendlyName += "." + depth.ToString(CultureInfo.InvariantCulture);
            }
            var targetId =
                friendlyName + "." +
                BarcodeCharacterNamingItem.GetTypeId();

            // User indexes append the filter's two-digit index, so index 2 gives User.typeId.02.
            // Their display name is taken from the log entry whose key equals that id plus .Text,
            // or left empty when none matches.
            if (targetProperty.Equals(IndexKey))
            {
                // for user index
                var bfSet = filterSetting as BarcodeFilterSetting;
                // userIndex 01-03, file/folderName 10-19
                targetId += "." + bfSet.GetIndex().ToString("D2", CultureInfo.InvariantCulture);

                if (logSetting != null)
                {
                    var userIndex = logSetting.GetUserIndexList();
                    if (userIndex != null)
                    {
                        var item = userIndex.Find((a) => a.Key == targetId + ".Text");
                        depthItemName = item != null ? item.Name : string.Empty;
                    }
                }
            }

            // DetectCount falls back to 0 when it is absent or is not an int.
            var cnt = this.GetProperty(imgIndex, targetId + ".DetectCount", 0);

            var propList = new List<PropertyItem>();
            var showRect = false;
            if (cnt > 0)
            {
                for (int i = 0; i < cnt; i++)
                {
                    var tgtId = targetId + "." + i.ToString("D2", CultureInfo.InvariantCulture);
                    var label = this.database.GetImageProperty(imgIndex, tgtId + ".Text") as string;
                    // Rectangles are divided by the page resolution, the same conversion
                    // PageSizeText uses for inches: Left 600 at 300 dpi becomes 2.0. A missing
                    // rectangle makes the cast throw, and ApplyProperties' catch ends the rebuild.
                    DcRectangle rect = (DcRectangle)this.database.GetImageProperty(imgIndex, tgtId + ".Rectangle");
                    var area = new DcRectangleF(rect.Left / this.HorizontalResolution, rect.Top / this.VerticalResolution,
                                                  rect.Width / this.HorizontalResolution, rect.Height / this.VerticalResolution);

                    propList.Add(new PropertyItem(i, label, area));
                }
                showRect = true;
            }
            else // set dmmy value for UI data binding memory leak.
            {
                // With no detections, one empty item at index 0 keeps the list non-empty, and
                // showRect false marks that no area was found.
                propList.Add(new PropertyItem(0, string.Empty, DcRectangleF.Empty));
                showRect = false;
            }

            PageProperty prop = PageProperty.CreateBarcodeProperty(
                targetId + ".Text", propList, this, isShow, filterSetting, showRect, depth, depthItemName);

            // The property is added only when both the detection mode and the target area are
            // stored for this key.
            if (ApplyBarcodeSettings(imgIndex, prop, targetId))
            {
                this.AddProperty(prop);
            }
        }

        /// <summary>
        /// Copies DetectAllArea into IsAutoDetect and the stored TargetArea into the property's
        /// bounds. Returns false when either key holds null or the area cannot be cast. An
        /// exception while reading the detection mode is caught, and processing continues with the
        /// area.
        /// </summary>
        private bool ApplyBarcodeSettings(int imgIndex, PageProperty prop, string targetId)
        {
            // Detection Mode Exec.
            try
            {
                // Barcode properties are always marked as allowing a detection-mode change, even
                // when the method goes on to return false.
                prop.CanChangeDetecionMode = true;
                object o = this.database.GetImageProperty(imgIndex, targetId + ".DetectAllArea");
                if (o == null)
                {
                    return false;
                }
                prop.IsAutoDetect = (bool)o;
            }
            catch
            {
                //LoadProperty() failure
            }

            // Target Area Exec.
            try
            {
                object o = this.database.GetImageProperty(imgIndex, targetId + ".TargetArea");
                if (o == null)
                {
                    return false;
                }
                DcRectangleF rect = (DcRectangleF)o;
                prop.Left = rect.X;
                prop.Top = rect.Y;
                prop.Width = rect.Width;
                prop.Height = rect.Height;
            }
            catch
            {
                //LoadProperty() failure
                return false;
            }
            return true;
        }

        /// <summary>
        /// OCR counterpart of the barcode builder that keeps a single detection. Slot 00 supplies
        /// the rectangle. The text comes from slot 00 for folder and file keys, and from the
        /// indexed key itself for user indexes: for example, User.typeId.02.Text for the text and
        /// User.typeId.02.00.Rectangle for the area.
        /// </summary>
        private void CreateOcrProperty(int imgIndex, string targetProperty, IImageFilterSetting filterSetting,
            int depth = 0, LogSetting logSetting = null)
        {
            var isShow = targetProperty == FolderKey;
            var friendlyName = targetProperty;
            var depthItemName = string.Empty;
            if (isShow && depth > 0)
            {
                friendlyName += "." + depth.ToString(CultureInfo.InvariantCulture);
            }
            var targetId =
                friendlyName + "." +
                OcrCharacterNamingItem.GetTypeId();

            if (targetProperty.Equals(IndexKey))
            {
                // for user indexs
                var sSet = filterSetting as OcrFilterSetting;
                // userIndex 01-03, file/folderName 10-19
                targetId += "." + sSet.GetIndex().ToString("D2", CultureInfo.InvariantCulture);

                if (logSetting != null)
                {
                    var userIndex = logSetting.GetUserIndexList();
                    if (userIndex != null)
                    {
                        var item = userIndex.Find((a) => a.Key == targetId + ".Text");
                        depthItemName = item != null ? item.Name : string.Empty;
                    }
                }
            }

            var cnt = this.GetProperty(imgIndex, targetId + ".DetectCount", 0);

            if (cnt > 0)
            {
                // currently, one record

                // Set Load/Save ID
                var lSaveTargedId = targetId + "." + 0.ToString("D2", CultureInfo.InvariantCulture);
                var detectedTargetId = targetId + "." + 0.ToString("D2", CultureInfo.InvariantCulture);

                if (targetProperty.Equals(IndexKey))
                {
                    lSaveTargedId = targetId;
                    detectedTargetId = targetId + "." + 0.ToString("D2", CultureInfo.InvariantCulture);
                }

                var label = this.database.GetImageProperty(imgIndex, lSaveTargedId + ".Text") as string;
                // Text is trimmed, and each Environment.NewLine becomes a space, so a two-line
                // result shows on one line, e.g. "AB" + NewLine + "CD" becomes "AB CD".
                label = string.IsNullOrEmpty(label) ? string.Empty : label.Trim().Replace(Environment.NewLine, " ");

                DcRectangle rect = (DcRectangle)this.database.GetImageProperty(imgIndex, detectedTargetId + ".Rectangle");
                var area = new DcRectangleF(rect.Left / this.HorizontalResolution, rect.Top / this.VerticalResolution,
                                              rect.Width / this.HorizontalResolution, rect.Height / this.VerticalResolution);

                PageProperty prop = PageProperty.CreateOCRProperty(
                    targetId + ".Text", label, this, isShow, filterSetting, true, area, depth, depthItemName);

                if (ApplyOCRSettings(imgIndex, prop, targetId))
                {
                    this.AddProperty(prop);
                }
            }
            // A stored negative count matches neither branch, so no property is added for it.
            if (cnt == 0)
            {
                // With no detection, the property is still created, with empty text, no area and
                // the detected flag false.
                PageProperty prop = PageProperty.CreateOCRProperty(
                    targetId + ".Text", string.Empty, this, isShow, filterSetting, false,
                    DcRectangleF.Empty, depth, depthItemName);

                if (ApplyOCRSettings(imgIndex, prop, targetId))
                {
                    this.AddProperty(prop);
                }
            }
        }
        /// <summary>
        /// Unlike the barcode version, OCR always starts in manual mode and needs only TargetArea.
        /// A missing or mistyped area returns false, and the property is then left out of
        /// Properties.
        /// </summary>
        private bool ApplyOCRSettings(int imgIndex, PageProperty prop, string targetId)
        {
            // Detection Mode Exec.
            // This is reset failsafe. This property is not in DB
            try
            {
                prop.IsAutoDetect = false;
                object o = this.database.GetImageProperty(imgIndex, targetId + ".TargetArea");
                if (o == null)
                {
                    return false;
                }
                DcRectangleF rect = (DcRectangleF)o;
                prop.Left = rect.X;
                prop.Top = rect.Y;
                prop.Width = rect.Width;
                prop.Height = rect.Height;
            }
            catch
            {
                //LoadProperty() failure
                return false;
            }
            return true;
        }

        /// <summary>
        /// Passport counterpart of the OCR builder. For user indexes, the detection count,
        /// rectangle and target area are read under the index-free key typeId.00 (targetId2), while
        /// the text comes from the indexed key. A new IndexItem built from the matching log entry's
        /// fields is attached to the property.
        /// </summary>
        private void CreatePassportProperty(int imgIndex, string targetProperty, IImageFilterSetting filterSetting,
            int depth = 0, LogSetting logSetting = null)
        {
            var isShow = targetProperty == FolderKey;
            var friendlyName = targetProperty;
            var depthItemName = string.Empty;
            IndexItem cloned = null;
            if (isShow && depth > 0)
            {
                friendlyName += "." + depth.ToString(CultureInfo.InvariantCulture);
            }
            var targetId =
                friendlyName + "." +
                PassportCharacterNamingItem.GetTypeId();

            var targetId2 = targetId;  // this is the first() left and top,or only one detected left and top
            if (targetProperty.Equals(IndexKey))
            {
                // for user indexs
                var sSet = filterSetting as PassportFilterSetting;
                // userIndex 01-03, file/folderName 10-19
                targetId += "." + sSet.GetIndex().ToString("D2", CultureInfo.InvariantCulture);
                // For example, with index 2 the text is read from User.typeId.02.Text, while
                // detection keys come from User.typeId.00. Every passport user index therefore
                // reads the same detection data.
                targetId2 += ".00";
                if (logSetting != null)
                {
                    var userIndex = logSetting.GetUserIndexList();
                    if (userIndex != null)
                    {
                        var item = userIndex.Find((a) => a.Key == targetId + ".Text");
                        depthItemName = item != null ? item.Name : string.Empty;
                        cloned = item != null ? new IndexItem(item.Key, item.Name, item.Colume, item.Element) : null;
                    }
                }
            }

            var cnt = this.GetProperty(imgIndex, targetId2 + ".DetectCount", 0);

            if (cnt > 0)
            {
                // currently, one record

                // Set Load/Save ID
                var lSaveTargedId = targetId + "." + 0.ToString("D2", CultureInfo.InvariantCulture);
                var detectedTargetId = targetId2 + "." + 0.ToString("D2", CultureInfo.InvariantCulture);

                if (targetProperty.Equals(IndexKey))
                {
                    lSaveTargedId = targetId;
                    detectedTargetId = targetId2 + "." + 0.ToString("D2", CultureInfo.InvariantCulture);
                }

                var label = this.database.GetImageProperty(imgIndex, lSaveTargedId + ".Text") as string;
                label = string.IsNullOrEmpty(label) ? string.Empty : label.Trim().Replace(Environment.NewLine, " ");

                DcRectangle rect = (DcRectangle)this.database.GetImageProperty(imgIndex, detectedTargetId + ".Rectangle");
                var area = new DcRectangleF(rect.Left / this.HorizontalResolution, rect.Top / this.VerticalResolution,
                                              rect.Width / this.HorizontalResolution, rect.Height / this.VerticalResolution);

                PageProperty prop = PageProperty.CreatePassportProperty(
                    targetId + ".Text", label, this, isShow, filterSetting, true, area, cloned, depth, depthItemName);

                if (ApplyPassportSettings(imgIndex, prop, targetId2))
                {
                    this.AddProperty(prop);
                }
            }
            if (cnt == 0)
            {
                PageProperty prop = PageProperty.CreatePassportProperty(
                    targetId + ".Text", string.Empty, this, isShow, filterSetting, false,
                    DcRectangleF.Empty, cloned, depth, depthItemName);

                if (ApplyPassportSettings(imgIndex, prop, targetId2))
                {
                    this.AddProperty(prop);
                }
            }
        }

        /// <summary>
        /// Forces manual detection mode and copies TargetArea from the key the caller passes,
        /// targetId2. A missing or mistyped area returns false, and the caller then skips the
        /// property.
        /// </summary>
        private bool ApplyPassportSettings(int imgIndex, PageProperty prop, string targetId)
        {
            // Detection Mode Exec.
            // This is reset failsafe. This property is not in DB
            try
            {
                prop.IsAutoDetect = false;
                object o = this.database.GetImageProperty(imgIndex, targetId + ".TargetArea");
                if (o == null)
                {
                    return false;
                }
                DcRectangleF rect = (DcRectangleF)o;
                prop.Left = rect.X;
                prop.Top = rect.Y;
                prop.Width = rect.Width;
                prop.Height = rect.Height;
            }
            catch
            {
                //LoadProperty() failure
                return false;
            }
            return true;
        }

        /// <summary>
        /// TD1Doc counterpart of the passport builder, with the same split between the indexed text
        /// key and the shared .00 detection key, and the same attached IndexItem.
        /// </summary>
        private void CreateTD1DocProperty(int imgIndex, string targetProperty, IImageFilterSetting filterSetting,
            int depth = 0, LogSetting logSetting = null)
        {
            var isShow = targetProperty == FolderKey;
            var friendlyName = targetProperty;
            var depthItemName = string.Empty;
            IndexItem cloned = null;
            if (isShow && depth > 0)
            {
                friendlyName += "." + depth.ToString(CultureInfo.InvariantCulture);
            }
            var targetId =
                friendlyName + "." +
                TD1DocCharacterNamingItem.GetTypeId();

            var targetId2 = targetId;  // this is the first() left and top,or only one detected left and top
            if (targetProperty.Equals(IndexKey))
            {
                // for user indexs
                var tSet = filterSetting as TD1DocFilterSetting;
                // userIndex 01-03, file/folderName 10-19
                targetId += "." + tSet.GetIndex().ToString("D2", CultureInfo.InvariantCulture);
                // As with passports, every TD1Doc user index reads its count, rectangle and target
                // area under User.typeId.00, whatever its own index.
                targetId2 += ".00";
                if (logSetting != null)
                {
                    var userIndex = logSetting.GetUserIndexList();
                    if (userIndex != null)
                    {
                        var item = userIndex.Find((a) => a.Key == targetId + ".Text");
                        depthItemName = item != null ? item.Name : string.Empty;
                        cloned = item != null ? new IndexItem(item.Key, item.Name, item.Colume, item.Element) : null;
                    }
                }
            }

            var cnt = this.GetProperty(imgIndex, targetId2 + ".DetectCount", 0);

            if (cnt > 0)
            {
                // currently, one record

                // Set Load/Save ID
                var lSaveTargedId = targetId + "." + 0.ToString("D2", CultureInfo.InvariantCulture);
                var detectedTargetId = targetId2 + "." + 0.ToString("D2", CultureInfo.InvariantCulture);

                if (targetProperty.Equals(IndexKey))
                {
                    lSaveTargedId = targetId;
                    detectedTargetId = targetId2 + "." + 0.ToString("D2", CultureInfo.InvariantCulture);
                }

                var label = this.database.GetImageProperty(imgIndex, lSaveTargedId + ".Text") as string;
                label = string.IsNullOrEmpty(label) ? string.Empty : label.Trim().Replace(Environment.NewLine, " ");

                DcRectangle rect = (DcRectangle)this.database.GetImageProperty(imgIndex, detectedTargetId + ".Rectangle");
                var area = new DcRectangleF(rect.Left / this.HorizontalResolution, rect.Top / this.VerticalResolution,
                                              rect.Width / this.HorizontalResolution, rect.Height / this.VerticalResolution);

                PageProperty prop = PageProperty.CreateTD1DocProperty(
                    targetId + ".Text", label, this, isShow, filterSetting, true, area, cloned, depth, depthItemName);

                if (ApplyTD1DocSettings(imgIndex, prop, targetId2))
                {
                    this.AddProperty(prop);
                }
            }
            if (cnt == 0)
            {
                PageProperty prop = PageProperty.CreateTD1DocProperty(
                    targetId + ".Text", string.Empty, this, isShow, filterSetting, false,
                    DcRectangleF.Empty, cloned, depth, depthItemName);

                if (ApplyTD1DocSettings(imgIndex, prop, targetId2))
                {
                    this.AddProperty(prop);
                }
            }
        }

        /// <summary>
        /// Same rule as the passport version: detection mode is forced off, and the property is
        /// added only when a DcRectangleF TargetArea is stored.
        /// </summary>
        private bool ApplyTD1DocSettings(int imgIndex, PageProperty prop, string targetId)
        {
            // Detection Mode Exec.
            // This is reset failsafe. This property is not in DB
            try
            {
                prop.IsAutoDetect = false;
                object o = this.database.GetImageProperty(imgIndex, targetId + ".TargetArea");
                if (o == null)
                {
                    return false;
                }
                DcRectangleF rect = (DcRectangleF)o;
                prop.Left = rect.X;
                prop.Top = rect.Y;
                prop.Width = rect.Width;
                prop.Height = rect.Height;
            }
            catch
            {
                //LoadProperty() failure
                return false;
            }
            return true;
        }

        /// <summary>
        /// WPF requires a bound ObservableCollection to be changed on its dispatcher's thread. The
        /// collection is cleared directly when already on that thread, and otherwise through a
        /// blocking Dispatcher.Invoke. Application.Current must exist for either path.
        /// </summary>
        private void ClearProperty()
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                this.Properties.Clear();
                return;
            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                this.Properties.Clear();
            });
        }

        /// <summary>
        /// Same dispatcher rule for appends. Invoke blocks the caller until the item is in the
        /// collection, so properties appear in the order the builders were called.
        /// </summary>
        private void AddProperty(PageProperty prop)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                this.Properties.Add(prop);
                return;
            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                this.Properties.Add(prop);
            });
        }
        #endregion

        #region public methods

        /// <summary>
        /// Drops the cached thumbnail and tells bindings to re-read Bitmap and the pixel sizes.
        /// Their next read of Bitmap then starts a fresh load from the database.
        /// </summary>
        internal void InvalidateBitmap()
        {
            this._cache = null;

            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Bitmap"));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PixelWidth"));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PixelHeight"));
        }

        #endregion
        #region public properties

        /// <summary>
        /// A change is raised only when a different instance is assigned.
        /// </summary>
        public PreviewDropAcceptDescription PreviewDropAcceptDescription
        {
            get => this.dropAcceptDescription;
            set
            {
                if (this.dropAcceptDescription == value) { return; }
                this.dropAcceptDescription = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PreviewDragAcceptBehavior"));
            }
        }

        /// <summary>
        /// A change is raised on every assignment, even when the value stays the same.
        /// </summary>
        public bool IsSeparator
        {
            get => isSepartor;
            set
            {
                this.isSepartor = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSeparator"));
            }
        }

        public Guid ImageId => this.imageId;

        /// <summary>
        /// Resolution is read from the database on every access through PageIndex. It is the
        /// divisor used to turn pixel rectangles and sizes into inches.
        /// </summary>
        public Double HorizontalResolution => this.database.GetResolutionX(this.PageIndex);

        public Double VerticalResolution => this.database.GetResolutionY(this.PageIndex);

        /// <summary>
        /// Formats the physical size according to the current region: metric regions get whole
        /// millimetres, others get inches to two decimals. For example, 2480 px at 300 dpi gives
        /// 2480 × 25.4 / 300 = 209.97, shown as 210 mm, or 8.27 in.
        /// </summary>
        public string PageSizeText
        {
            get
            {
                if (RegionInfo.CurrentRegion.IsMetric)
                {
                    return string.Format("{0} x {1} mm", (int)System.Math.Round(this.PixelWidth * 25.4f / HorizontalResolution),
                                                  (int)System.Math.Round(this.PixelHeight * 25.4f / VerticalResolution));
                }
                else
                {
                    return string.Format("{0} x {1} in", (this.PixelWidth / HorizontalResolution).ToString("F2"),
                                                 (this.PixelHeight / VerticalResolution).ToString("F2"));
                }
            }
        }

        /// <summary>
        /// Set by AddJobSeparationProperty when a blank separator is found. The setter raises
        /// nothing, and ApplyProperties does not reset it.
        /// </summary>
        public bool HasAttributes { get; set; }
        /// <summary>
        /// Raises a change only when the value actually changes. Deselecting the page also
        /// deselects each of its properties, so none stays selected on an unselected page.
        /// </summary>
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                var reSelected = this.isSelected != value;
                isSelected = value;
                if (reSelected)
                {
                    if (!IsSelected) // reset selected state
                    {
                        foreach (PageProperty p in this.Properties)
                        {
                            p.IsSelected = false;
                        }
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
                }
            }
        }
        /// <summary>
        /// Offset: 1 (first page)
        /// </summary>
        public int PageNumber
        {
            // Until a number is assigned, the page number follows the database position: index 0
            // gives page 1. Once set, the stored value is returned even if the page moves.
            get => pageNumber == null ? PageIndex + 1 : (int)pageNumber;
            set
            {
                pageNumber = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PageNumber)));
            }
        }
        /// <summary>
        /// Recomputed through FindIndex on every read, so each property that uses it does its own
        /// lookup.
        /// </summary>
        public int PageIndex => this.database.FindIndex(this.imageId);

        public int PixelWidth => this.database.GetImageSize(this.PageIndex).Width;

        public int PixelHeight => this.database.GetImageSize(this.PageIndex).Height;

        /// <summary>
        /// Held weakly so the garbage collector may reclaim the thumbnail. A reclaimed target
        /// simply causes a reload on the next read of Bitmap.
        /// </summary>
        private WeakReference<BitmapSource> _cache = null;
        /// <summary>
        /// Set while a background load is pending, so repeated reads of Bitmap start at most one
        /// load; the continuation clears it.
        /// </summary>
        private volatile bool invokingThumbnail = false;
        /// <summary>
        /// Guards the check-and-set of invokingThumbnail. Because TryEnter is used, a contended
        /// reader skips starting a load rather than waiting.
        /// </summary>
        private object thumbnailLock = new object();
        /// <summary>
        /// Null until PageNumber is assigned.
        /// </summary>
        private int? pageNumber;

        /// <summary>
        /// Returns a suitable cached thumbnail when there is one; otherwise it starts one
        /// background load and returns what it has, usually null. Bindings pick up the loaded image
        /// through the Bitmap change raised when the load finishes. A page with an empty size
        /// returns null.
        /// </summary>
        public ImageSource Bitmap
        {
            get
            {
                var pageSize = this.database.GetImageSize(this.PageIndex);
                if (pageSize.Equals(DcSize.Empty)) { return null; }

                // scale is the smaller of the two ratios, so the shorter side lands on the box
                // size and the other side is larger. For example, 2400x3000 into 200x200 gives fw
                // 12, fh 15 and scale 12, for a decode size of 200x250.
                var fw = pageSize.Width / this.ThumbnailSize.Width;
                var fh = pageSize.Height / this.ThumbnailSize.Height;
                var scale = Math.Min(fw, fh);

                BitmapSource bitmap = null;
                // A downscaled decode is used only when the page exceeds the box in both
                // directions; otherwise the full image is loaded.
                if (scale > 1.0)
                {
                    fw = pageSize.Width / scale;
                    fh = pageSize.Height / scale;

                    if (_cache?.TryGetTarget(out bitmap) == true)
                    {
                        // A cached bitmap is reused if either side is at least the wanted size. A
                        // thumbnail made for a larger box, or a full image, therefore also serves
                        // a smaller box.
                        if (bitmap?.PixelWidth >= Math.Floor(fw) || bitmap?.PixelHeight >= Math.Floor(fh))
                        {
                            return bitmap;
                        }
                    }

                    if (Monitor.TryEnter(thumbnailLock))
                    {
                        if (!this.invokingThumbnail)
                        {
                            invokingThumbnail = true;
                            // The task assigns the captured local bitmap, which the continuation
                            // then caches. By then the getter has usually returned already, so its
                            // return value does not see the result.
                            Task.Run(() =>
                            {
                                try
                                {
                                    bitmap = this.database.GetImage(this.PageIndex, (int)fw, (int)fh).Bitmap;
                                }
                                catch { }
                            }
                            ).ContinueWith(a =>
                            {
                                try
                                {
                                    this._cache = new WeakReference<BitmapSource>(bitmap);
                                }
                                catch { }

                                // Raising the Bitmap change makes bindings call the getter again,
                                // which now finds the cached image.
                                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Bitmap"));
                                this.invokingThumbnail = false;
                            });
                        }
                        Monitor.Exit(thumbnailLock);
                    }
                }
                else
                {
                    // For pages no larger than the box, any cached bitmap is returned, whatever
                    // its size.
                    if (_cache?.TryGetTarget(out bitmap) == true)
                    {
                        return bitmap;
                    }

                    if (Monitor.TryEnter(thumbnailLock))
                    {
                        if (!this.invokingThumbnail)
                        {
                            invokingThumbnail = true;
                            Task.Run(() =>
                            {
                                try
                                {
                                    bitmap = this.database.GetImage(this.PageIndex)?.Bitmap;
                                }
                                catch { }
                                // A failed or empty load is replaced by a 1x1 bitmap. The next
                                // read then returns that placeholder from the cache instead of
                                // starting another load.
                                if (bitmap == null) { bitmap = new WriteableBitmap(1, 1, 200, 200, System.Windows.Media.PixelFormats.Default, null); }
                            }
                            ).ContinueWith(a =>
                            {
                                this._cache = new WeakReference<BitmapSource>(bitmap);
                                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Bitmap"));
                                this.invokingThumbnail = false;
                            });
                        }
                        Monitor.Exit(thumbnailLock);
                    }
                }
                // Null when nothing was cached and a load was started, because the task fills
                // bitmap only later.
                return bitmap;
            }
            // Assignments are ignored; the value always comes from the cache or the database.
            set
            {
            }
        }

        /// <summary>
        /// Returns the first non-null detected-area image among Properties in collection order, or
        /// null when none has one.
        /// </summary>
        public BitmapSource DetectedAreaBitmap
        {
            get
            {
                foreach (PageProperty prop in this.Properties)
                {
                    var bitmap = prop.GetDetectedAreaBitmap(this);
                    if (bitmap != null)
                    {
                        return bitmap;
                    }
                }
                return null;
            }
            set
            {
                // dummy for binding
            }
        }

        /// <summary>
        /// Only the integer parts of the dimensions are compared, so a change from 200.4 to 200.9
        /// is ignored. A real change raises the Bitmap change, so the getter re-checks the cache
        /// against the new box.
        /// </summary>
        public Size ThumbnailSize
        {
            get => this.thumbnialSize;
            set
            {
                if ((int)value.Width != (int)this.thumbnialSize.Width || (int)value.Height != (int)this.thumbnialSize.Height)
                {
                    thumbnialSize = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.Bitmap)));
                }
            }
        }

        /// <summary>
        /// Receives the DropPageInfo built in DropAcceptDescription_DragDrop. It can be assigned
        /// only from within the assembly.
        /// </summary>
        public ICommand DoDropItem { get; internal set; }
        public string RelativeDir { get; internal set; }

        public int DisplayPageIndex { get; internal set; }

        public int DisplayRowIndex { get; internal set; }

        public int DisplayColumnIndex { get; internal set; }

        /// <summary>
        /// Like IsDragEnable below, this setter raises a change on every assignment, whether or not
        /// the value changed.
        /// </summary>
        public bool IsFileBound
        {
            get => this.isFileBound;
            set
            {
                this.isFileBound = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsFileBound)));
            }
        }

        public bool IsDragEnable
        {
            get => this.isDragEnable;
            set
            {
                this.isDragEnable = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.IsDragEnable)));
            }
        }

        /// <summary>
        /// Set to true at the start of ApplyProperties; nothing in this class resets it.
        /// </summary>
        public bool IsPropertiesApplied { get; private set; }

        #endregion
    }
}
