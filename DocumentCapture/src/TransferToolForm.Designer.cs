namespace DocumentCapture
{
    partial class TransferToolForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TransferToolForm));
            this.destinationLabel = new System.Windows.Forms.Label();
            this.cancelButton = new System.Windows.Forms.Button();
            this.destinationSeparator = new System.Windows.Forms.Label();
            this.helpButton = new System.Windows.Forms.Button();
            this.destinationHeaderPanel = new System.Windows.Forms.Panel();
            this.destinationSectionToolStrip = new System.Windows.Forms.ToolStrip();
            this.toolIconPicture2 = new System.Windows.Forms.ToolStripLabel();
            this.toolLabel2 = new System.Windows.Forms.ToolStripLabel();
            this.destinationSettingPanel = new System.Windows.Forms.Panel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.savePanel = new System.Windows.Forms.Panel();
            this.createLocalCopyCheck = new System.Windows.Forms.CheckBox();
            this.browseButton = new System.Windows.Forms.Button();
            this.folderText = new System.Windows.Forms.Label();
            this.fileNameText = new System.Windows.Forms.Label();
            this.fileNameLabel = new System.Windows.Forms.Label();
            this.saveSettingsLabel = new System.Windows.Forms.Label();
            this.saveSeparator = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.fileSettingsButton = new System.Windows.Forms.Button();
            this.fileTypeLabel = new System.Windows.Forms.Label();
            this.formatCombo = new System.Windows.Forms.ComboBox();
            this.saveSettingButton = new System.Windows.Forms.Button();
            this.settingToolStrip = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel2 = new System.Windows.Forms.ToolStripLabel();
            this.settingListCombo = new System.Windows.Forms.ToolStripComboBox();
            this.editSettingButton = new System.Windows.Forms.ToolStripSplitButton();
            this.saveMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveAsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.renameMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sendButton = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.destinationHeaderPanel.SuspendLayout();
            this.destinationSectionToolStrip.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.savePanel.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.settingToolStrip.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // destinationLabel
            // 
            resources.ApplyResources(this.destinationLabel, "destinationLabel");
            this.destinationLabel.Name = "destinationLabel";
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // destinationSeparator
            // 
            resources.ApplyResources(this.destinationSeparator, "destinationSeparator");
            this.destinationSeparator.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.destinationSeparator.ImageKey = global::DocumentCapture.Properties.Resources.Label_TakeNoAction;
            this.destinationSeparator.Name = "destinationSeparator";
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
            // 
            // destinationHeaderPanel
            // 
            this.destinationHeaderPanel.Controls.Add(this.destinationLabel);
            this.destinationHeaderPanel.Controls.Add(this.destinationSeparator);
            resources.ApplyResources(this.destinationHeaderPanel, "destinationHeaderPanel");
            this.destinationHeaderPanel.Name = "destinationHeaderPanel";
            // 
            // destinationSectionToolStrip
            // 
            resources.ApplyResources(this.destinationSectionToolStrip, "destinationSectionToolStrip");
            this.destinationSectionToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.destinationSectionToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolIconPicture2,
            this.toolLabel2});
            this.destinationSectionToolStrip.Name = "destinationSectionToolStrip";
            this.destinationSectionToolStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            // 
            // toolIconPicture2
            // 
            resources.ApplyResources(this.toolIconPicture2, "toolIconPicture2");
            this.toolIconPicture2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolIconPicture2.Name = "toolIconPicture2";
            // 
            // toolLabel2
            // 
            this.toolLabel2.Name = "toolLabel2";
            resources.ApplyResources(this.toolLabel2, "toolLabel2");
            // 
            // destinationSettingPanel
            // 
            resources.ApplyResources(this.destinationSettingPanel, "destinationSettingPanel");
            this.destinationSettingPanel.Name = "destinationSettingPanel";
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Controls.Add(this.destinationSettingPanel);
            this.flowLayoutPanel1.Controls.Add(this.savePanel);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // savePanel
            // 
            this.savePanel.Controls.Add(this.createLocalCopyCheck);
            this.savePanel.Controls.Add(this.browseButton);
            this.savePanel.Controls.Add(this.folderText);
            this.savePanel.Controls.Add(this.fileNameText);
            this.savePanel.Controls.Add(this.fileNameLabel);
            this.savePanel.Controls.Add(this.saveSettingsLabel);
            this.savePanel.Controls.Add(this.saveSeparator);
            this.savePanel.Controls.Add(this.tableLayoutPanel1);
            this.savePanel.Controls.Add(this.fileTypeLabel);
            this.savePanel.Controls.Add(this.formatCombo);
            this.savePanel.Controls.Add(this.saveSettingButton);
            resources.ApplyResources(this.savePanel, "savePanel");
            this.savePanel.Name = "savePanel";
            // 
            // createLocalCopyCheck
            // 
            resources.ApplyResources(this.createLocalCopyCheck, "createLocalCopyCheck");
            this.createLocalCopyCheck.Name = "createLocalCopyCheck";
            this.createLocalCopyCheck.UseVisualStyleBackColor = true;
            this.createLocalCopyCheck.CheckedChanged += new System.EventHandler(this.createLocalCopy_CheckedChanged);
            // 
            // browseButton
            // 
            resources.ApplyResources(this.browseButton, "browseButton");
            this.browseButton.Name = "browseButton";
            this.browseButton.UseVisualStyleBackColor = true;
            this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
            // 
            // folderText
            // 
            resources.ApplyResources(this.folderText, "folderText");
            this.folderText.Name = "folderText";
            // 
            // fileNameText
            // 
            resources.ApplyResources(this.fileNameText, "fileNameText");
            this.fileNameText.Name = "fileNameText";
            // 
            // fileNameLabel
            // 
            resources.ApplyResources(this.fileNameLabel, "fileNameLabel");
            this.fileNameLabel.Name = "fileNameLabel";
            // 
            // saveSettingsLabel
            // 
            resources.ApplyResources(this.saveSettingsLabel, "saveSettingsLabel");
            this.saveSettingsLabel.Name = "saveSettingsLabel";
            // 
            // saveSeparator
            // 
            this.saveSeparator.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.saveSeparator.ImageKey = global::DocumentCapture.Properties.Resources.Label_TakeNoAction;
            resources.ApplyResources(this.saveSeparator, "saveSeparator");
            this.saveSeparator.Name = "saveSeparator";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.fileSettingsButton, 0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // fileSettingsButton
            // 
            resources.ApplyResources(this.fileSettingsButton, "fileSettingsButton");
            this.fileSettingsButton.Name = "fileSettingsButton";
            this.fileSettingsButton.UseVisualStyleBackColor = true;
            this.fileSettingsButton.Click += new System.EventHandler(this.fileSettingsButton_Click);
            // 
            // fileTypeLabel
            // 
            resources.ApplyResources(this.fileTypeLabel, "fileTypeLabel");
            this.fileTypeLabel.Name = "fileTypeLabel";
            // 
            // formatCombo
            // 
            this.formatCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.formatCombo.FormattingEnabled = true;
            resources.ApplyResources(this.formatCombo, "formatCombo");
            this.formatCombo.Name = "formatCombo";
            this.formatCombo.SelectedIndexChanged += new System.EventHandler(this.formatCombo_SelectedIndexChanged);
            this.formatCombo.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.formatCombo_Format);
            // 
            // saveSettingButton
            // 
            this.saveSettingButton.ImageKey = global::DocumentCapture.Properties.Resources.Label_TakeNoAction;
            resources.ApplyResources(this.saveSettingButton, "saveSettingButton");
            this.saveSettingButton.Name = "saveSettingButton";
            this.saveSettingButton.UseVisualStyleBackColor = true;
            this.saveSettingButton.Click += new System.EventHandler(this.saveSettingButton_Click);
            // 
            // settingToolStrip
            // 
            this.settingToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.settingToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel2,
            this.settingListCombo,
            this.editSettingButton});
            resources.ApplyResources(this.settingToolStrip, "settingToolStrip");
            this.settingToolStrip.Name = "settingToolStrip";
            this.settingToolStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            // 
            // toolStripLabel2
            // 
            this.toolStripLabel2.Name = "toolStripLabel2";
            resources.ApplyResources(this.toolStripLabel2, "toolStripLabel2");
            // 
            // settingListCombo
            // 
            this.settingListCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.settingListCombo.DropDownWidth = 200;
            this.settingListCombo.Items.AddRange(new object[] {
            resources.GetString("settingListCombo.Items"),
            resources.GetString("settingListCombo.Items1"),
            resources.GetString("settingListCombo.Items2"),
            resources.GetString("settingListCombo.Items3")});
            this.settingListCombo.Name = "settingListCombo";
            resources.ApplyResources(this.settingListCombo, "settingListCombo");
            this.settingListCombo.SelectedIndexChanged += new System.EventHandler(this.settingListCombo_SelectedIndexChanged);
            // 
            // editSettingButton
            // 
            this.editSettingButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.editSettingButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.saveMenuItem,
            this.saveAsMenuItem,
            this.renameMenuItem,
            this.deleteMenuItem});
            resources.ApplyResources(this.editSettingButton, "editSettingButton");
            this.editSettingButton.Name = "editSettingButton";
            this.editSettingButton.ButtonClick += new System.EventHandler(this.editSettingButton_ButtonClick_1);
            this.editSettingButton.DropDownOpening += new System.EventHandler(this.editSettingButton_DropDownOpening);
            // 
            // saveMenuItem
            // 
            this.saveMenuItem.Name = "saveMenuItem";
            resources.ApplyResources(this.saveMenuItem, "saveMenuItem");
            this.saveMenuItem.Click += new System.EventHandler(this.saveMenuItem_Click);
            // 
            // saveAsMenuItem
            // 
            this.saveAsMenuItem.Name = "saveAsMenuItem";
            resources.ApplyResources(this.saveAsMenuItem, "saveAsMenuItem");
            this.saveAsMenuItem.Click += new System.EventHandler(this.saveAsMenuItem_Click);
            // 
            // renameMenuItem
            // 
            this.renameMenuItem.Name = "renameMenuItem";
            resources.ApplyResources(this.renameMenuItem, "renameMenuItem");
            this.renameMenuItem.Click += new System.EventHandler(this.renameMenuItem_Click);
            // 
            // deleteMenuItem
            // 
            this.deleteMenuItem.Name = "deleteMenuItem";
            resources.ApplyResources(this.deleteMenuItem, "deleteMenuItem");
            this.deleteMenuItem.Click += new System.EventHandler(this.deleteMenuItem_Click);
            // 
            // sendButton
            // 
            resources.ApplyResources(this.sendButton, "sendButton");
            this.sendButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.sendButton.Name = "sendButton";
            this.sendButton.UseVisualStyleBackColor = true;
            this.sendButton.Click += new System.EventHandler(this.sendButton_Click);
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.helpButton, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.sendButton, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.cancelButton, 2, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // TransferToolForm
            // 
            this.AcceptButton = this.sendButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.tableLayoutPanel2);
            this.Controls.Add(this.settingToolStrip);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.destinationSectionToolStrip);
            this.Controls.Add(this.destinationHeaderPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TransferToolForm";
            this.ShowInTaskbar = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TransferToolForm_FormClosing);
            this.destinationHeaderPanel.ResumeLayout(false);
            this.destinationHeaderPanel.PerformLayout();
            this.destinationSectionToolStrip.ResumeLayout(false);
            this.destinationSectionToolStrip.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.savePanel.ResumeLayout(false);
            this.savePanel.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.settingToolStrip.ResumeLayout(false);
            this.settingToolStrip.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label destinationLabel;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Label destinationSeparator;
        private System.Windows.Forms.Button helpButton;
        private System.Windows.Forms.Panel destinationHeaderPanel;
        private System.Windows.Forms.ToolStrip destinationSectionToolStrip;
        private System.Windows.Forms.ToolStripLabel toolIconPicture2;
        private System.Windows.Forms.Panel destinationSettingPanel;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.ToolStripLabel toolLabel2;
        private System.Windows.Forms.ToolStrip settingToolStrip;
        private System.Windows.Forms.ToolStripLabel toolStripLabel2;
        private System.Windows.Forms.ToolStripComboBox settingListCombo;
        private System.Windows.Forms.ToolStripSplitButton editSettingButton;
        private System.Windows.Forms.ToolStripMenuItem saveMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveAsMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteMenuItem;
        private System.Windows.Forms.ToolStripMenuItem renameMenuItem;
        private System.Windows.Forms.Panel savePanel;
        private System.Windows.Forms.Button saveSettingButton;
        private System.Windows.Forms.ComboBox formatCombo;
        private System.Windows.Forms.Label fileTypeLabel;
        private System.Windows.Forms.Button fileSettingsButton;
        private System.Windows.Forms.Label fileNameText;
        private System.Windows.Forms.Label fileNameLabel;
        private System.Windows.Forms.Label saveSettingsLabel;
        private System.Windows.Forms.Label saveSeparator;
        private System.Windows.Forms.Button sendButton;
        private System.Windows.Forms.Label folderText;
        private System.Windows.Forms.Button browseButton;
        private System.Windows.Forms.CheckBox createLocalCopyCheck;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
    }
}
