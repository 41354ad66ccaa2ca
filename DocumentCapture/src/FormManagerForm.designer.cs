namespace DocumentCapture
{
    /// <summary>
    /// ユーザー帳票登録画面クラス
    /// </summary>
    partial class FormManagerForm
    {
        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormManagerForm));
            this.addButton = new System.Windows.Forms.Button();
            this.editButton = new System.Windows.Forms.Button();
            this.deleteButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.formList = new System.Windows.Forms.CheckedListBox();
            this.detectAllCheck = new System.Windows.Forms.CheckBox();
            this.cancelButton = new System.Windows.Forms.Button();
            this.autoRotateCheck = new System.Windows.Forms.CheckBox();
            this.resultConfirmationCheck = new System.Windows.Forms.CheckBox();
            this.thresholdLabel = new System.Windows.Forms.Label();
            this.thresholdCombo = new System.Windows.Forms.ComboBox();
            this.applyNoClaficationCheck = new System.Windows.Forms.CheckBox();
            this.clasificationInfoLabel = new System.Windows.Forms.Label();
            this.helpButton = new System.Windows.Forms.Button();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // addButton
            // 
            resources.ApplyResources(this.addButton, "addButton");
            this.addButton.Name = "addButton";
            this.addButton.UseVisualStyleBackColor = true;
            this.addButton.Click += new System.EventHandler(this.addButton_Click);
            // 
            // editButton
            // 
            resources.ApplyResources(this.editButton, "editButton");
            this.editButton.Name = "editButton";
            this.editButton.UseVisualStyleBackColor = true;
            this.editButton.Click += new System.EventHandler(this.editButton_Click);
            // 
            // deleteButton
            // 
            resources.ApplyResources(this.deleteButton, "deleteButton");
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.UseVisualStyleBackColor = true;
            this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // formList
            // 
            this.formList.CheckOnClick = true;
            resources.ApplyResources(this.formList, "formList");
            this.formList.FormattingEnabled = true;
            this.formList.Name = "formList";
            this.formList.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.formList_ItemCheck);
            this.formList.SelectedIndexChanged += new System.EventHandler(this.formList_SelectedIndexChanged);
            this.formList.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.formList_Format);
            // 
            // detectAllCheck
            // 
            resources.ApplyResources(this.detectAllCheck, "detectAllCheck");
            this.detectAllCheck.Checked = true;
            this.detectAllCheck.CheckState = System.Windows.Forms.CheckState.Checked;
            this.detectAllCheck.Name = "detectAllCheck";
            this.detectAllCheck.UseVisualStyleBackColor = true;
            this.detectAllCheck.CheckedChanged += new System.EventHandler(this.detectAllCheck_CheckedChanged);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // autoRotateCheck
            // 
            resources.ApplyResources(this.autoRotateCheck, "autoRotateCheck");
            this.autoRotateCheck.Checked = true;
            this.autoRotateCheck.CheckState = System.Windows.Forms.CheckState.Checked;
            this.autoRotateCheck.Name = "autoRotateCheck";
            this.autoRotateCheck.UseVisualStyleBackColor = true;
            this.autoRotateCheck.CheckedChanged += new System.EventHandler(this.autoRotateCheck_CheckedChanged);
            // 
            // resultConfirmationCheck
            // 
            resources.ApplyResources(this.resultConfirmationCheck, "resultConfirmationCheck");
            this.resultConfirmationCheck.Name = "resultConfirmationCheck";
            this.resultConfirmationCheck.UseVisualStyleBackColor = true;
            this.resultConfirmationCheck.CheckedChanged += new System.EventHandler(this.resultConfirmationCheck_CheckedChanged);
            // 
            // thresholdLabel
            // 
            resources.ApplyResources(this.thresholdLabel, "thresholdLabel");
            this.thresholdLabel.Name = "thresholdLabel";
            // 
            // thresholdCombo
            // 
            this.thresholdCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.thresholdCombo.FormattingEnabled = true;
            resources.ApplyResources(this.thresholdCombo, "thresholdCombo");
            this.thresholdCombo.Name = "thresholdCombo";
            this.thresholdCombo.SelectedIndexChanged += new System.EventHandler(this.thresholdCombo_SelectedIndexChanged);
            this.thresholdCombo.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.thresholdCombo_Format);
            // 
            // applyNoClaficationCheck
            // 
            resources.ApplyResources(this.applyNoClaficationCheck, "applyNoClaficationCheck");
            this.applyNoClaficationCheck.Checked = true;
            this.applyNoClaficationCheck.CheckState = System.Windows.Forms.CheckState.Checked;
            this.applyNoClaficationCheck.Name = "applyNoClaficationCheck";
            this.applyNoClaficationCheck.UseVisualStyleBackColor = true;
            this.applyNoClaficationCheck.CheckedChanged += new System.EventHandler(this.applyNoClaficationCheck_CheckedChanged);
            // 
            // clasificationInfoLabel
            // 
            resources.ApplyResources(this.clasificationInfoLabel, "clasificationInfoLabel");
            this.clasificationInfoLabel.Name = "clasificationInfoLabel";
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.formList, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 1, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.addButton, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.editButton, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.deleteButton, 0, 2);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // tableLayoutPanel3
            // 
            resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
            this.tableLayoutPanel3.Controls.Add(this.cancelButton, 2, 0);
            this.tableLayoutPanel3.Controls.Add(this.okButton, 1, 0);
            this.tableLayoutPanel3.Controls.Add(this.helpButton, 0, 0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            // 
            // FormManagerForm
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.tableLayoutPanel3);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.clasificationInfoLabel);
            this.Controls.Add(this.applyNoClaficationCheck);
            this.Controls.Add(this.thresholdCombo);
            this.Controls.Add(this.thresholdLabel);
            this.Controls.Add(this.resultConfirmationCheck);
            this.Controls.Add(this.autoRotateCheck);
            this.Controls.Add(this.detectAllCheck);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormManagerForm";
            this.ShowInTaskbar = false;
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// 項目の追加
        /// </summary>
        private System.Windows.Forms.Button addButton;
        /// <summary>
        /// 項目の編集
        /// </summary>
        private System.Windows.Forms.Button editButton;
        /// <summary>
        /// 項目の削除
        /// </summary>
        private System.Windows.Forms.Button deleteButton;
        /// <summary>
        /// OK
        /// </summary>
        private System.Windows.Forms.Button okButton;
        /// <summary>
        /// 登録済みフォームのリスト
        /// </summary>
        private System.Windows.Forms.CheckedListBox formList;
        /// <summary>
        /// すべての帳票を検出
        /// </summary>
        private System.Windows.Forms.CheckBox detectAllCheck;
        /// <summary>
        /// キャンセル
        /// </summary>
        private System.Windows.Forms.Button cancelButton;
        /// <summary>
        /// 自動回転
        /// </summary>
        private System.Windows.Forms.CheckBox autoRotateCheck;
        /// <summary>
        /// 認識結果を表示して確認する
        /// </summary>
        private System.Windows.Forms.CheckBox resultConfirmationCheck;
        /// <summary>
        /// 認識処理の精度
        /// </summary>
        private System.Windows.Forms.Label thresholdLabel;
        /// <summary>
        /// 認識処理の精度の選択コンボボックス
        /// </summary>
        private System.Windows.Forms.ComboBox thresholdCombo;
        /// <summary>
        /// フォーム無しを付与する
        /// </summary>
        private System.Windows.Forms.CheckBox applyNoClaficationCheck;
        /// <summary>
        /// 文書分離方法の説明
        /// </summary>
        private System.Windows.Forms.Label clasificationInfoLabel;
        /// <summary>
        /// ヘルプ
        /// </summary>
        private System.Windows.Forms.Button helpButton;
        /// <summary>
        /// 一段目レイアウト
        /// </summary>
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        /// <summary>
        /// 二段目レイアウト
        /// </summary>
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        /// <summary>
        /// 三段目レイアウト
        /// </summary>
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
    }
}
