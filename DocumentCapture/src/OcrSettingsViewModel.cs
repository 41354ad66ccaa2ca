using Mivolix.DocumentCaptureCore.ImagingCore;
using System.ComponentModel;

namespace DocumentCapture
{
    /// <summary>
    /// Exposes one OcrSetting to the panel, with one bool per OcrTargetCharacter flag for the
    /// check boxes.
    /// </summary>
    public class OcrSettingsViewModel : INotifyPropertyChanged
    {
        // OCR settings
        private OcrSetting ocrSettings = new OcrSetting();

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="OcrSettingsViewModel"/>
        /// </summary>
        /// <param name="ocrSettings">Instance of OcrSetting class</param>
        public OcrSettingsViewModel(OcrSetting ocrSettings)
        {
            // A null argument is replaced by a default setting, so the model always has an object
            // to write to. The instance is held by reference: every edit changes the caller's.
            this.ocrSettings = ocrSettings ?? new OcrSetting();
        }

        /// <summary>
        /// Get OcrSetting
        /// </summary>
        /// <returns>The instance the view model edits, not a copy.</returns>
        public OcrSetting GetOcrSetting()
        {
            return ocrSettings;
        }

        public bool DetectAllArea
        {
            get { return this.ocrSettings.DetectAllArea; }
            set
            {
                this.ocrSettings.DetectAllArea = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.DetectAllArea)));
            }
        }

        public bool ShowConfirmation
        {
            get { return this.ocrSettings.ShowConfirmationDialog; }
            set
            {
                this.ocrSettings.ShowConfirmationDialog = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.ShowConfirmation)));
            }
        }

        public bool SmallAlphabetEnabled
        {
            get { return GetTarget(OcrTargetCharacter.SmallAlphabet); }
            set { SetTarget(OcrTargetCharacter.SmallAlphabet, value, nameof(this.SmallAlphabetEnabled)); }
        }

        public bool CapitalAlphabetEnabled
        {
            get { return GetTarget(OcrTargetCharacter.CapitalAlphabet); }
            set { SetTarget(OcrTargetCharacter.CapitalAlphabet, value, nameof(this.CapitalAlphabetEnabled)); }
        }

        public bool NumericEnabled
        {
            get { return GetTarget(OcrTargetCharacter.Numeric); }
            set { SetTarget(OcrTargetCharacter.Numeric, value, nameof(this.NumericEnabled)); }
        }

        public bool SymbolEnabled
        {
            get { return GetTarget(OcrTargetCharacter.Symbol); }
            set { SetTarget(OcrTargetCharacter.Symbol, value, nameof(this.SymbolEnabled)); }
        }

        /// <summary>
        /// The area read on the sample page; the preview sets it when the user draws it.
        /// </summary>
        public DcRectangleF TargetRectangle { get => ocrSettings.TargetArea; internal set => ocrSettings.TargetArea = value; }

        private bool GetTarget(OcrTargetCharacter flag)
        {
            return (this.ocrSettings.TargetCharacter & flag) != 0;
        }

        /// <summary>
        /// Setting a character class ORs its flag in; clearing it masks the flag out and leaves
        /// the others.
        /// </summary>
        private void SetTarget(OcrTargetCharacter flag, bool value, string propertyName)
        {
            if (value)
            {
                this.ocrSettings.TargetCharacter |= flag;
            }
            else
            {
                this.ocrSettings.TargetCharacter &= ~flag;
            }
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
