namespace SharePointActionUI
{
    partial class SharePointDetailSettingForm
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SharePointDetailSettingForm));
            this.labelDestination = new System.Windows.Forms.Label();
            this.textboxHostName = new System.Windows.Forms.TextBox();
            this.textboxAddress = new System.Windows.Forms.TextBox();
            this.labelSaveTo = new System.Windows.Forms.Label();
            this.textboxUserName = new System.Windows.Forms.TextBox();
            this.labelUserName = new System.Windows.Forms.Label();
            this.textboxPassword = new System.Windows.Forms.TextBox();
            this.labelPassword = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonTest = new System.Windows.Forms.Button();
            this.checkboxOverwrite = new System.Windows.Forms.CheckBox();
            this.panelContent2 = new System.Windows.Forms.Panel();
            this.panelContent1 = new System.Windows.Forms.Panel();
            this.panelContent = new System.Windows.Forms.Panel();
            this.panelContent2.SuspendLayout();
            this.panelContent1.SuspendLayout();
            this.panelContent.SuspendLayout();
            this.SuspendLayout();
            resources.ApplyResources(this.labelDestination, "labelDestination");
            this.labelDestination.Name = "labelDestination";
            resources.ApplyResources(this.textboxHostName, "textboxHostName");
            this.textboxHostName.Name = "textboxHostName";
            this.textboxHostName.TextChanged += new System.EventHandler(this.textboxHostName_TextChanged);
            this.textboxHostName.Validating += new System.ComponentModel.CancelEventHandler(this.textboxHostName_Validating);
            resources.ApplyResources(this.textboxAddress, "textboxAddress");
            this.textboxAddress.Name = "textboxAddress";
            this.textboxAddress.TextChanged += new System.EventHandler(this.textboxAddress_TextChanged);
            resources.ApplyResources(this.labelSaveTo, "labelSaveTo");
            this.labelSaveTo.Name = "labelSaveTo";
            resources.ApplyResources(this.textboxUserName, "textboxUserName");
            this.textboxUserName.Name = "textboxUserName";
            resources.ApplyResources(this.labelUserName, "labelUserName");
            this.labelUserName.Name = "labelUserName";
            resources.ApplyResources(this.textboxPassword, "textboxPassword");
            this.textboxPassword.Name = "textboxPassword";
            this.textboxPassword.UseSystemPasswordChar = true;
            resources.ApplyResources(this.labelPassword, "labelPassword");
            this.labelPassword.Name = "labelPassword";
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            resources.ApplyResources(this.buttonTest, "buttonTest");
            this.buttonTest.Name = "buttonTest";
            this.buttonTest.UseVisualStyleBackColor = true;
            this.buttonTest.Click += new System.EventHandler(this.buttonTest_Click);
            resources.ApplyResources(this.checkboxOverwrite, "checkboxOverwrite");
            this.checkboxOverwrite.Name = "checkboxOverwrite";
            this.checkboxOverwrite.UseVisualStyleBackColor = true;
            resources.ApplyResources(this.panelContent2, "panelContent2");
            this.panelContent2.Controls.Add(this.labelSaveTo);
            this.panelContent2.Controls.Add(this.checkboxOverwrite);
            this.panelContent2.Controls.Add(this.textboxAddress);
            this.panelContent2.Controls.Add(this.labelUserName);
            this.panelContent2.Controls.Add(this.textboxUserName);
            this.panelContent2.Controls.Add(this.labelPassword);
            this.panelContent2.Controls.Add(this.textboxPassword);
            this.panelContent2.Name = "panelContent2";
            resources.ApplyResources(this.panelContent1, "panelContent1");
            this.panelContent1.Controls.Add(this.labelDestination);
            this.panelContent1.Controls.Add(this.textboxHostName);
            this.panelContent1.Name = "panelContent1";
            resources.ApplyResources(this.panelContent, "panelContent");
            this.panelContent.Controls.Add(this.panelContent2);
            this.panelContent.Controls.Add(this.panelContent1);
            this.panelContent.Name = "panelContent";
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.panelContent);
            this.Controls.Add(this.buttonTest);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SharePointDetailSettingForm";
            this.ShowInTaskbar = false;
            this.panelContent2.ResumeLayout(false);
            this.panelContent2.PerformLayout();
            this.panelContent1.ResumeLayout(false);
            this.panelContent1.PerformLayout();
            this.panelContent.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label labelDestination;
        private System.Windows.Forms.TextBox textboxHostName;
        private System.Windows.Forms.TextBox textboxAddress;
        private System.Windows.Forms.Label labelSaveTo;
        private System.Windows.Forms.TextBox textboxUserName;
        private System.Windows.Forms.Label labelUserName;
        private System.Windows.Forms.TextBox textboxPassword;
        private System.Windows.Forms.Label labelPassword;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonTest;
        private System.Windows.Forms.CheckBox checkboxOverwrite;
        private System.Windows.Forms.Panel panelContent2;
        private System.Windows.Forms.Panel panelContent1;
        private System.Windows.Forms.Panel panelContent;

    }
}
