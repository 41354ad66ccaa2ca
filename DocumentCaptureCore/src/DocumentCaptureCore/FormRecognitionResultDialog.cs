/*
 * Runs a recognition filter over each page of an image database and lets the user confirm or
 * override the matched form template before the choice is saved. Initialize builds the filter and
 * fills the combo from the filter's index -1 property, which holds "TargetFormCount", "FormName.i"
 * and "FormPicture.i". Each page load runs the filter, reads the matched name from property 0 and
 * selects that combo entry. Changing the selection then pulls that template's picture. The Next
 * and Accept buttons save the choice through ApplyCurrentProperty. The filter, currentIndex and
 * the combo are shared by every handler, and most steps sit in catch blocks that discard
 * exceptions, leaving the previous display in place.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Mivolix.Imaging.Filter;
using Mivolix.Imaging;
using Mivolix.DocumentCaptureCore.ImagingCore;
using System.Globalization;

namespace DocumentCaptureCore
{
    /// <summary>
    /// Shows one page at a time from ImageDb beside the template picked for it, and writes each
    /// page's choice back under ImageDatabaseKey. Call Initialize before setting ImageDb, because
    /// the setter loads the first page through the filter.
    /// </summary>
    public class FormRecognitionResultDialog : Form
    {
        public FormRecognitionResultDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// セパレーターとして使われるかどうか。(SeparatorFilter以外はfalse)
        /// </summary>
        public bool IsSeparator { get; set; }
        /// <summary>
        /// SeparatorFilterが処理するソート用のプロパティを格納するキー。
        /// </summary>
        public string ImageDatabaseKey { get; set; }

        public DocumentCapture.IImageDatabase ImageDb
        {
            get
            {
                return _imageDatabase;
            }
            // Setting a non-null database loads and recognizes the page at currentIndex straight
            // away; any failure there is swallowed.
            set
            {
                _imageDatabase = value;
                if (_imageDatabase != null)
                {
                    try
                    {
                        LoadImage();
                    }
                    catch { }
                }
            }
        }
        /// <summary>
        /// Backing field for ImageDb; LoadImage and recognizeButton_Click read it directly rather
        /// than through the property.
        /// </summary>
        DocumentCapture.IImageDatabase _imageDatabase;
        /// <summary>
        /// Kept from Initialize so CreateFilter can build the filter and ApplyCurrentProperty can
        /// check for a FormFilterSetting.
        /// </summary>
        DocumentCapture.IImageFilterSetting settings;

        #region イベントハンドラ

        private void helpButton_Click(object sender, EventArgs e)
        {
            HelpUtility.ShowHelp(this, 28944);
        }

        /// <summary>
        /// 設定を受け取り、使われるフォームのタイプを取得する
        /// </summary>
        public void Initialize(DocumentCapture.IImageFilterSetting settings)
        {
            this.settings = settings;
            // Builds a new filter and refills the combo, so the combo entries always come from the
            // current settings.
            CreateFilter();
        }

        /// <summary>
        /// Example: a TargetFormCount of 3 gives four combo entries: the unclassified marker, then
        /// FormName.0, FormName.1 and FormName.2. If a cast or key lookup throws partway, the
        /// entries added so far stay.
        /// </summary>
        private void CreateFilter()
        {
            try
            {
                filter = settings.CreateFilter();

                recognizedFormCombo.Items.Clear();
                // Entry 0 is always the unclassified marker, so combo index i + 1 stands for form
                // i in the "FormName.i" and "FormPicture.i" keys.
                recognizedFormCombo.Items.Add(Properties.Resources.String_Unclassified);
                // The same index -1 property is read again in
                // recognizedFormCombo_SelectedIndexChanged for the template pictures.
                IImageProperty prop = filter.GetProperty(-1);
                if (prop != null)
                {
                    // If the property is null, the combo keeps only the unclassified entry.
                    int count = (int)prop.GetData("TargetFormCount");
                    for (int i = 0; i < count; ++i)
                    {
                        string key = "FormName." + i.ToString(CultureInfo.InvariantCulture);
                        string formName = (string)prop.GetData(key);
                        recognizedFormCombo.Items.Add(formName);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Releases the filter only if it implements IDisposable, and always drops the reference,
        /// so a later use needs CreateFilter again.
        /// </summary>
        private void DisposeFilter()
        {
            try
            {
                // The filter is cleared even if Dispose throws.
                IDisposable disposable = filter as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            catch
            { }

            filter = null;
        }

        //IDocumentImageを受け取り、表示する。
        private void LoadImage()
        {
            // The caption is 1-based: index 0 of 5 pages shows as 1 and 5.
            string caption = string.Format(CultureInfo.CurrentCulture, Properties.Resources.String_LoadImageIndex, currentIndex + 1, ImageDb.ItemCount);
            originalImageLabel.Text = caption;
            if (originalPicture.Image != null)//古い画像を開放
            {
                originalPicture.Image.Dispose();
            }
            // The same image object is passed on to RecognizeForm, so the thumbnail and
            // recognition always work on one page. LoadImage has no catch of its own, so its
            // callers wrap it.
            IBitmapImage img = _imageDatabase.GetImage(currentIndex);//サムネイルを表示

            // The thumbnail is a new bitmap, so disposing it on the next load leaves the database
            // image alone.
            originalPicture.Image = createThumbnail(DcBitmapFactory.ToDrawingBitmap(img), 1024, 1024);

            // Runs after the thumbnail is set; if anything earlier throws, the combo keeps the
            // previous page's choice.
            RecognizeForm(img);
        }

        /// <summary>
        /// Name matching uses string equality against the combo items, so the filter's "Text" must
        /// equal a FormName entry exactly to be selected.
        /// </summary>
        private void RecognizeForm(IBitmapImage img)
        {
            try
            {
                filter.ProcessImage(img);

                this.SuspendLayout();

                // A null property is treated as no match and shows the unrecognized label.
                IImageProperty property = filter.GetProperty(0);
                if (property != null)
                {
                    unrecognizedLabel.Visible = false;
                    formPicture.Visible = true;

                    string name = (string)property.GetData("Text");

                    // If no entry has the recognized name, the combo keeps its previous selection.
                    for (int i = 0; i < recognizedFormCombo.Items.Count; ++i)
                    {
                        if ((string)recognizedFormCombo.Items[i] == name)
                        {
                            // Setting SelectedIndex raises
                            // recognizedFormCombo_SelectedIndexChanged, which loads the template
                            // picture for this entry.
                            recognizedFormCombo.SelectedIndex = i;
                            break;
                        }
                    }
                }
                else
                {
                    // SelectedIndexChanged fires only when the index really changes, so the labels
                    // are also set directly.
                    recognizedFormCombo.SelectedIndex = 0;
                    unrecognizedLabel.Visible = true;
                    formPicture.Visible = false;
                }

                this.ResumeLayout();
            }
            catch
            {
                // Any failure in processing or reading the result falls back to the unclassified
                // entry.
                recognizedFormCombo.SelectedIndex = 0;
                unrecognizedLabel.Visible = true;
                formPicture.Visible = false;
            }
        }

        /// <summary>
        /// サムネイルを返す
        /// </summary>
        public static Image createThumbnail(Image image, int w, int h)
        {
            // The result is always w by h, whatever the source size. The scale can also enlarge: a
            // 512x512 image into 1024x1024 uses scale 2. A null image throws inside the try and
            // yields null.
            Bitmap thumbnail = null;
            try
            {
                thumbnail = new Bitmap(w, h);

                using (Graphics g = Graphics.FromImage(thumbnail))
                using (Brush trasparent = new SolidBrush(Color.Transparent))
                {
                    //背景透明にして全体を塗りつぶし
                    g.FillRectangle(trasparent, 0, 0, w, h);

                    // Example: a 2000x3000 page into 1024x1024 gives scale min(0.512, 0.341) =
                    // 0.341. That draws 683x1024 at x = 171, y = 0, with transparent bars at the
                    // sides.
                    float scaleX = (float)w / (float)image.Width;
                    float scaleY = (float)h / (float)image.Height;
                    float scale = Math.Min(scaleX, scaleY);//縦横比を保持して有効エリア内に収まるスケールにする

                    // From here scaleX and scaleY hold the drawn width and height, not the scale
                    // factors.
                    scaleX = image.Width * scale;
                    scaleY = image.Height * scale;

                    // Half the leftover space on each axis centres the image, and one offset is
                    // always zero.
                    g.DrawImage(image, (w - scaleX) / 2, (h - scaleY) / 2, scaleX, scaleY);
                }
                // Returns null on any failure, and callers assign that null straight to the
                // picture box.
                return thumbnail;
            }
            catch (IOException)
            {
                // Handled the same way as any other exception: the partly drawn bitmap is disposed
                // and null returned.
                if (thumbnail != null)
                {
                    thumbnail.Dispose();
                }
                return null;
            }
            catch (Exception)
            {
                if (thumbnail != null)
                {
                    thumbnail.Dispose();
                }
                return null;
            }
        }

        #endregion

        //認識されたフォーム名が変わったら
        private void recognizedFormCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Example: selecting combo index 2 reads "FormPicture.1", the second template.
            try
            {
                IImageProperty prop = filter.GetProperty(-1);//フィルタを実行したimageのプロパティを取得
                // Index 0, the unclassified entry, has no template picture, so only the label is
                // shown.
                if (prop != null && recognizedFormCombo.SelectedIndex > 0)
                {
                    string key = "FormPicture." + (recognizedFormCombo.SelectedIndex - 1).ToString(CultureInfo.InvariantCulture);
                    // The preview is drawn into its own bitmap, so formPic can be disposed when
                    // this block ends.
                    using (Bitmap formPic = (Bitmap)prop.GetData(key))
                    {
                        // The previous preview is disposed only after the new source bitmap has
                        // been read, so a failed read keeps the old picture.
                        if (formPicture.Image != null)
                        {
                            formPicture.Image.Dispose();
                        }
                        formPicture.Image = createThumbnail(formPic, 1024, 1024);
                    }
                    unrecognizedLabel.Visible = false;
                    formPicture.Visible = true;
                }
                else
                {
                    unrecognizedLabel.Visible = true;
                    formPicture.Visible = false;
                }
            }
            catch { }
        }

        /// <summary>
        /// Does nothing until a database has been set.
        /// </summary>
        private void nextButton_Click(object sender, EventArgs e)
        {
            if (ImageDb == null)
            {
                return;
            }

            // The current page's choice is saved before moving on. On the last page the dialog
            // closes with OK instead, so currentIndex never passes ItemCount - 1.
            ApplyCurrentProperty();

            // Example: with ItemCount 3, pressing Next on index 2 saves and closes, while index 0
            // or 1 moves to the next page.
            if (currentIndex == ImageDb.ItemCount - 1)
            {
                //このイベントが終わればOKで閉じます。
                DialogResult = DialogResult.OK;
                Close();
                return;
            }
            currentIndex++;//NEXTボタンで次の写真に

            try
            {
                LoadImage();
            }
            catch
            { }
        }

        /// <summary>
        /// imagedbに「現在のコンボの認識名」を設定する。
        /// </summary>
        private void ApplyCurrentProperty()
        {
            // Guarantees a selection before the lookup below. When the combo has items, this picks
            // the unclassified entry.
            if (recognizedFormCombo.SelectedIndex < 0 && recognizedFormCombo.Items.Count > 0)
            {
                recognizedFormCombo.SelectedIndex = 0;
            }
            string name = (string)(recognizedFormCombo.Items[recognizedFormCombo.SelectedIndex]);

            if (recognizedFormCombo.SelectedIndex == 0)//未分類だったら
            {
                // Unclassified pages are stored under the bracketed unsorted text, not the combo's
                // display text.
                name = "[" + Properties.Resources.String_Unsorted + "]";//未分類キー
            }
            // Null when the settings are some other IImageFilterSetting type.
            DocumentCapture.FormFilterSetting formSetting = settings as DocumentCapture.FormFilterSetting;

            // Defaults to true when the settings are not a FormFilterSetting.
            bool generateUnclassifiedForm = true;
            if (formSetting != null)
            {
                generateUnclassifiedForm = formSetting.FormSettings.GenerateUnclassifiedForm;
            }

            // Nothing is written without both a database and a non-empty key.
            if (ImageDb != null && !string.IsNullOrEmpty(ImageDatabaseKey))
            {
                // When unclassified forms are not generated, the key is cleared to null and the
                // page is never a separator.
                if (recognizedFormCombo.SelectedIndex == 0 && !generateUnclassifiedForm)
                {
                    ImageDb.SetImageProperty(currentIndex, ImageDatabaseKey, null);
                    if (IsSeparator)
                    {
                        ImageDb.SetImageProperty(currentIndex, "IsSeparator", false);
                    }
                }
                else
                {
                    // With GenerateUnclassifiedForm on, index 0 writes the bracketed unsorted
                    // text, which is non-empty, so that page is marked as a separator too.
                    ImageDb.SetImageProperty(currentIndex, ImageDatabaseKey, name);
                    if (IsSeparator)
                    {
                        // A page is a separator only when it has a non-empty name.
                        ImageDb.SetImageProperty(currentIndex, "IsSeparator", (!string.IsNullOrEmpty(name)));
                    }
                }
            }
        }

        /// <summary>
        /// Zero-based cursor into ImageDb, starting at 0. Only nextButton_Click advances it, and
        /// LoadImage, ApplyCurrentProperty and recognizeButton_Click all act on this page.
        /// </summary>
        int currentIndex;
        /// <summary>
        /// Created by CreateFilter. After ProcessImage it holds the results that RecognizeForm and
        /// the combo handler read back.
        /// </summary>
        IImageFilter filter;
        private void recognizeButton_Click(object sender, EventArgs e)
        {
            try
            {
                IBitmapImage img = _imageDatabase.GetImage(currentIndex);
                // Re-running recognition replaces any form the user picked by hand for this page.
                RecognizeForm(img);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The designer also sets this button's DialogResult to OK, and this handler sets it again
        /// after saving.
        /// </summary>
        private void acceptButton_Click(object sender, EventArgs e)
        {
            // Only the page on screen is saved here; pages never visited keep whatever they
            // already had in the database.
            if (ImageDb != null)
            {
                ApplyCurrentProperty();
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        #region friend

        #region IDisposable メンバ
        /// <summary>
        /// Disposes the designer container, then the base Form disposes its child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        private System.ComponentModel.IContainer components;
        private Button helpButton;
        private Button cancelButton;
        private Button nextButton;
        private TableLayoutPanel formImagesPanel;
        private Panel originalImagePanel;
        private Label recognizedLabel;
        private Panel recognizedFormPanel;
        private Label originalImageLabel;
        private ComboBox recognizedFormCombo;
        private Label label1;
        private Button recognizeButton;
        private NoOOMPictureBox originalPicture;
        private NoOOMPictureBox formPicture;
        private Button acceptButton;
        private Label unrecognizedLabel;
        private TableLayoutPanel tableLayoutPanel1;
        #endregion

        #endregion
        #region コード
        /// <summary>
        /// The panel named originalImagePanel holds the template picture and unrecognizedLabel,
        /// while recognizedFormPanel holds the page thumbnail. Text and layout come from the
        /// resource file. Click handlers are wired for help, next, recognize and accept, and
        /// SelectedIndexChanged for the combo. cancelButton has no handler and closes the dialog
        /// through DialogResult.Cancel and the form's CancelButton.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormRecognitionResultDialog));
            this.helpButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.nextButton = new System.Windows.Forms.Button();
            this.formImagesPanel = new System.Windows.Forms.TableLayoutPanel();
            this.originalImagePanel = new System.Windows.Forms.Panel();
            this.unrecognizedLabel = new System.Windows.Forms.Label();
            this.formPicture = new DocumentCaptureCore.NoOOMPictureBox();
            this.recognizedLabel = new System.Windows.Forms.Label();
            this.recognizedFormPanel = new System.Windows.Forms.Panel();
            this.originalPicture = new DocumentCaptureCore.NoOOMPictureBox();
            this.originalImageLabel = new System.Windows.Forms.Label();
            this.recognizedFormCombo = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.recognizeButton = new System.Windows.Forms.Button();
            this.acceptButton = new System.Windows.Forms.Button();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.formImagesPanel.SuspendLayout();
            this.originalImagePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.formPicture)).BeginInit();
            this.recognizedFormPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.originalPicture)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // nextButton
            // 
            resources.ApplyResources(this.nextButton, "nextButton");
            this.nextButton.Name = "nextButton";
            this.nextButton.UseVisualStyleBackColor = true;
            this.nextButton.Click += new System.EventHandler(this.nextButton_Click);
            // 
            // formImagesPanel
            // 
            resources.ApplyResources(this.formImagesPanel, "formImagesPanel");
            this.formImagesPanel.Controls.Add(this.originalImagePanel, 1, 0);
            this.formImagesPanel.Controls.Add(this.recognizedFormPanel, 0, 0);
            this.formImagesPanel.Name = "formImagesPanel";
            // 
            // originalImagePanel
            // 
            this.originalImagePanel.Controls.Add(this.unrecognizedLabel);
            this.originalImagePanel.Controls.Add(this.formPicture);
            this.originalImagePanel.Controls.Add(this.recognizedLabel);
            resources.ApplyResources(this.originalImagePanel, "originalImagePanel");
            this.originalImagePanel.Name = "originalImagePanel";
            // 
            // unrecognizedLabel
            // 
            this.unrecognizedLabel.BackColor = System.Drawing.SystemColors.Info;
            resources.ApplyResources(this.unrecognizedLabel, "unrecognizedLabel");
            this.unrecognizedLabel.ForeColor = System.Drawing.SystemColors.InfoText;
            this.unrecognizedLabel.Name = "unrecognizedLabel";
            // 
            // formPicture
            // 
            this.formPicture.BackColor = System.Drawing.Color.Gray;
            this.formPicture.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.formPicture, "formPicture");
            this.formPicture.Name = "formPicture";
            this.formPicture.TabStop = false;
            // 
            // recognizedLabel
            // 
            resources.ApplyResources(this.recognizedLabel, "recognizedLabel");
            this.recognizedLabel.Name = "recognizedLabel";
            // 
            // recognizedFormPanel
            // 
            this.recognizedFormPanel.Controls.Add(this.originalPicture);
            this.recognizedFormPanel.Controls.Add(this.originalImageLabel);
            resources.ApplyResources(this.recognizedFormPanel, "recognizedFormPanel");
            this.recognizedFormPanel.Name = "recognizedFormPanel";
            // 
            // originalPicture
            // 
            this.originalPicture.BackColor = System.Drawing.Color.Gray;
            this.originalPicture.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.originalPicture, "originalPicture");
            this.originalPicture.Name = "originalPicture";
            this.originalPicture.TabStop = false;
            // 
            // originalImageLabel
            // 
            resources.ApplyResources(this.originalImageLabel, "originalImageLabel");
            this.originalImageLabel.Name = "originalImageLabel";
            // 
            // recognizedFormCombo
            // 
            resources.ApplyResources(this.recognizedFormCombo, "recognizedFormCombo");
            this.recognizedFormCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.recognizedFormCombo.FormattingEnabled = true;
            this.recognizedFormCombo.Name = "recognizedFormCombo";
            this.recognizedFormCombo.SelectedIndexChanged += new System.EventHandler(this.recognizedFormCombo_SelectedIndexChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // recognizeButton
            // 
            resources.ApplyResources(this.recognizeButton, "recognizeButton");
            this.recognizeButton.Name = "recognizeButton";
            this.recognizeButton.UseVisualStyleBackColor = true;
            this.recognizeButton.Click += new System.EventHandler(this.recognizeButton_Click);
            // 
            // acceptButton
            // 
            resources.ApplyResources(this.acceptButton, "acceptButton");
            this.acceptButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.acceptButton.Name = "acceptButton";
            this.acceptButton.UseVisualStyleBackColor = true;
            this.acceptButton.Click += new System.EventHandler(this.acceptButton_Click);
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.nextButton, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.acceptButton, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.cancelButton, 0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // FormRecognitionResultDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.recognizeButton);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.recognizedFormCombo);
            this.Controls.Add(this.formImagesPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MinimizeBox = false;
            this.Name = "FormRecognitionResultDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.formImagesPanel.ResumeLayout(false);
            this.originalImagePanel.ResumeLayout(false);
            this.originalImagePanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.formPicture)).EndInit();
            this.recognizedFormPanel.ResumeLayout(false);
            this.recognizedFormPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.originalPicture)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
