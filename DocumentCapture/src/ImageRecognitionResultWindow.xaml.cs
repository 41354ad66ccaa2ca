/*
 * Shows the results of barcode or text recognition on a set of page images so a person can check
 * and correct them before processing goes on. ShowConfirmation picks the mode from the setting
 * type and loads a recognition filter from an assembly next to the executing one. It then builds
 * one target rectangle and one correction slot per page, runs Recognize on the current page on the
 * window's dispatcher, and shows the window modally. Page and area buttons, resizing and mouse
 * drags change pageIndex, areaIndex or targetArea and then raise PropertyChanged, so the bound
 * view rereads the computed properties. CorrectText writes edited text back to the image database
 * and keeps a per-page cache that ResultText prefers over the filter's output.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using DocumentCapture;
using DocumentCaptureCore;
using Mivolix.DocumentCaptureCore.ImagingCore;
using Mivolix.Imaging.Filter;

namespace DocumentCapture
{
    /// <summary>
    /// ImageRecognitionResultWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ImageRecognitionResultWindow : Window, IRecognitionResultWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Upper limit on the characters ResultText returns. SetOcrProperty and SetBarcodeProperty
        /// overwrite it from the setting, and fall back to 30 when the setting object is null.
        /// </summary>
        public int MaxTextLength { get; set; } = 30;
        /// <summary>
        /// Image property name under which CorrectText stores the edited text. The default stays in
        /// place only when the filter type matches none of the FileName, FolderDepth0 and
        /// FolderDepth1 cases in SetOcrProperty and SetBarcodeProperty.
        /// </summary>
        public string ImageDatabaseKey { get; private set; } = "FilterKey";

        /// <summary>
        /// Index of the detected area, among the filter's properties for the current page, that the
        /// view shows. Recognize resets it to 0 for every new recognition.
        /// </summary>
        private int areaIndex = 0;
        /// <summary>
        /// Current page in the database. It also indexes targetArea and correctedText, which
        /// InitializeRecognitionInfo sizes to database.ItemCount.
        /// </summary>
        private int pageIndex = 0;
        /// <summary>
        /// Assigned in ShowConfirmation before InitializeRecognitionInfo runs, because that method
        /// reads the page count and sizes through this field.
        /// </summary>
        private IImageDatabase database;

        /// <summary>
        /// Replaced by the OcrSettings or BarcodeSettings of the setting passed to
        /// ShowConfirmation. The values set here are used only if the window is shown without that
        /// step.
        /// </summary>
        OcrSetting OcrSetting { get; set; } = new OcrSetting();
        BarcodeSetting BarcodeSetting { get; set; } = new BarcodeSetting();

        /// <summary>
        /// Recognition filter created by CreateFilter. If loading fails with one of the caught
        /// exceptions, it keeps its previous value (null on first use), and Recognize then does
        /// nothing.
        /// </summary>
        private IImageFilter filter;
        /// <summary>
        /// Key taken from the setting. When it is not Guid.Empty, CorrectText writes a page
        /// property named by its string form.
        /// </summary>
        private Guid indexKey = Guid.Empty;//for JobSeparation

        /// <summary>
        /// One rectangle per page, in page pixels divided by the page's horizontal resolution. Both
        /// axes use the horizontal resolution, in every place that converts in either direction.
        /// </summary>
        private List<DcRectangleF> targetArea = new List<DcRectangleF>();
        /// <summary>
        /// One entry per page. An entry stays empty until the user applies a correction on that
        /// page.
        /// </summary>
        private List<string> correctedText = new List<string>();
        public ImageRecognitionResultWindow()
        {
            InitializeComponent();
            // Applies the application's shared layout settings to this window after the XAML
            // content is built.
            ApplicationUtility.SetLayout(this);
        }
        /// <summary>
        /// Reads the DetectAllArea flag from whichever setting matches RecognitionMode. Every mode
        /// other than Barcode uses the OCR setting.
        /// </summary>
        private bool DetectAll {
            get {
                if (this.RecognitionMode == RecognitionMode.Barcode) {
                    return BarcodeSetting.DetectAllArea;
                } else {
                    return OcrSetting.DetectAllArea;
                }
            }
        }
        #region Property
        public bool HasNextImage
        {
            get
            {
                // With a null database, the lifted comparison against null is false. Example: with
                // ItemCount 3, pageIndex 1 gives 1 < 2, which is true, and pageIndex 2 gives
                // false.
                return pageIndex < database?.ItemCount - 1;
            }
        }
        public bool HasPrevImage
        {
            get
            {
                return pageIndex > 0;
            }
        }
        public ImageSource PageImage
        {
            get
            {
                // Null when there is no database or no image for the page. Otherwise it is the
                // bitmap the view binds to and the source that UpdateDetectedAreaInfo crops from.
                return database?.GetImage(pageIndex)?.Bitmap;
            }
        }

        public string PageInfo
        {
            get
            {
                try
                {
                    // Shows a one-based page number. If the resource format string fails, the
                    // exception is swallowed and the indicator becomes empty.
                    return string.Format(CultureInfo.CurrentUICulture, Properties.Resources.String_PageIndicator, pageIndex + 1, database?.ItemCount ?? 0);
                }
                catch
                {
                    ;
                }
                return string.Empty;
            }
        }

        public string AreaInfo
        {
            get
            {
                try
                {
                    // Example: with areaIndex 0 and PropertyCount 3, this gives the label followed
                    // by "1/3". A null filter throws here, and the catch turns that into an empty
                    // string.
                    return Properties.Resources.DetecteArea_Label + (areaIndex + 1).ToString(CultureInfo.CurrentCulture) + "/" + filter.PropertyCount.ToString(CultureInfo.CurrentCulture);
                }
                catch
                {
                    ;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// True for the two folder-level filter types. It makes CorrectText adjust the separator
        /// key reference counts when the text changes.
        /// </summary>
        private bool IsSeparator { get; set; } = false;// for JobSeparation
        private RecognitionMode RecognitionMode { get; set; }
        #endregion
        #region PointInformations

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Set by UpdateDetectedAreaInfo to the current area's rectangle cut from the page image,
        /// or to null when there is no area or cropping fails.
        /// </summary>
        public ImageSource CroppedPageImage { get; set; }
        /// <summary>
        /// The four corner points of the current detected area, in pageGrid coordinates. They are
        /// computed on every read, so only the PropertyChanged notifications raised after page,
        /// area or size changes make the view pick up new values.
        /// </summary>
        public double Pt0X { get { return GetXPoint(0); } }

        public double Pt0Y { get { return GetYPoint(0); } }
        public double Pt1X { get { return GetXPoint(1); } }

        public double Pt1Y { get { return GetYPoint(1); } }
        public double Pt2X { get { return GetXPoint(2); } }

        public double Pt2Y { get { return GetYPoint(2); } }
        public double Pt3X { get { return GetXPoint(3); } }

        public double Pt3Y { get { return GetYPoint(3); } }

        public bool HasPrevArea
        {
            get
            {
                return areaIndex > 0;
            }
        }

        public bool HasNextArea
        {
            get
            {
                // Example: with PropertyCount 3, this is true for areaIndex 0 and 1 and false for
                // 2. Unlike HasDetectedArea, it reads filter without a null check.
                return areaIndex < filter.PropertyCount - 1;
            }
        }
        public string ResultText
        {
            get
            {
                // A saved correction for the page takes precedence over the filter output. Because
                // the cache is indexed by page, the same correction is shown for every area of
                // that page.
                if (0 <= pageIndex && pageIndex < correctedText.Count && !string.IsNullOrEmpty(correctedText[pageIndex]))
                {
                    return correctedText[pageIndex];
                }
                // The lifted comparison is false when filter is null, so the result is then empty.
                if (areaIndex < filter?.PropertyCount)
                {
                    string str = filter?.GetProperty(areaIndex)?.GetData("Text") as string;
                    // Line breaks are removed, the text is trimmed, and then it is cut to
                    // MaxTextLength. Example: with MaxTextLength 3, "AB", a newline and "CD "
                    // become "ABCD" and then "ABC".
                    str = str?.Replace(System.Environment.NewLine, string.Empty)?.Trim();
                    if (str?.Length > MaxTextLength)
                        str = str.Substring(0, MaxTextLength);
                    return str ?? string.Empty;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// False when filter is null, because the lifted comparison is then false.
        /// </summary>
        public bool HasDetectedArea { get { return (filter?.PropertyCount > 0); } }

        public Rect TargetArea
        {
            get
            {
                // Converts the stored rectangle back to view coordinates by scaling it to page
                // pixels and then to the displayed image. Example: X 1.0 at resolution 200 is
                // pixel 200. On a 2000-pixel-wide page drawn 500 wide from left 10, that lands at
                // 10 + 200 * 500 / 2000 = 60.
                if (pageIndex >= 0 && pageIndex < database?.ItemCount)
                {
                    Rect imageRect = GetImageRectangle();
                    // The horizontal resolution is also used for the Y values, matching how
                    // InitializeRecognitionInfo and pageGrid_MouseMove stored them, so the round
                    // trip stays consistent.
                    float resolution = database.GetResolutionX(pageIndex);
                    DcSize size = database.GetImageSize(pageIndex);
                    double left0 = targetArea[pageIndex].X * resolution;
                    double top0 = targetArea[pageIndex].Y * resolution;
                    double right0 = targetArea[pageIndex].Right * resolution;
                    double bottom0 = targetArea[pageIndex].Bottom * resolution;
                    double left = imageRect.Left + left0 * imageRect.Width / size.Width;
                    double right = imageRect.Left + right0 * imageRect.Width / size.Width;
                    double top = imageRect.Top + top0 * imageRect.Height / size.Height;
                    double bottom = imageRect.Top + bottom0 * imageRect.Height / size.Height;
                    return new Rect(left, top, right - left, bottom - top);
                }
                return Rect.Empty;
            }
        }
        #endregion
        #region Windows Event
        /// <summary>
        /// Returns OK without showing anything when neither setting type asks for confirmation,
        /// including when the setting is of neither type. Otherwise it blocks until the dialog
        /// closes and returns OK or Cancel.
        /// </summary>
        public ProcessResult ShowConfirmation(IImageFilterSetting setting, IImageDatabase database, DcImageFilterType imageFilterType)
        {
            IImageFilterSetting imageFilterSetting = setting;
            // Stored before the confirmation check, so the key is updated even when no dialog
            // appears.
            indexKey = setting.IndexKey;//JobSeparation
            bool flgConfirm = false;

            if (imageFilterSetting is BarcodeFilterSetting barcodeSetting) {
                flgConfirm |= barcodeSetting.BarcodeSettings.ShowConfirmationDialog;
                this.Title = Properties.Resources.String_BarcodeDetectionResult;
            }
            if (imageFilterSetting is OcrFilterSetting ocrSetting) {
                flgConfirm |= ocrSetting.OcrSettings.ShowConfirmationDialog;
                this.Title = Properties.Resources.String_OcrDetectionResult;
            }

            // The order matters. The Set*Property call fixes RecognitionMode and the settings that
            // CreateFilter and InitializeRecognitionInfo read, and this.database must be assigned
            // before InitializeRecognitionInfo reads it.
            if (flgConfirm) {
                if(imageFilterSetting is BarcodeFilterSetting)
                {
                    SetBarcodeProperty(imageFilterType, imageFilterSetting);
                }
                else if(imageFilterSetting is OcrFilterSetting)
                {
                    SetOcrProperty(imageFilterType, imageFilterSetting);
                }
                CreateFilter();
                this.database = database;
                InitializeRecognitionInfo(database);

                ProcessResult result = ProcessResult.Cancel;

                // The first recognition and the modal dialog run on the window's dispatcher, and
                // Wait blocks the calling thread until the dialog closes. The closure carries the
                // result back out.
                this.Dispatcher.InvokeAsync(() => {
                    try
                    {
                        // Exceptions from the first recognition are swallowed so the dialog still
                        // opens, with whatever results exist.
                        this.Recognize(DetectAll);
                    }
                    catch
                    {
                        ;
                    }
                    // DataContext is set after the first recognition, so the initial bindings
                    // already read its results.
                    this.DataContext = this;
                    // ShowDialog returns true only when applyAllButton_Click sets DialogResult to
                    // true. Cancelling or closing the window yields Cancel.
                    if (this.ShowDialog() == true)
                    {
                        result = ProcessResult.OK;
                    }
                    else
                    {
                        result = ProcessResult.Cancel;
                    }
                }).Wait();
                return result;
            }
            return ProcessResult.OK;
        }

        /// <summary>
        /// Resets the correction cache and builds one target rectangle per page. When detectAll is
        /// set, each page gets its full size. Example: 1700 × 2200 pixels at 200 gives 0, 0, 8.5,
        /// 11. Otherwise every page gets the same configured rectangle. The local targetArea
        /// shadows the field, so the field is reached through this.
        /// </summary>
        private void InitializeRecognitionInfo(IImageDatabase database)
        {
            correctedText.Clear();
            bool detectAll;
            DcRectangleF targetArea;
            if (RecognitionMode == RecognitionMode.Barcode) {
                detectAll = BarcodeSetting.DetectAllArea;
                targetArea = BarcodeSetting.TargetArea;
            } else {
                detectAll = OcrSetting.DetectAllArea;
                targetArea = OcrSetting.TargetArea;
            }
            // The capacity comes from the parameter, while the loop reads this.database.
            // ShowConfirmation assigns both from the same object before the call.
            this.targetArea = new List<DcRectangleF>(database.ItemCount);
            for (int index = 0; index < this.database.ItemCount; ++index) {
                this.correctedText.Add(string.Empty);
                if (detectAll) {
                    DcSize documentSize = this.database.GetImageSize(index);
                    float dpi = this.database.GetResolutionX(index);
                    this.targetArea.Add(new DcRectangleF(0, 0, (double)(documentSize.Width / dpi), (double)(documentSize.Height / dpi)));
                } else {
                    this.targetArea.Add(targetArea);
                }
            }
        }

        private Rect GetImageRectangle()
        {
            // The page image control's bounds in pageGrid coordinates. This is the frame shared by
            // mouse positions, corner points and TargetArea, so every conversion between page
            // pixels and the view goes through it.
            Point ptLeftTop = pageView.TranslatePoint(new Point(0, 0), pageGrid);
            Point ptRightBottom = pageView.TranslatePoint(new Point(pageView.ActualWidth, pageView.ActualHeight), pageGrid);
            Rect rect = new Rect(ptLeftTop, ptRightBottom);
            return rect;
        }

        /// <summary>
        /// フィルタの作成
        /// </summary>
        private void CreateFilter()
        {
            try
            {
                // Filter assemblies are looked up in the directory of the executing assembly, and
                // the mode chooses which assembly and type name are used.
                string path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (RecognitionMode == RecognitionMode.Barcode)
                {
                    // 認識フィルターのアセンブリを読み込む
                    Assembly assembly = Assembly.LoadFile(System.IO.Path.Combine(path, "OBRFilter.dll"));
                    // 認識フィルタークラスのインスタンスを取得
                    filter = (IImageFilter)assembly.CreateInstance("Mivolix.Imaging.Filter.OBRFilter");
                }
                else
                {
                    // 認識フィルターのアセンブリを読み込む
                    Assembly assembly = Assembly.LoadFile(System.IO.Path.Combine(path, "OCRFilter.dll"));
                    // 認識フィルタークラスのインスタンスを取得
                    filter = (IImageFilter)assembly.CreateInstance("Mivolix.Imaging.Filter.OCRFilter");
                }
            }                                  
            catch (FileLoadException)
            {
                // NET Framework、Windows ランタイムバージョン、または common language runtime のバージョンの一部が事前リリースであり、
                // 現在の実行環境と互換性がない場合、読み込まれたアセンブリの MVID と EntryPoint が無効な場合。
            }
            catch (BadImageFormatException)
            {
                // ファイル イメージが有効なアセンブリのイメージでないか、アセンブリの依存関係の 1 つを読み込むことができない場合。
                // または、アセンブリはバージョン 2.0 以降の common language runtime を使って作成されているが、現在読み込まれているランタイムではバージョン 2.0 以降の共通ライブラリ ランタイムを使ってアセンブリを読み込めない場合。
            }
            catch (FileNotFoundException)
            {
                // assemblyFile が見つからない場合。
            }
            catch (InvalidOperationException)
            {
                // クラスの名前空間と当該クラスを呼び出すためのクラスが、渡されたアセンブリの名前と名前空間と一致していない場合。
            }
            catch (InvalidCastException)
            {
                // 生成したインスタンスがフィルターのインターフェイスを実装していない場合。
            }
            catch (Exception)
            {
                // Any exception other than the load and cast failures caught above propagates to
                // ShowConfirmation's caller. Those caught failures leave filter unchanged.
                throw;
            }
        }

        #endregion

        /// <summary>
        /// The parameter named filter is the setting, not the recognition filter. The as-cast
        /// yields null for a non-OCR setting, which would then throw, so this is only called after
        /// ShowConfirmation's type check. The key follows the pattern "File.", the type id, then
        /// ".Text"; for FolderDepth1 it is nested under the integer value of FolderDepth0.
        /// </summary>
        private void SetOcrProperty(DcImageFilterType imageFilterType, IImageFilterSetting filter)
        {
            RecognitionMode = RecognitionMode.OCR;

            this.OcrSetting = (filter as OcrFilterSetting).OcrSettings;
            switch (imageFilterType)
            {
                case DcImageFilterType.FileName:
                    {
                        ImageDatabaseKey = "File." + OcrCharacterNamingItem.GetTypeId().ToString() + ".Text";
                        break;
                    }
                case DcImageFilterType.FolderDepth0:
                    {
                        ImageDatabaseKey = "Folder." + OcrCharacterNamingItem.GetTypeId().ToString() + ".Text";
                        break;
                    }
                case DcImageFilterType.FolderDepth1:
                    {
                        ImageDatabaseKey = "Folder." + ((int)DcImageFilterType.FolderDepth0).ToString(System.Globalization.CultureInfo.InvariantCulture) + "." + OcrCharacterNamingItem.GetTypeId().ToString() + ".Text";
                        break;
                    }
            }
            // Only folder-level filter types act as job separators. All others clear the flag,
            // including types that left ImageDatabaseKey unchanged.
            if (imageFilterType == DcImageFilterType.FolderDepth0 || imageFilterType == DcImageFilterType.FolderDepth1)
            {
                IsSeparator = true;
            }
            else
            {
                IsSeparator = false;
            }

            // Falls back to 30 when the OCR setting is null.
            MaxTextLength = this.OcrSetting?.MaxTextLength ?? 30;
        }

        private double GetXPoint(int index)
        {
            Rect imageRect = GetImageRectangle();
            // Expects the current area's "DetectedArea" data to be an array of at least four
            // points, read at indices 0 to 3. When the data is missing or of another type, the
            // point is 0.
            DcPoint[] points = filter.GetProperty(areaIndex)?.GetData("DetectedArea") as DcPoint[];
            if (points != null)
            {
                // Scales a page-pixel X to the displayed width and offsets it by the image's left
                // edge in pageGrid. Example: pixel 400 on a 2000-pixel-wide page drawn 500 wide
                // from left 10 gives 110.
                return imageRect.Left + points[index].X * imageRect.Width / database.GetImageSize(pageIndex).Width;
            }
            return 0;
        }

        private double GetYPoint(int index)
        {
            Rect imageRect = GetImageRectangle();
            DcPoint[] points = filter.GetProperty(areaIndex)?.GetData("DetectedArea") as DcPoint[];
            if (points != null)
            {
                // Same scaling as GetXPoint, using page height, displayed height and the top edge.
                return imageRect.Top + points[index].Y * imageRect.Height / database.GetImageSize(pageIndex).Height;
            }
            return 0;            
        }

        /// <summary>
        /// Mirrors SetOcrProperty for barcode settings. The keys differ only in the barcode naming
        /// item's type id, and the same rules apply to IsSeparator and MaxTextLength.
        /// </summary>
        private void SetBarcodeProperty(DcImageFilterType imageFilterType, IImageFilterSetting filter)
        {
            RecognitionMode = RecognitionMode.Barcode;

            this.BarcodeSetting = (filter as BarcodeFilterSetting).BarcodeSettings;
            switch (imageFilterType)
            {
                case DcImageFilterType.FileName:
                    {
                        ImageDatabaseKey = "File." + BarcodeCharacterNamingItem.GetTypeId().ToString() + ".Text";
                        break;
                    }
                case DcImageFilterType.FolderDepth0:
                    {
                        ImageDatabaseKey = "Folder." + BarcodeCharacterNamingItem.GetTypeId().ToString() + ".Text";
                        break;
                    }
                case DcImageFilterType.FolderDepth1:
                    {
                        ImageDatabaseKey = "Folder." + ((int)DcImageFilterType.FolderDepth0).ToString(System.Globalization.CultureInfo.InvariantCulture) + "." + BarcodeCharacterNamingItem.GetTypeId().ToString() + ".Text";
                        break;
                    }
            }
            if (imageFilterType == DcImageFilterType.FolderDepth0 || imageFilterType == DcImageFilterType.FolderDepth1)
            {
                IsSeparator = true;
            }
            else
            {
                IsSeparator = false;
            }

            MaxTextLength = this.BarcodeSetting?.MaxTextLength ?? 30;
        }
        private void prevImageButton_Click(object sender, RoutedEventArgs e)
        {
            // There is no bound check here. HasPrevImage is what reports whether a previous page
            // exists, and its notification is raised right after.
            pageIndex--;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasPrevImage)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasNextImage)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PageImage)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PageInfo)));
            // Re-runs the filter on the new page, which also resets areaIndex to 0 and raises the
            // area-related notifications.
            Recognize(DetectAll);
        }

        private void nextImageButton_Click(object sender, RoutedEventArgs e)
        {
            pageIndex++;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasPrevImage)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasNextImage)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PageImage)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PageInfo)));
            Recognize(DetectAll);
        }

        /// <summary>
        /// Resets areaIndex, configures the filter for the current page and processes its image,
        /// then recrops the first area. Processing errors are swallowed, and the notifications are
        /// still raised, so the view shows whatever the filter then reports. Nothing happens
        /// without a database, image or filter.
        /// </summary>
        private void Recognize(bool detectAll)
        {
            areaIndex = 0;
            if (database != null)
            {
                IBitmapImage bitmap = database.GetImage(pageIndex);
                if (bitmap != null && filter != null)
                {
                    SetupFilterParam(detectAll);
                    try
                    {
                        filter.ProcessImage(bitmap);
                        UpdateDetectedAreaInfo();
                    }
                    catch (NotSupportedException)
                    {
                        // filter.ProcesssImage throws an exception if Reducing of small letter is SensitivityLevel:high.
                        // There is the possibility that there are cases even in other errors.
                        // Description = “The parameter is incorrect.”
                        // Source    =“ImageFilter”
                    }
                    catch(Exception)
                    {
                    }
                    // These notifications are raised only when a bitmap and a filter exist.
                    // Otherwise the view keeps its earlier values.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ResultText)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Pt0X)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Pt0Y)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Pt1X)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Pt1Y)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Pt2X)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Pt2Y)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Pt3X)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Pt3Y)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasPrevArea)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasNextArea)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TargetArea)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AreaInfo)));
                }
            }
        }

        /// <summary>
        /// Crops the page image to the current area's "Rectangle" data. Any failure, such as null
        /// data that cannot unbox, a rectangle outside the bitmap or a page image that is not a
        /// BitmapSource, leaves CroppedPageImage null. Both notifications are raised in every case.
        /// </summary>
        private void UpdateDetectedAreaInfo()
        {
            try
            {
                CroppedPageImage = null;
                if (filter.PropertyCount > 0)
                {
                    DcRectangle detectedRect;
                    // The cast unboxes the data. Missing data throws here, and the catch below
                    // handles it.
                    detectedRect = (DcRectangle)filter.GetProperty(areaIndex)?.GetData("Rectangle");

                    var croppedBitmap = new CroppedBitmap();
                    croppedBitmap.BeginInit();
                    croppedBitmap.Source = (BitmapSource)PageImage;
                    // Fractional rectangle values are truncated toward zero when converted to
                    // whole pixels.
                    croppedBitmap.SourceRect = new Int32Rect((int)detectedRect.Left, (int)detectedRect.Top, (int)detectedRect.Width, (int)detectedRect.Height);
                    croppedBitmap.EndInit();
                    // Freezing makes the cropped bitmap immutable, so the binding can use it from
                    // any thread.
                    croppedBitmap.Freeze();
                    this.CroppedPageImage = croppedBitmap;
                }
            }
            catch
            {

            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CroppedPageImage)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasDetectedArea)));
        }

        /// <summary>
        /// Applies the engine mode first, then the area rules. With detectAll, the whole page is
        /// searched; otherwise the current page's stored targetArea is passed to the filter. Then
        /// the type or character flags for the current mode are set.
        /// </summary>
        private void SetupFilterParam(bool detectAll)
        {
            SetOcrMode();
            if (detectAll)
            {
                filter.SetFilterProperty("DetectAllArea_Enabled", true);
            }
            else
            {
                filter.SetFilterProperty("DetectAllArea_Enabled", false);
                filter.SetFilterProperty("TargetArea", targetArea[pageIndex]);
            }
            if (RecognitionMode == RecognitionMode.Barcode)
            {
                // All the types together enable the all-types flag. Each single type is enabled only when all bits of
                // its flag are set in `TargetType`.
                filter.SetFilterProperty("AllType_Enabled", ((BarcodeType.CODABAR | BarcodeType.CODE128 | BarcodeType.CODE39 | BarcodeType.UPC | BarcodeType.ITF | BarcodeType.QR | BarcodeType.PDF417) == BarcodeSetting.TargetType));
                // Example: TargetType CODE39 | QR enables only CODE39_Enabled and QR_Enabled, and
                // AllType_Enabled is false. DataMatrix is not in the all-types mask, so adding it
                // to the other seven also makes AllType_Enabled false.
                filter.SetFilterProperty("CODABAR_Enabled", BarcodeType.CODABAR == (BarcodeSetting.TargetType & BarcodeType.CODABAR));
                filter.SetFilterProperty("CODE128_Enabled", BarcodeType.CODE128 == (BarcodeSetting.TargetType & BarcodeType.CODE128));
                filter.SetFilterProperty("CODE39_Enabled", BarcodeType.CODE39 == (BarcodeSetting.TargetType & BarcodeType.CODE39));
                filter.SetFilterProperty("ITF_Enabled", BarcodeType.ITF == (BarcodeSetting.TargetType & BarcodeType.ITF));
                filter.SetFilterProperty("PDF417_Enabled", BarcodeType.PDF417 == (BarcodeSetting.TargetType & BarcodeType.PDF417));
                filter.SetFilterProperty("QR_Enabled", BarcodeType.QR == (BarcodeSetting.TargetType & BarcodeType.QR));
                filter.SetFilterProperty("UPC_Enabled", BarcodeType.UPC == (BarcodeSetting.TargetType & BarcodeType.UPC));
                filter.SetFilterProperty("DataMatrix_Enabled", BarcodeType.DataMatrix == (BarcodeSetting.TargetType & BarcodeType.DataMatrix));
            }
            else
            {
                if(RecognitionMode == RecognitionMode.OCR)
                {
                    // Every font type other than OCRA selects OCRB.
                    if(OcrSetting.FontType == OcrFontType.OCRA)
                    {
                        // OCRA maps to filter mode 0 and every other font type maps to 1.
                        filter.SetFilterProperty("OcrMode", 0);
                    }
                    else
                    {
                        filter.SetFilterProperty("OcrMode", 1);
                    }
                    // All the classes together enable the all-classes flag. The others test their flag bits
                    // as for barcode types.
                    filter.SetFilterProperty("AllCharacterType_Enabled", ((OcrTargetCharacter.SmallAlphabet | OcrTargetCharacter.CapitalAlphabet | OcrTargetCharacter.Numeric | OcrTargetCharacter.Symbol) == OcrSetting.TargetCharacter));
                    // Example: TargetCharacter Numeric | Symbol enables the numeric and symbol
                    // flags only, and AllCharacterType_Enabled is false.
                    filter.SetFilterProperty("NumericCharacter_Enabled", OcrTargetCharacter.Numeric == (OcrSetting.TargetCharacter & OcrTargetCharacter.Numeric));
                    filter.SetFilterProperty("SmallAlphabetType_Enabled", OcrTargetCharacter.SmallAlphabet == (OcrSetting.TargetCharacter & OcrTargetCharacter.SmallAlphabet));
                    filter.SetFilterProperty("CapitalAlphabetCharacter_Enabled", OcrTargetCharacter.CapitalAlphabet == (OcrSetting.TargetCharacter & OcrTargetCharacter.CapitalAlphabet));
                    filter.SetFilterProperty("SymbolCharacter_Enabled", OcrTargetCharacter.Symbol == (OcrSetting.TargetCharacter & OcrTargetCharacter.Symbol));
                }
            }
        }

        /// <summary>
        /// Does nothing in barcode mode. In OCR mode, the engine mode is set only for the MultiLang
        /// setting.
        /// </summary>
        private void SetOcrMode()
        {
            // 文字認識フィルタで固有の設定を行う
            if (RecognitionMode == RecognitionMode.OCR)
            {
                //AI-OCR 使用はオペレータ指定ありのときだけ
                if (OcrSetting.OcrMode == OcrMode.MultiLang)
                {
                    // Hands the filter and the OCR setting to the setting class's helper, which
                    // configures the engine.
                    OcrFilterSetting.SetOcrEngineMode(filter, OcrSetting);
                }
            }
        }

        /// <summary>
        /// Resizing moves the image rectangle inside pageGrid, so every value derived from
        /// GetImageRectangle has to be re-read. The text and crop are unaffected.
        /// </summary>
        private void pageView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Pt0X)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Pt0Y)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Pt1X)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Pt1Y)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Pt2X)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Pt2Y)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Pt3X)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Pt3Y)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TargetArea)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AreaInfo)));
        }

        private void nextAreaButton_Click(object sender, RoutedEventArgs e)
        {
            // There is no bound check here; HasNextArea reports whether another area exists.
            // UpdateDetectedAreaInfo recrops the page to the new area.
            areaIndex++;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ResultText)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Pt0X)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Pt0Y)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Pt1X)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Pt1Y)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Pt2X)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Pt2Y)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Pt3X)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Pt3Y)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TargetArea)));
            UpdateDetectedAreaInfo();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasPrevArea)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasNextArea)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AreaInfo)));
        }

        private void prevAreaButton_Click(object sender, RoutedEventArgs e)
        {
            // Mirror of nextAreaButton_Click with areaIndex decremented. HasPrevArea reports
            // whether a previous area exists.
            areaIndex--;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ResultText)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Pt0X)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Pt0Y)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Pt1X)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Pt1Y)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Pt2X)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Pt2Y)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Pt3X)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Pt3Y)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TargetArea)));
            UpdateDetectedAreaInfo();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasPrevArea)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasNextArea)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AreaInfo)));
        }

        private void correctTextButton_Click(object sender, RoutedEventArgs e)
        {
            CorrectText();
        }

        /// <summary>
        /// Caches the edited text for the page so ResultText shows it, then writes it to the
        /// database. Separator reference counts are adjusted before the property is overwritten:
        /// non-empty text adds a reference and empty text removes one.
        /// </summary>
        private void CorrectText()
        {
            if (pageIndex >= 0 && pageIndex < correctedText.Count)
            {
                correctedText[pageIndex] = resultText.Text;
            }
            if (database != null && !string.IsNullOrEmpty(ImageDatabaseKey))
            {
                var backKeyword = database.GetImageProperty(pageIndex, ImageDatabaseKey);
                if (IsSeparator)
                {
                    if (!string.IsNullOrEmpty(resultText.Text))
                    {
                        JobSeparationFilterManager.AddSeparatorKeyReference(database, pageIndex, ImageDatabaseKey);
                    }
                    else
                    {
                        JobSeparationFilterManager.DecreaseSeparatorkeyReference(database, pageIndex, ImageDatabaseKey);
                    }
                }
                database.SetImageProperty(pageIndex, ImageDatabaseKey, resultText.Text);
                try
                {
                    // Reading "IsSeparator" as bool throws if the property is missing or not a
                    // bool. The catch then skips only the indexKey update, because the text has
                    // already been stored.
                    bool isSeparator = (bool)database.GetImageProperty(pageIndex, "IsSeparator");
                    if (indexKey != Guid.Empty)
                    {
                        // A separator page gets true under the index key; any other page gets an
                        // empty string.
                        if (isSeparator)
                            database.SetImageProperty(pageIndex, indexKey.ToString(), true);
                        else
                            database.SetImageProperty(pageIndex, indexKey.ToString(), string.Empty);
                    }
                }
                catch
                {
                    ;
                }
            }
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window, and ShowDialog returns false, which
            // ShowConfirmation maps to Cancel.
            DialogResult = false;
        }

        private void applyAllButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes the window with ShowDialog returning true, which ShowConfirmation maps to OK.
            DialogResult = true;
        }

        /// <summary>
        /// Drag state: mouseDownInPage is set on button press and cleared on release, and
        /// mouseDownPoint is the drag start in pageGrid coordinates.
        /// </summary>
        private bool mouseDownInPage = false;
        private Point mouseDownPoint;
        private void pageGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            mouseDownInPage = true;
            mouseDownPoint = e.GetPosition(pageGrid);
            // Capturing the mouse keeps MouseMove and MouseUp arriving while the pointer is
            // outside pageGrid, so a drag always ends cleanly.
            Mouse.Capture(pageGrid);
        }

        private void pageGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if(e.LeftButton == MouseButtonState.Pressed && mouseDownInPage)
            {
                Rect imageRect = GetImageRectangle();
                Point mouseUpPoint = e.GetPosition(pageGrid);
                // Both corners are clamped to the image, between Left and Right − 1, and made
                // relative to its origin. Example: Left 10, Right 510 and mouse X 600 gives 509 −
                // 10 = 499.
                double downX = Math.Min(Math.Max(mouseDownPoint.X, imageRect.Left), imageRect.Right - 1) - imageRect.Left;
                double downY = Math.Min(Math.Max(mouseDownPoint.Y, imageRect.Top), imageRect.Bottom - 1) - imageRect.Top;
                double upX = Math.Min(Math.Max(mouseUpPoint.X, imageRect.Left), imageRect.Right - 1) - imageRect.Left;
                double upY = Math.Min(Math.Max(mouseUpPoint.Y, imageRect.Top), imageRect.Bottom - 1) - imageRect.Top;
                try
                {
                    Point pt0 = new Point(downX, downY);
                    Point pt1 = new Point(upX, upY);
                    Rect rect = new Rect(pt0, pt1);

                    if (database != null)
                    {
                        DcSize documentSize = database.GetImageSize(this.pageIndex);
                        float dpi = database.GetResolutionX(this.pageIndex);
                        double rectLeft = rect.Left * documentSize.Width / imageRect.Width;
                        double rectTop = rect.Top * documentSize.Height / imageRect.Height;
                        double rectWidth = rect.Width * documentSize.Width / imageRect.Width;
                        double rectHeight = rect.Height * documentSize.Height / imageRect.Height;
                        // Only the stored area changes during a drag. Recognition uses it when
                        // redetectButton_Click calls Recognize(false).
                        this.targetArea[this.pageIndex] = new DcRectangleF((float)rectLeft / dpi, (float)rectTop / dpi, (float)rectWidth / dpi, (float)rectHeight / dpi);
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TargetArea)));
                    }
                }
                catch
                {
                    ;
                }
            }
        }

        private void pageGrid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            mouseDownInPage = false;
            Mouse.Capture(null);
        }

        private void redetectButton_Click(object sender, RoutedEventArgs e)
        {
            // Forces detectAll off, so the current page's stored, possibly dragged, target area is
            // used even when the setting detects all areas.
            Recognize(false);
        }

        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            ApplicationUtility.HideToolBarOverflowGrip(sender);
        }

        private void helpButton_Click(object sender, RoutedEventArgs e)
        {
            // The help topic follows the recognition mode, with text recognition used for every
            // mode other than Barcode.
            if (RecognitionMode == RecognitionMode.Barcode)
            {
                HelpUtility.ShowHelp(this, HelpTopics.ImageRecognition);
            }
            else
            {
                HelpUtility.ShowHelp(this, HelpTopics.TextRecognition);
            }
        }
    }
}
