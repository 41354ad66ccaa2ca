/*
 * Holds form-matching settings, persists them in an INI section, and builds a form filter. It
 * loads a filter class by assembly and type name and passes the form database path, the threshold,
 * the auto-rotation and detect-all flags, and one enable flag per form ID, all as named
 * properties. UpdateSettings pushes the same values, except the database path, into a filter that
 * already exists.
 */
using System;



using Mivolix.Imaging.Filter;

namespace DocumentCapture
{
    public class FormFilterSetting : IImageFilterSetting, System.ICloneable
    {
        private IImageFilter filter;
        public FormSetting FormSettings { get; set; }
        static private readonly Guid typeId = new Guid("F9BD37F5-BB69-4246-A212-937026E2489D");

        public FormFilterSetting()
        {
            FormSettings = new FormSetting();
        }

        public void SetIndexKey(Guid indexKey)
        {
            IndexKey = indexKey;
        }


        public Guid IndexKey { get; private set; }

        public void CreateUniqueIndexKey()
        {
            IndexKey = Guid.NewGuid();
        }

        public virtual IImageFilter CreateFilter()
        {
            try
            {
                // If the instance cannot be created or is not an IImageFilter, the next
                // SetFilterProperty call throws. The catch below then turns that into a null
                // return.
                filter = ProjectUtility.CreateInstance("FormFilter.dll", "Mivolix.Imaging.Filter.FormFilter") as IImageFilter;
                string path = SpecialPath.FormDbPath;

                // ここから内部ではなくプロパティを使う
                filter.SetFilterProperty("FormDatabasePath", path);
                filter.SetFilterProperty("FormMatchingThreashold", (int)FormSettings.Threashold);
                filter.SetFilterProperty("AutoRotation", FormSettings.AutoRotation);
                filter.SetFilterProperty("DetectAll", FormSettings.DetectAll);

                // Each form gets its own key of the form "FormEnabled.<id>", so the filter
                // receives one property per ID in FormSettings.FormIDs.
                foreach (var id in FormSettings.FormIDs)
                {
                    filter.SetFilterProperty("FormEnabled." + id.ToString(), FormSettings.GetEnableState(id));
                }

                return filter;
            }
            catch
            {
            }

            return null;
        }

        public Guid TypeId => typeId;

        public void Save(string fileName, string sectionName)
        {
            IniDocument ini = new IniDocument();
            ini.Load(fileName);
            // The INI file is saved with the TypeId before FormSettings.Save writes into the same
            // section, so the TypeId is in the file when that call runs.
            ini.SetValueAsString(sectionName, "TypeId", TypeId.ToString());
            ini.Save(fileName);

            FormSettings.Save(fileName, sectionName);
        }

        public void Load(string fileName, string sectionName)
        {
            IniDocument ini = new IniDocument();
            ini.Load(fileName);

            // The INI document loaded above is not read; the settings come from the FormSetting
            // constructor reading the same file and section.
            FormSettings = new FormSetting(fileName, sectionName);
        }

        public object Clone()
        {
            // Copies FormSettings through FormSetting's copy constructor; IndexKey is not carried
            // over.
            return new FormFilterSetting
            {
                FormSettings = new FormSetting(FormSettings)
            };
        }

        /// <summary>
        /// Any exception from the filter while properties are being set is swallowed, so some
        /// properties may already be applied when it stops.
        /// </summary>
        internal void UpdateSettings(IImageFilter formFilter)
        {
            try
            {
                formFilter.SetFilterProperty("FormMatchingThreashold", (int)FormSettings.Threashold);
                formFilter.SetFilterProperty("AutoRotation", FormSettings.AutoRotation);
                formFilter.SetFilterProperty("DetectAll", FormSettings.DetectAll);

                foreach (var id in FormSettings.FormIDs)
                {
                    formFilter.SetFilterProperty("FormEnabled." + id.ToString(), FormSettings.GetEnableState(id));
                }
            }
            catch { }
        }

        public static Guid GetTypeId()
        {
            return typeId;
        }
    }
}
