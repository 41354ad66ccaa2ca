namespace GoogleDriveActionUI
{
	partial class GoogleDriveSettingControl
	{
		/// <summary>
		/// 必要なデザイナー変数です。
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

		#region コンポーネント デザイナーで生成されたコード

		/// <summary> 
		/// デザイナー サポートに必要なメソッドです。このメソッドの内容を 
		/// コード エディターで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GoogleDriveSettingControl));
			this.instructionLabel = new System.Windows.Forms.Label();
			this.loginButton = new System.Windows.Forms.Button();
			this.folderCombo = new System.Windows.Forms.ComboBox();
			this.folderLabel = new System.Windows.Forms.Label();
			this.logoutButton = new System.Windows.Forms.Button();
			this.rootFolderCheckBox = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// instructionLabel
			// 
			resources.ApplyResources(this.instructionLabel, "instructionLabel");
			this.instructionLabel.Name = "instructionLabel";
			// 
			// loginButton
			// 
			resources.ApplyResources(this.loginButton, "loginButton");
			this.loginButton.Name = "loginButton";
			this.loginButton.UseVisualStyleBackColor = true;
			this.loginButton.Click += new System.EventHandler(this.loginButton_Click);
			// 
			// folderCombo
			// 
			resources.ApplyResources(this.folderCombo, "folderCombo");
			this.folderCombo.FormattingEnabled = true;
			this.folderCombo.Name = "folderCombo";
			this.folderCombo.SelectedIndexChanged += new System.EventHandler(this.albumCombo_SelectedIndexChanged);
			this.folderCombo.TextUpdate += new System.EventHandler(this.folderCombo_TextUpdate);
			this.folderCombo.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.folderCombo_Format);
			// 
			// folderLabel
			// 
			resources.ApplyResources(this.folderLabel, "folderLabel");
			this.folderLabel.Name = "folderLabel";
			// 
			// logoutButton
			// 
			resources.ApplyResources(this.logoutButton, "logoutButton");
			this.logoutButton.Name = "logoutButton";
			this.logoutButton.UseVisualStyleBackColor = true;
			this.logoutButton.Click += new System.EventHandler(this.logoutButton_Click);
			// 
			// rootFolderCheckBox
			// 
			resources.ApplyResources(this.rootFolderCheckBox, "rootFolderCheckBox");
			this.rootFolderCheckBox.Name = "rootFolderCheckBox";
			this.rootFolderCheckBox.UseVisualStyleBackColor = true;
			this.rootFolderCheckBox.CheckedChanged += new System.EventHandler(this.rootFolderCheckBox_CheckedChanged);
			// 
			// GoogleDriveSettingControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.rootFolderCheckBox);
			this.Controls.Add(this.logoutButton);
			this.Controls.Add(this.instructionLabel);
			this.Controls.Add(this.loginButton);
			this.Controls.Add(this.folderCombo);
			this.Controls.Add(this.folderLabel);
			this.Name = "GoogleDriveSettingControl";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label instructionLabel;
		private System.Windows.Forms.Button loginButton;
		private System.Windows.Forms.ComboBox folderCombo;
		private System.Windows.Forms.Label folderLabel;
		private System.Windows.Forms.Button logoutButton;
		private System.Windows.Forms.CheckBox rootFolderCheckBox;
	}
}
