namespace GoogleDriveActionUI
{
	partial class GoogleDriveDetailSettingForm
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

		#region Windows フォーム デザイナーで生成されたコード

		/// <summary>
		/// デザイナー サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディターで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GoogleDriveDetailSettingForm));
			this.label1 = new System.Windows.Forms.Label();
			this.nameText = new System.Windows.Forms.TextBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.namePanel = new System.Windows.Forms.Panel();
			this.panel2 = new System.Windows.Forms.Panel();
			this.gdriveSettingControl1 = new GoogleDriveActionUI.GoogleDriveSettingControl();
			this.namePanel.SuspendLayout();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// nameText
			// 
			resources.ApplyResources(this.nameText, "nameText");
			this.nameText.Name = "nameText";
			this.nameText.TextChanged += new System.EventHandler(this.nameText_TextChanged);
			this.nameText.Validating += new System.ComponentModel.CancelEventHandler(this.nameText_Validating);
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// namePanel
			// 
			this.namePanel.Controls.Add(this.label1);
			this.namePanel.Controls.Add(this.nameText);
			this.namePanel.Cursor = System.Windows.Forms.Cursors.Default;
			resources.ApplyResources(this.namePanel, "namePanel");
			this.namePanel.Name = "namePanel";
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.gdriveSettingControl1);
			this.panel2.Controls.Add(this.namePanel);
			resources.ApplyResources(this.panel2, "panel2");
			this.panel2.Name = "panel2";
			// 
			// gdriveSettingControl1
			// 
			resources.ApplyResources(this.gdriveSettingControl1, "gdriveSettingControl1");
			this.gdriveSettingControl1.Name = "gdriveSettingControl1";
			// 
			// GoogleDriveDetailSettingForm
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "GoogleDriveDetailSettingForm";
			this.ShowInTaskbar = false;
			this.namePanel.ResumeLayout(false);
			this.namePanel.PerformLayout();
			this.panel2.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox nameText;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Panel namePanel;
        private System.Windows.Forms.Panel panel2;
		private GoogleDriveSettingControl gdriveSettingControl1;
	}
}
