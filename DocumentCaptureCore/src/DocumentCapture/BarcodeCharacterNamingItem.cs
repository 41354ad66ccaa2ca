/*
 * Represents a naming-scheme part whose text comes from a barcode. It holds a display text capped
 * by the barcode settings' maximum length, and a flag marking it as a directory part. Save and
 * Load persist that flag together with the barcode settings to an INI document. The item can also
 * be cloned, or turned into an image filter setting that carries its own copy of the same
 * settings.
 */
using System;

namespace DocumentCapture
{
    public class BarcodeCharacterNamingItem : INamingSchemeItem, ICloneable,
        IImageFilterSettingFactory
    {
        /// <summary>
        /// Fixed identifier that Save writes under "TypeId". GetTypeId returns it without needing
        /// an instance.
        /// </summary>
        private static readonly Guid typeId = new Guid("DA96A910-7429-4AF0-ABAA-60C76A7B99E0");
        private bool isDirectory;
        /// <summary>
        /// Placeholder returned by ToString until SetText receives a non-empty value.
        /// </summary>
        private string barcodeCharacter = "[Barcode]";
        public BarcodeSetting BarcodeSettings { get; set; }

        public BarcodeCharacterNamingItem()
        {
            BarcodeSettings = new BarcodeSetting();
        }

        public BarcodeCharacterNamingItem(bool isDirectory)
        {
            this.isDirectory = isDirectory;
            BarcodeSettings = new BarcodeSetting();
        }

        public override string ToString()
        {
            return barcodeCharacter;
        }

        public bool IsImageMetadata => true;

        public bool IsDirectory => isDirectory;

        public Guid TypeId => typeId;

        /// <summary>
        /// The key is ignored. A non-string value fails the cast and the exception is swallowed, so
        /// the text stays as it was. A null value resets the text to the placeholder.
        /// </summary>
        public void SetProperty(string key, object value)
        {
            try
            {
                SetText((string) value);
            }
            catch
            {
            }
        }

        public void Save(IniDocument document, string sectionName, string fileName)
        {
            document.SetValueAsString(sectionName, "TypeId", TypeId.ToString());
            document.SetValueAsInt(sectionName, "IsFolder", IsDirectory ? 1 : 0);
            // Barcode settings go in their own section, for example "Item1.Barcode". Load must use
            // the same suffix. The current text is never saved.
            BarcodeSettings.Save(document, sectionName + ".Barcode", fileName);
        }

        public void Load(IniDocument document, string sectionName, string fileName)
        {
            // A missing IsFolder key defaults to 0, meaning not a directory. TypeId is not read
            // back here, and the current text is left untouched.
            isDirectory = document.GetValueAsInt(sectionName, "IsFolder", 0) != 0;
            BarcodeSettings.Load(document, sectionName + ".Barcode", fileName);
        }

        public object Clone()
        {
            // The copy starts from the parameterless constructor; its fresh settings are then
            // replaced with a clone of this item's settings.
            return new BarcodeCharacterNamingItem
            {
                isDirectory = IsDirectory,
                BarcodeSettings = (BarcodeSetting) BarcodeSettings.Clone(),
                barcodeCharacter = barcodeCharacter
            };
        }

        public void Clear()
        {
            (BarcodeSettings.ImageData as IDisposable)?.Dispose();
        }

        public void SetText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                barcodeCharacter = "[Barcode]";
            }
            else if (text.Length > BarcodeSettings.MaxTextLength)
            {
                barcodeCharacter = text.Substring(0, BarcodeSettings.MaxTextLength);
            }
            else
            {
                barcodeCharacter = text;
            }
        }

        public static Guid GetTypeId()
        {
            return typeId;
        }

        public virtual IImageFilterSetting CreateFilterSetting()
        {
            // The filter gets its own clone of the settings, not this item's instance.
            return new BarcodeFilterSetting
            {
                BarcodeSettings = (BarcodeSetting) BarcodeSettings.Clone()
            };
        }
    }
}
