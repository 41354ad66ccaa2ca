/*
 * Wraps a BarcodeSetting so WPF bindings can edit it. Most properties read and write the wrapped
 * object directly, and each setter raises PropertyChanged under its own name. The barcode types
 * share one flags value, TargetType, and each per-type boolean tests or changes a single bit in
 * it. DetectAllBarcodeTypes is backed by a separate cached flag instead of TargetType.
 * GetBarcodeSetting hands back the same instance the setters mutate, so callers see edits with no
 * copy step.
 */
using Mivolix.DocumentCaptureCore.ImagingCore;
using System.ComponentModel;

namespace DocumentCapture
{
    public class BarcodeSettingsViewModel : INotifyPropertyChanged
    {
        // All barcode types combined
        private const BarcodeType AllBarcodeTypes = BarcodeType.CODABAR | BarcodeType.CODE128 | BarcodeType.CODE39 | BarcodeType.UPC
            | BarcodeType.ITF | BarcodeType.QR | BarcodeType.PDF417 | BarcodeType.DataMatrix;

        /// <summary>
        /// Backs DetectAllBarcodeTypes. The constructor sets it true only when TargetType equals
        /// AllBarcodeTypes exactly, so a subset or any extra bit gives false. After that, only that
        /// property's setter writes it.
        /// </summary>
        private bool isAllBarcode = false;
        // Barcode settings
        private BarcodeSetting barcodeSettings = new BarcodeSetting();

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="BarcodeSettingsViewModel"/>
        /// </summary>
        /// <param name="barcodeSettings">Instance of BarcodeSetting class</param>
        public BarcodeSettingsViewModel(BarcodeSetting barcodeSettings)
        {
            // A null argument is replaced by a fresh BarcodeSetting, so the field is never null
            // and GetBarcodeSetting never returns null.
            if (barcodeSettings == null)
            {
                barcodeSettings = new BarcodeSetting();
            }

            this.barcodeSettings = barcodeSettings;
            this.isAllBarcode = this.barcodeSettings.TargetType == AllBarcodeTypes;
        }

        /// <summary>
        /// Get BarcodeSetting
        /// </summary>
        /// <returns>Instance of BarcodeSetting class</returns>
        public BarcodeSetting GetBarcodeSetting()
        {
            // Returns the live instance, not a copy, so it already holds every value written by
            // the setters below.
            return barcodeSettings;
        }

        public bool DetectAllArea
        {
            get { return this.barcodeSettings.DetectAllArea; }
            set
            {
                this.barcodeSettings.DetectAllArea = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.DetectAllArea)));
            }
        }

        public bool ShowConfirmation
        {
            get { return this.barcodeSettings.ShowConfirmationDialog; }
            set
            {
                this.barcodeSettings.ShowConfirmationDialog = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.ShowConfirmation)));
            }
        }

        public bool DetectAllBarcodeTypes
        {
            get { return this.isAllBarcode; }
            set
            {
                this.isAllBarcode = value;
                // Turning on replaces TargetType with all eight flags. Turning off leaves
                // TargetType as it was. For example, with only QR set, true sets all eight bits,
                // and a later false still keeps all eight set.
                this.barcodeSettings.TargetType = value ? AllBarcodeTypes : this.barcodeSettings.TargetType;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.DetectAllBarcodeTypes)));
                // The bits were already set on the line above, so these assignments only make each
                // per-type property raise its own PropertyChanged, which lets every bound checkbox
                // refresh.
                if (value)
                {
                    this.CodabarEnabled = this.EanEnabled = this.ItfEnabled = this.Code39Enabled = this.CodabarEnabled = this.Code128Enabled
                        = this.QrEnabled = this.Pdf417Enabled = this.DataMatrixEnabled = true;
                }
            }
        }

        /// <summary>
        /// No range check is done here; the value goes straight into BarcodeSetting.
        /// </summary>
        public int MaxTextLength
        {
            get { return this.barcodeSettings.MaxTextLength; }
            set
            {
                this.barcodeSettings.MaxTextLength = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.MaxTextLength)));
            }
        }

        /// <summary>
        /// The EAN option is backed by the UPC flag; this view model has no separate EAN bit.
        /// </summary>
        public bool EanEnabled
        {
            // True when the UPC bit is set, whatever other bits are set. For example, UPC|QR gives
            // true and QR alone gives false.
            get { return (this.barcodeSettings.TargetType & BarcodeType.UPC) != 0; }

            set
            {
                if (value)
                {
                    this.barcodeSettings.TargetType |= BarcodeType.UPC;
                }
                else
                {
                    // AND with the complement clears only this bit and leaves the other selected
                    // types alone. The cached all-types flag is not recomputed here, so
                    // DetectAllBarcodeTypes keeps its last value.
                    this.barcodeSettings.TargetType = this.barcodeSettings.TargetType & ~BarcodeType.UPC;
                }

                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.EanEnabled)));
            }
        }

        /// <summary>
        /// Uses the same test, set and clear pattern as EanEnabled, for the ITF flag. The Code39,
        /// Codabar, Code128, QR and PDF417 properties below repeat it for their own flags.
        /// </summary>
        public bool ItfEnabled
        {
            get { return (this.barcodeSettings.TargetType & BarcodeType.ITF) != 0; }

            set
            {
                if (value)
                {
                    this.barcodeSettings.TargetType |= BarcodeType.ITF;
                }
                else
                {
                    this.barcodeSettings.TargetType = this.barcodeSettings.TargetType & ~BarcodeType.ITF;
                }

                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.ItfEnabled)));
            }
        }

        public bool Code39Enabled
        {
            get { return (this.barcodeSettings.TargetType & BarcodeType.CODE39) != 0; }

            set
            {
                if (value)
                {
                    this.barcodeSettings.TargetType |= BarcodeType.CODE39;
                }
                else
                {
                    this.barcodeSettings.TargetType = this.barcodeSettings.TargetType & ~BarcodeType.CODE39;
                }

                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.Code39Enabled)));
            }
        }

        public bool CodabarEnabled
        {
            get { return (this.barcodeSettings.TargetType & BarcodeType.CODABAR) != 0; }

            set
            {
                if (value)
                {
                    this.barcodeSettings.TargetType |= BarcodeType.CODABAR;
                }
                else
                {
                    this.barcodeSettings.TargetType = this.barcodeSettings.TargetType & ~BarcodeType.CODABAR;
                }

                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.CodabarEnabled)));
            }
        }

        public bool Code128Enabled
        {
            get { return (this.barcodeSettings.TargetType & BarcodeType.CODE128) != 0; }

            set
            {
                if (value)
                {
                    this.barcodeSettings.TargetType |= BarcodeType.CODE128;
                }
                else
                {
                    this.barcodeSettings.TargetType = this.barcodeSettings.TargetType & ~BarcodeType.CODE128;
                }

                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.Code128Enabled)));
            }
        }

        public bool QrEnabled
        {
            get { return (this.barcodeSettings.TargetType & BarcodeType.QR) != 0; }

            set
            {
                if (value)
                {
                    this.barcodeSettings.TargetType |= BarcodeType.QR;
                }
                else
                {
                    this.barcodeSettings.TargetType = this.barcodeSettings.TargetType & ~BarcodeType.QR;
                }

                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.QrEnabled)));
            }
        }

        public bool Pdf417Enabled
        {
            get { return (this.barcodeSettings.TargetType & BarcodeType.PDF417) != 0; }

            set
            {
                if (value)
                {
                    this.barcodeSettings.TargetType |= BarcodeType.PDF417;
                }
                else
                {
                    this.barcodeSettings.TargetType = this.barcodeSettings.TargetType & ~BarcodeType.PDF417;
                }

                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.Pdf417Enabled)));
            }
        }

        /// <summary>
        /// This is the last of the eight per-type flags. Once all eight are set, TargetType equals
        /// AllBarcodeTypes, but the cached all-types flag only reflects that when a new view model
        /// is built.
        /// </summary>
        public bool DataMatrixEnabled
        {
            get { return (this.barcodeSettings.TargetType & BarcodeType.DataMatrix) != 0; }

            set
            {
                if (value)
                {
                    this.barcodeSettings.TargetType |= BarcodeType.DataMatrix;
                }
                else
                {
                    this.barcodeSettings.TargetType = this.barcodeSettings.TargetType & ~BarcodeType.DataMatrix;
                }

                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.DataMatrixEnabled)));
            }
        }

        /// <summary>
        /// Target rectangle for barcode detection.
        /// </summary>
        public DcRectangleF TargetRectangle { get => barcodeSettings.TargetArea; internal set => barcodeSettings.TargetArea = value; }
    }
}
