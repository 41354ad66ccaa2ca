/*
 * Configures a patch-code detection filter and persists a single duplex flag in an INI section.
 * The nested filter reads its recognizer settings from an XML file next to the executing assembly
 * each time it is constructed. For each image, ProcessImage runs recognition and keeps a property
 * only when a code was found. Callers then read PropertyCount and GetProperty, which return that
 * property with the text "<PatchCode>" or nothing.
 */
using System;
using System.IO;
using System.ComponentModel;
using Mivolix.DocumentCaptureCore.ImagingCore;
using Mivolix.Imaging.Filter;

namespace DocumentCapture
{
    public class PatchCodeFilterSetting : IImageFilterSetting, System.ICloneable
    {
        private class PatchCodeFilter : IImageFilter
        {
            public Guid Id { get; private set; } = new Guid("046C6952-1966-49E3-B65B-6DE7F7069AF9");

            private PatchCodeFilterProperty property;
            private JobCore.PatchCodeRecognizer recognizer = new JobCore.PatchCodeRecognizer();

            /// <summary>
            /// This is 1 only when the most recent ProcessImage recognized a code, and 0 otherwise,
            /// including before any image is processed.
            /// </summary>
            public int PropertyCount => property != null ? 1 : 0;

            public PatchCodeFilter()
            {
                string settingPath = Path.Combine(SpecialPath.ExecutingAssemblyDirectory, "patchcode_setting.xml");
                // The setting file is read once per filter instance, so each CreateFilter call
                // picks up the current file contents.
                recognizer.CurrentSetting = JobCore.PatchCodeRecognizer.Setting.CreateSettingFromFile(settingPath);
            }

            public event ProgressChangedEventHandler ProgressChanged;

            public void Cancel()
            {
            }

            /// <summary>
            /// The index argument is ignored; the single property, or null, is returned for any
            /// index.
            /// </summary>
            public IImageProperty GetProperty(int index)
            {
                if (property != null)
                {
                    return property;
                }

                return null;
            }

            public void ProcessImage(IBitmapImage bmp)
            {
                // Cleared first so that an image with no code, or one where recognition throws,
                // does not report the previous image's property.
                this.property = null;

                int result = -1;
                try
                {
                    result = this.recognizer.Recognize(bmp);
                    // A non-negative result counts as a recognized patch code; negative values
                    // leave no property.
                    if (result >= 0)
                    {
                        this.property = new PatchCodeFilterProperty();
                    }
                    // Progress is raised only when recognition does not throw, since an exception
                    // skips this line.
                    ProgressChanged?.Invoke(0, new ProgressChangedEventArgs(100, null));
                }
                catch { }
            }

            public void SetFilterProperty(string key, object value)
            {
            }

            private class PatchCodeFilterProperty : IImageProperty
            {
                public object GetData(string keyName)
                {
                    if (keyName == "Text")
                    {
                        return "<PatchCode>";
                    }

                    return null;
                }
            }
        }

        public Guid IndexKey { get; private set; }

        public void CreateUniqueIndexKey()
        {
            IndexKey = Guid.NewGuid();
        }

        private IImageFilter filter = null;
        public virtual IImageFilter CreateFilter()
        {
            // Each call replaces the stored filter with a new instance, so the field always holds
            // the most recently created one.
            filter = new PatchCodeFilter();
            return filter;
        }

        private static readonly Guid typeId = new Guid("3012FFEC-E49D-4B62-A8B3-F2FE455F49BD");

        public Guid TypeId => typeId;

        public bool ApplyBacksideOfDuplex { get; set; }

        public void Save(string fileName, string sectionName)
        {
            IniDocument ini = new IniDocument();
            ini.Load(fileName);
            ini.SetValueAsString(sectionName, "TypeId", TypeId.ToString());
            ini.SetValueAsInt(sectionName, "ApplyBacksideOfDuplex", this.ApplyBacksideOfDuplex ? 1 : 0);
            ini.Save(fileName);
        }

        public void Load(string fileName, string sectionName)
        {
            IniDocument ini = new IniDocument();
            ini.Load(fileName);
            // Any non-zero stored value loads as true; a missing key loads as false.
            this.ApplyBacksideOfDuplex = ini.GetValueAsInt(sectionName, "ApplyBacksideOfDuplex", 0) != 0;
        }

        public object Clone()
        {
            // IndexKey is not copied to the clone.
            return new PatchCodeFilterSetting
            {
                ApplyBacksideOfDuplex = this.ApplyBacksideOfDuplex
            };
        }

        public static Guid GetTypeId()
        {
            return typeId;
        }
    }
}
