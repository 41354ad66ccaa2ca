/*
 * Holds one area-detection setting (target rectangle, flags, index, element text and an optional
 * captured image) and stores it in an INI section, "TD1DocSetting" or "<root>.TD1DocSetting".
 * Saving also writes the image as a JPEG named after the section. The JPEG goes into a folder
 * derived from the settings file path by cutting off its extension. Load records that path so
 * ImagePath can derive the same folder later. Clone and the copy constructor share the image
 * object with the source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mivolix.DocumentCaptureCore.ImagingCore;
using System.IO;

namespace DocumentCapture
{
  public class TD1DocSetting : IFileNameSetting, ICloneable
  {
    private const string KeyName = "TD1DocSetting";
    /// <summary>
    /// Settings file path recorded by Load. It is empty until then, which makes ImagePath return an
    /// empty string.
    /// </summary>
    private string dataPath = string.Empty;

    public TD1DocSetting()
    {
      this.DetectAllArea = true;
      // Default area used only by the parameterless constructor; the file-loading constructors
      // take every value from the file instead.
      this.TargetArea = new DcRectangleF(0.5, 0.5, 1, 0.5);
      this.ImageData = null;
      this.PageIndex = 0;
    }

    public DcRectangleF TargetArea { get; set; }

    public bool DetectAllArea { get; set; }

    public bool ShowConfirmationDialog { get; set; }

    public string ImageFile { get; set; }

    public IImageDatabase ImageData { get; set; }

    public int PageIndex { get; set; }

    public int Index { get; set; }

    /// <summary>
    /// Everything before the last dot of the loaded file path, plus a backslash. For example,
    /// "jobs\job1.ini" gives "jobs\job1\". A path with no dot makes Substring throw.
    /// </summary>
    public string ImagePath
    {
      get
      {
        if (string.IsNullOrEmpty(this.dataPath))
        {
          return string.Empty;
        }

        var ext = this.dataPath.LastIndexOf(".");
        return this.dataPath.Substring(0, ext) + "\\";
      }
    }

    public string Element { get; set; }

    /// <summary>
    /// No defaults are set here, so missing keys load as false, 0 or empty.
    /// </summary>
    public TD1DocSetting(string fileName)
    {
      this.LoadWithKey(fileName, KeyName);
    }

    public void Load(string fileName, string rootKey)
    {
      this.LoadWithKey(fileName, string.IsNullOrEmpty(rootKey) ? KeyName : rootKey + ".TD1DocSetting");
    }

    private void LoadWithKey(string fileName, string saveKey)
    {
      var ini = new IniDocument();
      ini.Load(fileName);
      this.Load(ini, saveKey, fileName);
    }

    /// <summary>
    /// PageIndex and ImageData are not read, so they keep their current values. Index, the area and
    /// the strings come from the section.
    /// </summary>
    public void Load(IniDocument document, string sectionName, string fileName)
    {
      this.DetectAllArea = document.GetValueAsInt(sectionName, "DetectAllArea", 0) != 0;
      this.ShowConfirmationDialog = document.GetValueAsInt(sectionName, "ShowConfirmationDialog", 0) != 0;

      this.TargetArea = DcRectangleF.Empty;
      var x = (float)document.GetValueAsDouble(sectionName, "TargetArea.X", 0);
      var y = (float)document.GetValueAsDouble(sectionName, "TargetArea.Y", 0);
      var w = (float)document.GetValueAsDouble(sectionName, "TargetArea.Width", 0);
      var h = (float)document.GetValueAsDouble(sectionName, "TargetArea.Height", 0);

      this.TargetArea = new DcRectangleF(x, y, w, h);
      this.Index = document.GetValueAsInt(sectionName, "Index", 0);

      this.dataPath = fileName;

      this.ImageFile = document.GetValueAsString(sectionName, "ImageFile", string.Empty);
      this.Element = document.GetValueAsString(sectionName, "Element", string.Empty);
    }

    public TD1DocSetting(string fileName, string rootKey)
    {
      this.Load(fileName, rootKey);
    }

    /// <summary>
    /// ImageData is assigned by reference, so the copy and the source hold the same image object,
    /// and Clear on either disposes it for both.
    /// </summary>
    public TD1DocSetting(TD1DocSetting td1DocSetting)
    {
      this.TargetArea = td1DocSetting.TargetArea;
      this.ShowConfirmationDialog = td1DocSetting.ShowConfirmationDialog;
      this.DetectAllArea = td1DocSetting.DetectAllArea;
      this.ImageFile = td1DocSetting.ImageFile;
      this.ImageData = td1DocSetting.ImageData;
      this.PageIndex = td1DocSetting.PageIndex;
      this.Index = td1DocSetting.Index;
      this.dataPath = td1DocSetting.dataPath;
      this.Element = td1DocSetting.Element;
    }

    public void Save(string fileName)
    {
      this.Save(fileName, string.Empty);
    }

    public void Save(IniDocument document, string sectionName, string fileName)
    {
      document.SetValueAsInt(sectionName, "DetectAllArea", this.DetectAllArea ? 1 : 0);
      document.SetValueAsInt(sectionName, "ShowConfirmationDialog", this.ShowConfirmationDialog ? 1 : 0);

      document.SetValueAsDouble(sectionName, "TargetArea.X", this.TargetArea.X);
      document.SetValueAsDouble(sectionName, "TargetArea.Y", this.TargetArea.Y);
      document.SetValueAsDouble(sectionName, "TargetArea.Width", this.TargetArea.Width);
      document.SetValueAsDouble(sectionName, "TargetArea.Height", this.TargetArea.Height);

      document.SetValueAsInt(sectionName, "Index", this.Index);

      // The image name comes from the section name, such as "TD1DocSetting.jpg" or
      // "Job.TD1DocSetting.jpg".
      var image = sectionName + ".jpg";

      // The key is written only when an image exists; otherwise any ImageFile value already in the
      // loaded document stays as it was.
      if (!string.IsNullOrEmpty(this.ImageFile) || (this.ImageData != null))
      {
        document.SetValueAsString(sectionName, "ImageFile", image);
      }

      this.SaveImageData(image, fileName);

      document.SetValueAsString(sectionName, "Element", this.Element);
    }

    public void Save(string fileName, string rootKey)
    {
      var ini = new IniDocument();
      ini.Load(fileName);

      string key = KeyName;
      if (!string.IsNullOrEmpty(rootKey))
      {
        key = rootKey + ".TD1DocSetting";
      }

      this.Save(ini, key, fileName);

      ini.Save(fileName);
    }

    /// <summary>
    /// Does nothing without a settings file path or an ImageData. Every failure, including a job
    /// folder that does not exist, is swallowed, so the INI save continues without the image.
    /// </summary>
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
          // The page written is the one selected by PageIndex.
          IBitmapImage bmp = this.ImageData.GetImage(this.PageIndex);
          if (bmp != null)
          {
            using (var stm = new MemoryStream())
            {
              float w = bmp.PixelWidth;
              float h = bmp.PixelHeight;
              bmp = bmp.ResizeImage((int)Math.Round(w), (int)Math.Round(h), DcBitmapScalingMode.NearestNeighbor);

              DcBitmapEncoder.Save(bmp, stm, ImageFileType.Jpeg, new Dictionary<string, string>());
              byte[] data = stm.ToArray();
              if (data != null)
              {
                // FileMode.Create replaces an existing image with the same name. The folder is not
                // created here, so it must already exist.
                using (var fw = new FileStream(Path.Combine(this.GetJobFolder(fileName), image), FileMode.Create))
                {
                  fw.Write(data, 0, data.Length);
                }
              }
            }
          }
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Uses the same derivation as ImagePath: "jobs\job1.ini" gives "jobs\job1\".
    /// </summary>
    private string GetJobFolder(string fileName)
    {
      var ext = fileName.LastIndexOf(".");
      return fileName.Substring(0, ext) + "\\";
    }

    /// <summary>
    /// Disposes the image only when its object implements IDisposable; the reference itself is
    /// kept.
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
      return new TD1DocSetting(this);
    }
  }
}
