namespace DocumentCapture
{
    using Mivolix.DocumentCaptureCore.ImagingCore;
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Setting class of Passport.
    /// </summary>
    public class PassportSetting : IFileNameSetting, ICloneable
    {
        /// <summary>
        /// Passport Key name for Ini File.
        /// </summary>
        private const string KeyName = "PassportSetting";

        /// <summary>
        /// Initializes a new instance of the <see cref="PassportSetting" /> class.
        /// </summary>
        public PassportSetting()
        {
            // Unlike an OCR setting, a new passport setting reads the whole page by default.
            this.DetectAllArea = true;
            // The same default region as a new OCR setting, used only when DetectAllArea is false.
            this.TargetArea = new DcRectangleF(0.5, 0.5, 1.0, 0.5);

            this.ImageData = null;
            this.PageIndex = 0;
        }

        /// <summary>
        /// Gets or sets the target area to Ocr process.
        /// </summary>
        public DcRectangleF TargetArea { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the target area is whole.
        /// </summary>
        public bool DetectAllArea { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Ocr preview dialog is shown after Ocr process.
        /// </summary>
        public bool ShowConfirmationDialog { get; set; }

        /// <summary>
        /// Gets or sets the image file path of the thumbnails.
        /// </summary>
        public string ImageFile { get; set; }

        /// <summary>
        /// Gets or sets the image of the thumbnail.
        /// </summary>
        public IImageDatabase ImageData { get; set; }

        /// <summary>
        /// Gets or sets the page index of the thumbnail.
        /// </summary>
        public int PageIndex { get; set; }

        /// <summary>
        /// Gets or sets this setting index
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Gets the image file path of the thumbnails.
        /// </summary>
        public string ImagePath
        {
            get
            {
                if (string.IsNullOrEmpty(this.dataPath))
                {
                    return string.Empty;
                }

                // The folder is the INI path minus its extension; a path with no '.' makes
                // Substring throw.
                int pos = this.dataPath.LastIndexOf(".");
                return this.dataPath.Substring(0, pos) + "\\";
            }
        }

        /// <summary>
        /// Gets or sets string fragment of facing element
        /// </summary>
        public string Element { get; set; }

        /// <summary>
        /// Specify the full path for the ini file to create or read 
        /// </summary>
        private string dataPath = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="PassportSetting" /> class.
        /// Read for initialization from ini file.
        /// </summary>
        /// <param name="fileName">Ini file path.</param>
        public PassportSetting(string fileName)
        {
            // Only the section "PassportSetting" is read; Element stays null until Load sets it.
            this.LoadWithKey(fileName, KeyName);
        }

        /// <summary>
        /// Load from the ini file.
        /// </summary>
        /// <param name="fileName">Ini file name.</param>
        /// <param name="rootKey">Root key value.</param>
        public void Load(string fileName, string rootKey)
        {
            // The section becomes "<rootKey>.PassportSetting"; like Save, an empty rootKey gives
            // the bare "PassportSetting".
            this.LoadWithKey(fileName, string.IsNullOrEmpty(rootKey) ? KeyName : rootKey + "." + KeyName);
        }

        /// <summary>
        /// Load setting from the inifile.
        /// </summary>
        /// <param name="fileName">IniFile path.</param>
        /// <param name="saveKey">Save key name.</param>
        private void LoadWithKey(string fileName, string saveKey)
        {
            IniDocument document = new IniDocument();
            document.Load(fileName);

            this.Load(document, saveKey, fileName);
        }

        /// <summary>
        /// Load setting from the inifile.
        /// </summary>
        /// <param name="document">IniDocument.</param>
        /// <param name="sectionName">Section name.</param>
        /// <param name="fileName">Ini file name.</param>
        public void Load(IniDocument document, string sectionName, string fileName)
        {
            // A missing key gives false, although a new instance defaults to true.
            this.DetectAllArea = document.GetValueAsInt(sectionName, "DetectAllArea", 0) != 0;

            this.ShowConfirmationDialog = document.GetValueAsInt(sectionName, "ShowConfirmationDialog", 0) != 0;

            // Cleared first; the stored doubles narrow to float when read.
            this.TargetArea = DcRectangleF.Empty;
            float x = (float)document.GetValueAsDouble(sectionName, "TargetArea.X", 0);
            float y = (float)document.GetValueAsDouble(sectionName, "TargetArea.Y", 0);
            float width = (float)document.GetValueAsDouble(sectionName, "TargetArea.Width", 0);
            float height = (float)document.GetValueAsDouble(sectionName, "TargetArea.Height", 0);
            this.TargetArea = new DcRectangleF(x, y, width, height);
            this.Index = document.GetValueAsInt(sectionName, "Index", 0);
            // Stored so ImagePath can find the folder beside this INI file.
            this.dataPath = fileName;
            this.ImageFile = document.GetValueAsString(sectionName, "ImageFile", string.Empty);
            // A missing key gives an empty string, while a copy or a new instance may hold null.
            this.Element = document.GetValueAsString(sectionName, "Element", string.Empty);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PassportSetting" /> class.
        /// Read for initialization from ini file.
        /// </summary>
        /// <param name="fileName">Ini file path.</param>
        /// <param name="rootKey">Root key value.</param>
        public PassportSetting(string fileName, string rootKey)
        {
            this.Load(fileName, rootKey);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PassportSetting" /> class.
        /// </summary>
        /// <param name="passportSetting">passport setting class the your copy.</param>
        public PassportSetting(PassportSetting passportSetting)
        {
            this.TargetArea = passportSetting.TargetArea;
            this.ShowConfirmationDialog = passportSetting.ShowConfirmationDialog;
            this.DetectAllArea = passportSetting.DetectAllArea;
            this.ImageFile = passportSetting.ImageFile;
            // The image database is shared, so Clear on either copy disposes it for both.
            this.ImageData = passportSetting.ImageData;
            this.PageIndex = passportSetting.PageIndex;
            this.Index = passportSetting.Index;
            this.dataPath = passportSetting.dataPath;
            this.Element = passportSetting.Element;
        }

        /// <summary>
        /// Save to the ini file.
        /// </summary>
        /// <param name="fileName">Ini file path.</param>
        public void Save(string fileName)
        {
            this.Save(fileName, string.Empty);
        }

        /// <summary>
        /// Saves setting to ini file.
        /// Writes each parameter of the setting to the ini file in the specified section name.
        /// </summary>
        /// <param name="document">IniDocument.</param>
        /// <param name="sectionName">Section name.</param>
        /// <param name="fileName">IniFile path.</param>
        public void Save(IniDocument document, string sectionName, string fileName)
        {
            document.SetValueAsInt(sectionName, "DetectAllArea", this.DetectAllArea ? 1 : 0);

            document.SetValueAsInt(sectionName, "ShowConfirmationDialog", this.ShowConfirmationDialog ? 1 : 0);

            document.SetValueAsDouble(sectionName, "TargetArea.X", this.TargetArea.X);
            document.SetValueAsDouble(sectionName, "TargetArea.Y", this.TargetArea.Y);
            document.SetValueAsDouble(sectionName, "TargetArea.Width", this.TargetArea.Width);
            document.SetValueAsDouble(sectionName, "TargetArea.Height", this.TargetArea.Height);

            document.SetValueAsInt(sectionName, "Index", this.Index);

            string jpgName = sectionName + ".jpg";
            // The key is written only when there is an image, so an older value stays otherwise.
            if (!string.IsNullOrEmpty(this.ImageFile) || this.ImageData != null)
            {
                document.SetValueAsString(sectionName, "ImageFile", jpgName);
            }

            // Writes the JPEG before Element is stored; an image failure is swallowed, so Element
            // is still written.
            this.SaveImageData(jpgName, fileName);

            // Element may be null on an instance that was never loaded, and how SetValueAsString
            // handles null depends on IniDocument.
            document.SetValueAsString(sectionName, "Element", this.Element);
        }

        /// <summary>
        /// Save to the ini file.
        /// </summary>
        /// <param name="fileName">Ini file path.</param>
        /// <param name="rootKey">Root key value.</param>
        public void Save(string fileName, string rootKey)
        {
            IniDocument document = new IniDocument();
            document.Load(fileName);

            string key = KeyName;
            if (!string.IsNullOrEmpty(rootKey))
            {
                key = rootKey + "." + KeyName;
            }

            // The file was loaded first so that other sections survive the rewrite.
            this.Save(document, key, fileName);

            document.Save(fileName);
        }

        private void SaveImageData(string image, string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            try
            {
                if (this.ImageData != null)
                {
                    IBitmapImage bitmapSource = this.ImageData.GetImage(this.PageIndex);
                    if (bitmapSource != null)
                    {
                        using (MemoryStream stream = new MemoryStream())
                        {
                            float width = bitmapSource.PixelWidth;
                            float height = bitmapSource.PixelHeight;
                            // Same-size resample before JPEG encoding; the dimensions are
                            // unchanged.
                            bitmapSource = bitmapSource.ResizeImage((int)Math.Round(width), (int)Math.Round(height), DcBitmapScalingMode.Fant);
                            DcBitmapEncoder.Save(bitmapSource, stream, ImageFileType.Jpeg, new Dictionary<string, string>());
                           
                            byte[] wkimg = stream.ToArray();

                            if (wkimg != null)
                            {
                                // Overwrites any earlier preview; a missing folder fails without
                                // notice.
                                using (FileStream bp = new FileStream(Path.Combine(this.GetJobFolder(fileName), image), FileMode.Create))
                                {
                                    bp.Write(wkimg, 0, wkimg.Length);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                ////nop
            }
        }

        private string GetJobFolder(string fileName)
        {
            int pos = fileName.LastIndexOf(".");
            return fileName.Substring(0, pos) + "\\";
        }

        /// <summary>
        /// Disposes the shared image database if it is disposable but keeps the reference.
        /// </summary>
        public void Clear()
        {
            if (this.ImageData != null)
            {
                (this.ImageData as IDisposable)?.Dispose();
            }
        }

        public object Clone()
        {
            return new PassportSetting(this);
        }
    }
}
