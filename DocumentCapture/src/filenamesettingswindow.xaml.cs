/*
 * A WPF dialog and its view model let the user build a file-naming scheme. The scheme has a
 * leading name part (a fixed prefix, barcode, OCR, or, in premium mode, form recognition), which
 * may be followed by a date/time part and then a page counter. The view model keeps one configured
 * naming item per type id in a dictionary, so switching the name type keeps each type's settings.
 * Whenever a setting changes, it rebuilds the whole scheme from that dictionary and raises
 * FileName and related notifications for the bindings. Assigning ViewModel on the window passes
 * the barcode, OCR and form sub-view-models to their child controls and makes the view model the
 * DataContext.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Mivolix.DocumentCaptureCore.ImagingCore;

namespace DocumentCapture
{
	/// <summary>
	/// Interaction logic for FileNameSettingsWindow.xaml
	/// </summary>
	public partial class FileNameSettingsWindow : Window
	{
        /// <summary>
        /// Backing field for ViewModel; it stays null until a caller assigns the property.
        /// </summary>
        private FileNameSettingsViewModel viewModel;

		public FileNameSettingsWindow()
		{
            InitializeComponent();

            ApplicationUtility.SetLayout(this);
        }

        public FileNameSettingsViewModel ViewModel
        {
            get
            {
                return this.viewModel;
            }
            set 
            {
                // The value must not be null, because the sub-view-models are read from it right
                // after this assignment.
                this.viewModel = value;

                this.barcodeSettings.ViewModel = this.viewModel.BarcodeSettingsViewModel;
                this.ocrSettings.ViewModel = this.viewModel.OcrSettingsViewModel;
                this.formSettings.ViewModel = this.viewModel.FormSettingsViewModel;

                this.DataContext = this.viewModel;
            }
        }

        private void separatorCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Setting SizeToContent again makes WPF re-fit the window to its content after the
			// separator choice changes the layout.
			SizeToContent = SizeToContent.WidthAndHeight;
		}


        private void okButton_Click(object sender, RoutedEventArgs e)
		{
			// When the window is shown with ShowDialog, setting DialogResult closes it and hands
			// this value back to the caller.
			DialogResult = true;
		}

		private void cancelButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

        private void BarcodeSettingsControl_AutoDetectionChanged(object sender, EventArgs e)
        {
            ShowPreviewArea();
        }

        private void ShowPreviewArea()
        {
        }

        private void helpButton_Click(object sender, RoutedEventArgs e)
        {
            // Passes this window as the owner of the help display.
            DocumentCaptureCore.HelpUtility.ShowHelp(this, 16640);
        }
    }

    /// <summary>
    /// Holds the working state of the file-name dialog and turns each user edit into a freshly
    /// built FileNamingScheme.
    /// </summary>
    public class FileNameSettingsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The scheme currently being edited. Setters never change it in place: they replace it
        /// with a newly built scheme, and the constructor overwrites this initial instance.
        /// </summary>
        private FileNamingScheme fileNaming = new FileNamingScheme();
        /// <summary>
        /// The last configured item for each type id, including types that are not in the current
        /// scheme. Turning the date/time or counter part off and on again therefore brings back its
        /// earlier settings.
        /// </summary>
        private Dictionary<Guid, INamingSchemeItem> settings = new Dictionary<Guid, INamingSchemeItem>();

        #region ctor
        public FileNameSettingsViewModel(FileNamingScheme fileNamingScheme)
        {
            // The choice lists are filled first because FileNameType and the format getters look
            // values up in them.
            InitializeFileNameTypes();
            InitializeDateFormats();
            InitializeTimeFormats();

            this.fileNaming = fileNamingScheme;

            BarcodeSetting barcodeSettings = new BarcodeSetting();
            OcrSetting ocrSettings = new OcrSetting();
            FormSetting frmSettings = new FormSetting();

            for ( int i = 0 ; i < this.fileNaming.Count ; i++ )
            {
                INamingSchemeItem namingSchemeItem = this.fileNaming.GetItem( i );
                // Directory items are skipped, so only file-name parts are cached. If two items
                // share a type id, the later one wins.
                if ( namingSchemeItem.IsDirectory == false )
                {
                    this.settings[ namingSchemeItem.TypeId ] = namingSchemeItem;

                    if ( namingSchemeItem is BarcodeCharacterNamingItem )
                    {
                        barcodeSettings = ( namingSchemeItem as BarcodeCharacterNamingItem ).BarcodeSettings;
                    }
                    
                    if( namingSchemeItem is OcrCharacterNamingItem )
                    {
                        ocrSettings = ( namingSchemeItem as OcrCharacterNamingItem ).OcrSettings;
                    }

                    if ( namingSchemeItem is FormCharacterNamingItem )
                    {
                        frmSettings = (namingSchemeItem as FormCharacterNamingItem).FormSettings;
                    }
                }
            }

            // These calls make sure the dictionary holds an item for each of the three recognition
            // types. Each sub-view-model is then built from the settings belonging to that item,
            // or from a fresh default item when the scheme had none.
            barcodeSettings = UpdateBarcodeSettings( barcodeSettings );
            ocrSettings = UpdateOcrSettings( ocrSettings );
            frmSettings = UpdateFormSettings(frmSettings);

            this.BarcodeSettingsViewModel = new BarcodeSettingsViewModel( barcodeSettings );
            // Barcode changes are watched because DetectAllArea affects ShowPreviewArea. Form
            // changes are watched because of ShowFormEditor. OCR changes are not watched.
            this.BarcodeSettingsViewModel.PropertyChanged += this.BarcodeSettingsViewModel_PropertyChanged;

            this.OcrSettingsViewModel = new OcrSettingsViewModel( ocrSettings );

            this.FormSettingsViewModel = new FormRecognitionSettingsViewModel(frmSettings);
            this.FormSettingsViewModel.PropertyChanged += this.FormSettingsViewModel_PropertyChanged;
        }

        /// <summary>
        /// If the scheme had no form item, this registers a default one and returns its settings.
        /// Otherwise it returns the argument unchanged, which is the settings taken from the
        /// scheme.
        /// </summary>
        private FormSetting UpdateFormSettings(FormSetting formSettings)
        {
            if (!this.settings.ContainsKey(FormCharacterNamingItem.GetTypeId()))
            {
                FormCharacterNamingItem nameItem = new FormCharacterNamingItem();
                this.settings[FormCharacterNamingItem.GetTypeId()] = nameItem;
                formSettings = nameItem.FormSettings;
            }

            return formSettings;
        }

        /// <summary>
        /// Same pattern as the form case, but for the OCR item type.
        /// </summary>
        private OcrSetting UpdateOcrSettings( OcrSetting ocrSettings )
        {
            if ( !this.settings.ContainsKey( OcrCharacterNamingItem.GetTypeId() ) )
            {
                OcrCharacterNamingItem nameItem = new OcrCharacterNamingItem();
                this.settings[ OcrCharacterNamingItem.GetTypeId() ] = nameItem;
                ocrSettings                                         = nameItem.OcrSettings;
            }

            return ocrSettings;
        }

        /// <summary>
        /// Same pattern as the form case, but for the barcode item type.
        /// </summary>
        private BarcodeSetting UpdateBarcodeSettings( BarcodeSetting barcodeSettings )
        {
            if ( !this.settings.ContainsKey( BarcodeCharacterNamingItem.GetTypeId() ) )
            {
                BarcodeCharacterNamingItem nameItem = new BarcodeCharacterNamingItem();
                this.settings[ BarcodeCharacterNamingItem.GetTypeId() ] = nameItem;
                barcodeSettings                                         = nameItem.BarcodeSettings;
            }

            return barcodeSettings;
        }
        #endregion

        private void FormSettingsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Forwards the change under the same name, so a view bound to this model's
            // ShowFormEditor re-reads the combined condition.
            if(e.PropertyName == "ShowFormEditor")
            {
                if (this.PropertyChanged != null) 
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ShowFormEditor"));
                }
            }
        }

        private void BarcodeSettingsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // ShowPreviewArea depends on DetectAllArea when barcode is the selected type, so the
            // change is raised again under the dependent name.
            if ( e.PropertyName == "DetectAllArea" )
            {
                if ( this.PropertyChanged != null )
                {
                    PropertyChanged( this, new PropertyChangedEventArgs( "ShowPreviewArea" ) );
                }
            }
        }

        /// <summary>
        /// The fixed-string prefix comes first, and GetNamingType uses index 0 as its fallback. The
        /// form type is listed only in premium mode.
        /// </summary>
        private void InitializeFileNameTypes()
        {
            List<GuidInfo> types = new List<GuidInfo>{
				new GuidInfo( FixedStringCharacterNamingItem.GetTypeId(), Properties.Resources.String_PrefixFileName ),
				new GuidInfo( BarcodeCharacterNamingItem.GetTypeId(), Properties.Resources.String_BarcodeFileName ),
				new GuidInfo( OcrCharacterNamingItem.GetTypeId(), Properties.Resources.String_OCRFileName )
			};
            if (DocumentCaptureCore.AppEnvironment.IsPremiumMode)
            {
                types.Add(new GuidInfo(FormCharacterNamingItem.GetTypeId(), Properties.Resources.String_FormFileName));
            }
			
            AvailableFileNameTypes = new ReadOnlyCollection<GuidInfo>(types);
        }

        /// <summary>
        /// Display names come from the enum member names: underscores become hyphens and "dot"
        /// becomes a period. For example, a member named a_b would be listed as a-b, and adotb as
        /// a.b.
        /// </summary>
        private void InitializeDateFormats()
        {
            List<EnumInfo> enumInfo = new List<EnumInfo>();

            foreach (object value in Enum.GetValues(typeof(DateFormat)))
            {
                string name = value.ToString();
                name = name.Replace('_', '-');
                name = name.Replace("dot", ".");

                enumInfo.Add(new EnumInfo((int)value, name));
            }

            AvailableDateFormats = new ReadOnlyCollection<EnumInfo>(enumInfo);
        }

        private void InitializeTimeFormats()
        {
            List<EnumInfo> enumInfo = new List<EnumInfo>();

            foreach (object value in Enum.GetValues(typeof(TimeFormat)))
            {
                // The enum's default (zero) value is shown with the localized "none" text instead
                // of its member name.
                if ((TimeFormat)value == default(TimeFormat))
                {
                    enumInfo.Add(new EnumInfo((int)value, Properties.Resources.String_Option_None));
                }
                else
                {
                    string name = value.ToString();
                    name = name.Replace('_', '-');
                    name = name.Replace("dot", ".");

                    enumInfo.Add(new EnumInfo((int)value, name));
                }
            }

            AvailableTimeFormats = new ReadOnlyCollection<EnumInfo>(enumInfo);
        }

        /// <summary>
        /// Counter widths offered to the user. At most 5 digits allows counters up to 99999.
        /// </summary>
        public ReadOnlyCollection<int> AvailableDigits { get; } = new ReadOnlyCollection<int>(new int[] { 1, 2, 3, 4, 5 });

        /// <summary>
        /// Rebuilds the scheme in a fixed order: name part, then date/time, then counter. It keeps
        /// the type of the current first item but takes the instance from the dictionary, so a
        /// setting just replaced there is picked up. The date/time and counter flags are read from
        /// the old scheme before the field is replaced.
        /// </summary>
        private void ApplyFileNaming()
        {
            // Only this item's type id is used; the instance placed in the new scheme comes from
            // GetItem.
            INamingSchemeItem prefixName = this.fileNaming.GetItem( 0 );

            FileNamingScheme newFileNaming = new FileNamingScheme();

            newFileNaming.Add( GetItem( prefixName.TypeId ) );

            if ( UseDateTimeString == true )
            {
                newFileNaming.Add( GetItem( DateTimeCharacterNamingItem.GetTypeId() ) );
            }

            if ( UsePageCounter == true )
            {
                newFileNaming.Add( GetItem( CounterCharacterNamingItem.GetTypeId() ) );
            }

            this.fileNaming = newFileNaming;
        }

        /// <summary>
        /// Matches by type id and ignores directory items, so callers can pass a fresh instance
        /// just to name the type.
        /// </summary>
        private bool IsIncludedInFileName( INamingSchemeItem nameItem )
        {
            for ( int index = 0 ; index < this.fileNaming.Count ; index++ )
            {
                INamingSchemeItem item = this.fileNaming.GetItem( index );
                if ( item.IsDirectory == false && item.TypeId == nameItem.TypeId )
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Finds the list entry for a type id. An id that is not listed falls back to the first
        /// entry, the fixed-string prefix. This includes the form type when not in premium mode.
        /// </summary>
        private GuidInfo GetNamingType( Guid typeId )
        {
            foreach ( GuidInfo namingType in AvailableFileNameTypes )
            {
                if ( namingType.Value == typeId )
                {
                    return namingType;
                }
            }

            return this.AvailableFileNameTypes[ 0 ];
        }

        #region INotifyPropertyChanged
        /// <summary>
        /// Raised by hand from the setters and from the forwarding handlers; there is no shared
        /// raise helper.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region properties
        public BarcodeSettingsViewModel BarcodeSettingsViewModel { get; set; }
        public OcrSettingsViewModel     OcrSettingsViewModel     { get; set; }

        public ReadOnlyCollection<GuidInfo> AvailableFileNameTypes { get; private set; }

        /// <summary>
        /// The selected name type is the type of the first non-directory item in the scheme.
        /// </summary>
        public GuidInfo FileNameType
        {
            get
            {
                for ( int index = 0 ; index < this.fileNaming.Count ; index++ )
                {
                    INamingSchemeItem item = this.fileNaming.GetItem( index );
                    if ( item.IsDirectory == false )
                    {
                        return GetNamingType( item.TypeId );
                    }
                }

                // An empty scheme, or one holding only directory items, reports the fixed-string
                // prefix.
                return GetNamingType( FixedStringCharacterNamingItem.GetTypeId() );
            }

            set
            {
                // A null selection becomes Guid.Empty. GetItem then asks FileNamingScheme.Create
                // for that id and caches whatever it returns.
                Guid nameTypeGuid = value?.Value ?? Guid.Empty;

                INamingSchemeItem prefixName = GetItem(nameTypeGuid);

                FileNamingScheme newFileNaming = new FileNamingScheme();

                newFileNaming.Add( prefixName );

                // These property reads still see the old scheme, so the existing date/time and
                // counter parts carry over onto the new name type.
                if ( UseDateTimeString == true )
                {
                    newFileNaming.Add( GetItem( DateTimeCharacterNamingItem.GetTypeId() ) );
                }

                if ( UsePageCounter == true )
                {
                    newFileNaming.Add( GetItem( CounterCharacterNamingItem.GetTypeId() ) );
                }

                this.fileNaming = newFileNaming;

                // The file name, the preview area and the form editor all depend on the selected
                // type, so all four bindings are told to refresh.
                if ( this.PropertyChanged != null )
                {
                    PropertyChanged( this, new PropertyChangedEventArgs( "FileNameType" ) );
                    PropertyChanged( this, new PropertyChangedEventArgs( "FileName" ) );
                    PropertyChanged( this, new PropertyChangedEventArgs( "ShowPreviewArea" ) );
                    PropertyChanged( this, new PropertyChangedEventArgs( "ShowFormEditor" ) );
                }
            }
        }

        /// <summary>
        /// Gets the cached item for a type, creating and caching a default one on first use. Later
        /// edits made through the dictionary therefore persist across rebuilds.
        /// </summary>
        private INamingSchemeItem GetItem( Guid typeId )
        {
            if ( this.settings.ContainsKey( typeId ) )
            {
                return this.settings[ typeId ];
            }
            else
            {
                this.settings[ typeId ] = FileNamingScheme.Create( typeId );
                return this.settings[ typeId ];
            }
        }

        /// <summary>
        /// Builds the display text on a separate scheme that holds the same items, so
        /// SetFormNameItem is called on that scheme rather than on the stored one.
        /// </summary>
        public string FileName
        {
            get
            {
                FileNamingScheme namingScheme = new FileNamingScheme();

                foreach ( INamingSchemeItem nameItem in this.fileNaming.Items )
                {
                    namingScheme.Add( nameItem );
                }

                namingScheme.SetFormNameItem();

                return namingScheme.ToString();
            }
        }

        public bool UsePageCounter
        {
            get
            {
                // A fresh instance is created only to supply the counter type id for the lookup.
                CounterCharacterNamingItem nameItem = new CounterCharacterNamingItem();
                return IsIncludedInFileName( nameItem );
            }
            set
            {
                // Unlike ApplyFileNaming, this keeps the current first item instance itself
                // instead of fetching it again from the dictionary.
                INamingSchemeItem prefixName = this.fileNaming.GetItem( 0 );

                FileNamingScheme newFileNaming = new FileNamingScheme();

                newFileNaming.Add( prefixName );

                // Read before the field is replaced, so the existing date/time part survives
                // toggling the counter.
                if ( UseDateTimeString == true )
                {
                    newFileNaming.Add( GetItem( DateTimeCharacterNamingItem.GetTypeId() ) );
                }

                if ( value == true )
                {
                    newFileNaming.Add( GetItem( CounterCharacterNamingItem.GetTypeId() ) );
                }

                this.fileNaming = newFileNaming;

                if ( this.PropertyChanged != null )
                {
                    PropertyChanged( this, new PropertyChangedEventArgs( "FileName" ) );
                }
            }
        }

        public bool UseDateTimeString
        {
            get
            {
                DateTimeCharacterNamingItem nameItem = new DateTimeCharacterNamingItem();
                return IsIncludedInFileName( nameItem );
            }
            set
            {
                // Mirrors the UsePageCounter setter; the counter state is read from the old scheme
                // further down.
                INamingSchemeItem prefixName = this.fileNaming.GetItem( 0 );

                FileNamingScheme newFileNaming = new FileNamingScheme();

                newFileNaming.Add( prefixName );

                if ( value == true )
                {
                    newFileNaming.Add( GetItem( DateTimeCharacterNamingItem.GetTypeId() ) );
                }

                if ( UsePageCounter == true )
                {
                    newFileNaming.Add( GetItem( CounterCharacterNamingItem.GetTypeId() ) );
                }

                this.fileNaming = newFileNaming;

                if ( this.PropertyChanged != null )
                {
                    PropertyChanged( this, new PropertyChangedEventArgs( "FileName" ) );
                }
            }
        }

        public string PrefixString
        {
            get
            {
                // The cast assumes the dictionary entry for this type id is a
                // FixedStringCharacterNamingItem.
                FixedStringCharacterNamingItem item = (FixedStringCharacterNamingItem)GetItem(FixedStringCharacterNamingItem.GetTypeId());
                return item.NameString;
            }

            set
            {
                // Stores a new prefix item. ApplyFileNaming includes it in the scheme only when
                // the fixed string is the selected name type.
                this.settings[FixedStringCharacterNamingItem.GetTypeId()] = new FixedStringCharacterNamingItem( value, false );
                ApplyFileNaming();

                if ( this.PropertyChanged != null )
                {
                    PropertyChanged( this, new PropertyChangedEventArgs( "FileName" ) );
                }
            }
        }

        public EnumInfo TimeFormat
        {
            get
            {
                DateTimeCharacterNamingItem item = (DateTimeCharacterNamingItem)GetItem(DateTimeCharacterNamingItem.GetTypeId());
                // The stored enum is converted to int so it can be matched against the list
                // entries built in InitializeTimeFormats.
                return EnumInfo.Find( AvailableTimeFormats, (int)item.TimeFormat );
            }

            set
            {
                DateTimeCharacterNamingItem item = (DateTimeCharacterNamingItem)GetItem(DateTimeCharacterNamingItem.GetTypeId());

                TimeFormat currentFormat = (TimeFormat)value.Value;

                // Builds a new item stamped with the current time and keeps the existing date
                // format and separator. Expects a non-null selection.
                this.settings[item.TypeId] = new DateTimeCharacterNamingItem( DateTime.Now, item.DateFormat, currentFormat, item.DateSeparatorFormat );
                ApplyFileNaming();

                if ( this.PropertyChanged != null )
                {
                    PropertyChanged( this, new PropertyChangedEventArgs( "FileName" ) );
                }
            }
        }

		public ReadOnlyCollection<EnumInfo> AvailableTimeFormats { get; private set; }

        public ReadOnlyCollection<EnumInfo> AvailableDateFormats { get; private set; }

        /// <summary>
        /// Reads and writes the counter width on the cached counter item, creating that item if
        /// needed.
        /// </summary>
        public int NumberOfDigit
        {
            get
            {
                CounterCharacterNamingItem item = (CounterCharacterNamingItem)GetItem(CounterCharacterNamingItem.GetTypeId());
                return item.NumberOfDigit;
            }
            set
            {
                Guid typeId = CounterCharacterNamingItem.GetTypeId();

                CounterCharacterNamingItem item = (CounterCharacterNamingItem)GetItem(typeId);

                // The start number is carried over as is. StartNumber and MaxNumberOfDigit are
                // raised because both are read relative to the width.
                this.settings[typeId] = new CounterCharacterNamingItem( value, item.StartNumber );
                ApplyFileNaming();

                if ( this.PropertyChanged != null )
                {
                    PropertyChanged( this, new PropertyChangedEventArgs( "FileName" ) );
                    PropertyChanged( this, new PropertyChangedEventArgs( "StartNumber" ) );
                    PropertyChanged( this, new PropertyChangedEventArgs( "MaxNumberOfDigit" ) );
                }
            }
        }

        public int MaxNumberOfDigit
        {
            get
            {
                // Largest value that fits in the chosen width. For example, 3 digits gives 10^3 -
                // 1 = 999.
                return (int)( Math.Pow( 10, NumberOfDigit ) - 1 );
            }
        }

        public int StartNumber
        {
            get
            {
                CounterCharacterNamingItem item = (CounterCharacterNamingItem)GetItem(CounterCharacterNamingItem.GetTypeId());
                return item.StartNumber;
            }
            set
            {
                Guid typeId = CounterCharacterNamingItem.GetTypeId();
                // NumberOfDigit is read from the current item before it is replaced, so the width
                // is preserved.
                this.settings[typeId] = new CounterCharacterNamingItem( NumberOfDigit, value );
                ApplyFileNaming();

                if ( this.PropertyChanged != null )
                {
                    PropertyChanged( this, new PropertyChangedEventArgs( "FileName" ) );
                    PropertyChanged( this, new PropertyChangedEventArgs( "StartNumber" ) );
                }
            }
        }

        /// <summary>
        /// Reads and writes the date format on the cached date/time item, creating that item if
        /// needed.
        /// </summary>
        public EnumInfo DateFormat
        {
            get
            {
                DateTimeCharacterNamingItem item = (DateTimeCharacterNamingItem)GetItem(DateTimeCharacterNamingItem.GetTypeId());
                return EnumInfo.Find( AvailableDateFormats, (int)item.DateFormat );
            }

            set
            {
                DateTimeCharacterNamingItem item = (DateTimeCharacterNamingItem)GetItem(DateTimeCharacterNamingItem.GetTypeId());

                DateFormat currentFormat = (DateFormat)value.Value;

                // Builds a new item stamped with the current time and keeps the existing time
                // format and date separator. Expects a non-null selection.
                this.settings[item.TypeId] = new DateTimeCharacterNamingItem( DateTime.Now, currentFormat, item.TimeFormat, item.DateSeparatorFormat );
                ApplyFileNaming();

                if ( this.PropertyChanged != null )
                {
                    PropertyChanged( this, new PropertyChangedEventArgs( "FileName" ) );
                }
            }
        }

        /// <summary>
        /// Sends the region to the OCR or barcode sub-view-model, depending on the selected name
        /// type. Other types report an empty rectangle and do not store a written value.
        /// </summary>
        public DcRectangleF TargetRectangle
        {
            get
            {
                if (this.FileNameType.Value == OcrCharacterNamingItem.GetTypeId())
                {
                    return OcrSettingsViewModel.TargetRectangle;
                }
                else if (this.FileNameType.Value == BarcodeCharacterNamingItem.GetTypeId())
                {
                    return BarcodeSettingsViewModel.TargetRectangle;
                }
                else
                {
                    return DcRectangleF.Empty;
                }
            }
            set
            {
                if (this.FileNameType.Value == OcrCharacterNamingItem.GetTypeId())
                {
                    OcrSettingsViewModel.TargetRectangle = value;
                }
                else if (this.FileNameType.Value == BarcodeCharacterNamingItem.GetTypeId())
                {
                    BarcodeSettingsViewModel.TargetRectangle = value;
                }
            }
        }

        /// <summary>
        /// The preview is visible for OCR, and for barcode only while detection is not set to the
        /// whole area. It is collapsed for every other type.
        /// </summary>
        public Visibility ShowPreviewArea
        {
            get
            {
                if (this.FileNameType.Value == OcrCharacterNamingItem.GetTypeId())
                {
                    return Visibility.Visible;
                }
                else if (this.FileNameType.Value == BarcodeCharacterNamingItem.GetTypeId())
                {
                    if (this.BarcodeSettingsViewModel.DetectAllArea == false)
                    {
                        return Visibility.Visible;
                    }
                    else
                    {
                        return Visibility.Collapsed;
                    }
                }
                else
                {
                    return Visibility.Collapsed;
                }

            }
            set
            {

            }
        }

        public bool ShowFormEditor
        {
            get
            {
                // Both conditions must hold: form is the selected name type and the form
                // sub-view-model asks for the editor.
                if ((this.FileNameType.Value == FormCharacterNamingItem.GetTypeId()) && 
                    this.FormSettingsViewModel.ShowFormEditor)
                {
                    return true;
                }

                return false;
            }
            set
            {
                // The value is passed on only while form is the selected name type.
                if (this.FileNameType.Value == FormCharacterNamingItem.GetTypeId())
                {
                    FormSettingsViewModel.ShowFormEditor = value;
                }
            }
        }
        #endregion

        /// <summary>
        /// Set by the constructor; other code in the same assembly can also replace it.
        /// </summary>
        public FormRecognitionSettingsViewModel FormSettingsViewModel { get; internal set; }

        public FileNamingScheme FileNamingScheme
        {
            // Returns the current scheme. Each edit swaps in a new instance, so a reference taken
            // earlier does not see later changes.
            get { return this.fileNaming; }
        }
    }
}
