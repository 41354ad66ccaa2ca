/*
 * A WinForms user control for editing a SaveSetting: the output file format, the destination
 * folder and the file naming scheme. The format combo is filled either from the caller's
 * FormatFilter or from the formats available for a model id. Picking a format writes it back into
 * the setting, enables or disables the encoder options button, and refreshes the file name
 * preview. A naming scheme is a single list: an optional leading directory item (cached in
 * folderNameScheme for job separation) followed by file-name items. CreateScheme and
 * ApplyFileNameScheme rebuild that list after the dialogs return, and Initialize supplies the
 * database and device info those dialogs need.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;

using Mivolix.ScanCore;
using Mivolix.Imaging.IO;
using Mivolix.DocumentCapture.Core;

namespace DocumentCapture
{
    internal class FileSaveControl : UserControl
    {
        /// <summary>
        /// Starts as a fresh SaveSetting, so the constructor and combo handlers have a setting to
        /// read and write before a caller assigns SaveSettings.
        /// </summary>
        private SaveSetting saveSetting = new SaveSetting();
        /// <summary>
        /// The caller's format list. It is null until FormatFilter is set, and in that case formats
        /// come from the model id.
        /// </summary>
        private SaveFormat[] supportedFileTypes = null;
        private ImageDatabase imageDatabase;
        /// <summary>
        /// Holds the directory item taken from the first position of the naming scheme. Only its
        /// item 0 is ever read back when schemes are rebuilt.
        /// </summary>
        private FileNamingScheme folderNameScheme;
        private DeviceInfo _deviceInfo;
        /// <summary>
        /// The last model id passed to InitFileFormats. FormatFilter reuses it when rebuilding the
        /// combo.
        /// </summary>
        int modelId;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button saveSettingButton;
        private System.Windows.Forms.ComboBox formatCombo;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Button browseButton;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label folderText;
        private System.Windows.Forms.Label fileNameText;
        private System.Windows.Forms.Button fileSettingsButton;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;

        public FileSaveControl()
        {
            InitializeComponent();
            
            // Fills the combo with the formats for model 0 before any caller supplies a real
            // model. It then selects the current setting's format, or the item whose value is 0.
            InitFileFormats(0);
            try
            {
                // RightToLeft対応
                if (this.RightToLeft == RightToLeft.Yes)
                {
                    for (int i = 0; i < this.Controls.Count; i++)
                    {
                        // Mirrors each child horizontally for right-to-left layouts. For example,
                        // with width 400, a child at Left 10 and Width 100 moves to Left 290. Any
                        // exception leaves the layout as it was.
                        this.Controls[i].Left = this.Width - (this.Controls[i].Left + this.Controls[i].Width);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// デュプレックススキャン中か
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsDuplexScan { get; set; }

        /// <summary>
        /// プロジェクト編集中かどうか
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsJobEditMode { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SaveFormat[] FormatFilter
        {
            get
            {
                return supportedFileTypes;
            }
            set
            {
                supportedFileTypes = value;
                // Passing the value through means a null filter falls back to the formats
                // available for the stored modelId.
                InitializeFileTypes(value, modelId);
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SaveSetting SaveSettings
        {
            get
            {
                return saveSetting;
            }
            set
            {
                saveSetting = value;
                // ShowProjectInfo selects the combo item for the new format, then UpdateScheme
                // caches the folder item. If the format is not in the list, SelectItem falls back
                // to value 0, and the check below then forces the setting's Format to match what
                // the combo shows.
                ShowProjectInfo(saveSetting);
                this.UpdateScheme();
                if((formatCombo.SelectedItem != null) && saveSetting.Format != (SaveFormat)formatCombo.SelectedItem)
                {
                    saveSetting.Format = (SaveFormat)formatCombo.SelectedItem;
                }
            }
        }

        private void UpdateScheme()
        {
          // Only a scheme whose first item is a directory replaces folderNameScheme. Otherwise the
          // previously cached folder scheme is kept as it is.
          if (SaveSettings.FileNamingScheme != null && SaveSettings.FileNamingScheme.Count > 0)
            if (SaveSettings.FileNamingScheme.GetItem(0).IsDirectory)
            {
              folderNameScheme = new FileNamingScheme();
              folderNameScheme.Add(SaveSettings.FileNamingScheme.GetItem(0));
            }
        }


        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string RegistryKeyName { get; set; }

        /// <summary>
        /// Stores the references that the job separation and file name dialogs receive, so call
        /// this before those buttons are used.
        /// </summary>
        public void Initialize(ImageDatabase imageDatabase, DeviceInfo deviceInfo)
        {
            this.imageDatabase = imageDatabase;
            _deviceInfo = deviceInfo;
        }

        private void ShowProjectInfo(SaveSetting saveSetting)
        {
            if (this.saveSetting == null) // No control data
            {
                return;
            }
            // Selects the setting's format, falling back to the item with value 0. The preview
            // below uses the combo's selection, so it shows that fallback too.
            SelectItem(this.formatCombo, (int)saveSetting.Format, 0);

            // The save folder is shortened by CompactPathString to fit the label, and the tooltip
            // is passed along with it.
            folderText.Text = ApplicationUtility.CompactPathString(saveSetting.GetSaveFolder(), folderText, this.toolTip1);

            saveSetting.FileNamingScheme.SetFormNameItem();
            fileNameText.Text = saveSetting.FileNamingScheme.ToString() + SaveSetting.GetFileExtension((SaveFormat)formatCombo.SelectedItem);
        }

        /// <summary>
        /// comboで、とくに指定された値のItemを選択する
        /// </summary>
        /// <param name="comboBox"></param> 選択するコンボ
        /// <param name="value"></param> 選択するアイテムの値
        private static void SelectItem(ComboBox comboBox, int value, int defaultValue)
        {
            // Works in two passes, first the exact value and then defaultValue. If neither
            // matches, the current selection is left unchanged. Items are cast to int, so the
            // combo must hold values that unbox as int, such as the SaveFormat enum items added by
            // InitializeFileTypes.
            for (int i = 0; i < comboBox.Items.Count; i++)
            {
                if ((int)comboBox.Items[i] == value)
                {
                    comboBox.SelectedIndex = i;
                    return;
                }
            }
            for (int i = 0; i < comboBox.Items.Count; i++)
            {
                if ((int)comboBox.Items[i] == defaultValue)
                {
                    comboBox.SelectedIndex = i;
                    return;
                }
            }
        }

        internal void InitFileFormats(int modelId)
        {
            // Rebuilds the list from the model's available formats, ignoring any FormatFilter that
            // was set earlier.
            this.modelId = modelId;

            InitializeFileTypes(null, modelId);

            if (SaveSettings != null)
            {
                SelectItem(this.formatCombo, (int)SaveSettings.Format, 0);
            }
        }

        private void InitializeFileTypes(SaveFormat[] formats, int modelId)
        {
            formatCombo.Items.Clear();

            // The current format is read before the list is repopulated so it can be reselected
            // afterwards. Bmp is used only when there is no setting.
            SaveFormat initFormat = SaveFormat.Bmp;
            if (SaveSettings != null)
            {
                initFormat = SaveSettings.Format;
            }

            SaveFormat[] saveFormats = null;
            if (formats != null)
            {
                saveFormats = formats;
            }
            else
            {
                saveFormats = ProjectUtility.GetAvailableSaveFormats(modelId);
            }
            
            // Items are added as SaveFormat values. Their display text comes from
            // formatCombo_Format, while SelectItem compares their integer values.
            foreach (SaveFormat saveFormat in saveFormats)
            {
                formatCombo.Items.Add(saveFormat);
            }

            SelectItem(this.formatCombo, (int)initFormat, 0);
        }

        private void formatCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The options button is enabled only when a module path exists for the selected
            // format.
            string funcDLLPath = SpecialPath.GetSavetFormatModulePath((SaveFormat)formatCombo.SelectedItem);
            saveSettingButton.Enabled = !String.IsNullOrEmpty(funcDLLPath);

            // The preview is the scheme's text followed by the extension of the newly selected
            // format.
            this.SaveSettings.FileNamingScheme.SetFormNameItem();
            fileNameText.Text = SaveSettings.FileNamingScheme.ToString() + SaveSetting.GetFileExtension((SaveFormat)formatCombo.SelectedItem);

            //ユーザーインターフェイスから選択された場合だけオブジェクトモデルの値を上書きする。
            //オブジェクトモデルのプロパティセットから呼ばれた時は上書きしない。
            //（インデックスが-1になるのは、オブジェクトモデルのプロパティで選択できないフォーマットの時）
            if (formatCombo.SelectedIndex >= 0)
            {
                this.SaveSettings.Format = (SaveFormat)formatCombo.SelectedItem;
            }
            // Rebuilds the encoder description from the setting as it now stands, including the
            // format just written.
            this.UpdateFileFormatDescription();
        }

        private void formatCombo_Format(object sender, ListControlConvertEventArgs e)
        {
            // Only string conversion is replaced, so the items themselves stay SaveFormat values
            // for casting elsewhere.
            if (e.DesiredType == typeof(String))
            {
                e.Value = PropertyFormatter.GetString((SaveFormat)e.ListItem);
            }
        }

        private FileNamingScheme GetFileName(SaveSetting SaveSettings)
        {
            // Returns a new scheme holding only the non-directory items of the control's current
            // scheme. It seeds the file name dialog.
            FileNamingScheme retValue = new FileNamingScheme();
            for (int i = 0; i < this.SaveSettings.FileNamingScheme.Count; i++)
            {
                INamingSchemeItem item = this.SaveSettings.FileNamingScheme.GetItem(i);
                if (!item.IsDirectory)
                {
                    retValue.Add(item);
                }
            }

            return retValue;
        }

        private void jobSeparationButton_Click(object sender, EventArgs e)
        {
            // The dialog edits a copy of the job separation settings, so cancelling leaves the
            // stored settings untouched. On OK the settings and folder scheme are taken over and
            // the naming scheme is rebuilt.
            using (JobSeparationSettingForm form = new JobSeparationSettingForm(new JobSeparationSetting(saveSetting.JobSeparationSettings), imageDatabase, IsJobEditMode, IsDuplexScan, _deviceInfo))
            {
                form.FolderNamingScheme = folderNameScheme;
                if(form.ShowDialog(this) == DialogResult.OK)
                {
                    SaveSettings.JobSeparationSettings = form.Settings;
                    folderNameScheme = form.FolderNamingScheme;
                    SaveSettings.FileNamingScheme = CreateScheme();

                    this.saveSetting.FileNamingScheme.SetFormNameItem();
                    fileNameText.Text = saveSetting.FileNamingScheme.ToString() + SaveSetting.GetFileExtension((SaveFormat)formatCombo.SelectedItem);
                }
            }
        }

        private FileNamingScheme CreateScheme()
        {
            // Example: with job separation on, folder item F and scheme [D, A, B], the result is
            // [F, A, B]. With it off, the result is [A, B].
            FileNamingScheme scheme = new FileNamingScheme();
            //ジョブ分離用のフォルダスキーマがあったら追加
            if (SaveSettings.JobSeparationSettings.UseJobSeparation && folderNameScheme != null && folderNameScheme.Count > 0)
            {
                scheme.Add(folderNameScheme.GetItem(0));
            }

            for (int i = 0; i < SaveSettings.FileNamingScheme.Count; i++)
            {
                INamingSchemeItem item = SaveSettings.FileNamingScheme.GetItem(i);
                if (!item.IsDirectory)
                {
                    scheme.Add(item);
                }
            }
            return scheme;
        }

        private string GetKeyName()
        {
            // Uses the caller's key name when it is non-empty, otherwise a fixed default key path.
            if (!String.IsNullOrEmpty(RegistryKeyName))
            {
                return RegistryKeyName;
            }
            return "Software\\Mivolix\\Document Capture\\CustomProject0000";
        }

        private void saveSettingButton_Click(object sender, EventArgs e)
        {
            SaveFormat saveFormat = (SaveFormat)formatCombo.SelectedItem;
            // Some formats have no encoder UI, and then the click does nothing.
            IFileEncoderUI encoder = new FileEncodeManager().CreateEncoderUI(saveFormat);
            if (encoder == null)
            {
                return;
            }
            // The UI is loaded with the current settings before it is shown. Values are copied
            // back only when ShowSetting returns true.
            FileEncodeManager.SyncToUI(SaveSettings, encoder);

            if (encoder.ShowSetting(this.Handle))
            {
                FileEncodeManager.SyncFromUI(SaveSettings, encoder);

                // 設定にしたがってDescriptionを更新する
                this.UpdateFileFormatDescription();
            }
        }

        private void UpdateFileFormatDescription()
        {
            // Skipped at design time because it creates the encoder UI for the selected format.
            if (this.DesignMode)
            {
                return;
            }
            try
            {
              SaveFormat saveFormat = (SaveFormat)formatCombo.SelectedItem;
              IFileEncoderUI encoder = new FileEncodeManager().CreateEncoderUI(saveFormat);
              if (encoder == null)
              {
                  return;
              }
              FileEncodeManager.SyncToUI(SaveSettings, encoder);

              StringBuilder description = new StringBuilder(encoder.CreateDescription());

              // Line breaks from the encoder become platform newlines, and "&&" is reduced to "&".
              description.Replace("\n", Environment.NewLine);
              description.Replace("&&", "&");

            }
            catch (Exception exception)
            {
                // Failures are only written to debug output, so the control keeps working when no
                // description can be built.
                Debug.WriteLine("{0}\n{1}", exception.GetType(), exception.StackTrace);

            }
        }

        private void browseButton_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                string path = SaveSettings.GetSaveFolder();
                // The dialog starts at the current folder only when that folder exists.
                if (!String.IsNullOrEmpty(path) && Directory.Exists(path))
                {
                    dialog.SelectedPath = path;
                }

                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    folderText.Text = ApplicationUtility.CompactPathString(dialog.SelectedPath, folderText, this.toolTip1);
                    // Choosing a folder switches the target to Custom and stores the chosen path.
                    this.SaveSettings.TargetFolderIndex = TargetFolderIndex.Custom;
                    this.SaveSettings.TargetFolder = dialog.SelectedPath;
                }
            }
        }

        private void jobSeparationCheck_CheckedChanged(object sender, EventArgs e)
        {
            // Rebuilding adds or removes the leading folder item to match UseJobSeparation, then
            // the preview is refreshed.
            SaveSettings.FileNamingScheme = CreateScheme();
            this.saveSetting.FileNamingScheme.SetFormNameItem();
            fileNameText.Text = saveSetting.FileNamingScheme.ToString() + SaveSetting.GetFileExtension((SaveFormat)formatCombo.SelectedItem);
        }

        private void fileSettingsButton_Click(object sender, EventArgs e)
        {
            using (FileNameSettingForm dialog = new FileNameSettingForm(imageDatabase, _deviceInfo))
            {
                // The dialog gets copies of the file name items and job separation settings, while
                // folderNameScheme is passed as is and replaced on OK.
                dialog.FileNameScheme = new FileNamingScheme(GetFileName(SaveSettings));

                dialog.JobSeparationSettings = new JobSeparationSetting(SaveSettings.JobSeparationSettings);
                dialog.FolderNamingScheme = folderNameScheme;
                dialog.IsJobEditMode = this.IsJobEditMode;
                dialog.IsDuplexScan = this.IsDuplexScan;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    SaveSettings.JobSeparationSettings = dialog.JobSeparationSettings;
                    folderNameScheme = dialog.FolderNamingScheme;
                    ApplyFileNameScheme(dialog.FileNameScheme);

                    this.saveSetting.FileNamingScheme.SetFormNameItem();
                    fileNameText.Text = SaveSettings.FileNamingScheme.ToString() + SaveSetting.GetFileExtension((SaveFormat)formatCombo.SelectedItem);
                }
            }
        }

        private void ApplyFileNameScheme(FileNamingScheme inputFileScheme)
        {
            FileNamingScheme outputfileScheme = new FileNamingScheme();
            // Unlike CreateScheme, this also requires folder item 0 to be a directory before it is
            // placed first. Any directory items in the input are dropped, so the result has at
            // most one leading directory.
            if (SaveSettings.JobSeparationSettings.UseJobSeparation && (folderNameScheme != null && folderNameScheme.Count > 0))
            {
                if (folderNameScheme.GetItem(0).IsDirectory)
                {
                    outputfileScheme.Add(folderNameScheme.GetItem(0));
                }
            }

            for (int i = 0; i < inputFileScheme.Count; i++)
            {
                if (!inputFileScheme.GetItem(i).IsDirectory)
                {
                    outputfileScheme.Add(inputFileScheme.GetItem(i));
                }
            }

            saveSetting.FileNamingScheme = outputfileScheme;

        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the components container, which owns toolTip1.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileSaveControl));
            this.saveSettingButton = new System.Windows.Forms.Button();
            this.formatCombo = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.browseButton = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.folderText = new System.Windows.Forms.Label();
            this.fileNameText = new System.Windows.Forms.Label();
            this.fileSettingsButton = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // saveSettingButton
            // 
            resources.ApplyResources(this.saveSettingButton, "saveSettingButton");
            this.saveSettingButton.Name = "saveSettingButton";
            this.saveSettingButton.UseVisualStyleBackColor = true;
            this.saveSettingButton.Click += new System.EventHandler(this.saveSettingButton_Click);
            // 
            // formatCombo
            // 
            resources.ApplyResources(this.formatCombo, "formatCombo");
            this.formatCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.formatCombo.FormattingEnabled = true;
            this.formatCombo.Name = "formatCombo";
            this.formatCombo.SelectedIndexChanged += new System.EventHandler(this.formatCombo_SelectedIndexChanged);
            this.formatCombo.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.formatCombo_Format);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // browseButton
            // 
            resources.ApplyResources(this.browseButton, "browseButton");
            this.browseButton.Name = "browseButton";
            this.browseButton.UseVisualStyleBackColor = true;
            this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
            // 
            // label3
            // 
            this.label3.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label3.ImageKey = global::DocumentCapture.Properties.Resources.Label_TakeNoAction;
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label6
            // 
            this.label6.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label6.ImageKey = global::DocumentCapture.Properties.Resources.Label_TakeNoAction;
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // label7
            // 
            this.label7.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label7.ImageKey = global::DocumentCapture.Properties.Resources.Label_TakeNoAction;
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // folderText
            // 
            resources.ApplyResources(this.folderText, "folderText");
            this.folderText.AutoEllipsis = true;
            this.folderText.Name = "folderText";
            // 
            // fileNameText
            // 
            this.fileNameText.AutoEllipsis = true;
            resources.ApplyResources(this.fileNameText, "fileNameText");
            this.fileNameText.Name = "fileNameText";
            // 
            // fileSettingsButton
            // 
            resources.ApplyResources(this.fileSettingsButton, "fileSettingsButton");
            this.fileSettingsButton.Name = "fileSettingsButton";
            this.fileSettingsButton.UseVisualStyleBackColor = true;
            this.fileSettingsButton.Click += new System.EventHandler(this.fileSettingsButton_Click);
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.fileSettingsButton, 0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.browseButton, 0, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // tableLayoutPanel3
            // 
            resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
            this.tableLayoutPanel3.Controls.Add(this.saveSettingButton, 1, 0);
            this.tableLayoutPanel3.Controls.Add(this.formatCombo, 0, 0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            // 
            // FileSaveControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.folderText);
            this.Controls.Add(this.tableLayoutPanel2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.fileNameText);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.tableLayoutPanel3);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "FileSaveControl";
            resources.ApplyResources(this, "$this");
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
