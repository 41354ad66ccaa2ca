/*
 * Shows a modal dialog for editing the settings of file- or folder-name items and previews the
 * resulting name. Assigning a view model to the window hands each child settings control its own
 * sub view model and binds the window to it. The view model keeps one settings dictionary keyed by
 * item type id, which it fills with counter, date-time, front/back, barcode, OCR and form entries
 * when absent, plus a selected type id and the naming scheme the preview is built from. Counter,
 * date-time and front/back edits rebuild that scheme and raise FileName. Pressing OK calls
 * UpdateNameSettings, which writes the edited items back into the dictionary and attaches it to
 * the scheme.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;

namespace DocumentCapture
{
    /// <summary>
    /// NameItemSettingsWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class NameItemSettingsWindow : Window
    {
        /// <summary>
        /// Backing field for ViewModel; the window only ever assigns it through the ViewModel
        /// setter, so the child controls stay in step with it.
        /// </summary>
        NameItemSettingsViewModel viewModel;
        public NameItemSettingsWindow()
        {
            this.InitializeComponent();
            ApplicationUtility.SetLayout(this);
            // Gives the window and its child controls a view model as soon as the window is built,
            // using an empty scheme, empty settings and no selectable types; a caller can replace
            // it through ViewModel.
            this.ViewModel = new NameItemSettingsViewModel(new FileNamingScheme(), new Dictionary<Guid, INamingSchemeItem>(), new Guid[0]);
        }
        
        public NameItemSettingsViewModel ViewModel
        {
            get { return this.viewModel; }
            // The value must not be null, because its sub view models are read at once. Each child
            // control gets the matching sub view model before DataContext is set, so the window's
            // bindings and the child controls refer to the same objects.
            set
            {
                this.viewModel = value;
                this.barcodeSettings.ViewModel = viewModel.BarcodeSettingsViewModel;
                this.ocrSettings.ViewModel = viewModel.OcrSettingsViewModel;
                this.formSettings.ViewModel = viewModel.FormSettingsViewModel;
                this.dateTimeSettings.ViewModel = viewModel.DateTimeSettingsViewModel;
                this.counterSettings.ViewModel = this.ViewModel.CounterSettingsViewModel;
                this.frontbackSettings.ViewModel = viewModel.FrontBackSettingsViewModel;
                DataContext = viewModel;
            }
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog, which then returns
            // false; nothing is written back to the settings.
            this.DialogResult = false;
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // Edits are committed into the settings dictionary before DialogResult is set, so a
            // caller that reads the view model after ShowDialog returns true sees the updated
            // items.
            if (ViewModel != null)
            {
                ViewModel.UpdateNameSettings();
            }
            this.DialogResult = true;
        }

        private void helpButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the help page for this dialog in the browser through the core help utility.
            DocumentCaptureCore.HelpUtility.ShowHelpOnBrowser(2400);
        }

        /// <summary>
        /// Only barcode and OCR items use the image preview. Both reload the image and run the
        /// analysis again, but only barcode shows the detection area. Any other selected type
        /// leaves the preview as it is.
        /// </summary>
        private void Listbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ViewModel.FileNameType.Value == BarcodeCharacterNamingItem.GetTypeId())
            {
                this.SetImageData();
                // Hands the barcode DetectAllArea flag to the preview control, which uses it to
                // set how the detection area is displayed.
                this.previewControlImpl.VisibleDetectionArea(this.barcodeSettings.ViewModel.DetectAllArea);
                this.ReAnalyze();
            }
            else if (ViewModel.FileNameType.Value == OcrCharacterNamingItem.GetTypeId())
            {
                this.SetImageData();
                this.previewControlImpl.HiddenDetectionArea();
                this.ReAnalyze();
            }
        }

        /// <summary>
        /// Runs the preview analysis on the UI thread and shows the wait cursor meanwhile, then
        /// restores whatever cursor was set before. It does nothing except change the cursor when
        /// the preview control is absent.
        /// </summary>
        public void ReAnalyze()
        {
            var currentCorsor = this.Cursor;
            this.Cursor = Cursors.Wait;
            if (previewControlImpl != null)
            {
                this.previewControlImpl.Analyze();
            }
            this.Cursor = currentCorsor;
        }

        public void SetImageData()
        {
            // The preview control may not exist yet, so the call is skipped rather than failing.
            if (this.previewControlImpl != null)
            {
                this.previewControlImpl.SetImageData();
            }
        }
    }

    /// <summary>
    /// View model behind the dialog. It tracks the selected naming-item type, owns the settings
    /// dictionary shared with the caller, and passes changes from the child view models on as its
    /// own PropertyChanged notifications.
    /// </summary>
    public class NameItemSettingsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// When false, ShowPreviewArea is Collapsed and ShowFormEditor is false for every type.
        /// Changing it raises no notification, so it should be set before the view model is bound.
        /// </summary>
        public bool IsDetailSettingsAvailable { get; set; } = true;

        /// <summary>
        /// Event for property changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Title text.<br/>
        /// Auto update.
        /// </summary>
        public string ExampleTitleText
        {
            get
            {
                // Picks the folder or file example caption from IsFolderNameSettings; no
                // notification is raised when that flag changes.
                if (IsFolderNameSettings)
                {
                    return DocumentCapture.Properties.Resources.FolderNameExample_Text;
                }
                else
                {
                    return DocumentCapture.Properties.Resources.FileNameExample_Text;
                }
            }
        }
        /// <summary>
        /// Returns true if this view model represents folder name settings; otherwise, false.
        /// </summary>
        public bool IsFolderNameSettings { get; set; }
        /// <summary>
        /// ViewModel of Counter Control.
        /// </summary>
        public CounterNameControlViewModel CounterSettingsViewModel { get; set; }
        /// <summary>
        /// ViewModel of Barcode Control.
        /// </summary>
        public BarcodeSettingsViewModel BarcodeSettingsViewModel { get; set; }
        /// <summary>
        /// ViewModel of OCR Control.
        /// </summary>
        public OcrSettingsViewModel OcrSettingsViewModel { get; set; }
        /// <summary>
        /// ViewModel of DateTime Control.
        /// </summary>
        public DateTimeNameControlViewModel DateTimeSettingsViewModel { get; set; }
        /// <summary>
        /// ViewModel of FrontBack Control.
        /// </summary>
        public FrontBackNameControlViewModel FrontBackSettingsViewModel { get; set; }
        /// <summary>
        /// List of naming item types that can be selected.<br/>
        /// TypeID, Display names.
        /// </summary>
        public ReadOnlyCollection<GuidInfo> AvailableFileNameTypes { get; set; }
        /// <summary>
        /// List of naming item information that can be selected.<br/>
        /// Types, comments, icons, etc.
        /// </summary>
        public ReadOnlyCollection<ItemInfo> AvailableFileNameInfo { get; set; }
        /// <summary>
        /// ItemInfo of naming item types that selected.
        /// </summary>
        public ItemInfo FileNameInfo
        {
            // Maps selectedItemId to its ItemInfo. If that id is not among the available types, it
            // falls back to the first available entry.
            get { return GetNamingItem(this.selectedItemId); }
            // Selecting a type makes sure it has a settings entry. An existing entry is reused;
            // otherwise FileNamingScheme.Create makes one and stores it. If Create returns null,
            // for example for Guid.Empty from a null value, the previous selection is kept.
            set
            {
                var typeId = (value == null) ? Guid.Empty : value.Type.Value;
                if (settings.ContainsKey(typeId))
                {
                    selectedItemId = typeId;
                }
                else
                {
                    var item = DocumentCapture.FileNamingScheme.Create(typeId);
                    if (item != null)
                    {
                        settings[typeId] = item;
                        selectedItemId = typeId;
                    }
                }
                // All four notifications fire even when the selection did not change, so bindings
                // re-read and snap back to the kept selection; the other three getters depend on
                // the selected type.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FileNameInfo"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShowPreviewArea"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShowFormEditor"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TargetRectangle"));
            }
        }
        /// <summary>
        /// GuidInfo of naming item types that selected.
        /// </summary>
        public GuidInfo FileNameType
        {
            // Same lookup as FileNameInfo but returns the GuidInfo, with the same fallback to the
            // first available type.
            get { return GetNamingType(selectedItemId); }
            set
            {
                // Same selection logic as the FileNameInfo setter, taking the type id from the
                // GuidInfo value.
                var typeId = (value == null) ? Guid.Empty : value.Value;
                if (settings.ContainsKey(typeId))
                {
                    selectedItemId = typeId;
                }
                else
                {
                    var item = DocumentCapture.FileNamingScheme.Create(typeId);
                    if (item != null)
                    {
                        settings[typeId] = item;
                        selectedItemId = typeId;
                    }
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FileNameType"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShowPreviewArea"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShowFormEditor"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TargetRectangle"));
            }
        }
        /// <summary>
        /// Example file name of naming scheme.<br/>
        /// No Auto update.
        /// </summary>
        public string FileName
        {
            // Builds the example name from a fresh scheme holding the same items, so
            // SetFormNameItem is applied to the copy and not to fileNaming. Separators are trimmed
            // only at the ends; on Windows, "\a\b\" becomes "a\b". The value is computed on each
            // read and is refreshed only when ApplyFileNaming raises FileName.
            get
            {
                var scheme = new FileNamingScheme();
                foreach (var item in fileNaming.Items)
                {
                    scheme.Add(item);
                }
                scheme.SetFormNameItem();
                return scheme.ToString().Trim(new char[] { Path.DirectorySeparatorChar });
            }
        }
        /// <summary>
        /// The constructor replaces this with the caller's scheme, and every ApplyFileNaming call
        /// replaces it with a new instance, so FileNamingScheme can return a different object after
        /// any edit.
        /// </summary>
        private FileNamingScheme fileNaming = new FileNamingScheme();
        /// <summary>
        /// Settings per item type id. The constructor replaces it with the caller's dictionary, so
        /// every entry added or replaced here is visible to the caller.
        /// </summary>
        private Dictionary<Guid, INamingSchemeItem> settings = new Dictionary<Guid, INamingSchemeItem>();
        /// <summary>
        /// Exposes the live dictionary itself, not a copy.
        /// </summary>
        public IDictionary<Guid, INamingSchemeItem> NameSettings
        {
            get { return settings; }
        }
        /// <summary>
        /// Starts with the counter type selected; if that type is not available, the getters fall
        /// back to the first available entry.
        /// </summary>
        Guid selectedItemId = CounterCharacterNamingItem.GetTypeId();
        /// <summary>
        /// Target area of the selected naming item.
        /// </summary>
        public Mivolix.DocumentCaptureCore.ImagingCore.DcRectangleF TargetRectangle 
        { 
            // Only OCR and barcode items have a target area, read from their own sub view model.
            // Every other selected type yields DcRectangleF.Empty.
            get 
            {
                if (FileNameInfo.Type.Value == OcrCharacterNamingItem.GetTypeId())
                {
                    return this.OcrSettingsViewModel.TargetRectangle;
                }
                else if (FileNameInfo.Type.Value == BarcodeCharacterNamingItem.GetTypeId())
                {
                    return this.BarcodeSettingsViewModel.TargetRectangle;
                }
                return Mivolix.DocumentCaptureCore.ImagingCore.DcRectangleF.Empty;
            }
            // For any type other than OCR or barcode the assigned value is dropped.
            set
            {
                if (FileNameInfo.Type.Value == OcrCharacterNamingItem.GetTypeId())
                {
                    this.OcrSettingsViewModel.TargetRectangle = value;
                }
                else if (FileNameInfo.Type.Value == BarcodeCharacterNamingItem.GetTypeId())
                {
                    this.BarcodeSettingsViewModel.TargetRectangle = value;
                }
            }
        }
        /// <summary>
        /// Specifies whether the ForeGround Area is visible.
        /// </summary>
        public Visibility ShowPreviewArea
        {
            // The preview area is shown only for OCR and barcode items, and only when detail
            // settings are available.
            get
            {
                if (this.IsDetailSettingsAvailable == false)
                {
                    return Visibility.Collapsed;
                }
                if (FileNameInfo.Type.Value == OcrCharacterNamingItem.GetTypeId())
                {
                    return Visibility.Visible;
                }
                else if (FileNameInfo.Type.Value == BarcodeCharacterNamingItem.GetTypeId())
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
            // Assignments are ignored; the value is always computed from the selected type.
            set
            {
            }
        }
        /// <summary>
        /// Whether to display FormEditorControl.
        /// </summary>
        public bool ShowFormEditor
        {
            // True only when detail settings are available, a form item is selected and the form
            // sub view model itself asks to show the editor.
            get
            {
                if (this.IsDetailSettingsAvailable == false)
                {
                    return false;
                }
                if (FileNameInfo.Type.Value == FormCharacterNamingItem.GetTypeId())
                {
                    if (this.FormSettingsViewModel.ShowFormEditor == true)
                    {
                        return true;
                    }
                }
                return false;
            }
            // Passed on only while a form item is selected; the form view model's change then
            // comes back through FormSettingsViewModel_PropertyChanged as a ShowFormEditor
            // notification.
            set
            {
                if (FileNameInfo.Type.Value == FormCharacterNamingItem.GetTypeId())
                {
                    this.FormSettingsViewModel.ShowFormEditor = value;
                }
            }
        }
        /// <summary>
        /// ViewModel of Form Control.
        /// </summary>
        public FormRecognitionSettingsViewModel FormSettingsViewModel { get; internal set; }
        /// <summary>
        /// FileNamingScheme.
        /// </summary>
        public FileNamingScheme FileNamingScheme { get { return fileNaming; } }

        /// <summary>
        /// Builds the selectable type lists first, then adopts the caller's scheme and dictionary.
        /// After construction the dictionary always holds date-time, counter, front/back, barcode,
        /// OCR and form entries, since each is reused when present or created when absent.
        /// </summary>
        public NameItemSettingsViewModel(FileNamingScheme namingScheme
            , Dictionary<Guid, INamingSchemeItem> namingSettings
            , IEnumerable<Guid> availableNameTypes)
        {
            InitializeFileNameTypes(availableNameTypes);

            fileNaming = namingScheme;
            // The same dictionary instance is kept, not a copy.
            settings = namingSettings;

            //datetime
            var dateTime = new DateTimeCharacterNamingItem();
            // An entry already in the dictionary is edited in place instead of the new default
            // item.
            if (settings.ContainsKey(DateTimeCharacterNamingItem.GetTypeId()))
            {
                dateTime = settings[DateTimeCharacterNamingItem.GetTypeId()] as DateTimeCharacterNamingItem;
            }
            //counter
            CounterCharacterNamingItem counter = new CounterCharacterNamingItem();
            if (settings.ContainsKey(CounterCharacterNamingItem.GetTypeId()))
            {
                counter = settings[CounterCharacterNamingItem.GetTypeId()] as CounterCharacterNamingItem;
            }
            // The barcode, OCR and form helpers add a default entry when missing and return that
            // entry's settings object for the sub view model. Only barcode and form changes are
            // watched, to refresh the preview and form-editor visibility.
            this.BarcodeSettingsViewModel = new BarcodeSettingsViewModel(CreateBarcodeSettings());
            this.BarcodeSettingsViewModel.PropertyChanged += BarcodeSettingsViewModel_PropertyChanged;
            this.OcrSettingsViewModel = new OcrSettingsViewModel(CreateOcrSettings());
            FormSettingsViewModel = new FormRecognitionSettingsViewModel(CreateFormSettings());
            FormSettingsViewModel.PropertyChanged += FormSettingsViewModel_PropertyChanged;

            DateTimeSettingsViewModel = new DateTimeNameControlViewModel(dateTime);
            DateTimeSettingsViewModel.PropertyChanged += DateTimeSettingsViewModel_PropertyChanged;
            // Writes the item back, so the key exists even when the caller's dictionary had no
            // date-time entry.
            settings[dateTime.TypeId] = dateTime;
            CounterSettingsViewModel = new CounterNameControlViewModel(counter);
            CounterSettingsViewModel.PropertyChanged += CounterSettingsViewModel_PropertyChanged;
            settings[counter.TypeId] = counter;
            // Front/back follows the same reuse-or-create pattern as date-time and counter.
            var frontback = new FrontBackCharacterNamingItem();
            if (settings.ContainsKey(FrontBackCharacterNamingItem.GetTypeId()))
            {
                frontback = settings[FrontBackCharacterNamingItem.GetTypeId()] as FrontBackCharacterNamingItem;
            }
            FrontBackSettingsViewModel = new FrontBackNameControlViewModel(frontback);
            FrontBackSettingsViewModel.PropertyChanged += FrontBackSettingsViewModel_PropertyChanged;
            settings[frontback.TypeId] = frontback;
        }

        /// <summary>
        /// Any front/back property change rebuilds the scheme, so the example name follows the
        /// edit.
        /// </summary>
        private void FrontBackSettingsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ApplyFileNaming();
            return;
        }

        /// <summary>
        /// Any counter property change rebuilds the scheme, so the example name follows the edit.
        /// </summary>
        private void CounterSettingsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ApplyFileNaming();
            return;
        }

        /// <summary>
        /// Any date-time property change rebuilds the scheme, so the example name follows the edit.
        /// </summary>
        private void DateTimeSettingsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ApplyFileNaming();
            return;
        }

        /// <summary>
        /// Ensures a form entry exists, then returns the FormSettings of the entry held in the
        /// dictionary.
        /// </summary>
        private FormSetting CreateFormSettings()
        {
            if (settings.ContainsKey(FormCharacterNamingItem.GetTypeId()) == false)
            {
                var form = new FormCharacterNamingItem();
                settings[FormCharacterNamingItem.GetTypeId()] = form;
            }
            var currentFormItem = settings[FormCharacterNamingItem.GetTypeId()] as FormCharacterNamingItem;
            return currentFormItem.FormSettings;
        }

        /// <summary>
        /// Ensures an OCR entry exists, then returns the OcrSettings of the entry held in the
        /// dictionary.
        /// </summary>
        private OcrSetting CreateOcrSettings()
        {
            if (settings.ContainsKey(OcrCharacterNamingItem.GetTypeId()) == false)
            {
                var ocr = new OcrCharacterNamingItem();
                settings[OcrCharacterNamingItem.GetTypeId()] = ocr;
            }
            var currentOcrItem = settings[OcrCharacterNamingItem.GetTypeId()] as OcrCharacterNamingItem;
            return currentOcrItem.OcrSettings;
        }

        /// <summary>
        /// Ensures a barcode entry exists, then returns the BarcodeSettings of the entry held in
        /// the dictionary.
        /// </summary>
        private BarcodeSetting CreateBarcodeSettings()
        {
            if (settings.ContainsKey(BarcodeCharacterNamingItem.GetTypeId()) == false)
            {
                var barcode = new BarcodeCharacterNamingItem();
                settings[BarcodeCharacterNamingItem.GetTypeId()] = barcode;
            }
            var currentBarcodeItem = settings[BarcodeCharacterNamingItem.GetTypeId()] as BarcodeCharacterNamingItem;
            return currentBarcodeItem.BarcodeSettings;
        }

        private void FormSettingsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only ShowFormEditor is passed on; other form changes raise nothing here.
            if (e.PropertyName == "ShowFormEditor")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShowFormEditor"));
            }
        }

        private void BarcodeSettingsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // DetectAllArea is answered with a ShowPreviewArea notification; other barcode changes
            // are not relayed.
            if (e.PropertyName == "DetectAllArea")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShowPreviewArea"));
            }
        }

        /// <summary>
        /// Initialization filename type information
        /// </summary>
        private void InitializeFileNameTypes(IEnumerable<Guid> availableNameTypes)
        {
            // Keeps the caller's order, so the first id becomes the fallback for GetNamingType and
            // GetNamingItem. Ids without a known resource get an empty display name and empty icon
            // paths.
            var typeList = new List<GuidInfo>();
            foreach (var itemId in availableNameTypes)
            {
                typeList.Add(new GuidInfo(itemId, GetName(itemId)));
            }
            AvailableFileNameTypes = new ReadOnlyCollection<GuidInfo>(typeList);
            var itemList = new List<ItemInfo>();
            foreach (var item in typeList)
            {
                itemList.Add(new ItemInfo(item, string.Empty, GetIcon(item.Value), GetSelectedIcon(item.Value), string.Empty, true));
            }
            AvailableFileNameInfo = new ReadOnlyCollection<ItemInfo>(itemList);
        }
        /// <summary>
        /// Get resource name for naming
        /// </summary>
        private static string GetName(Guid itemId)
        {
            // Maps each known type id to its localized display name; any other id gives an empty
            // string.
            if (itemId == CounterCharacterNamingItem.GetTypeId()) { return DocumentCapture.Properties.Resources.String_Item_Counter; }
            else if (itemId == DateTimeCharacterNamingItem.GetTypeId()) { return DocumentCapture.Properties.Resources.String_Item_TimeStamp; }
            else if (itemId == BarcodeCharacterNamingItem.GetTypeId()) { return DocumentCapture.Properties.Resources.String_Item_Barcode; }
            else if (itemId == OcrCharacterNamingItem.GetTypeId()) { return DocumentCapture.Properties.Resources.String_Item_OCR; }
            else if (itemId == MachineNameNamingItem.GetTypeId()) { return DocumentCapture.Properties.Resources.String_Item_ComputerName; }
            else if (itemId == UserNameNamingItem.GetTypeId()) { return DocumentCapture.Properties.Resources.String_Item_UserName; }
            else if (itemId == JobNameNamingItem.GetTypeId()) { return DocumentCapture.Properties.Resources.String_Item_JobName; }
            else if (itemId == FileNameNamingItem.GetTypeId()) { return DocumentCapture.Properties.Resources.String_Log_FileName; }
            else if (itemId == FormCharacterNamingItem.GetTypeId()) { return DocumentCapture.Properties.Resources.String_Item_Form; }
            else if (itemId == FrontBackCharacterNamingItem.GetTypeId()) { return DocumentCapture.Properties.Resources.String_Item_FrontBack; }
            else { return string.Empty; }
        }
        /// <summary>
        /// Get resource name for icon
        /// </summary>
        private static string GetIcon(Guid itemId)
        {
            // Maps each known type id to its 16-pixel icon path; any other id gives an empty
            // string.
            if (itemId == CounterCharacterNamingItem.GetTypeId()) { return "Resources/i_counter_16.png"; }
            else if (itemId == DateTimeCharacterNamingItem.GetTypeId()) { return "Resources/i_timestamp_16.png"; }
            else if (itemId == BarcodeCharacterNamingItem.GetTypeId()) { return "Resources/i_barcode_16.png"; }
            else if (itemId == OcrCharacterNamingItem.GetTypeId()) { return "Resources/i_ocr_16.png"; }
            else if (itemId == MachineNameNamingItem.GetTypeId()) { return "Resources/i_pcname_16.png"; }
            else if (itemId == UserNameNamingItem.GetTypeId()) { return "Resources/i_username_16.png"; }
            else if (itemId == JobNameNamingItem.GetTypeId()) { return "Resources/i_jobname_16.png"; }
            else if (itemId == FileNameNamingItem.GetTypeId()) { return "Resources/i_filename_16.png"; }
            else if (itemId == FormCharacterNamingItem.GetTypeId()) { return "Resources/i_form_16.png"; }
            else if (itemId == FrontBackCharacterNamingItem.GetTypeId()) { return "Resources/i_frontback_16.png"; }
            else { return string.Empty; }
        }
        /// <summary>
        /// Get resource name for icon
        /// </summary>
        private static string GetSelectedIcon(Guid itemId)
        {
            // Same type ids as GetIcon, each mapped to the path with the _psh suffix; any other id
            // gives an empty string.
            if (itemId == CounterCharacterNamingItem.GetTypeId()) { return "Resources/i_counter_16_psh.png"; }
            else if (itemId == DateTimeCharacterNamingItem.GetTypeId()) { return "Resources/i_timestamp_16_psh.png"; }
            else if (itemId == BarcodeCharacterNamingItem.GetTypeId()) { return "Resources/i_barcode_16_psh.png"; }
            else if (itemId == OcrCharacterNamingItem.GetTypeId()) { return "Resources/i_ocr_16_psh.png"; }
            else if (itemId == MachineNameNamingItem.GetTypeId()) { return "Resources/i_pcname_16_psh.png"; }
            else if (itemId == UserNameNamingItem.GetTypeId()) { return "Resources/i_username_16_psh.png"; }
            else if (itemId == JobNameNamingItem.GetTypeId()) { return "Resources/i_jobname_16_psh.png"; }
            else if (itemId == FileNameNamingItem.GetTypeId()) { return "Resources/i_filename_16_psh.png"; }
            else if (itemId == FormCharacterNamingItem.GetTypeId()) { return "Resources/i_form_16_psh.png"; }
            else if (itemId == FrontBackCharacterNamingItem.GetTypeId()) { return "Resources/i_frontback_16_psh.png"; }
            else { return string.Empty; }
        }
        /// <summary>
        /// Apply the setting to file naming.
        /// </summary>
        private void ApplyFileNaming()
        {
            // Rebuilds the scheme item by item so counter, date-time and front/back items take the
            // current sub view model values. A group is rebuilt one level deep; a group nested
            // inside a group goes through ApplySettings and is kept as is. Other items are reused
            // as the same instances.
            var tmpNaming = new FileNamingScheme();
            foreach (var item in this.fileNaming.Items)
            {
                if (item is NamingGroupSchemeItem)
                {
                    var group = item as NamingGroupSchemeItem;
                    var tmpItem = new NamingGroupSchemeItem();
                    for (int i = 0; i < group.ItemCount; i++)
                    {
                        var tmpGroupItem = group.GetItem(i);
                        tmpGroupItem = this.ApplySettings(tmpGroupItem);
                        tmpItem.AddItem(tmpGroupItem);
                    }
                    tmpNaming.Add(tmpItem);
                }
                else
                {
                    var tmpItem = this.ApplySettings(item);
                    tmpNaming.Add(tmpItem);
                }
            }
            // Replaces the scheme instead of changing it in place, then raises FileName so the
            // example text is read again.
            fileNaming = tmpNaming;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FileName"));
        }

        /// <summary>
        /// Apply the setting to file naming item.
        /// </summary>
        /// <param name="tmpItem">file naming item</param>
        /// <returns>file naming item</returns>
        private INamingSchemeItem ApplySettings(INamingSchemeItem tmpItem)
        {
            // Returns a new counter built from the counter view model, a clone of the date-time or
            // front/back item held by its view model, or the same item for every other type.
            if (tmpItem is CounterCharacterNamingItem)
            {
                // Carries digits, start number and the duplex and directory flags; SaveCounter is
                // set only in UpdateNameSettings.
                tmpItem = new CounterCharacterNamingItem(CounterSettingsViewModel.NumberOfDigit, CounterSettingsViewModel.StartNumber, CounterSettingsViewModel.IsDuplex, CounterSettingsViewModel.IsDirectory);
            }
            else if (tmpItem is DateTimeCharacterNamingItem)
            {
                tmpItem = (DateTimeCharacterNamingItem)DateTimeSettingsViewModel.DateTimeFormat.Clone();
            }
            else if (tmpItem is FrontBackCharacterNamingItem)
            {
                tmpItem = (FrontBackCharacterNamingItem)FrontBackSettingsViewModel.FrontBackItem.Clone();
            }
            return tmpItem;
        }
        /// <summary>
        /// Get the naming type item.<br/>
        /// Return default item if value is null.
        /// </summary>
        private GuidInfo GetNamingType(Guid typeId)
        {
            // Falls back to the first available type, so the list must not be empty when the id is
            // missing; indexing an empty ReadOnlyCollection throws ArgumentOutOfRangeException.
            var find = AvailableFileNameTypes.FirstOrDefault(i => i.Value == typeId);
            if (find != null) { return find; }
            return AvailableFileNameTypes[0];
        }
        /// <summary>
        /// Get the naming item.<br/>
        /// Return default item if value is null.
        /// </summary>
        private ItemInfo GetNamingItem(Guid typeId)
        {
            // Same fallback as GetNamingType, so AvailableFileNameInfo must not be empty when the
            // id is missing.
            var find = AvailableFileNameInfo.FirstOrDefault(i => i.Type.Value == typeId);
            if (find != null) { return find; }
            return AvailableFileNameInfo[0];
        }

        internal void UpdateNameSettings()
        {
            // Stores the view model's own date-time and front/back items without cloning them,
            // plus a new counter that also carries SaveCounter. Barcode, OCR and form entries are
            // not rewritten, as their settings objects were taken from this dictionary at
            // construction. The whole dictionary is then attached to the current scheme.
            settings[DateTimeCharacterNamingItem.GetTypeId()] = DateTimeSettingsViewModel.DateTimeFormat;
            var counter = new CounterCharacterNamingItem(CounterSettingsViewModel.NumberOfDigit, CounterSettingsViewModel.StartNumber, CounterSettingsViewModel.IsDuplex, CounterSettingsViewModel.IsDirectory);
            counter.SaveCounter = CounterSettingsViewModel.SaveCounter;
            settings[CounterCharacterNamingItem.GetTypeId()] = counter;
            settings[FrontBackCharacterNamingItem.GetTypeId()] = FrontBackSettingsViewModel.FrontBackItem;
            fileNaming.NameItemSettings = settings;
        }
    }
}
