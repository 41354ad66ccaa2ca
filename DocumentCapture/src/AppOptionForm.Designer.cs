namespace DocumentCapture
{
    using System.Windows.Forms;

    /// <summary>
    /// アプリ設定の画面
    /// </summary>
    public partial class AppOptionForm
    {
        /// <summary>
        /// Disposes the specified disposing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AppOptionForm));
            this.showTrayIconCheck = new System.Windows.Forms.CheckBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.logSettingsButton = new System.Windows.Forms.Button();
            this.useOCRLog = new System.Windows.Forms.CheckBox();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.helpButton = new System.Windows.Forms.Button();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.protectJobSettingCheck = new System.Windows.Forms.CheckBox();
            this.resetWarningButton = new System.Windows.Forms.Button();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // showTrayIconCheck
            // 
            resources.ApplyResources(this.showTrayIconCheck, "showTrayIconCheck");
            this.showTrayIconCheck.Checked = true;
            this.showTrayIconCheck.CheckState = System.Windows.Forms.CheckState.Checked;
            this.showTrayIconCheck.Name = "showTrayIconCheck";
            this.showTrayIconCheck.UseVisualStyleBackColor = true;
            this.showTrayIconCheck.CheckedChanged += new System.EventHandler(this.showTrayIconCheck_CheckedChanged);
            // 
            // groupBox2
            // 
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Controls.Add(this.logSettingsButton);
            this.groupBox2.Controls.Add(this.useOCRLog);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // logSettingsButton
            // 
            resources.ApplyResources(this.logSettingsButton, "logSettingsButton");
            this.logSettingsButton.Name = "logSettingsButton";
            this.logSettingsButton.UseVisualStyleBackColor = true;
            this.logSettingsButton.Click += new System.EventHandler(this.logSettingsButton_Click);
            // 
            // useOCRLog
            // 
            resources.ApplyResources(this.useOCRLog, "useOCRLog");
            this.useOCRLog.Name = "useOCRLog";
            this.useOCRLog.UseVisualStyleBackColor = true;
            this.useOCRLog.CheckedChanged += new System.EventHandler(this.useOCRLog_CheckedChanged);
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // groupBox3
            // 
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Controls.Add(this.showTrayIconCheck);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
            // 
            // groupBox4
            // 
            resources.ApplyResources(this.groupBox4, "groupBox4");
            this.groupBox4.Controls.Add(this.label2);
            this.groupBox4.Controls.Add(this.protectJobSettingCheck);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.TabStop = false;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // protectJobSettingCheck
            // 
            resources.ApplyResources(this.protectJobSettingCheck, "protectJobSettingCheck");
            this.protectJobSettingCheck.Name = "protectJobSettingCheck";
            this.protectJobSettingCheck.UseVisualStyleBackColor = true;
            this.protectJobSettingCheck.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // resetWarningButton
            // 
            resources.ApplyResources(this.resetWarningButton, "resetWarningButton");
            this.resetWarningButton.Name = "resetWarningButton";
            this.resetWarningButton.UseVisualStyleBackColor = true;
            this.resetWarningButton.Click += new System.EventHandler(this.resetWarningButton_Click);
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.cancelButton, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.okButton, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.helpButton, 0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // AppOptionForm
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.resetWarningButton);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AppOptionForm";
            this.ShowInTaskbar = false;
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.CheckBox showTrayIconCheck;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.CheckBox useOCRLog;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Button helpButton;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.CheckBox protectJobSettingCheck;
        private Label label2;
        private Button resetWarningButton;
        private Button logSettingsButton;
        private TableLayoutPanel tableLayoutPanel1;
    }
}
