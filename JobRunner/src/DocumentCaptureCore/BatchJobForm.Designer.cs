namespace DocumentCaptureCore
{
    partial class BatchJobForm
    {
        /// <summary>
        /// Required designer variable.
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BatchJobForm));
            this.processLabel = new System.Windows.Forms.Label();
            this.saveProgress = new System.Windows.Forms.ProgressBar();
            this.closeButton = new System.Windows.Forms.Button();
            this.errorTextBox = new System.Windows.Forms.TextBox();
            this.errorPicture = new System.Windows.Forms.PictureBox();
            this.buttonLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.resultLabel = new System.Windows.Forms.Label();
            this.buttonPanel = new System.Windows.Forms.Panel();
            this.cancelButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.errorPicture)).BeginInit();
            this.buttonLayoutPanel.SuspendLayout();
            this.buttonPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // processLabel
            // 
            resources.ApplyResources(this.processLabel, "processLabel");
            this.processLabel.Name = "processLabel";
            // 
            // saveProgress
            // 
            resources.ApplyResources(this.saveProgress, "saveProgress");
            this.saveProgress.Name = "saveProgress";
            // 
            // closeButton
            // 
            resources.ApplyResources(this.closeButton, "closeButton");
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.closeButton.Name = "closeButton";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // errorTextBox
            // 
            resources.ApplyResources(this.errorTextBox, "errorTextBox");
            this.errorTextBox.Name = "errorTextBox";
            this.errorTextBox.ReadOnly = true;
            // 
            // errorPicture
            // 
            resources.ApplyResources(this.errorPicture, "errorPicture");
            this.errorPicture.Name = "errorPicture";
            this.errorPicture.TabStop = false;
            // 
            // buttonLayoutPanel
            // 
            resources.ApplyResources(this.buttonLayoutPanel, "buttonLayoutPanel");
            this.buttonLayoutPanel.Controls.Add(this.resultLabel, 0, 0);
            this.buttonLayoutPanel.Controls.Add(this.buttonPanel, 1, 0);
            this.buttonLayoutPanel.Name = "buttonLayoutPanel";
            // 
            // resultLabel
            // 
            resources.ApplyResources(this.resultLabel, "resultLabel");
            this.resultLabel.Name = "resultLabel";
            // 
            // buttonPanel
            // 
            resources.ApplyResources(this.buttonPanel, "buttonPanel");
            this.buttonPanel.Controls.Add(this.closeButton);
            this.buttonPanel.Controls.Add(this.cancelButton);
            this.buttonPanel.Name = "buttonPanel";
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // BatchJobForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.errorPicture);
            this.Controls.Add(this.errorTextBox);
            this.Controls.Add(this.saveProgress);
            this.Controls.Add(this.processLabel);
            this.Controls.Add(this.buttonLayoutPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BatchJobForm";
            this.ShowInTaskbar = false;
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.errorPicture)).EndInit();
            this.buttonLayoutPanel.ResumeLayout(false);
            this.buttonLayoutPanel.PerformLayout();
            this.buttonPanel.ResumeLayout(false);
            this.buttonPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Label processLabel;
        private System.Windows.Forms.ProgressBar saveProgress;
        private System.Windows.Forms.Button closeButton;
        private System.Windows.Forms.TextBox errorTextBox;
        private System.Windows.Forms.PictureBox errorPicture;
        private System.Windows.Forms.TableLayoutPanel buttonLayoutPanel;
        private System.Windows.Forms.Label resultLabel;
        private System.Windows.Forms.Panel buttonPanel;
        private System.Windows.Forms.Button cancelButton;
    }
}
