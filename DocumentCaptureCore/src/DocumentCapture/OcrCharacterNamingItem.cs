/*
 * Naming item whose text is the OCR result. It shows the "[OCR]" placeholder until SetText
 * receives recognised text, which is cut to the OcrSetting length limit. Its OcrSetting is stored
 * in a ".OCR" subsection and copied into filter settings by CreateFilterSetting.
 */
using System;

namespace DocumentCapture
{
  /// <summary>
  /// OCRの認識結果を文字列名にして返すクラス
  /// </summary>
  public class OcrCharacterNamingItem : INamingSchemeItem, ICloneable, IImageFilterSettingFactory
  {
    /// <summary>
    /// Fixed identifier written as TypeId and matched by FileNamingScheme.Create to rebuild this
    /// type.
    /// </summary>
    private static readonly Guid typeId = new Guid("6116993A-66DE-4244-B8C1-4613495F19A4");

    private bool isDirectory;

    public OcrSetting OcrSettings { get; set; }

    private string ocrCharacter = "[OCR]";

    public OcrCharacterNamingItem()
    {
      this.OcrSettings = new OcrSetting();
    }

    public OcrCharacterNamingItem(bool isDirectory)
    {
      this.isDirectory = isDirectory;
      this.OcrSettings = new OcrSetting();
    }

    public override string ToString()
    {
      return this.ocrCharacter;
    }

    public bool IsDirectory
    {
      get
      {
        return this.isDirectory;
      }
    }

    public Guid TypeId
    {
      get
      {
        return typeId;
      }
    }

    public bool IsImageMetadata
    {
      get
      {
        return true;
      }
    }

    public void Save(IniDocument document, string sectionName, string fileName)
    {
      document.SetValueAsString(sectionName, "TypeId", this.TypeId.ToString());
      document.SetValueAsInt(sectionName, "IsFolder", this.IsDirectory ? 1 : 0);

      this.OcrSettings.Save(document, sectionName + ".OCR", fileName);
    }

    /// <summary>
    /// Only the directory flag and the OCR settings are restored; the text stays at the placeholder
    /// set at construction.
    /// </summary>
    public void Load(IniDocument document, string sectionName, string fileName)
    {
      this.isDirectory = document.GetValueAsInt(sectionName, "IsFolder", 0) != 0;

      this.OcrSettings.Load(document, sectionName + ".OCR", fileName);
    }

    /// <summary>
    /// The key is ignored. A non-string value throws on the cast and is silently dropped, while
    /// null resets the text to the placeholder.
    /// </summary>
    public void SetProperty(string key, object value)
    {
      try
      {
        this.SetText((string)value);
      }
      catch
      {
      }
    }

    public object Clone()
    {
      return new OcrCharacterNamingItem()
      {
        isDirectory = this.IsDirectory,
        OcrSettings = (OcrSetting)this.OcrSettings.Clone(),
        ocrCharacter = this.ocrCharacter
      };
    }

    /// <summary>
    /// 持っている一時ファイルを削除する
    /// </summary>
    public void Clear()
    {
      (this.OcrSettings.ImageData as IDisposable)?.Dispose();
    }

    /// <summary>
    /// With MaxTextLength 5, "ABCDEFG" becomes "ABCDE"; null or empty text restores "[OCR]".
    /// </summary>
    public void SetText(string text)
    {
      if (string.IsNullOrEmpty(text))
      {
        this.ocrCharacter = "[OCR]";
        return;
      }

      if (text.Length > this.OcrSettings.MaxTextLength)
      {
        this.ocrCharacter = text.Substring(0, this.OcrSettings.MaxTextLength);
      }
      else
      {
        this.ocrCharacter = text;
      }
    }

    public static Guid GetTypeId()
    {
      return typeId;
    }

    /// <summary>
    /// The filter setting receives a clone of the OCR settings, not this item's instance.
    /// </summary>
    public virtual IImageFilterSetting CreateFilterSetting()
    {
      return new OcrFilterSetting()
      {
        OcrSettings = (OcrSetting)this.OcrSettings.Clone()
      };
    }
  }
}
