namespace Mivolix.Action
{
    partial class FtpDetailSettingForm
    {
        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FtpDetailSettingForm));
            this.mHostNameLabel = new System.Windows.Forms.Label();
            this.mHostNameTextBox = new System.Windows.Forms.TextBox();
            this.mSiteUriTextBox = new System.Windows.Forms.TextBox();
            this.mSiteUriLabel = new System.Windows.Forms.Label();
            this.mUserNameTextBox = new System.Windows.Forms.TextBox();
            this.mUserNameLabel = new System.Windows.Forms.Label();
            this.mPasswordTextBox = new System.Windows.Forms.TextBox();
            this.mPasswordLabel = new System.Windows.Forms.Label();
            this.mUseSslCheckBox = new System.Windows.Forms.CheckBox();
            this.mUsePassiveCheckBox = new System.Windows.Forms.CheckBox();
            this.mOverwriteCheckBox = new System.Windows.Forms.CheckBox();
            this.mPanel4 = new System.Windows.Forms.Panel();
            this.mPanel3 = new System.Windows.Forms.Panel();
            this.mPanel1 = new System.Windows.Forms.Panel();
            this.mTestButton = new System.Windows.Forms.Button();
            this.mCancelButton = new System.Windows.Forms.Button();
            this.mOkButton = new System.Windows.Forms.Button();
            this.mPanel4.SuspendLayout();
            this.mPanel3.SuspendLayout();
            this.mPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // mHostNameLabel
            // 
            resources.ApplyResources(this.mHostNameLabel, "mHostNameLabel");
            this.mHostNameLabel.Name = "mHostNameLabel";
            // 
            // mHostNameTextBox
            // 
            resources.ApplyResources(this.mHostNameTextBox, "mHostNameTextBox");
            this.mHostNameTextBox.Name = "mHostNameTextBox";
            this.mHostNameTextBox.TextChanged += new System.EventHandler(this.OnHostNameChanged);
            this.mHostNameTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.OnHostNameValidating);
            // 
            // mSiteUriTextBox
            // 
            resources.ApplyResources(this.mSiteUriTextBox, "mSiteUriTextBox");
            this.mSiteUriTextBox.Name = "mSiteUriTextBox";
            this.mSiteUriTextBox.TextChanged += new System.EventHandler(this.OnHostUriTextChanged);
            this.mSiteUriTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.OnHostUriValidating);
            // 
            // mSiteUriLabel
            // 
            resources.ApplyResources(this.mSiteUriLabel, "mSiteUriLabel");
            this.mSiteUriLabel.Name = "mSiteUriLabel";
            // 
            // mUserNameTextBox
            // 
            resources.ApplyResources(this.mUserNameTextBox, "mUserNameTextBox");
            this.mUserNameTextBox.Name = "mUserNameTextBox";
            // 
            // mUserNameLabel
            // 
            resources.ApplyResources(this.mUserNameLabel, "mUserNameLabel");
            this.mUserNameLabel.Name = "mUserNameLabel";
            // 
            // mPasswordTextBox
            // 
            resources.ApplyResources(this.mPasswordTextBox, "mPasswordTextBox");
            this.mPasswordTextBox.Name = "mPasswordTextBox";
            this.mPasswordTextBox.UseSystemPasswordChar = true;
            // 
            // mPasswordLabel
            // 
            resources.ApplyResources(this.mPasswordLabel, "mPasswordLabel");
            this.mPasswordLabel.Name = "mPasswordLabel";
            // 
            // mUseSslCheckBox
            // 
            resources.ApplyResources(this.mUseSslCheckBox, "mUseSslCheckBox");
            this.mUseSslCheckBox.Name = "mUseSslCheckBox";
            this.mUseSslCheckBox.UseVisualStyleBackColor = true;
            // 
            // mUsePassiveCheckBox
            // 
            resources.ApplyResources(this.mUsePassiveCheckBox, "mUsePassiveCheckBox");
            this.mUsePassiveCheckBox.Checked = true;
            this.mUsePassiveCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.mUsePassiveCheckBox.Name = "mUsePassiveCheckBox";
            this.mUsePassiveCheckBox.UseVisualStyleBackColor = true;
            // 
            // mOverwriteCheckBox
            // 
            resources.ApplyResources(this.mOverwriteCheckBox, "mOverwriteCheckBox");
            this.mOverwriteCheckBox.Name = "mOverwriteCheckBox";
            this.mOverwriteCheckBox.UseVisualStyleBackColor = true;
            // 
            // mPanel4
            // 
            this.mPanel4.Controls.Add(this.mHostNameLabel);
            this.mPanel4.Controls.Add(this.mHostNameTextBox);
            resources.ApplyResources(this.mPanel4, "mPanel4");
            this.mPanel4.Name = "mPanel4";
            // 
            // mPanel3
            // 
            this.mPanel3.Controls.Add(this.mPanel1);
            this.mPanel3.Controls.Add(this.mPanel4);
            resources.ApplyResources(this.mPanel3, "mPanel3");
            this.mPanel3.Name = "mPanel3";
            // 
            // mPanel1
            // 
            this.mPanel1.Controls.Add(this.mSiteUriLabel);
            this.mPanel1.Controls.Add(this.mSiteUriTextBox);
            this.mPanel1.Controls.Add(this.mOverwriteCheckBox);
            this.mPanel1.Controls.Add(this.mUserNameLabel);
            this.mPanel1.Controls.Add(this.mUserNameTextBox);
            this.mPanel1.Controls.Add(this.mUsePassiveCheckBox);
            this.mPanel1.Controls.Add(this.mPasswordLabel);
            this.mPanel1.Controls.Add(this.mUseSslCheckBox);
            this.mPanel1.Controls.Add(this.mPasswordTextBox);
            resources.ApplyResources(this.mPanel1, "mPanel1");
            this.mPanel1.Name = "mPanel1";
            // 
            // mTestButton
            // 
            resources.ApplyResources(this.mTestButton, "mTestButton");
            this.mTestButton.Name = "mTestButton";
            this.mTestButton.UseVisualStyleBackColor = true;
            this.mTestButton.Click += new System.EventHandler(this.OnTestButtonClick);
            // 
            // mCancelButton
            // 
            this.mCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.mCancelButton, "mCancelButton");
            this.mCancelButton.Name = "mCancelButton";
            this.mCancelButton.UseVisualStyleBackColor = true;
            // 
            // mOkButton
            // 
            this.mOkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.mOkButton, "mOkButton");
            this.mOkButton.Name = "mOkButton";
            this.mOkButton.UseVisualStyleBackColor = true;
            this.mOkButton.Click += new System.EventHandler(this.OnOkButtonClick);
            // 
            // FtpDetailSettingForm
            // 
            this.AcceptButton = this.mOkButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.mCancelButton;
            this.Controls.Add(this.mTestButton);
            this.Controls.Add(this.mCancelButton);
            this.Controls.Add(this.mOkButton);
            this.Controls.Add(this.mPanel3);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FtpDetailSettingForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.mPanel4.ResumeLayout(false);
            this.mPanel4.PerformLayout();
            this.mPanel3.ResumeLayout(false);
            this.mPanel1.ResumeLayout(false);
            this.mPanel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label mHostNameLabel;
        private System.Windows.Forms.TextBox mHostNameTextBox;
        private System.Windows.Forms.TextBox mSiteUriTextBox;
        private System.Windows.Forms.Label mSiteUriLabel;
        private System.Windows.Forms.TextBox mUserNameTextBox;
        private System.Windows.Forms.Label mUserNameLabel;
        private System.Windows.Forms.TextBox mPasswordTextBox;
        private System.Windows.Forms.Label mPasswordLabel;
        private System.Windows.Forms.CheckBox mUseSslCheckBox;
        private System.Windows.Forms.CheckBox mUsePassiveCheckBox;
        private System.Windows.Forms.CheckBox mOverwriteCheckBox;
        private System.Windows.Forms.Panel mPanel4;
        private System.Windows.Forms.Panel mPanel3;
        private System.Windows.Forms.Panel mPanel1;
        private System.Windows.Forms.Button mTestButton;
        private System.Windows.Forms.Button mCancelButton;
        private System.Windows.Forms.Button mOkButton;
    }
}
