/*
 * Shows a page image for a recognition setting, lets the user drag a target rectangle over it, and
 * runs the active barcode, OCR, passport or TD1 filter on the current page to show the recognized
 * text. Images reach the shared database field either from a setting's cached ImageData or image
 * file (SetImageData and its Load helpers) or from a new scan (previewButton_Click). LoadImage
 * then puts the page into pageView, fits it, analyses it and refreshes bindings. Loading, analysis
 * and setting updates branch on the DataContext type: job separation, file naming item or user
 * index view model. The target rectangle is kept in image pixels divided by DpiX and mapped to
 * pageGrid coordinates through GetImageRectangle, so layout must be current before those mappings
 * are read; UpdateView announces the derived properties together and also runs on every layout
 * pass.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Linq;
using DocumentCaptureCore;
using Mivolix.DocumentCaptureCore.ImagingCore;
using Mivolix.Imaging.Filter;
using DocumentCapture.Properties;

namespace DocumentCapture
{
    /// <summary>
    /// Interaction logic for PreviewControl.xaml
    /// </summary>
    public partial class PreviewControl : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Separator the name field of the machine-readable text is split on: the part before the
        /// first "&lt;&lt;" is shown as the surname and the part after it as the given names. It is
        /// public and mutable, so a change here alters both tooltip builders.
        /// </summary>
        public string[] nameSeparatorChar = { "<<" };

        /// <summary>
        /// Zoom factors indexed by zoomStep. Step 0 (factor 1) is the fit-to-page size, and the
        /// zoom buttons move between index 0 and index 3; CanZoomIn and CanZoomOut test zoomStep
        /// against these bounds.
        /// </summary>
        double[] zoomRatio = { 1, 1.5, 2, 4 };
        /// <summary>
        /// Start point of a drag in pageGrid coordinates, set to the press point by
        /// pageGrid_MouseDown or to the opposite corner of the current area by SizeGrip_MouseDown;
        /// pageGrid_MouseMove treats it as the fixed corner of the rectangle.
        /// </summary>
        private Point mouseDownPoint;
        /// <summary>
        /// True only between a mouse-down in pageGrid and the next mouse-up or mouse-leave, so a
        /// button press that began elsewhere does not redraw the target rectangle.
        /// </summary>
        private bool mouseDownInPage = false;

        /// <summary>
        /// Images of the page being previewed. The same object is written into the active setting's
        /// ImageData, so it is shared with the settings; it is disposed only in ClearImageData and
        /// when a repeat scan replaces it.
        /// </summary>
        private IImageDatabase database;

        /// <summary>
        /// Zero-based page shown from database; PageInfo shows it one-based and SetFilterPageIndex
        /// copies it into the active setting.
        /// </summary>
        private int pageIndex = 0;

        /// <summary>
        /// Last text returned by the filter in Analyze, with line breaks turned into spaces; the
        /// passport and TD1 tooltip builders parse it, and IsVisibleAnalyze is false while it is
        /// null or empty.
        /// </summary>
        public string AnalyzedText { get; set; } = string.Empty;
        /// <summary>
        /// Label of the field to emphasise: a tooltip line is bold when its trimmed resource label
        /// equals this string.
        /// </summary>
        public string Element { get; set; } = string.Empty;

        /// <summary>
        /// Backing field for DetectAllArea; the public setter also changes imageArea visibility,
        /// informs the user index window and raises PropertyChanged, so state changes should go
        /// through the property.
        /// </summary>
        private bool detectAllArea = false;
        private bool specifyArea = false;
        /// <summary>
        /// Becomes true after the first scan that returned files; from then on each scan that
        /// returns files disposes the database it replaces.
        /// </summary>
        private bool execScan = false;

        public PreviewControl()
        {
            InitializeComponent();
            // Every layout pass re-announces the derived properties, because PreviewTargetArea and
            // the area rectangles depend on where pageView currently sits in pageGrid.
            this.pageView.LayoutUpdated += delegate (object o, EventArgs e) { UpdateView(); };
            // Starts in the specify-area state with the all/specify radio buttons hidden;
            // VisibleDetectionArea is what shows them.
            HiddenDetectionArea();   
        }


        /// <summary>
        /// Hides the overflow grip of the toolbar once it is loaded.
        /// </summary>
        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            ApplicationUtility.HideToolBarOverflowGrip(sender);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Target rectangle in image pixels divided by the image's horizontal DPI, set by dragging
        /// in pageGrid_MouseMove or through a binding; PreviewTargetArea converts it back to screen
        /// coordinates.
        /// </summary>
        public static readonly DependencyProperty TargetRectangleProperty =
            DependencyProperty.Register("TargetRectangle", typeof(DcRectangleF), typeof(PreviewControl),
                new PropertyMetadata(OnTargetRectChanged));

        //変更時に画像の枠もアップデートしなければならない
        private static void OnTargetRectChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Runs when TargetRectangle gets a new value. The PreviewTargetArea notification is
            // queued on the dispatcher instead of raised at once, so bound overlays re-read the
            // area after the current work finishes; any exception a handler throws is discarded.
            var ctrl = obj as PreviewControl;
            if (ctrl != null)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        ctrl.PropertyChanged?.Invoke(ctrl, new PropertyChangedEventArgs("PreviewTargetArea"));
                    }
                    catch { }
                }));
            }
        }

        /// <summary>
        /// Recognition areas drawn on the preview. Only assigning a different collection runs the
        /// change callback; adding or editing items inside the same collection does not.
        /// </summary>
        public static readonly DependencyProperty AreaInfoListProperty =
            DependencyProperty.Register("AreaInfoList", typeof(ObservableCollection<RecognitionAreaInfo>), typeof(PreviewControl),
                new PropertyMetadata(OnAreaInfoListChanged));
        /// <summary>
        /// Queues a PreviewAreaInfoList notification on the dispatcher when a new collection is
        /// assigned, in the same way as OnTargetRectChanged, ignoring handler exceptions.
        /// </summary>
        private static void OnAreaInfoListChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = obj as PreviewControl;
            if (ctrl != null)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        ctrl.PropertyChanged?.Invoke(ctrl, new PropertyChangedEventArgs("PreviewAreaInfoList"));
                    }
                    catch { }
                }));
            }
        }
        /// <summary>
        /// Page indicator text built from the String_PageIndicator format with the one-based page
        /// and the page count; empty while no database is loaded. With pageIndex 0 and three items
        /// the format receives 1 and 3.
        /// </summary>
        public string PageInfo
        {
            get
            {
                if (database != null)
                {
                    return string.Format(
                        CultureInfo.CurrentCulture,
                        DocumentCapture.Properties.Resources.String_PageIndicator,
                        pageIndex + 1,
                        database.ItemCount);
                }
                else
                {
                    return String.Empty;
                }
            }
        }
        public bool HasNextImage
        {
            get
            {
                // With no database the lifted subtraction gives null and the comparison is false.
                // With 3 items count is 2, so pageIndex 0 and 1 allow a next page and pageIndex 2
                // does not.
                int? count = database?.ItemCount - 1;
                return (count > pageIndex) && HasImage;
            }
        }

        /// <summary>
        /// A previous page exists whenever pageIndex is above zero and an image is shown.
        /// </summary>
        public bool HasPrevImage
        {
            get
            {
                return (0 < pageIndex) && HasImage;
            }
        }

        public DcRectangleF TargetRectangle
        {
            get { return (DcRectangleF)GetValue(TargetRectangleProperty); }
            set { SetValue(TargetRectangleProperty, value); }
        }

        /// <summary>
        /// Screen rectangle, in pageGrid coordinates, of TargetRectangle over the displayed image;
        /// zero-sized while pageView has no bitmap. getTargetRect performs the same mapping for any
        /// rectangle.
        /// </summary>
        public Rect PreviewTargetArea
        {
            get
            {
                var imageRect = GetImageRectangle();

                var source = this.pageView.Source as BitmapSource;
                if (source != null)
                {
                    // Both axes are scaled with DpiX, matching the division by DpiX in
                    // pageGrid_MouseMove, so stored values turn back into the same pixel
                    // positions.
                    var dpi = source.DpiX;
                    var originalSize = new Size(source.PixelWidth, source.PixelHeight);
                    var x = TargetRectangle.X * dpi;
                    var y = TargetRectangle.Y * dpi;
                    var rightF = TargetRectangle.Right * dpi;
                    var bottomF = TargetRectangle.Bottom * dpi;

                    // Pixels are scaled by displayed size over pixel size and offset by the
                    // image's position. For a 1700-pixel-wide image at 200 DPI shown 850 wide
                    // starting at x 10, X = 1 gives 200 pixels and a left edge of 10 + 200 * 850 /
                    // 1700 = 110.
                    var left = imageRect.Left + x * imageRect.Width / originalSize.Width;
                    var right = imageRect.Left + rightF * imageRect.Width / originalSize.Width;
                    var top = imageRect.Top + y * imageRect.Height / originalSize.Height;
                    var bottom = imageRect.Top + bottomF * imageRect.Height / originalSize.Height;

                    return new Rect(left, top, right - left, bottom - top);
                }
                return new Rect(0, 0, 0, 0);
            }
        }
        /// <summary>
        /// Hint text for the preview: an automatic-detection message while DetectAllArea is on (the
        /// MRZ message for a user index whose type is not barcode, the barcode message otherwise,
        /// including when the DataContext is not a user index view model), a navigation hint while
        /// no image is loaded, and the scan instruction in all other cases.
        /// </summary>
        public string InstructionInfoText
        {
            get
            {
                if (DetectAllArea)
                {
                    if (this.DataContext is UserIndexSettingsWindowViewModel vm)
                    {
                        if (vm.IndexType.Value == BarcodeFilterSetting.GetTypeId())
                        {
                            return DocumentCapture.Properties.Resources.String_JobSetting_Barcode_BarcodesAreAutomaticallyDetected;
                        }
                        else
                        {
                            return DocumentCapture.Properties.Resources.String_JobSetting_MRZ_MRZAreaAutomaticallyDetected;
                        }
                    }

                    // ジョブ分離の場合はnull、かつ基本バーコードなので
                    return DocumentCapture.Properties.Resources.String_JobSetting_Barcode_BarcodesAreAutomaticallyDetected;
                }
                else if (pageView?.Source == null)
                {
                    return DocumentCapture.Properties.Resources.String_JobSetting_Barcode_PreviewArea_NavigationText;
                }
                return DocumentCapture.Properties.Resources.ScanInstruction_Text;
            }
        }

        /// <summary>
        /// True while pageView shows an image; HasNextImage, HasPrevImage, the zoom flags and
        /// IsVisibleAnalyze all require it.
        /// </summary>
        public bool HasImage
        {
            get
            {
                return this.pageView.Source != null;
            }
        }

        /// <summary>
        /// Zoom-in stays possible until zoomStep reaches the last index of zoomRatio, which is 3.
        /// </summary>
        public bool CanZoomIn
        {
            get
            {
                return HasImage && (zoomStep < zoomRatio.Length - 1);
            }
        }
        
        public bool CanZoomOut
        {
            get
            {
                return HasImage && (zoomStep > 0);
            }
        }
        /// <summary>
        /// Whether recognition looks at the whole page instead of the drawn area. Turning it on
        /// hides the area overlay; turning it off does not show the overlay again, which is left to
        /// SpecifyArea and SetImageData. Inside a UserIndexSettingsWindow each change is also
        /// passed, with the selected index item, to the window view model's
        /// ApplyAllSettings_DetectArea.
        /// </summary>
        public bool DetectAllArea
        {
            get
            {
                return detectAllArea;
            }
            set
            {
                detectAllArea = value;
                if (detectAllArea)
                {
                    imageArea.Visibility = Visibility.Hidden;
                }

                if (Window.GetWindow(this) is UserIndexSettingsWindow userIndex)
                {
                    var unit = userIndex.UserIndex.SelectedItem;
                    userIndex.ViewModel.ApplyAllSettings_DetectArea(value, unit);
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DetectAllArea"));
            }
        }

        /// <summary>
        /// Whether the drawn area is used. Setting it true shows the area overlay only when an
        /// image is loaded; setting it false leaves visibility as it is.
        /// </summary>
        public bool SpecifyArea
        {
            get
            {
                return specifyArea;
            }
            set
            {
                specifyArea = value;
                if (specifyArea)
                {
                    if (pageView?.Source != null)
                    {
                        imageArea.Visibility = Visibility.Visible;
                    }

                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SpecifyArea"));
            }
        }

        public IImageDatabase Database
        {
            get { return database; }
        }

        public int PageIndex
        {
            get { return pageIndex; }
        }

        /// <summary>
        /// The analysis display is shown only when an image is loaded and the last analysis
        /// produced non-empty text.
        /// </summary>
        public bool IsVisibleAnalyze
        {
            get
            {
                if (!HasImage || string.IsNullOrEmpty(AnalyzedText))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Lines of the tooltip built from AnalyzedText by SetPassportToolTip or SetTD1DocToolTip;
        /// null after ResetAnalyzedTextList, which Analyze calls for the other filter types.
        /// </summary>
        public List<AnalizedTextElement> AnalizedTextList { get; set; }
        /// <summary>
        /// Shows the all-area/specify-area radio buttons, sets the two flags to opposite values and
        /// refreshes bindings.
        /// </summary>
        public void VisibleDetectionArea(bool detectAllArea)
        {

            this.DetectAllArea = detectAllArea;
            this.SpecifyArea = !detectAllArea;
            this.radioArea.Visibility = Visibility.Visible;

            UpdateView();

        }
        /// <summary>
        /// Returns to the default state, also set by the constructor: the drawn area is used,
        /// whole-page detection is off and the radio buttons are hidden.
        /// </summary>
        public void HiddenDetectionArea()
        {
            this.DetectAllArea = false;
            this.SpecifyArea = true;
            this.radioArea.Visibility = Visibility.Hidden;

            UpdateView();

        }

        /// <summary>
        /// Builds the tooltip lines for passport text. PassportFilterSetting.GetMatch parses
        /// AnalyzedText (an empty string when null); on success the full match is shown as two
        /// 44-character lines followed by fields read from fixed group numbers, with '&lt;' filler
        /// removed from the type. The full match must therefore be at least 88 characters long for
        /// the line substrings.
        /// </summary>
        public void SetPassportToolTip(string element)
        {
            Element = element;
            
            var match = PassportFilterSetting.GetMatch(AnalyzedText ?? string.Empty);
            if (match.Success)
            {
                // Name example: a group value of "DOE<<JOHN<PAUL" splits on "<<" into "DOE" and
                // "JOHN<PAUL", giving surname DOE and given names "JOHN PAUL". Without a "<<" the
                // given-name element is null and that line shows only the label and ": "; unlike
                // the TD1 builder, the surname here keeps any single '<'.
                AnalizedTextList = new List<AnalizedTextElement>
                {
                    new AnalizedTextElement { Text = DocumentCapture.Properties.Resources.Message_MRZcorrect + "\n" },

                    new AnalizedTextElement { Text = DocumentCapture.Properties.Resources.String_UpperMachineReadableLine + ": " + match.Groups[0].Value.Substring(0, 44),
                        IsBold = DocumentCapture.Properties.Resources.String_UpperMachineReadableLine.Trim() == element},

                    new AnalizedTextElement { Text = DocumentCapture.Properties.Resources.String_LowerMachineReadableLine + ": " +  match.Groups[0].Value.Substring(44, 44),
                        IsBold = DocumentCapture.Properties.Resources.String_LowerMachineReadableLine.Trim() == element},

                    new AnalizedTextElement { Text = DocumentCapture.Properties.Resources.String_Type + ": " +  match.Groups[1].Value.Replace("<", ""),
                        IsBold = DocumentCapture.Properties.Resources.String_Type.Trim() == element},

                    new AnalizedTextElement { Text = DocumentCapture.Properties.Resources.String_IssuingState + ": " +  match.Groups[2].Value,
                        IsBold = DocumentCapture.Properties.Resources.String_IssuingState.Trim() == element},

                    new AnalizedTextElement { Text = DocumentCapture.Properties.Resources.String_Surname + ": " +  match.Groups[3].Value.Split(nameSeparatorChar, StringSplitOptions.None)[0],
                        IsBold = DocumentCapture.Properties.Resources.String_Surname.Trim() == element},

                    new AnalizedTextElement { Text = DocumentCapture.Properties.Resources.String_GivenName + ": " +  match.Groups[3].Value.Split(nameSeparatorChar, StringSplitOptions.None).ElementAtOrDefault(1)?.Replace("<", " "),
                        IsBold = DocumentCapture.Properties.Resources.String_GivenName.Trim() == element},

                    new AnalizedTextElement { Text = DocumentCapture.Properties.Resources.String_PassportNumber + ": " +  match.Groups[4].Value,
                        IsBold = DocumentCapture.Properties.Resources.String_PassportNumber.Trim() == element},

                    new AnalizedTextElement { Text = DocumentCapture.Properties.Resources.String_Nationality + ": " +  match.Groups[6].Value,
                        IsBold = DocumentCapture.Properties.Resources.String_Nationality.Trim() == element},

                    new AnalizedTextElement { Text = DocumentCapture.Properties.Resources.String_DateOfBirth + ": " +  match.Groups[7].Value,
                        IsBold = DocumentCapture.Properties.Resources.String_DateOfBirth.Trim() == element},

                    new AnalizedTextElement { Text = DocumentCapture.Properties.Resources.String_Sex + ": " +  match.Groups[11].Value,
                        IsBold = DocumentCapture.Properties.Resources.String_Sex.Trim() == element},

                    new AnalizedTextElement { Text = DocumentCapture.Properties.Resources.String_DateOfExpiry + ": " +  match.Groups[12].Value,
                        IsBold = DocumentCapture.Properties.Resources.String_DateOfExpiry.Trim() == element},

                    new AnalizedTextElement { Text = DocumentCapture.Properties.Resources.String_PersonalNumber + ": " +  match.Groups[16].Value,
                        IsBold = DocumentCapture.Properties.Resources.String_PersonalNumber.Trim() == element},
                };

            }
            else
            {
                // A failed match still replaces the list, so lines from an earlier successful
                // parse are dropped and only the incorrect-MRZ message remains.
                AnalizedTextList = new List<AnalizedTextElement>
                {
                    new AnalizedTextElement { Text = DocumentCapture.Properties.Resources.Message_MRZuncorrect }
                };
            }
        }

        /// <summary>
        /// Builds tooltip lines for TD1 text from TD1DocFilterSetting.GetMatch in the same way: the
        /// full match is shown as three 30-character lines, so it must be at least 90 characters,
        /// followed by fields from fixed group numbers. Here both surname and given names have
        /// '&lt;' replaced by spaces; a failed match leaves only the incorrect-MRZ message.
        /// </summary>
        public void SetTD1DocToolTip(string element)
        {
            Element = element;

            var match = TD1DocFilterSetting.GetMatch(AnalyzedText ?? string.Empty);
            if (match.Success)
            {
                AnalizedTextList = new List<AnalizedTextElement>
                {
                    new AnalizedTextElement { Text = DocumentCapture.Properties.Resources.Message_MRZcorrect + "\n" },

                    new AnalizedTextElement { Text = DocumentCapture.Properties.Resources.String_UpperMachineReadableLine + ": " + match.Groups[0].Value.Substring(0, 30),
                        IsBold = DocumentCapture.Properties.Resources.String_UpperMachineReadableLine.Trim() == element},

                    new AnalizedTextElement { Text = DocumentCapture.Properties.Resources.String_MiddleMachineReadableLine + ": " +  match.Groups[0].Value.Substring(30, 30),
                        IsBold = DocumentCapture.Properties.Resources.String_MiddleMachineReadableLine.Trim() == element},
                        
                    new AnalizedTextElement { Text = DocumentCapture.Properties.Resources.String_LowerMachineReadableLine + ": " +  match.Groups[0].Value.Substring(60, 30),
                        IsBold = DocumentCapture.Properties.Resources.String_LowerMachineReadableLine.Trim() == element},

                    new AnalizedTextElement { Text = DocumentCapture.Properties.Resources.String_Type + ": " +  match.Groups[1].Value.Replace("<", ""),
                        IsBold = DocumentCapture.Properties.Resources.String_Type.Trim() == element},

                    new AnalizedTextElement { Text = DocumentCapture.Properties.Resources.String_IssuingState + ": " +  match.Groups[2].Value,
                        IsBold = DocumentCapture.Properties.Resources.String_IssuingState.Trim() == element},
                        
                    new AnalizedTextElement { Text = DocumentCapture.Properties.Resources.String_DocumentNumber + ": " +  match.Groups[3].Value,
                        IsBold = DocumentCapture.Properties.Resources.String_DocumentNumber.Trim() == element},

                    new AnalizedTextElement { Text = DocumentCapture.Properties.Resources.String_UpperOptionalDataLine + ": " +  match.Groups[5].Value,
                        IsBold = DocumentCapture.Properties.Resources.String_UpperOptionalDataLine.Trim() == element},

                    new AnalizedTextElement { Text = DocumentCapture.Properties.Resources.String_DateOfBirth + ": " +  match.Groups[6].Value,
                        IsBold = DocumentCapture.Properties.Resources.String_DateOfBirth.Trim() == element},

                    new AnalizedTextElement { Text = DocumentCapture.Properties.Resources.String_Sex + ": " +  match.Groups[10].Value,
                        IsBold = DocumentCapture.Properties.Resources.String_Sex.Trim() == element},

                    new AnalizedTextElement { Text = DocumentCapture.Properties.Resources.String_DateOfExpiry + ": " +  match.Groups[11].Value,
                        IsBold = DocumentCapture.Properties.Resources.String_DateOfExpiry.Trim() == element},

                    new AnalizedTextElement { Text = DocumentCapture.Properties.Resources.String_Nationality + ": " +  match.Groups[15].Value,
                        IsBold = DocumentCapture.Properties.Resources.String_Nationality.Trim() == element},

                    new AnalizedTextElement { Text = DocumentCapture.Properties.Resources.String_MiddleOptionalDataLine + ": " +  match.Groups[16].Value,
                        IsBold = DocumentCapture.Properties.Resources.String_MiddleOptionalDataLine.Trim() == element},

                    new AnalizedTextElement { Text = DocumentCapture.Properties.Resources.String_Surname + ": " +  match.Groups[18].Value.Split(nameSeparatorChar, StringSplitOptions.None)[0].Replace("<", " "),
                        IsBold = DocumentCapture.Properties.Resources.String_Surname.Trim() == element},

                    new AnalizedTextElement { Text = DocumentCapture.Properties.Resources.String_GivenName + ": " +  match.Groups[18].Value.Split(nameSeparatorChar, StringSplitOptions.None).ElementAtOrDefault(1)?.Replace("<", " "),
                        IsBold = DocumentCapture.Properties.Resources.String_GivenName.Trim() == element}
                };

            }
            else
            {
                AnalizedTextList = new List<AnalizedTextElement>
                {
                    new AnalizedTextElement { Text = DocumentCapture.Properties.Resources.Message_MRZuncorrect }
                };
            }
        }

        /// <summary>
        /// Drops the tooltip lines; Analyze calls this for every filter type other than passport
        /// and TD1.
        /// </summary>
        public void ResetAnalyzedTextList()
        {
            AnalizedTextList = null;
        }

        /// <summary>
        /// Bounds of pageView in pageGrid coordinates, found by translating its top-left and
        /// bottom-right corners, so scrolling, centering and zoom are all reflected. Every
        /// screen/image conversion in this control goes through it, which is why layout must be
        /// updated before those conversions run.
        /// </summary>
        private Rect GetImageRectangle()
        {
            var p1 = this.pageView.TranslatePoint(new Point(0, 0), this.pageGrid);
            var p2 = this.pageView.TranslatePoint(new Point(this.pageView.ActualWidth, this.pageView.ActualHeight), this.pageGrid);
            return new Rect(p1, p2);
        }

        /// <summary>
        /// Scans new preview pages. The window is disabled for the whole exchange and re-enabled
        /// afterwards even when something throws, since the catch is empty. Nothing happens unless
        /// the scan controller exposes a device and the scan settings dialog is confirmed.
        /// </summary>
        private async void previewButton_Click(object sender, RoutedEventArgs e)
        {

            var window = Window.GetWindow(this);
            window.IsEnabled = false;
            try
            {
                // The controller is initialised with the last selected scanner from the
                // application settings.
                var sc = new ScanController();
                await sc.Initialize(null, window, AppGlobalSettings.Instance.LastSelectedScanner);
                if (sc.ProjectManager?.Device != null)
                {
                    ScanSettingsWindow dialog = new ScanSettingsWindow(sc.ProjectManager?.Device);
                    dialog.Owner = window;

                    // Before scanning, the scanner driver name, connection kind (USB or network)
                    // and scan category and method are stored as analytics labels.
                    if (dialog.ShowDialog() == true)
                    {
                        GoogleAnalytics4.GA_LabelScanner = sc.ProjectManager.Device.DriverInfo.Name;
                        GoogleAnalytics4.GA_LabelConnection = sc.ProjectManager.Device.isConnectUSB ? GALabel.CONNECTION_USB : GALabel.CONNECTION_NETWORK;
                        GoogleAnalytics4.GA_CategoryScan = GALabel.SCAN_JOB;
                        GoogleAnalytics4.GA_LabelMethod = GALabel.METHOD_SETTING;

                        ScanResponse response = await sc.StartScan(window, dialog.scanSettingsControl.ViewModel.ScanSetting);
                        if (response.FileNames.Count > 0)
                        {
                            // The replaced database is disposed only after an earlier scan here
                            // has succeeded; before that, the old database came from SetImageData
                            // and is dropped without disposal.
                            if (execScan)
                            {
                                (database as IDisposable)?.Dispose();
                            }
                            // New pages start at index 0; InnerImageDB is built from the file
                            // names the scan returned.
                            database = new InnerImageDB(response.FileNames);
                            pageIndex = 0;

                            await LoadImage();
                            // LoadImage runs first so pageView holds the bitmap; SetPreviewImage
                            // then stores the new database and page index in the active setting,
                            // whose ImageData the Load...ImageData helpers use before any file.
                            SetPreviewImage();

                            this.imageArea.Visibility = Visibility.Visible;
                            execScan = true;
                        }

                        ApplicationUtility.BringToFront(this);
                    }
                }
            }
            catch
            {
            }
            window.IsEnabled = true;
        }

        /// <summary>
        /// After an OK confirmation, hides the area, disposes and forgets the images, clears the
        /// cached image data of the settings and refreshes bindings. ClearPreviewControl does the
        /// same without asking.
        /// </summary>
        private void deleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.MessageBox.Show(DocumentCapture.Properties.Resources.Message_DeleteButton_Click, DocumentCapture.Properties.Resources.String_AppName, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                this.imageArea.Visibility = Visibility.Hidden;
                ClearImageData();
                UpdateView();
            }
        }

        /// <summary>
        /// Re-runs the filter on the current page with the current settings.
        /// </summary>
        private void analyzeButton_Click(object sender, RoutedEventArgs e)
        {
            Analyze();
        }

        /// <summary>
        /// Applies the current DetectAllArea to the matching setting view model while the window is
        /// disabled; unlike the specify-area button it does not re-run the analysis.
        /// </summary>
        private void AllAreaButton_Click(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);
            window.IsEnabled = false;
            SetDetectArea();
            window.IsEnabled = true;
        }

        /// <summary>
        /// Applies the area mode and then analyses the current page again. When an image is loaded,
        /// Analyze enables the window itself when it ends, so the window is already enabled before
        /// the last line here.
        /// </summary>
        private void SpecifyAreaButton_Click(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);
            window.IsEnabled = false;
            SetDetectArea();
            Analyze();
            window.IsEnabled = true;
        }

        /// <summary>
        /// Copies DetectAllArea into the barcode, passport or TD1 settings view model that matches
        /// the DataContext and its selected type; there is no OCR branch. Exceptions are ignored.
        /// </summary>
        private void SetDetectArea()
        {
            try
            {
                if (this.DataContext is JobSeparationSettingsViewModel vm)
                {
                    if (vm.JobSeparationSettings?.CurrentFilter is BarcodeFilterSetting)
                    {
                        vm.BarcodeSettingsViewModel.DetectAllArea = DetectAllArea;
                    }
                }
                if (this.DataContext is NameItemSettingsViewModel fileName)
                {
                    if (fileName.FileNameType.Value == BarcodeCharacterNamingItem.GetTypeId())
                    {
                        fileName.BarcodeSettingsViewModel.DetectAllArea = DetectAllArea;
                    }
                }
                if (this.DataContext is UserIndexSettingsWindowViewModel userIndex)
                {
                    var type = userIndex.IndexType;
                    if (type.Value == PassportFilterSetting.GetTypeId())
                    {
                        userIndex.PassportSettingsViewModel.DetectAllArea = DetectAllArea;
                    }
                    if (type.Value == TD1DocFilterSetting.GetTypeId())
                    {
                        userIndex.TD1DocSettingsViewModel.DetectAllArea = DetectAllArea;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Announces the derived properties together so bindings re-read them; called after image,
        /// page, flag and analysis changes and on each layout pass. Exceptions from handlers are
        /// ignored.
        /// </summary>
        private void UpdateView()
        {
            try
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("InstructionInfoText"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PreviewTargetArea"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HasImage"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanZoomIn"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanZoomOut"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PageInfo"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HasNextImage"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HasPrevImage"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DetectAllArea"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SpecifyArea"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsVisibleAnalyze"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AnalyzedText"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AnalizedTextList"));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Shows page pageIndex of database. Only GetImage runs on the worker task; the bitmap is
        /// assigned to pageView after the await, then the page is fitted, analysed and all bindings
        /// refresh. A null database or null image sets the source to null, and any exception is
        /// swallowed, so a failed load shows no error.
        /// </summary>
        private async Task LoadImage()
        {
            try
            {
                BitmapSource source = null;
                await Task.Run(() =>
                {
                    source = this.database?.GetImage(this.pageIndex)?.Bitmap;
                });

                this.pageView.Source = source;

                // Fitting resets zoomStep to 0, so each page change or new load starts at the
                // fit-to-page size.
                ShowAsFitToPageLayout();

                // Analyze runs after the bitmap is in place because it reads the same page from
                // database; it disables the window while the filter runs.
                Analyze();

                UpdateView();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Starts a drag: the press point, in pageGrid coordinates, becomes the fixed corner of the
        /// new rectangle.
        /// </summary>
        private void pageGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            mouseDownInPage = true;
            mouseDownPoint = e.GetPosition(pageGrid);
        }

        /// <summary>
        /// While the left button is held after a press inside pageGrid, redraws the target
        /// rectangle between the anchor and the pointer and stores it in image units.
        /// </summary>
        private void pageGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if ((e.LeftButton == MouseButtonState.Pressed) && mouseDownInPage)
            {
                var imageRect = GetImageRectangle();
                var currentPoint = e.GetPosition(pageGrid);
                // Both points are clamped into the displayed image, with the right and bottom
                // limits one unit inside the edge, and made relative to its top-left corner. For
                // an image shown from x 10 to 860, a pointer at x 900 becomes 859 - 10 = 849.
                var point1 = new Point(
                    Math.Min(Math.Max(this.mouseDownPoint.X, imageRect.Left), imageRect.Right - 1) - imageRect.Left,
                    Math.Min(Math.Max(this.mouseDownPoint.Y, imageRect.Top), imageRect.Bottom - 1) - imageRect.Top);
                var point2 = new Point(
                    Math.Min(Math.Max(currentPoint.X, imageRect.Left), imageRect.Right - 1) - imageRect.Left,
                    Math.Min(Math.Max(currentPoint.Y, imageRect.Top), imageRect.Bottom - 1) - imageRect.Top);

                try
                {
                    // A Rect built from two corners takes the smaller coordinates as its origin,
                    // so dragging up or left works like dragging down or right; a zero-width or
                    // zero-height rectangle is skipped and the previous TargetRectangle kept.
                    var rect = new Rect(point1, point2);
                    var source = this.pageView.Source as BitmapSource;
                    if (source != null && rect.Width > 0 && rect.Height > 0)
                    {
                        var dpi = source.DpiX;
                        var originalSize = new Size(source.PixelWidth, source.PixelHeight);

                        // Reverse of PreviewTargetArea: displayed units become pixels, then pixels
                        // are divided by DpiX. On an 850-wide display of a 1700-pixel image at 200
                        // DPI, an offset of 100 becomes 200 pixels and 1.0 in TargetRectangle.
                        var x = rect.Left * originalSize.Width / imageRect.Width;
                        var y = rect.Top * originalSize.Height / imageRect.Height;
                        var width = rect.Width * originalSize.Width / imageRect.Width;
                        var height = rect.Height * originalSize.Height / imageRect.Height;
                        // Setting the dependency property also queues a PreviewTargetArea
                        // notification through OnTargetRectChanged; the direct notifications below
                        // update the bindings immediately.
                        TargetRectangle = new DcRectangleF((float)x / dpi, (float)y / dpi, (float)width / dpi, (float)height / dpi);
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TargetRectangle"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PreviewTargetArea"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HasImage"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanZoomIn"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanZoomOut"));
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Ends the drag and re-analyses with the new area; this runs on every mouse-up in
        /// pageGrid, even when no drag took place.
        /// </summary>
        private void pageGrid_MouseUp(object sender, MouseButtonEventArgs e)
        {

            mouseDownInPage = false;

            Analyze();
        }

        /// <summary>
        /// Turns a press on one of the four corner grips into a resize: mouseDownPoint is set to
        /// the corner of the current PreviewTargetArea diagonally opposite the grip, so
        /// pageGrid_MouseMove stretches the rectangle from that fixed corner. A sender with another
        /// name leaves mouseDownPoint unchanged.
        /// </summary>
        private void SizeGrip_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var sizeGrip = sender as Rectangle;
            switch (sizeGrip?.Name)
            {
                case "SizeGripLT":
                    this.mouseDownPoint = new Point(this.PreviewTargetArea.Right, this.PreviewTargetArea.Bottom);
                    break;
                case "SizeGripLB":
                    this.mouseDownPoint = new Point(this.PreviewTargetArea.Right, this.PreviewTargetArea.Top);
                    break;
                case "SizeGripRT":
                    this.mouseDownPoint = new Point(this.PreviewTargetArea.Left, this.PreviewTargetArea.Bottom);
                    break;
                case "SizeGripRB":
                    this.mouseDownPoint = new Point(this.PreviewTargetArea.Left, this.PreviewTargetArea.Top);
                    break;
            }
        }

        /// <summary>
        /// Moves one step down zoomRatio, not below step 0, and fixes pageView's size along one
        /// side: width when the image is wider than tall, height otherwise. The size is the scroll
        /// viewer's set Width or Height times the ratio, with scrollbars switched to Auto; nothing
        /// happens while no bitmap is shown.
        /// </summary>
        private void zoomOutButton_Click(object sender, RoutedEventArgs e)
        {
            var source = this.pageView.Source as BitmapSource;
            if (source != null)
            {
                this.imageScrollViewer.HorizontalScrollBarVisibility = this.imageScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

                // Both sizes are cleared first, so only one dimension is fixed after the step and
                // the other stays automatic.
                this.pageView.Width = this.pageView.Height = double.NaN;

                if (0 < this.zoomStep)
                {
                    this.zoomStep--;
                }
                if (source.Width > source.Height)
                {
                    this.pageView.Width = this.imageScrollViewer.Width * this.zoomRatio[this.zoomStep];
                }
                else
                {
                    this.pageView.Height = this.imageScrollViewer.Height * this.zoomRatio[this.zoomStep];
                }

                // Apply the Image resize (width or height)
                this.UpdateLayout();

                // The layout update above must run before these notifications, because
                // PreviewTargetArea and PreviewAreaInfoList read pageView's new position through
                // GetImageRectangle.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TargetRectangle"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PreviewTargetArea"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanZoomIn"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanZoomOut"));

                // PreviewAreaInfoList maps each recognition area to the new scale and builds a
                // fresh list on each read.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AreaInfoList"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PreviewAreaInfoList"));
            }
        }

        /// <summary>
        /// Same as zooming out but one step up, stopping at the last entry of zoomRatio. At step 2
        /// (factor 2) a 400-wide scroll viewer gives a landscape image an 800-wide pageView, and
        /// the next click gives 1600.
        /// </summary>
        private void zoomInButton_Click(object sender, RoutedEventArgs e)
        {
            var source = this.pageView.Source as BitmapSource;
            if (source != null)
            {
                this.imageScrollViewer.HorizontalScrollBarVisibility = this.imageScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                if (this.zoomRatio.Length - 1 > this.zoomStep)
                {
                    this.zoomStep++;
                }

                // Remove the layout specification
                this.pageView.Width = this.pageView.Height = double.NaN;

                if (source.Width > source.Height)
                {
                    this.pageView.Width = this.imageScrollViewer.Width * this.zoomRatio[this.zoomStep];
                }
                else
                {
                    this.pageView.Height = this.imageScrollViewer.Height * this.zoomRatio[this.zoomStep];
                }

                // Apply the Image resize (width or height)
                this.UpdateLayout();

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TargetRectangle"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PreviewTargetArea"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanZoomIn"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanZoomOut"));

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AreaInfoList"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PreviewAreaInfoList"));
            }
        }

        /// <summary>
        /// Returns the image to its fit-to-page size.
        /// </summary>
        private void fitPageButton_Click(object sender, RoutedEventArgs e)
        {
            ShowAsFitToPageLayout();
        }

        /// <summary>
        /// Fits the image to the scroll viewer's set Width (wider than tall) or Height (otherwise),
        /// hides the scrollbars and resets zoomStep to 0; does nothing while no bitmap is shown.
        /// </summary>
        private void ShowAsFitToPageLayout()
        {
            var source = this.pageView.Source as BitmapSource;
            if (source != null)
            {
                // Remove the layout specification
                this.pageView.Width = this.pageView.Height = double.NaN;
                this.imageScrollViewer.HorizontalScrollBarVisibility = this.imageScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                // source.Width and Height are in device-independent units, so orientation is
                // judged from the bitmap's size at its DPI.
                if (source.Width > source.Height)
                {
                    this.pageView.Width = this.imageScrollViewer.Width;
                }
                else
                {
                    this.pageView.Height = this.imageScrollViewer.Height;
                }
                zoomStep = 0;

                // Apply the Image resize (width or height)
                this.UpdateLayout();

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TargetRectangle"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PreviewTargetArea"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanZoomIn"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanZoomOut"));

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AreaInfoList"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PreviewAreaInfoList"));
            }
        }

        /// <summary>
        /// Leaving pageGrid ends the drag, so pressing, moving out and moving back in does not
        /// continue it.
        /// </summary>
        private void pageGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            mouseDownInPage = false;
        }

        /// <summary>
        /// Index into zoomRatio, from 0 (fit) to 3; reset to 0 by ShowAsFitToPageLayout.
        /// </summary>
        private int zoomStep = 0;

        /// <summary>
        /// Selects a drawn recognition area: the thumb's Tag holds its RecognitionAreaInfo, whose
        /// Index is passed to the user index window's ForceSelectIndex. A sender or Tag of another
        /// type ends in the empty catch.
        /// </summary>
        private void recognitionAreaThumb_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var rect = (RecognitionAreaInfo)((Thumb)sender).Tag;
                if (Window.GetWindow(this) is UserIndexSettingsWindow window)
                {
                    window.ForceSelectIndex(rect.Index);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Moves one page forward with no range check here; HasNextImage describes when another
        /// page exists. The new index is written to the active setting before the page loads.
        /// </summary>
        private async void nextButton_Click(object sender, RoutedEventArgs e)
        {
            pageIndex += 1;
            SetFilterPageIndex();

            await LoadImage();
        }

        /// <summary>
        /// Moves one page back in the same order as nextButton_Click, with HasPrevImage describing
        /// the lower bound.
        /// </summary>
        private async void prevButton_Click(object sender, RoutedEventArgs e)
        {
            pageIndex -= 1;
            SetFilterPageIndex();

            await LoadImage();
        }

        /// <summary>
        /// Runs the filter for the active setting type on the current page and keeps its text. A
        /// job separation model supplies its current filter object; file naming and user index
        /// models get a new filter setting built from the current values of their barcode, OCR,
        /// passport or TD1 view model. Nothing happens without a database. The filter runs on the
        /// UI thread with the window disabled, and the tooltip lines are rebuilt afterwards.
        /// </summary>
        public void Analyze()
        {
            if (this.database == null)
            {
                return;
            }

            Window parentWindow = Window.GetWindow(this);
            parentWindow.IsEnabled = false;
            // These flags are set before the filter runs, so the passport or TD1 tooltip is
            // rebuilt even when the filter throws, using the text kept from the previous run.
            bool passportFlag = false;
            bool td1DocFlag = false;

            try
            {
                IImageFilterSetting filterSetting = null;
                if (this.DataContext is JobSeparationSettingsViewModel vm)
                {
                    filterSetting = vm.JobSeparationSettings?.CurrentFilter;
                }
                if (this.DataContext is NameItemSettingsViewModel fileName)
                {
                    var type = fileName.FileNameType;
                    if (type.Value == BarcodeCharacterNamingItem.GetTypeId())
                    {
                        filterSetting = new BarcodeFilterSetting { BarcodeSettings = fileName.BarcodeSettingsViewModel.GetBarcodeSetting() };
                    }
                    if (type.Value == OcrCharacterNamingItem.GetTypeId())
                    {
                        filterSetting = new OcrFilterSetting { OcrSettings = fileName.OcrSettingsViewModel.GetOcrSetting() };
                    }
                }
                if (this.DataContext is UserIndexSettingsWindowViewModel userIndex)
                {
                    var type = userIndex.IndexType;
                    if (type.Value == BarcodeFilterSetting.GetTypeId())
                    {
                        filterSetting = new BarcodeFilterSetting { BarcodeSettings = userIndex.BarcodeSettingsViewModel.GetBarcodeSetting() };
                    }
                    if (type.Value == OcrFilterSetting.GetTypeId())
                    {
                        filterSetting = new OcrFilterSetting { OcrSettings = userIndex.OcrSettingsViewModel.GetOcrSetting() };
                    }
                    if (type.Value == PassportFilterSetting.GetTypeId())
                    {
                        filterSetting = new PassportFilterSetting { PassportSettings = userIndex.PassportSettingsViewModel.GetPassportSetting() };
                        passportFlag = true;
                    }
                    if (type.Value == TD1DocFilterSetting.GetTypeId())
                    {
                        filterSetting = new TD1DocFilterSetting { TD1DocSettings = userIndex.TD1DocSettingsViewModel.GetTD1DocSetting() };
                        td1DocFlag = true;
                    }
                }
                // With no matching setting or no filter, AnalyzedText keeps its previous value.
                if (filterSetting != null)
                {
                    var filter = filterSetting?.CreateFilter();
                    if (filter != null)
                    {
                        filter?.ProcessImage(this.database.GetImage(this.pageIndex));
                        // Only the first property's "Text" entry is read; a null result is stored
                        // as it is and makes IsVisibleAnalyze false.
                        IImageProperty prop = filter?.GetProperty(0);
                        string analyzedText = prop?.GetData("Text") as String;
                        if (!String.IsNullOrEmpty(analyzedText))
                        {
                            // Line breaks become spaces and the ends are trimmed, so "ABC\r\nDEF "
                            // becomes "ABC DEF" and the tooltip parsers see one continuous string.
                            analyzedText = analyzedText.Replace(Environment.NewLine, " ").Trim();
                        }
                        AnalyzedText = analyzedText;
                    }
                }
            }
            catch
            {

            }
            // The window is re-enabled before the tooltip is built, whether or not the filter
            // threw.
            parentWindow.IsEnabled = true;

            // Element, the field to emphasise, is the one kept from the last tooltip call.
            if (passportFlag)
            {
                SetPassportToolTip(Element);
            }
            else if (td1DocFlag)
            {
                SetTD1DocToolTip(Element);
            }
            else
            {
                ResetAnalyzedTextList();
            }
        }

        public ObservableCollection<RecognitionAreaInfo> AreaInfoList
        {
            get { return (ObservableCollection<RecognitionAreaInfo>)GetValue(AreaInfoListProperty); }
            set { SetValue(AreaInfoListProperty, value); }
        }

        /// <summary>
        /// Copies of AreaInfoList whose PreviewRect is mapped to current screen coordinates; Index,
        /// IsSelected and Rectangle are copied and the originals are not changed. Returns null when
        /// no list is set and a new collection on every read, so bindings must be told to re-read
        /// it after zoom or layout changes.
        /// </summary>
        public ObservableCollection<RecognitionAreaInfo> PreviewAreaInfoList
        {
            get
            {
                if (AreaInfoList == null)
                {
                    return null;
                }
                ObservableCollection<RecognitionAreaInfo> list = new ObservableCollection<RecognitionAreaInfo>();

                foreach (RecognitionAreaInfo rai in AreaInfoList)
                {
                    RecognitionAreaInfo tmp = new RecognitionAreaInfo();
                    tmp.Index = rai.Index;
                    tmp.IsSelected = rai.IsSelected;
                    tmp.Rectangle = rai.Rectangle;
                    tmp.PreviewRect = getTargetRect(rai.Rectangle);
                    list.Add(tmp);
                }

                return list;
            }
        }

        /// <summary>
        /// Maps a rectangle in image pixels divided by DpiX to pageGrid coordinates with the same
        /// calculation as PreviewTargetArea; gives an empty Rect while no bitmap is shown.
        /// </summary>
        private Rect getTargetRect(DcRectangleF rectangleF)
        {
            var imageRect = GetImageRectangle();

            var source = this.pageView.Source as BitmapSource;
            if (source != null)
            {
                var dpi = source.DpiX;
                var originalSize = new Size(source.PixelWidth, source.PixelHeight);
                var x = rectangleF.X * dpi;
                var y = rectangleF.Y * dpi;
                var rightF = rectangleF.Right * dpi;
                var bottomF = rectangleF.Bottom * dpi;

                var left = imageRect.Left + x * imageRect.Width / originalSize.Width;
                var right = imageRect.Left + rightF * imageRect.Width / originalSize.Width;
                var top = imageRect.Top + y * imageRect.Height / originalSize.Height;
                var bottom = imageRect.Top + bottomF * imageRect.Height / originalSize.Height;

                return new Rect(left, top, right - left, bottom - top);
            }
            return new Rect(0, 0, 0, 0);
        }

        /// <summary>
        /// Loads the preview for the active setting. For each view model kind it picks the setting
        /// of the selected type, makes database and pageIndex reflect that setting and awaits
        /// LoadImage. Afterwards the area overlay is shown only when an image is present and
        /// whole-page detection is off. Being async void, it returns to its caller at the first
        /// await, before the image is loaded.
        /// </summary>
        public async void SetImageData()
        {
            if (this.DataContext is JobSeparationSettingsViewModel vm)
            {
                GuidInfo type = vm.SeparatorType;

                if (type.Value == BarcodeFilterSetting.GetTypeId())
                {
                    var setting = new BarcodeFilterSetting();
                    setting.BarcodeSettings = vm.BarcodeSettingsViewModel.GetBarcodeSetting();
                    if (setting.BarcodeSettings != null)
                    {
                        LoadBarcodeImageData(setting.BarcodeSettings);
                    }
                }
                if (type.Value == OcrFilterSetting.GetTypeId())
                {
                    var setting = new OcrFilterSetting();
                    setting.OcrSettings = vm.OcrSettingsViewModel.GetOcrSetting();
                    if (setting.OcrSettings != null)
                    {
                        LoadOcrImageData(setting.OcrSettings);
                    }
                }

                await LoadImage();
            }
            // For file naming items the file on disk is tried first and, when it loads, becomes
            // the setting's ImageData; the cached ImageData is used only when no file loads. The
            // other branches use the Load...ImageData helpers, which prefer the cached ImageData.
            if (this.DataContext is NameItemSettingsViewModel fileName)
            {
                GuidInfo type = fileName.FileNameType;

                if (type.Value == BarcodeCharacterNamingItem.GetTypeId())
                {
                    var setting = new BarcodeFilterSetting();
                    setting.BarcodeSettings = fileName.BarcodeSettingsViewModel.GetBarcodeSetting();
                    if (setting.BarcodeSettings != null)
                    {
                        BarcodeSetting barcode = setting.BarcodeSettings;
                        if (LoadImageData(barcode.ImagePath, barcode.ImageFile))
                        {
                            barcode.ImageData = database;
                        }
                        else
                        {
                            database = barcode.ImageData;
                        }
                        // The stored page is kept only when it is below the page count; with 2
                        // pages a stored index of 3 falls back to 0.
                        pageIndex = (database != null && database.ItemCount > barcode.PageIndex) ? barcode.PageIndex : 0;
                    }
                }
                if (type.Value == OcrCharacterNamingItem.GetTypeId())
                {
                    var setting = new OcrFilterSetting();
                    setting.OcrSettings = fileName.OcrSettingsViewModel.GetOcrSetting();
                    if (setting.OcrSettings != null)
                    {
                        OcrSetting ocr = setting.OcrSettings;
                        if (LoadImageData(ocr.ImagePath, ocr.ImageFile))
                        {
                            ocr.ImageData = database;
                        }
                        else
                        {
                            database = ocr.ImageData;
                        }
                        pageIndex = (database != null && database.ItemCount > ocr.PageIndex) ? ocr.PageIndex : 0;
                    }
                }
                await LoadImage();
            }
            if (this.DataContext is UserIndexSettingsWindowViewModel userIndex)
            {
                GuidInfo type = userIndex.IndexType;

                if (type.Value == BarcodeFilterSetting.GetTypeId())
                {
                    var setting = new BarcodeFilterSetting();
                    setting.BarcodeSettings = userIndex.BarcodeSettingsViewModel?.GetBarcodeSetting();
                    if (setting.BarcodeSettings != null)
                    {
                        LoadBarcodeImageData(setting.BarcodeSettings);
                    }
                }
                if (type.Value == OcrFilterSetting.GetTypeId())
                {
                    var setting = new OcrFilterSetting();
                    setting.OcrSettings = userIndex.OcrSettingsViewModel?.GetOcrSetting();
                    if (setting.OcrSettings != null)
                    {
                        LoadOcrImageData(setting.OcrSettings);
                    }
                }
                if (type.Value == PassportFilterSetting.GetTypeId())
                {
                    var setting = new PassportFilterSetting();
                    setting.PassportSettings = userIndex.PassportSettingsViewModel?.GetPassportSetting();
                    if (setting.PassportSettings != null)
                    {
                        LoadPassportImageData(setting.PassportSettings);
                    }
                }
                if (type.Value == TD1DocFilterSetting.GetTypeId())
                {
                    var setting = new TD1DocFilterSetting();
                    setting.TD1DocSettings = userIndex.TD1DocSettingsViewModel?.GetTD1DocSetting();
                    if (setting.TD1DocSettings != null)
                    {
                        LoadTD1DocImageData(setting.TD1DocSettings);
                    }
                }
                await LoadImage();
            }
            // Runs after the awaited load, so HasImage reflects the newly loaded bitmap.
            if (!HasImage || DetectAllArea)
            {
                this.imageArea.Visibility = Visibility.Hidden;
            }
            else
            {
                this.imageArea.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Makes database the barcode setting's images: the cached ImageData when present,
        /// otherwise whatever LoadImageData loads, which is then cached back into the setting. If
        /// nothing loads, database keeps its earlier value and that value is cached. pageIndex
        /// becomes the stored page when it is below the page count, else 0.
        /// </summary>
        private void LoadBarcodeImageData(BarcodeSetting barcode)
        {
            if (barcode.ImageData != null)
            {
                database = barcode.ImageData;
            }
            else
            {
                LoadImageData(barcode.ImagePath, barcode.ImageFile);
                barcode.ImageData = database;
            }
            pageIndex = (database != null && database.ItemCount > barcode.PageIndex) ? barcode.PageIndex : 0;
        }

        /// <summary>
        /// Same rule as LoadBarcodeImageData, for OCR settings.
        /// </summary>
        private void LoadOcrImageData(OcrSetting ocr)
        {
            if (ocr.ImageData != null)
            {
                database = ocr.ImageData;
            }
            else
            {
                LoadImageData(ocr.ImagePath, ocr.ImageFile);
                ocr.ImageData = database;
            }
            pageIndex = (database != null && database.ItemCount > ocr.PageIndex) ? ocr.PageIndex : 0;
        }

        /// <summary>
        /// Same rule as LoadBarcodeImageData, for passport settings.
        /// </summary>
        private void LoadPassportImageData(PassportSetting passport)
        {
            if (passport.ImageData != null)
            {
                database = passport.ImageData;
            }
            else
            {
                LoadImageData(passport.ImagePath, passport.ImageFile);
                passport.ImageData = database;
            }
            pageIndex = (database != null && database.ItemCount > passport.PageIndex) ? passport.PageIndex : 0;
        }

        /// <summary>
        /// Same rule as LoadBarcodeImageData, for TD1 settings.
        /// </summary>
        private void LoadTD1DocImageData(TD1DocSetting td1Doc)
        {
            if (td1Doc.ImageData != null)
            {
                database = td1Doc.ImageData;
            }
            else
            {
                LoadImageData(td1Doc.ImagePath, td1Doc.ImageFile);
                td1Doc.ImageData = database;
            }
            pageIndex = (database != null && database.ItemCount > td1Doc.PageIndex) ? td1Doc.PageIndex : 0;
        }

        /// <summary>
        /// Replaces database with a new ImageDatabase holding one file and returns true. Returns
        /// false, leaving database unchanged, when file is empty, when neither candidate file
        /// exists, or when combining the path or adding the image throws. The named file is tried
        /// first, then barcode.jpg in the same folder, for every setting type that calls this.
        /// </summary>
        private bool LoadImageData(string path, string file)
        {
            if (string.IsNullOrEmpty(file))
            {
                return false;
            }

            try
            {
                var fullname = System.IO.Path.Combine(path, file);
                if ((!string.IsNullOrEmpty(fullname)) && System.IO.File.Exists(fullname))
                {
                    var imageDb = new ImageDatabase();
                    imageDb.AddImage(fullname);
                    database = imageDb;
                }
                else
                {
                    // Fallback to a file called barcode.jpg in the same folder when the named file
                    // is missing.
                    fullname = System.IO.Path.Combine(path, "barcode.jpg");
                    if ((!string.IsNullOrEmpty(fullname)) && System.IO.File.Exists(fullname))
                    {
                        var imageDb = new ImageDatabase();
                        imageDb.AddImage(fullname);
                        database = imageDb;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch
            {
                return false;
            }

            
            return true;
        }

        /// <summary>
        /// Disposes the current images when they implement IDisposable, forgets them, returns to
        /// page 0, blanks pageView and clears the cached image data of the settings. The same
        /// database may still be referenced by a setting's ImageData, which DeleteFilterImageData
        /// then sets to null.
        /// </summary>
        private void ClearImageData()
        {
            (database as IDisposable)?.Dispose();
            database = null;
            pageIndex = 0;
            this.pageView.Source = null;
            DeleteFilterImageData();
        }

        /// <summary>
        /// Stores the current database and pageIndex in the active setting of the selected type.
        /// The filter setting objects created here are only local holders; the lasting change is
        /// made on the object returned by the view model's Get...Setting call, which must therefore
        /// return an object.
        /// </summary>
        private void SetPreviewImage()
        {
            if (this.DataContext is JobSeparationSettingsViewModel vm)
            {
                GuidInfo type = vm.SeparatorType;

                if (type.Value == BarcodeFilterSetting.GetTypeId())
                {
                    var setting = new BarcodeFilterSetting();
                    setting.BarcodeSettings = vm.BarcodeSettingsViewModel.GetBarcodeSetting();
                    setting.BarcodeSettings.ImageData = database;
                    setting.BarcodeSettings.PageIndex = pageIndex;
                }
                if (type.Value == OcrFilterSetting.GetTypeId())
                {
                    var setting = new OcrFilterSetting();
                    setting.OcrSettings = vm.OcrSettingsViewModel.GetOcrSetting();
                    setting.OcrSettings.ImageData = database;
                    setting.OcrSettings.PageIndex = pageIndex;
                }
            }
            if (this.DataContext is NameItemSettingsViewModel fileName)
            {
                GuidInfo type = fileName.FileNameType;

                if (type.Value == BarcodeCharacterNamingItem.GetTypeId())
                {
                    var setting = new BarcodeFilterSetting();
                    setting.BarcodeSettings = fileName.BarcodeSettingsViewModel.GetBarcodeSetting();
                    setting.BarcodeSettings.ImageData = database;
                    setting.BarcodeSettings.PageIndex = pageIndex;
                }
                if (type.Value == OcrCharacterNamingItem.GetTypeId())
                {
                    var setting = new OcrFilterSetting();
                    setting.OcrSettings = fileName.OcrSettingsViewModel.GetOcrSetting();
                    setting.OcrSettings.ImageData = database;
                    setting.OcrSettings.PageIndex = pageIndex;
                }
            }
            if (this.DataContext is UserIndexSettingsWindowViewModel userIndex)
            {
                GuidInfo type = userIndex.IndexType;

                if (type.Value == BarcodeFilterSetting.GetTypeId())
                {
                    var setting = new BarcodeFilterSetting();
                    setting.BarcodeSettings = userIndex.BarcodeSettingsViewModel.GetBarcodeSetting();
                    setting.BarcodeSettings.ImageData = database;
                    setting.BarcodeSettings.PageIndex = pageIndex;
                }
                if (type.Value == OcrFilterSetting.GetTypeId())
                {
                    var setting = new OcrFilterSetting();
                    setting.OcrSettings = userIndex.OcrSettingsViewModel.GetOcrSetting();
                    setting.OcrSettings.ImageData = database;
                    setting.OcrSettings.PageIndex = pageIndex;
                }
                if (type.Value == PassportFilterSetting.GetTypeId())
                {
                    var setting = new PassportFilterSetting();
                    setting.PassportSettings = userIndex.PassportSettingsViewModel.GetPassportSetting();
                    setting.PassportSettings.ImageData = database;
                    setting.PassportSettings.PageIndex = pageIndex;
                }
                if (type.Value == TD1DocFilterSetting.GetTypeId())
                {
                    var setting = new TD1DocFilterSetting();
                    setting.TD1DocSettings = userIndex.TD1DocSettingsViewModel.GetTD1DocSetting();
                    setting.TD1DocSettings.ImageData = database;
                    setting.TD1DocSettings.PageIndex = pageIndex;
                }
            }
        }

        /// <summary>
        /// Writes pageIndex into the active setting of the selected type, through the same objects
        /// as SetPreviewImage but without touching ImageData.
        /// </summary>
        private void SetFilterPageIndex()
        {
            if (this.DataContext is JobSeparationSettingsViewModel vm)
            {
                GuidInfo type = vm.SeparatorType;

                if (type.Value == BarcodeFilterSetting.GetTypeId())
                {
                    var setting = new BarcodeFilterSetting();
                    setting.BarcodeSettings = vm.BarcodeSettingsViewModel.GetBarcodeSetting();
                    setting.BarcodeSettings.PageIndex = pageIndex;
                }
                if (type.Value == OcrFilterSetting.GetTypeId())
                {
                    var setting = new OcrFilterSetting();
                    setting.OcrSettings = vm.OcrSettingsViewModel.GetOcrSetting();
                    setting.OcrSettings.PageIndex = pageIndex;
                }
            }
            if (this.DataContext is NameItemSettingsViewModel fileName)
            {
                GuidInfo type = fileName.FileNameType;

                if (type.Value == BarcodeCharacterNamingItem.GetTypeId())
                {
                    var setting = new BarcodeFilterSetting();
                    setting.BarcodeSettings = fileName.BarcodeSettingsViewModel.GetBarcodeSetting();
                    setting.BarcodeSettings.PageIndex = pageIndex;
                }
                if (type.Value == OcrCharacterNamingItem.GetTypeId())
                {
                    var setting = new OcrFilterSetting();
                    setting.OcrSettings = fileName.OcrSettingsViewModel.GetOcrSetting();
                    setting.OcrSettings.PageIndex = pageIndex;
                }
            }
            if (this.DataContext is UserIndexSettingsWindowViewModel userIndex)
            {
                GuidInfo type = userIndex.IndexType;

                if (type.Value == BarcodeFilterSetting.GetTypeId())
                {
                    var setting = new BarcodeFilterSetting();
                    setting.BarcodeSettings = userIndex.BarcodeSettingsViewModel.GetBarcodeSetting();
                    setting.BarcodeSettings.PageIndex = pageIndex;
                }
                if (type.Value == OcrFilterSetting.GetTypeId())
                {
                    var setting = new OcrFilterSetting();
                    setting.OcrSettings = userIndex.OcrSettingsViewModel.GetOcrSetting();
                    setting.OcrSettings.PageIndex = pageIndex;
                }
                if (type.Value == PassportFilterSetting.GetTypeId())
                {
                    var setting = new PassportFilterSetting();
                    setting.PassportSettings = userIndex.PassportSettingsViewModel.GetPassportSetting();
                    setting.PassportSettings.PageIndex = pageIndex;
                }
                if (type.Value == TD1DocFilterSetting.GetTypeId())
                {
                    var setting = new TD1DocFilterSetting();
                    setting.TD1DocSettings = userIndex.TD1DocSettingsViewModel.GetTD1DocSetting();
                    setting.TD1DocSettings.PageIndex = pageIndex;
                }
            }
        }

        /// <summary>
        /// Clears ImageData, PageIndex and ImageFile, after which the Load...ImageData helpers find
        /// no cached images and LoadImageData returns false at once for the empty file name. For
        /// job separation and file naming models only the setting of the selected type is cleared;
        /// for a user index model every barcode, OCR, passport and TD1 item in
        /// UserIndexSettings.Items is cleared.
        /// </summary>
        private void DeleteFilterImageData()
        {
            if (this.DataContext is JobSeparationSettingsViewModel vm)
            {
                GuidInfo type = vm.SeparatorType;

                if (type.Value == BarcodeFilterSetting.GetTypeId())
                {
                    var setting = new BarcodeFilterSetting();
                    setting.BarcodeSettings = vm.BarcodeSettingsViewModel.GetBarcodeSetting();
                    setting.BarcodeSettings.ImageData = null;
                    setting.BarcodeSettings.PageIndex = 0;
                    setting.BarcodeSettings.ImageFile = string.Empty;
                }
                if (type.Value == OcrFilterSetting.GetTypeId())
                {
                    var setting = new OcrFilterSetting();
                    setting.OcrSettings = vm.OcrSettingsViewModel.GetOcrSetting();
                    setting.OcrSettings.ImageData = null;
                    setting.OcrSettings.PageIndex = 0;
                    setting.OcrSettings.ImageFile = string.Empty;
                }
            }
            if (this.DataContext is NameItemSettingsViewModel fileName)
            {
                GuidInfo type = fileName.FileNameType;

                if (type.Value == BarcodeCharacterNamingItem.GetTypeId())
                {
                    var setting = new BarcodeFilterSetting();
                    setting.BarcodeSettings = fileName.BarcodeSettingsViewModel.GetBarcodeSetting();
                    setting.BarcodeSettings.ImageData = null;
                    setting.BarcodeSettings.PageIndex = 0;
                    setting.BarcodeSettings.ImageFile = string.Empty;
                }
                if (type.Value == OcrCharacterNamingItem.GetTypeId())
                {
                    var setting = new OcrFilterSetting();
                    setting.OcrSettings = fileName.OcrSettingsViewModel.GetOcrSetting();
                    setting.OcrSettings.ImageData = null;
                    setting.OcrSettings.PageIndex = 0;
                    setting.OcrSettings.ImageFile = string.Empty;
                }
            }
            if (this.DataContext is UserIndexSettingsWindowViewModel userIndex)
            {
                // Items are matched by TypeId and then cast with as; each matching item's settings
                // object is changed in place.
                foreach (IImageFilterSetting filter in userIndex.UserIndexSettings.Items)
                {
                    if (filter.TypeId == BarcodeFilterSetting.GetTypeId())
                    {
                        BarcodeFilterSetting setting = filter as BarcodeFilterSetting;
                        setting.BarcodeSettings.ImageData = null;
                        setting.BarcodeSettings.PageIndex = 0;
                        setting.BarcodeSettings.ImageFile = string.Empty;
                    }
                    if (filter.TypeId == OcrFilterSetting.GetTypeId())
                    {
                        OcrFilterSetting setting = filter as OcrFilterSetting;
                        setting.OcrSettings.ImageData = null;
                        setting.OcrSettings.PageIndex = 0;
                        setting.OcrSettings.ImageFile = string.Empty;
                    }
                    if (filter.TypeId == PassportFilterSetting.GetTypeId())
                    {
                        PassportFilterSetting setting = filter as PassportFilterSetting;
                        setting.PassportSettings.ImageData = null;
                        setting.PassportSettings.PageIndex = 0;
                        setting.PassportSettings.ImageFile = string.Empty;
                    }
                    if (filter.TypeId == TD1DocFilterSetting.GetTypeId())
                    {
                        TD1DocFilterSetting setting = filter as TD1DocFilterSetting;
                        setting.TD1DocSettings.ImageData = null;
                        setting.TD1DocSettings.PageIndex = 0;
                        setting.TD1DocSettings.ImageFile = string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Hides the area overlay, clears the images and the cached setting data and refreshes
        /// bindings, like the delete button but without its confirmation.
        /// </summary>
        public void ClearPreviewControl()
        {
            this.imageArea.Visibility = Visibility.Hidden;
            ClearImageData();
            UpdateView();
        }
    }
}
