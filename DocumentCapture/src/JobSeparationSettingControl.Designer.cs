namespace DocumentCapture
{
	partial class JobSeparationSettingControl
	{
		/// <summary> 
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region デザイナで生成されたコード

		/// <summary> 
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(JobSeparationSettingControl));
            this.separationFormSettingButton = new System.Windows.Forms.Button();
            this.separatorCombo = new System.Windows.Forms.ComboBox();
            this.deleteSeparatorCheck = new System.Windows.Forms.CheckBox();
            this.whitePageThreshold = new System.Windows.Forms.ComboBox();
            this.separationBarcodeSettingButton = new System.Windows.Forms.Button();
            this.applyBacksideWhitePageCheck = new System.Windows.Forms.CheckBox();
            this.deleteBacksideOfPageCheck = new System.Windows.Forms.CheckBox();
            this.separationOcrSettingButton = new System.Windows.Forms.Button();
            this.label7 = new System.Windows.Forms.Label();
            this.jobFixedPageNumber = new System.Windows.Forms.NumericUpDown();
            this.folderNameTypeCombo = new System.Windows.Forms.ComboBox();
            this.folderNameText = new System.Windows.Forms.Label();
            this.folderNameLabel = new System.Windows.Forms.Label();
            this.folderTimeFormatCombo = new System.Windows.Forms.ComboBox();
            this.folderDateFormatCombo = new System.Windows.Forms.ComboBox();
            this.label10 = new System.Windows.Forms.Label();
            this.folderPrefixText = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.folderStartNumber = new System.Windows.Forms.NumericUpDown();
            this.label8 = new System.Windows.Forms.Label();
            this.folderDigitNumber = new System.Windows.Forms.NumericUpDown();
            this.createSubFolderCheck = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.separatorHeaderPanel = new System.Windows.Forms.Panel();
            this.deleteSeprator = new System.Windows.Forms.Panel();
            this.deleteBackSidePanel = new System.Windows.Forms.Panel();
            this.applyFilterToBackSidePanel = new System.Windows.Forms.Panel();
            this.folderHeaderPanel = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.separatorSettingsPanel = new System.Windows.Forms.Panel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.sizeSeparatorKBLabel = new System.Windows.Forms.Label();
            this.sizeSeparatorValue = new System.Windows.Forms.NumericUpDown();
            this.folderSettingPanel = new System.Windows.Forms.Panel();
            this.dateSettingPanel = new System.Windows.Forms.Panel();
            this.custmoizingSettingPanel = new System.Windows.Forms.Panel();
            this.sizeNotePanel = new System.Windows.Forms.Panel();
            this.sizeNoteLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.jobFixedPageNumber)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.folderStartNumber)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.folderDigitNumber)).BeginInit();
            this.separatorHeaderPanel.SuspendLayout();
            this.deleteSeprator.SuspendLayout();
            this.deleteBackSidePanel.SuspendLayout();
            this.applyFilterToBackSidePanel.SuspendLayout();
            this.folderHeaderPanel.SuspendLayout();
            this.separatorSettingsPanel.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.sizeSeparatorValue)).BeginInit();
            this.folderSettingPanel.SuspendLayout();
            this.dateSettingPanel.SuspendLayout();
            this.custmoizingSettingPanel.SuspendLayout();
            this.sizeNotePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // separationFormSettingButton
            // 
            resources.ApplyResources(this.separationFormSettingButton, "separationFormSettingButton");
            this.separationFormSettingButton.Name = "separationFormSettingButton";
            this.separationFormSettingButton.UseVisualStyleBackColor = true;
            this.separationFormSettingButton.Click += new System.EventHandler(this.separationFormSettingButton_Click);
            // 
            // separatorCombo
            // 
            resources.ApplyResources(this.separatorCombo, "separatorCombo");
            this.separatorCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.separatorCombo.FormattingEnabled = true;
            this.separatorCombo.Name = "separatorCombo";
            this.separatorCombo.SelectedIndexChanged += new System.EventHandler(this.separatorCombo_SelectedIndexChanged);
            this.separatorCombo.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.separatorCombo_Format);
            // 
            // deleteSeparatorCheck
            // 
            resources.ApplyResources(this.deleteSeparatorCheck, "deleteSeparatorCheck");
            this.deleteSeparatorCheck.Name = "deleteSeparatorCheck";
            this.deleteSeparatorCheck.UseVisualStyleBackColor = true;
            this.deleteSeparatorCheck.CheckedChanged += new System.EventHandler(this.deleteSeparatorCheck_CheckedChanged);
            // 
            // whitePageThreshold
            // 
            this.whitePageThreshold.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.whitePageThreshold.FormattingEnabled = true;
            resources.ApplyResources(this.whitePageThreshold, "whitePageThreshold");
            this.whitePageThreshold.Name = "whitePageThreshold";
            this.whitePageThreshold.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.whitePageThreshold_Format);
            // 
            // separationBarcodeSettingButton
            // 
            resources.ApplyResources(this.separationBarcodeSettingButton, "separationBarcodeSettingButton");
            this.separationBarcodeSettingButton.Name = "separationBarcodeSettingButton";
            this.separationBarcodeSettingButton.UseVisualStyleBackColor = true;
            this.separationBarcodeSettingButton.Click += new System.EventHandler(this.separationBarcodeSettingButton_Click);
            // 
            // applyBacksideWhitePageCheck
            // 
            resources.ApplyResources(this.applyBacksideWhitePageCheck, "applyBacksideWhitePageCheck");
            this.applyBacksideWhitePageCheck.Name = "applyBacksideWhitePageCheck";
            this.applyBacksideWhitePageCheck.UseVisualStyleBackColor = true;
            // 
            // deleteBacksideOfPageCheck
            // 
            resources.ApplyResources(this.deleteBacksideOfPageCheck, "deleteBacksideOfPageCheck");
            this.deleteBacksideOfPageCheck.Name = "deleteBacksideOfPageCheck";
            this.deleteBacksideOfPageCheck.UseVisualStyleBackColor = true;
            // 
            // separationOcrSettingButton
            // 
            resources.ApplyResources(this.separationOcrSettingButton, "separationOcrSettingButton");
            this.separationOcrSettingButton.Name = "separationOcrSettingButton";
            this.separationOcrSettingButton.UseVisualStyleBackColor = true;
            this.separationOcrSettingButton.Click += new System.EventHandler(this.separationOcrSettingButton_Click);
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // jobFixedPageNumber
            // 
            resources.ApplyResources(this.jobFixedPageNumber, "jobFixedPageNumber");
            this.jobFixedPageNumber.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
            this.jobFixedPageNumber.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.jobFixedPageNumber.Name = "jobFixedPageNumber";
            this.jobFixedPageNumber.Value = new decimal(new int[] {
            3,
            0,
            0,
            0});
            // 
            // folderNameTypeCombo
            // 
            this.folderNameTypeCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.folderNameTypeCombo.DropDownWidth = 200;
            this.folderNameTypeCombo.FormattingEnabled = true;
            resources.ApplyResources(this.folderNameTypeCombo, "folderNameTypeCombo");
            this.folderNameTypeCombo.Name = "folderNameTypeCombo";
            this.folderNameTypeCombo.SelectedIndexChanged += new System.EventHandler(this.folderNameTypeCombo_SelectedIndexChanged);
            this.folderNameTypeCombo.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.folderNameTypeCombo_Format);
            // 
            // folderNameText
            // 
            this.folderNameText.AutoEllipsis = true;
            resources.ApplyResources(this.folderNameText, "folderNameText");
            this.folderNameText.Name = "folderNameText";
            // 
            // folderNameLabel
            // 
            resources.ApplyResources(this.folderNameLabel, "folderNameLabel");
            this.folderNameLabel.Name = "folderNameLabel";
            // 
            // folderTimeFormatCombo
            // 
            this.folderTimeFormatCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.folderTimeFormatCombo.FormattingEnabled = true;
            resources.ApplyResources(this.folderTimeFormatCombo, "folderTimeFormatCombo");
            this.folderTimeFormatCombo.Name = "folderTimeFormatCombo";
            this.folderTimeFormatCombo.SelectedIndexChanged += new System.EventHandler(this.folderTimeFormatCombo_SelectedIndexChanged);
            this.folderTimeFormatCombo.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.folderTimeFormatCombo_Format);
            // 
            // folderDateFormatCombo
            // 
            this.folderDateFormatCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.folderDateFormatCombo.FormattingEnabled = true;
            resources.ApplyResources(this.folderDateFormatCombo, "folderDateFormatCombo");
            this.folderDateFormatCombo.Name = "folderDateFormatCombo";
            this.folderDateFormatCombo.SelectedIndexChanged += new System.EventHandler(this.folderTimeFormatCombo_SelectedIndexChanged);
            this.folderDateFormatCombo.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.folderDateFormatCombo_Format);
            // 
            // label10
            // 
            this.label10.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // folderPrefixText
            // 
            resources.ApplyResources(this.folderPrefixText, "folderPrefixText");
            this.folderPrefixText.Name = "folderPrefixText";
            this.folderPrefixText.TextChanged += new System.EventHandler(this.folderPrefixText_TextChanged);
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // folderStartNumber
            // 
            resources.ApplyResources(this.folderStartNumber, "folderStartNumber");
            this.folderStartNumber.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
            this.folderStartNumber.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.folderStartNumber.Name = "folderStartNumber";
            this.folderStartNumber.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.folderStartNumber.ValueChanged += new System.EventHandler(this.folderStartNumber_ValueChanged);
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // folderDigitNumber
            // 
            resources.ApplyResources(this.folderDigitNumber, "folderDigitNumber");
            this.folderDigitNumber.Maximum = new decimal(new int[] {
            6,
            0,
            0,
            0});
            this.folderDigitNumber.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.folderDigitNumber.Name = "folderDigitNumber";
            this.folderDigitNumber.Value = new decimal(new int[] {
            3,
            0,
            0,
            0});
            this.folderDigitNumber.ValueChanged += new System.EventHandler(this.folderDigitNumber_ValueChanged);
            // 
            // createSubFolderCheck
            // 
            resources.ApplyResources(this.createSubFolderCheck, "createSubFolderCheck");
            this.createSubFolderCheck.Name = "createSubFolderCheck";
            this.createSubFolderCheck.UseVisualStyleBackColor = true;
            this.createSubFolderCheck.CheckedChanged += new System.EventHandler(this.createSubFolderCheck_CheckedChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label6.ImageKey = global::DocumentCapture.Properties.Resources.Label_TakeNoAction;
            this.label6.Name = "label6";
            // 
            // separatorHeaderPanel
            // 
            this.separatorHeaderPanel.Controls.Add(this.label1);
            this.separatorHeaderPanel.Controls.Add(this.label6);
            resources.ApplyResources(this.separatorHeaderPanel, "separatorHeaderPanel");
            this.separatorHeaderPanel.Name = "separatorHeaderPanel";
            // 
            // deleteSeprator
            // 
            this.deleteSeprator.Controls.Add(this.deleteSeparatorCheck);
            resources.ApplyResources(this.deleteSeprator, "deleteSeprator");
            this.deleteSeprator.Name = "deleteSeprator";
            // 
            // deleteBackSidePanel
            // 
            this.deleteBackSidePanel.Controls.Add(this.deleteBacksideOfPageCheck);
            resources.ApplyResources(this.deleteBackSidePanel, "deleteBackSidePanel");
            this.deleteBackSidePanel.Name = "deleteBackSidePanel";
            // 
            // applyFilterToBackSidePanel
            // 
            this.applyFilterToBackSidePanel.Controls.Add(this.applyBacksideWhitePageCheck);
            resources.ApplyResources(this.applyFilterToBackSidePanel, "applyFilterToBackSidePanel");
            this.applyFilterToBackSidePanel.Name = "applyFilterToBackSidePanel";
            // 
            // folderHeaderPanel
            // 
            this.folderHeaderPanel.Controls.Add(this.label2);
            this.folderHeaderPanel.Controls.Add(this.label3);
            resources.ApplyResources(this.folderHeaderPanel, "folderHeaderPanel");
            this.folderHeaderPanel.Name = "folderHeaderPanel";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label3.ImageKey = global::DocumentCapture.Properties.Resources.Label_TakeNoAction;
            this.label3.Name = "label3";
            // 
            // separatorSettingsPanel
            // 
            this.separatorSettingsPanel.Controls.Add(this.tableLayoutPanel1);
            resources.ApplyResources(this.separatorSettingsPanel, "separatorSettingsPanel");
            this.separatorSettingsPanel.Name = "separatorSettingsPanel";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.separatorCombo, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.panel1, 1, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.separationOcrSettingButton);
            this.panel1.Controls.Add(this.separationBarcodeSettingButton);
            this.panel1.Controls.Add(this.jobFixedPageNumber);
            this.panel1.Controls.Add(this.label7);
            this.panel1.Controls.Add(this.separationFormSettingButton);
            this.panel1.Controls.Add(this.whitePageThreshold);
            this.panel1.Controls.Add(this.sizeSeparatorKBLabel);
            this.panel1.Controls.Add(this.sizeSeparatorValue);
            this.panel1.Name = "panel1";
            // 
            // sizeSeparatorKBLabel
            // 
            resources.ApplyResources(this.sizeSeparatorKBLabel, "sizeSeparatorKBLabel");
            this.sizeSeparatorKBLabel.Name = "sizeSeparatorKBLabel";
            // 
            // sizeSeparatorValue
            // 
            resources.ApplyResources(this.sizeSeparatorValue, "sizeSeparatorValue");
            this.sizeSeparatorValue.Maximum = new decimal(new int[] {
            20000,
            0,
            0,
            0});
            this.sizeSeparatorValue.Minimum = new decimal(new int[] {
            50,
            0,
            0,
            0});
            this.sizeSeparatorValue.Name = "sizeSeparatorValue";
            this.sizeSeparatorValue.Value = new decimal(new int[] {
            1024,
            0,
            0,
            0});
            // 
            // folderSettingPanel
            // 
            this.folderSettingPanel.Controls.Add(this.folderNameTypeCombo);
            this.folderSettingPanel.Controls.Add(this.createSubFolderCheck);
            this.folderSettingPanel.Controls.Add(this.folderNameText);
            this.folderSettingPanel.Controls.Add(this.folderNameLabel);
            resources.ApplyResources(this.folderSettingPanel, "folderSettingPanel");
            this.folderSettingPanel.Name = "folderSettingPanel";
            // 
            // dateSettingPanel
            // 
            this.dateSettingPanel.Controls.Add(this.folderTimeFormatCombo);
            this.dateSettingPanel.Controls.Add(this.folderDateFormatCombo);
            resources.ApplyResources(this.dateSettingPanel, "dateSettingPanel");
            this.dateSettingPanel.Name = "dateSettingPanel";
            // 
            // custmoizingSettingPanel
            // 
            this.custmoizingSettingPanel.Controls.Add(this.label10);
            this.custmoizingSettingPanel.Controls.Add(this.folderPrefixText);
            this.custmoizingSettingPanel.Controls.Add(this.folderDigitNumber);
            this.custmoizingSettingPanel.Controls.Add(this.label9);
            this.custmoizingSettingPanel.Controls.Add(this.label8);
            this.custmoizingSettingPanel.Controls.Add(this.folderStartNumber);
            resources.ApplyResources(this.custmoizingSettingPanel, "custmoizingSettingPanel");
            this.custmoizingSettingPanel.Name = "custmoizingSettingPanel";
            // 
            // sizeNotePanel
            // 
            this.sizeNotePanel.Controls.Add(this.sizeNoteLabel);
            resources.ApplyResources(this.sizeNotePanel, "sizeNotePanel");
            this.sizeNotePanel.Name = "sizeNotePanel";
            // 
            // sizeNoteLabel
            // 
            resources.ApplyResources(this.sizeNoteLabel, "sizeNoteLabel");
            this.sizeNoteLabel.Name = "sizeNoteLabel";
            // 
            // JobSeparationSettingControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.custmoizingSettingPanel);
            this.Controls.Add(this.dateSettingPanel);
            this.Controls.Add(this.folderSettingPanel);
            this.Controls.Add(this.folderHeaderPanel);
            this.Controls.Add(this.deleteBackSidePanel);
            this.Controls.Add(this.deleteSeprator);
            this.Controls.Add(this.sizeNotePanel);
            this.Controls.Add(this.applyFilterToBackSidePanel);
            this.Controls.Add(this.separatorSettingsPanel);
            this.Controls.Add(this.separatorHeaderPanel);
            this.Name = "JobSeparationSettingControl";
            resources.ApplyResources(this, "$this");
            ((System.ComponentModel.ISupportInitialize)(this.jobFixedPageNumber)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.folderStartNumber)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.folderDigitNumber)).EndInit();
            this.separatorHeaderPanel.ResumeLayout(false);
            this.separatorHeaderPanel.PerformLayout();
            this.deleteSeprator.ResumeLayout(false);
            this.deleteSeprator.PerformLayout();
            this.deleteBackSidePanel.ResumeLayout(false);
            this.applyFilterToBackSidePanel.ResumeLayout(false);
            this.folderHeaderPanel.ResumeLayout(false);
            this.folderHeaderPanel.PerformLayout();
            this.separatorSettingsPanel.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.sizeSeparatorValue)).EndInit();
            this.folderSettingPanel.ResumeLayout(false);
            this.folderSettingPanel.PerformLayout();
            this.dateSettingPanel.ResumeLayout(false);
            this.custmoizingSettingPanel.ResumeLayout(false);
            this.custmoizingSettingPanel.PerformLayout();
            this.sizeNotePanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        private System.Windows.Forms.ComboBox whitePageThreshold;
        private System.Windows.Forms.Button separationBarcodeSettingButton;
        private System.Windows.Forms.Button separationOcrSettingButton;
        private System.Windows.Forms.CheckBox deleteSeparatorCheck;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.NumericUpDown jobFixedPageNumber;
        private System.Windows.Forms.ComboBox folderTimeFormatCombo;
        private System.Windows.Forms.ComboBox folderDateFormatCombo;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox folderPrefixText;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.NumericUpDown folderStartNumber;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.NumericUpDown folderDigitNumber;
        private System.Windows.Forms.CheckBox createSubFolderCheck;
        private System.Windows.Forms.Label folderNameLabel;
        private System.Windows.Forms.CheckBox deleteBacksideOfPageCheck;
        private System.Windows.Forms.CheckBox applyBacksideWhitePageCheck;
        private System.Windows.Forms.Label folderNameText;
		private System.Windows.Forms.ComboBox separatorCombo;
		private System.Windows.Forms.ComboBox folderNameTypeCombo;
        private System.Windows.Forms.Button separationFormSettingButton;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Panel separatorHeaderPanel;
        private System.Windows.Forms.Panel deleteSeprator;
        private System.Windows.Forms.Panel deleteBackSidePanel;
        private System.Windows.Forms.Panel applyFilterToBackSidePanel;
        private System.Windows.Forms.Panel folderHeaderPanel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Panel separatorSettingsPanel;
        private System.Windows.Forms.Panel folderSettingPanel;
        private System.Windows.Forms.Panel dateSettingPanel;
        private System.Windows.Forms.Panel custmoizingSettingPanel;
        private System.Windows.Forms.Label sizeSeparatorKBLabel;
        private System.Windows.Forms.NumericUpDown sizeSeparatorValue;
        private System.Windows.Forms.Panel sizeNotePanel;
        private System.Windows.Forms.Label sizeNoteLabel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Panel panel1;
    }
}
