/*
 * Holds the blank-page filter options, builds the filter from them, and keeps them in one section
 * of an INI file. CreateFilter passes the detection level to the filter as an integer. Save and
 * Load use the same keys, and Load checks the file's General Version to decide how to read the
 * duplex flag.
 */
using System;
using Mivolix.Imaging.Filter;

namespace DocumentCapture
{
    public class BlankPageFilterSetting : IImageFilterSetting, System.ICloneable
    {
        /// <summary>
        /// Shared by every instance; Save writes it under TypeId, but Load never reads it back.
        /// </summary>
        private static readonly Guid typeId = new Guid("1FE376E5-5B85-4C28-BA2A-2636CE21B435");
        private IImageFilter filter;

        public BlankPageDetectionLevel DetectionLevel { get; set; }
        public bool ApplyBacksideOfDuplex { get; set; }
        /// <summary>
        /// Set only by CreateUniqueIndexKey; Clone does not copy it.
        /// </summary>
        public Guid IndexKey { get; private set; }

        public void CreateUniqueIndexKey()
        {
            IndexKey = Guid.NewGuid();
        }

        public virtual IImageFilter CreateFilter()
        {
            // Each call makes a new filter and replaces the stored one; only DetectionLevel is
            // passed to it.
            filter = (IImageFilter)ProjectUtility.CreateInstance("BlankPageFilter.dll", "Mivolix.Imaging.Filter.BlankPageFilter");
            filter.SetFilterProperty("Prop_DetectionLevel", (int)DetectionLevel);
            return filter;
        }

        public Guid TypeId => typeId;

        public bool ShowConfirmationDialog { get; set; }

        public void Save(String fileName, String sectionName)
        {
            IniDocument document = new IniDocument();
            // The file is loaded first, so these keys are written into its existing contents.
            document.Load(fileName);

            document.SetValueAsString(sectionName, "TypeId", TypeId.ToString());
            document.SetValueAsInt(sectionName,    "BlankPageDetectionLevel", (int)DetectionLevel);
            // Booleans are stored as 1 or 0.
            document.SetValueAsInt(sectionName,    "ApplyBacksideOfDuplex", ApplyBacksideOfDuplex ? 1 : 0);
            document.SetValueAsInt(sectionName,    "ShowConfirmationDialog", ShowConfirmationDialog ? 1 : 0);
            document.Save(fileName);
        }

        public void Load(String fileName, String sectionName)
        {
            IniDocument document = new IniDocument();
            document.Load(fileName);

            int level = document.GetValueAsInt(sectionName, "BlankPageDetectionLevel", (int)BlankPageDetectionLevel.Low);
            
            DetectionLevel = BlankPageDetectionLevel.Low;
            // A missing or undefined value, such as 99, leaves the level at Low.
            if (Enum.IsDefined(typeof(BlankPageDetectionLevel), level))
            {
                DetectionLevel = (BlankPageDetectionLevel)level;
            }

            // From version 2 on, the flag is read from the file; for version 1 it is set unless
            // the level is Off, and otherwise keeps its previous value.
            if (document.GetValueAsInt("General", "Version", 1) > 1)
            {
                ApplyBacksideOfDuplex = (document.GetValueAsInt(sectionName, "ApplyBacksideOfDuplex", 0) != 0);
            }
            else if (DetectionLevel != BlankPageDetectionLevel.Off)
            {
                ApplyBacksideOfDuplex = true;
            }

            ShowConfirmationDialog = (document.GetValueAsInt(sectionName, "ShowConfirmationDialog", 0) != 0);
        }

        public object Clone()
        {
            return new BlankPageFilterSetting()
            {
                DetectionLevel = DetectionLevel,
                ApplyBacksideOfDuplex = ApplyBacksideOfDuplex,
                ShowConfirmationDialog = ShowConfirmationDialog
            };
        }

        /// <summary>
        /// Gives the type id without needing an instance.
        /// </summary>
        public static Guid GetTypeId()
        {
            return typeId;
        }
    }
}
