namespace FTPActionUI2
{
	partial class FTPSettingControl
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

		#region コンポーネント デザイナで生成されたコード

		/// <summary> 
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			global::System.ComponentModel.ComponentResourceManager resources = new global::System.ComponentModel.ComponentResourceManager(typeof(FTPSettingControl));

			this.label2 = new System.Windows.Forms.Label();
			this.addressText = new System.Windows.Forms.TextBox();
			this.overwriteCheck = new System.Windows.Forms.CheckBox();
			this.label3 = new System.Windows.Forms.Label();
			this.userNameText = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.passwordText = new System.Windows.Forms.TextBox();
			this.testConnectionButton = new System.Windows.Forms.Button();
			this.pasvCheck = new System.Windows.Forms.CheckBox();
			this.sslCheck = new System.Windows.Forms.CheckBox();
			this.ProtocolCombobox = new System.Windows.Forms.ComboBox();
			this.ProtocolLabel = new System.Windows.Forms.Label();
			this.PortText = new System.Windows.Forms.TextBox();
			this.HostText = new System.Windows.Forms.TextBox();
			this.PortLabel = new System.Windows.Forms.Label();
			this.SftpLabel = new System.Windows.Forms.Label();
			this.SftpText = new System.Windows.Forms.TextBox();
			this.GroupBox1 = new System.Windows.Forms.GroupBox();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.createFolderCheck = new System.Windows.Forms.CheckBox();
			this.GroupBox1.SuspendLayout();
			this.flowLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// addressText
			// 
			resources.ApplyResources(this.addressText, "addressText");
			this.addressText.Name = "addressText";
			this.addressText.TextChanged += new System.EventHandler(this.addressText_TextChanged);
			// 
			// overwriteCheck
			// 
			resources.ApplyResources(this.overwriteCheck, "overwriteCheck");
			this.overwriteCheck.Name = "overwriteCheck";
			this.overwriteCheck.UseVisualStyleBackColor = true;
			this.overwriteCheck.CheckedChanged += new System.EventHandler(this.overwriteCheck_CheckedChanged);
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// userNameText
			// 
			resources.ApplyResources(this.userNameText, "userNameText");
			this.userNameText.Name = "userNameText";
			this.userNameText.TextChanged += new System.EventHandler(this.userNameText_TextChanged);
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// passwordText
			// 
			resources.ApplyResources(this.passwordText, "passwordText");
			this.passwordText.Name = "passwordText";
			this.passwordText.UseSystemPasswordChar = true;
			this.passwordText.TextChanged += new System.EventHandler(this.passwordText_TextChanged);
			// 
			// testConnectionButton
			// 
			resources.ApplyResources(this.testConnectionButton, "testConnectionButton");
			this.testConnectionButton.Name = "testConnectionButton";
			this.testConnectionButton.UseVisualStyleBackColor = true;
			this.testConnectionButton.Click += new System.EventHandler(this.TestConnectionButton_Click);
			// 
			// pasvCheck
			// 
			this.pasvCheck.Checked = true;
			this.pasvCheck.CheckState = System.Windows.Forms.CheckState.Checked;
			resources.ApplyResources(this.pasvCheck, "pasvCheck");
			this.pasvCheck.Name = "pasvCheck";
			this.pasvCheck.UseVisualStyleBackColor = true;
			this.pasvCheck.CheckedChanged += new System.EventHandler(this.pasvCheck_CheckedChanged);
			// 
			// sslCheck
			// 
			resources.ApplyResources(this.sslCheck, "sslCheck");
			this.sslCheck.Name = "sslCheck";
			this.sslCheck.UseVisualStyleBackColor = true;
			this.sslCheck.CheckedChanged += new System.EventHandler(this.sslCheck_CheckedChanged);
			// 
			// ProtocolCombobox
			// 
			this.ProtocolCombobox.FormattingEnabled = true;
			this.ProtocolCombobox.Items.AddRange(new object[] {
            resources.GetString("ProtocolCombobox.Items"),
            resources.GetString("ProtocolCombobox.Items1")});
			resources.ApplyResources(this.ProtocolCombobox, "ProtocolCombobox");
			this.ProtocolCombobox.Name = "ProtocolCombobox";
			this.ProtocolCombobox.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
			// 
			// ProtocolLabel
			// 
			resources.ApplyResources(this.ProtocolLabel, "ProtocolLabel");
			this.ProtocolLabel.Name = "ProtocolLabel";
			// 
			// PortText
			// 
			resources.ApplyResources(this.PortText, "PortText");
			this.PortText.Name = "PortText";
			this.PortText.TextChanged += new System.EventHandler(this.PortText_TextChanged);
			// 
			// HostText
			// 
			resources.ApplyResources(this.HostText, "HostText");
			this.HostText.Name = "HostText";
			this.HostText.TextChanged += new System.EventHandler(this.HostText_TextChanged);
			// 
			// PortLabel
			// 
			resources.ApplyResources(this.PortLabel, "PortLabel");
			this.PortLabel.Name = "PortLabel";
			// 
			// SftpLabel
			// 
			resources.ApplyResources(this.SftpLabel, "SftpLabel");
			this.SftpLabel.Name = "SftpLabel";
			// 
			// SftpText
			// 
			resources.ApplyResources(this.SftpText, "SftpText");
			this.SftpText.Name = "SftpText";
			this.SftpText.TextChanged += new System.EventHandler(this.SftpText_TextChanged);
			// 
			// GroupBox1
			// 
			this.GroupBox1.Controls.Add(this.passwordText);
			this.GroupBox1.Controls.Add(this.userNameText);
			this.GroupBox1.Controls.Add(this.label3);
			this.GroupBox1.Controls.Add(this.label4);
			resources.ApplyResources(this.GroupBox1, "GroupBox1");
			this.GroupBox1.Name = "GroupBox1";
			this.GroupBox1.TabStop = false;
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.Controls.Add(this.SftpLabel);
			this.flowLayoutPanel1.Controls.Add(this.SftpText);
			this.flowLayoutPanel1.Controls.Add(this.GroupBox1);
			this.flowLayoutPanel1.Controls.Add(this.sslCheck);
			this.flowLayoutPanel1.Controls.Add(this.pasvCheck);
			this.flowLayoutPanel1.Controls.Add(this.overwriteCheck);
			this.flowLayoutPanel1.Controls.Add(this.createFolderCheck);
			this.flowLayoutPanel1.Controls.Add(this.testConnectionButton);
			resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			// 
			// createFolderCheck
			// 
			resources.ApplyResources(this.createFolderCheck, "createFolderCheck");
			this.createFolderCheck.Name = "createFolderCheck";
			this.createFolderCheck.UseVisualStyleBackColor = true;
			this.createFolderCheck.CheckedChanged += new System.EventHandler(this.createFolderCheck_CheckedChanged);
			// 
			// FTPSettingControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.flowLayoutPanel1);
			this.Controls.Add(this.PortText);
			this.Controls.Add(this.HostText);
			this.Controls.Add(this.PortLabel);
			this.Controls.Add(this.ProtocolLabel);
			this.Controls.Add(this.ProtocolCombobox);
			this.Controls.Add(this.addressText);
			this.Controls.Add(this.label2);
			this.Name = "FTPSettingControl";
			this.GroupBox1.ResumeLayout(false);
			this.GroupBox1.PerformLayout();
			this.flowLayoutPanel1.ResumeLayout(false);
			this.flowLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox addressText;
		private System.Windows.Forms.CheckBox overwriteCheck;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox userNameText;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox passwordText;
		private System.Windows.Forms.Button testConnectionButton;
		private System.Windows.Forms.CheckBox pasvCheck;
		private System.Windows.Forms.CheckBox sslCheck;

		private System.Windows.Forms.ComboBox ProtocolCombobox;
		private System.Windows.Forms.Label ProtocolLabel;

		private System.Windows.Forms.TextBox PortText;
        private System.Windows.Forms.TextBox HostText;
        private System.Windows.Forms.Label PortLabel;
        private System.Windows.Forms.Label SftpLabel;
        private System.Windows.Forms.TextBox SftpText;
        private System.Windows.Forms.GroupBox GroupBox1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.CheckBox createFolderCheck;
    }
}
