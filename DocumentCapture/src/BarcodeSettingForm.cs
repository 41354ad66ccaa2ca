namespace DocumentCapture
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// バーコードの認識設定
    /// </summary>
    public partial class BarcodeSettingForm : Form
    {
        /// <summary>
        /// Initializes a new instance of the BarcodeSettingForm class.
        /// </summary>
        public BarcodeSettingForm()
        {
            this.InitializeComponent();
            // The designer sets allBarcodeCheck to checked before attaching its handler, so the
            // initial state is applied here.
            this.UpdateBarcodeSelectionState();
        }

        /// <summary>
        /// Index i pairs with list item i, so the order and count (7) must match
        /// barcodeSelectionCheck.Items. The values are combined as bit flags; JAN-13 and JAN-8
        /// are both UPC, which the barcode filter reads as EAN-13 and EAN-8.
        /// </summary>
        private BarcodeType[] barcodeTypes = { BarcodeType.UPC, BarcodeType.UPC, BarcodeType.CODE39, BarcodeType.ITF, BarcodeType.CODABAR, BarcodeType.CODE128, BarcodeType.QR };

        /// <summary>
        /// Gets or sets a value indicating whether show confirmation dialog.
        /// </summary>
        public bool ShowConfirmationDialog
        {
            get { return this.showConfirmationCheck.Checked; }
            set { this.showConfirmationCheck.Checked = value; }
        }

        private void allBarcodeCheck_CheckedChanged(object sender, EventArgs e)
        {
            this.UpdateBarcodeSelectionState();
        }

        private void UpdateBarcodeSelectionState()
        {
            if (this.allBarcodeCheck.Checked)
            {
                for (int i = 0; i < this.barcodeSelectionCheck.Items.Count; i++)
                {
                    this.barcodeSelectionCheck.SetItemChecked(i, true);
                }

                // With "all" ticked, every type stays selected and the list is locked. Unticking
                // "all" keeps the ticks but enables the list.
                this.barcodeSelectionCheck.Enabled = false;
            }
            else
            {
                this.barcodeSelectionCheck.Enabled = true;
            }
        }

        private BarcodeSetting barcodeSettins = new BarcodeSetting();

        /// <summary>
        /// Gets or sets the barcode setting.
        /// </summary>
        public BarcodeSetting BarcodeSetting
        {
            get
            {
                return this.barcodeSettins;
            }

            set
            {
                // The same object is changed in place by okButton_Click, so the caller sees the
                // result without reading it back.
                this.barcodeSettins = value;
                this.UpdateInfo();
            }
        }

        /// <summary>
        /// 表示更新
        /// </summary>
        private void UpdateInfo()
        {
            bool allbarcode = true;
            this.ShowConfirmationDialog = this.BarcodeSetting.ShowConfirmationDialog;

            for (int i = 0; i < this.barcodeSelectionCheck.Items.Count; i++)
            {
                // If TargetType is UPC | QR, only items 0, 1 and 6 are ticked.
                var check = ((int)this.BarcodeSetting.TargetType & (int)this.barcodeTypes[i]) != 0;
                this.barcodeSelectionCheck.SetItemChecked(i, check);
                allbarcode &= this.barcodeSelectionCheck.GetItemChecked(i);
            }

            // Ticked only when every type's flag is set. Setting it fires the handler, which locks
            // or unlocks the list.
            this.allBarcodeCheck.Checked = allbarcode;
            // Must lie in 1..250, or NumericUpDown throws.
            this.maxTextLength.Value = this.BarcodeSetting.MaxTextLength;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            this.BarcodeSetting.ShowConfirmationDialog = this.ShowConfirmationDialog;
            // Cleared first so that unticked types are removed. If nothing is ticked, TargetType
            // stays 0.
            this.BarcodeSetting.TargetType = 0;
            for (int i = 0; i < this.barcodeSelectionCheck.Items.Count; i++)
            {
                if (this.barcodeSelectionCheck.GetItemChecked(i))
                {
                    this.BarcodeSetting.TargetType |= this.barcodeTypes[i];
                }
            }

            this.BarcodeSetting.MaxTextLength = (int)this.maxTextLength.Value;
        }
    }
}
