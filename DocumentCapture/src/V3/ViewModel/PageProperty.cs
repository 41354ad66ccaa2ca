using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using DocumentCaptureCore;
using DcRectangleF = Mivolix.DocumentCaptureCore.ImagingCore.DcRectangleF;

namespace DocumentCapture.V3.ViewModel
{
    /// <summary>
    /// One value a recognition found on a page (barcode, OCR, form, passport or ID-card MRZ) or
    /// one index value, as ScanPreviewWindow's right panel shows it for editing. The value lives
    /// in the page's image database under PropertyId; an edit is written back there, so the
    /// file names and index logs made afterwards use it.
    /// </summary>
    public class PageProperty : INotifyPropertyChanged
    {
        private readonly string kind;
        private readonly string label;
        private string value;
        private bool isSelected;
        private int zIndex;
        private double left;
        private double top;
        private double width;
        private double height;
        private bool isAutoDetect;
        private DcRectangleF detectedArea;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <param name="kind">barcode, ocr, index, form, passport or td1.</param>
        /// <param name="value">The value as recognised.</param>
        /// <param name="label">The name shown above the value.</param>
        /// <param name="parent">The page.</param>
        public PageProperty(string kind, string value, string label, PageInfo parent)
        {
            this.kind = kind;
            this.value = value ?? string.Empty;
            this.label = label;
            ParentImage = parent;
            PropertyId = kind;
            IsEditable = true;
        }

        private PageProperty(string kind, string propertyId, string value, string label, PageInfo parent, bool isShow,
            string depthItemName)
            : this(kind, value, string.IsNullOrEmpty(depthItemName) ? label : depthItemName, parent)
        {
            PropertyId = propertyId;
            IsEditable = isShow;
        }

        public static PageProperty CreateIndexProperty(string key, string value, string name, PageInfo parent, bool isShow)
        {
            return new PageProperty("index", key, value, name, parent, isShow, null);
        }

        public static PageProperty CreateFormProperty(string key, string value, string name, PageInfo parent, bool isShow,
            IImageFilterSetting filterSetting, List<string> formNames, Dictionary<string, object> formImages)
        {
            return new PageProperty("form", key, value, name, parent, isShow, null)
            {
                FormValues = formNames ?? new List<string>(),
                FormImages = formImages ?? new Dictionary<string, object>(),
            };
        }

        /// <param name="candidates">The barcodes found in the area (the first is the value).</param>
        /// <param name="showRect">Whether any barcode was found, so that its area can be shown.</param>
        public static PageProperty CreateBarcodeProperty(string key, List<PropertyItem> candidates, PageInfo parent, bool isShow,
            IImageFilterSetting filterSetting, bool showRect, int depth, string depthItemName)
        {
            var first = candidates?.FirstOrDefault();
            return new PageProperty("barcode", key, first?.Text, GetLabel(key), parent, isShow, depthItemName)
            {
                BarcodeValues = candidates ?? new List<PropertyItem>(),
                detectedArea = showRect && first != null ? first.Area : DcRectangleF.Empty,
            };
        }

        public static PageProperty CreateOCRProperty(string key, string value, PageInfo parent, bool isShow,
            IImageFilterSetting filterSetting, bool showRect, DcRectangleF area, int depth, string depthItemName)
        {
            return new PageProperty("ocr", key, value, GetLabel(key), parent, isShow, depthItemName)
            {
                detectedArea = showRect ? area : DcRectangleF.Empty,
            };
        }

        public static PageProperty CreatePassportProperty(string key, string value, PageInfo parent, bool isShow,
            IImageFilterSetting filterSetting, bool showRect, DcRectangleF area, IndexItem indexItem, int depth, string depthItemName)
        {
            return new PageProperty("passport", key, value, GetLabel(key), parent, isShow, depthItemName)
            {
                detectedArea = showRect ? area : DcRectangleF.Empty,
                IndexItem = indexItem,
            };
        }

        public static PageProperty CreateTD1DocProperty(string key, string value, PageInfo parent, bool isShow,
            IImageFilterSetting filterSetting, bool showRect, DcRectangleF area, IndexItem indexItem, int depth, string depthItemName)
        {
            return new PageProperty("td1", key, value, GetLabel(key), parent, isShow, depthItemName)
            {
                detectedArea = showRect ? area : DcRectangleF.Empty,
                IndexItem = indexItem,
            };
        }

        /// <summary>
        /// The friendly name of a property key ("Folder.1.{type}.Text" → its naming item's name).
        /// </summary>
        private static string GetLabel(string key)
        {
            return DocumentCapture.Utility.Utilities.GetFriendlyName(key);
        }

        /// <summary>
        /// The image-database key of the value (e.g. "Folder.{typeId}.Text").
        /// </summary>
        public string PropertyId { get; }

        public PageInfo ParentImage { get; }

        /// <summary>
        /// The index column a passport or ID-card value goes to, if any.
        /// </summary>
        public IndexItem IndexItem { get; private set; }

        /// <summary>
        /// The name shown above the value.
        /// </summary>
        public string Prefix => label;

        /// <summary>
        /// The value as the page keeps it; setting it writes it to the image database.
        /// </summary>
        public string Value
        {
            get => value;
            set
            {
                this.value = value ?? string.Empty;
                ParentImage?.SetImageProperty(PropertyId, this.value);
                OnPropertyChanged(nameof(Value));
                OnPropertyChanged(nameof(Text));
                OnPropertyChanged(nameof(EditNameString));
                OnPropertyChanged(nameof(NameString));
            }
        }

        public string Text
        {
            get => Value;
            set => Value = value;
        }

        public string EditNameString
        {
            get => Value;
            set => Value = value;
        }

        public string NameString => Value;

        /// <summary>
        /// Puts back the value the file name took for this index: "File.{id}.00.Text" takes
        /// "File.{id}.Text", as the page fills its index values.
        /// </summary>
        public ICommand ImportCommand => new DelegateCommand(_ => Value = ParentImage?.GetImageProperty(PropertyId.Replace(".00.Text", ".Text")) as string);

        /// <summary>
        /// Whether the value is offered for editing (otherwise only shown).
        /// </summary>
        public bool IsEditable { get; private set; }

        public bool IsIndex => kind == "index";

        /// <summary>
        /// A barcode area with more than one barcode found: the value is picked from the candidates.
        /// </summary>
        public bool HasCandidates => kind == "barcode" && BarcodeValues.Count > 1;

        /// <summary>
        /// A form: the value is picked from the registered forms.
        /// </summary>
        public bool IsChoice => kind == "form";

        public bool CanEditComboBox => kind == "barcode";

        public List<PropertyItem> BarcodeValues { get; private set; } = new List<PropertyItem>();

        public List<string> FormValues { get; private set; } = new List<string>();

        /// <summary>
        /// The picture of each registered form, by form name.
        /// </summary>
        public Dictionary<string, object> FormImages { get; private set; } = new Dictionary<string, object>();

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                    ParentImage?.FireDetectedAreaBitmapChange();
                }
            }
        }

        public int ZIndex
        {
            get => zIndex;
            set { zIndex = value; OnPropertyChanged(nameof(ZIndex)); }
        }

        /// <summary>
        /// Whether the recognition looked at the whole page (no area to show).
        /// </summary>
        public bool IsAutoDetect
        {
            get => isAutoDetect;
            set { isAutoDetect = value; OnPropertyChanged(nameof(IsAutoDetect)); }
        }

        public bool CanChangeDetecionMode { get; set; }

        /// <summary>The recognition area, in inches from the top left of the page.</summary>
        public double Left
        {
            get => left;
            set { left = value; OnPropertyChanged(nameof(Left)); }
        }

        public double Top
        {
            get => top;
            set { top = value; OnPropertyChanged(nameof(Top)); }
        }

        public double Width
        {
            get => width;
            set { width = value; OnPropertyChanged(nameof(Width)); }
        }

        public double Height
        {
            get => height;
            set { height = value; OnPropertyChanged(nameof(Height)); }
        }

        /// <summary>
        /// The editor got the focus: this value becomes the selected one of its page.
        /// </summary>
        public void GotFocus()
        {
            IsSelected = true;
        }

        /// <summary>
        /// Another candidate was picked: its area becomes the one shown.
        /// </summary>
        public void ConboBoxSelectionChanged()
        {
            var candidate = BarcodeValues.FirstOrDefault(c => c.Text == Value);
            if (candidate != null)
            {
                detectedArea = candidate.Area;
            }
            ParentImage?.FireDetectedAreaBitmapChange();
        }

        /// <summary>
        /// The part of the page where the selected value was found (for a form, the registered
        /// form's picture); null where this value is not selected or nothing was found.
        /// </summary>
        public BitmapSource GetDetectedAreaBitmap(PageInfo page)
        {
            if (!IsSelected || page == null)
            {
                return null;
            }
            if (IsChoice)
            {
                return Value != null && FormImages.TryGetValue(Value, out object picture) ? picture as BitmapSource : null;
            }
            if (detectedArea.Width <= 0 || detectedArea.Height <= 0)
            {
                return null;
            }
            var image = page.GetPageImage(page.PixelWidth, page.PixelHeight);
            if (image == null)
            {
                return null;
            }
            var rect = new Int32Rect(
                (int)(detectedArea.X * page.HorizontalResolution),
                (int)(detectedArea.Y * page.VerticalResolution),
                (int)(detectedArea.Width * page.HorizontalResolution),
                (int)(detectedArea.Height * page.VerticalResolution));
            rect.Width = Math.Min(rect.Width, image.PixelWidth - rect.X);
            rect.Height = Math.Min(rect.Height, image.PixelHeight - rect.Y);
            if (rect.X < 0 || rect.Y < 0 || rect.Width <= 0 || rect.Height <= 0)
            {
                return null;
            }
            var cropped = new CroppedBitmap(image, rect);
            cropped.Freeze();
            return cropped;
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// One barcode found in an area: its number, its text and where it is (inches).
    /// </summary>
    public class PropertyItem
    {
        public PropertyItem(int index, string text, DcRectangleF area)
        {
            Index = index;
            Text = text ?? string.Empty;
            Area = area;
        }

        public int Index { get; }

        public string Text { get; }

        public DcRectangleF Area { get; }

        public override string ToString() => Text;
    }
}
