namespace DocumentCapture
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// バーコードの認識設定
    /// </summary>
    public partial class BarcodeSettingForm
    {
        /// <summary>
        /// Disposes the specified disposing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BarcodeSettingForm));
            this.cancelButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.allBarcodeCheck = new System.Windows.Forms.CheckBox();
            this.barcodeSelectionCheck = new System.Windows.Forms.CheckedListBox();
            this.showConfirmationCheck = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.maxTextLength = new System.Windows.Forms.NumericUpDown();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.maxTextLength)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // allBarcodeCheck
            // 
            resources.ApplyResources(this.allBarcodeCheck, "allBarcodeCheck");
            this.allBarcodeCheck.Checked = true;
            this.allBarcodeCheck.CheckState = System.Windows.Forms.CheckState.Checked;
            this.allBarcodeCheck.Name = "allBarcodeCheck";
            this.allBarcodeCheck.UseVisualStyleBackColor = true;
            this.allBarcodeCheck.CheckedChanged += new System.EventHandler(this.allBarcodeCheck_CheckedChanged);
            // 
            // barcodeSelectionCheck
            // 
            resources.ApplyResources(this.barcodeSelectionCheck, "barcodeSelectionCheck");
            this.barcodeSelectionCheck.CheckOnClick = true;
            this.barcodeSelectionCheck.FormattingEnabled = true;
            this.barcodeSelectionCheck.Items.AddRange(new object[] {
            resources.GetString("barcodeSelectionCheck.Items"),
            resources.GetString("barcodeSelectionCheck.Items1"),
            resources.GetString("barcodeSelectionCheck.Items2"),
            resources.GetString("barcodeSelectionCheck.Items3"),
            resources.GetString("barcodeSelectionCheck.Items4"),
            resources.GetString("barcodeSelectionCheck.Items5"),
            resources.GetString("barcodeSelectionCheck.Items6")});
            this.barcodeSelectionCheck.Name = "barcodeSelectionCheck";
            // 
            // showConfirmationCheck
            // 
            resources.ApplyResources(this.showConfirmationCheck, "showConfirmationCheck");
            this.showConfirmationCheck.Name = "showConfirmationCheck";
            this.showConfirmationCheck.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // maxTextLength
            // 
            resources.ApplyResources(this.maxTextLength, "maxTextLength");
            this.maxTextLength.Maximum = new decimal(new int[] {
            250,
            0,
            0,
            0});
            this.maxTextLength.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.maxTextLength.Name = "maxTextLength";
            this.maxTextLength.Value = new decimal(new int[] {
            30,
            0,
            0,
            0});
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.cancelButton, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.okButton, 0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // BarcodeSettingForm
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.maxTextLength);
            this.Controls.Add(this.showConfirmationCheck);
            this.Controls.Add(this.barcodeSelectionCheck);
            this.Controls.Add(this.allBarcodeCheck);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BarcodeSettingForm";
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this.maxTextLength)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.CheckBox allBarcodeCheck;
        private System.Windows.Forms.CheckedListBox barcodeSelectionCheck;
        private System.Windows.Forms.CheckBox showConfirmationCheck;
        private Label label1;
        private NumericUpDown maxTextLength;
        private TableLayoutPanel tableLayoutPanel1;
    }
}
