/*
 * Holds the job separation options, an ordered list of image filter settings and an optional
 * nested Child of the same type, and reads and writes all of them in an INI file. The top level
 * uses the section "JobSeparation", its filters use "JobSeparation.ItemN", and its child uses
 * "JobSeparation.Child.JobSeparation". The internal Load and Save overloads take a parent prefix,
 * so each deeper child adds one more ".Child" level. The filter at index 0 is the active one, and
 * SelectFilter moves a chosen filter into that slot.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace DocumentCapture
{
    public class JobSeparationSetting
    {
        /// <summary>
        /// This is the section name of the top level, not a key; nested levels build their section
        /// names from a parent prefix instead.
        /// </summary>
        const string SaveKey = "JobSeparation";
        /// <summary>
        /// The stored key text is "UseJobSeparation" and is matched exactly on load, so files
        /// written with it are read only while the string stays the same.
        /// </summary>
        const string UserJobSeparationKey = "UseJobSeparation";
        const string DeleteSeparatorPageKey = "DeleteSeparatorPage";
        const string DeleteBacksideOfSeparatorKey = "DeleteBacksideOfSeparator";
        const string CombineSameResultKey = "CombineSameResult";
        const string ItemCountKey = "ItemCount";
        const string TypeIdKey = "TypeId";
        const string ChildKey = "Child";
        const string ActionKey = "Action";

        public bool UseJobSeparation { get; set; }
        public bool DeleteSeparatorPage { get; set; } 
        /// <summary>
        /// Counts every stored filter, whether or not job separation is turned on.
        /// </summary>
        public int FilterCount => items.Count;

        public bool DeleteBacksideOfSeparator { get; set; }
        public bool CombineSameResult { get; set; }

        public JobSeparationSetting Child { get; set; }

        /// <summary>
        /// Stored as an int; Load casts -1 to this type when the key is missing.
        /// </summary>
        public SeparatorAction Action { get; set; }

        /// <summary>
        /// Order matters: index 0 is what CurrentFilter returns, and Save numbers the item sections
        /// by list position.
        /// </summary>
        private List<IImageFilterSetting> items = new List<IImageFilterSetting>();

        /// <summary>
        /// DeleteBacksideOfSeparator and Action keep their default values, Child stays null and
        /// there are no filters.
        /// </summary>
        public JobSeparationSetting()
        {
            UseJobSeparation = false;
            DeleteSeparatorPage = false;
            CombineSameResult = false;
        }

        /// <summary>
        /// Any key missing from the file falls back to the defaults that Load passes to the INI
        /// reader.
        /// </summary>
        public JobSeparationSetting(string fileName)
        {
            Load(fileName);
        }

        /// <summary>
        /// Each filter is added as the result of its Clone call, and the child is copied by calling
        /// this constructor again, so the whole chain of children is copied level by level.
        /// </summary>
        public JobSeparationSetting(JobSeparationSetting jobSeparationSetting)
        {
            UseJobSeparation = jobSeparationSetting.UseJobSeparation;
            DeleteSeparatorPage = jobSeparationSetting.DeleteSeparatorPage;
            DeleteBacksideOfSeparator = jobSeparationSetting.DeleteBacksideOfSeparator;
            CombineSameResult = jobSeparationSetting.CombineSameResult;
            Action = jobSeparationSetting.Action; ;
            for (int index = 0; index < jobSeparationSetting.FilterCount; index++)
            {
                items.Add((IImageFilterSetting)jobSeparationSetting.GetSeparatorItem(index).Clone());
            }
            if (jobSeparationSetting.Child != null)
            {
                Child = new JobSeparationSetting(jobSeparationSetting.Child);
            }
        }

        /// <summary>
        /// Null is ignored, but duplicate TypeIds are accepted; GetItem then returns the first
        /// match.
        /// </summary>
        public void AddFilter(IImageFilterSetting filter)
        {
            if (filter != null)
            {
                items.Add(filter);
            }
        }

        /// <summary>
        /// An index out of range gives null instead of throwing.
        /// </summary>
        public IImageFilterSetting GetSeparatorItem(int index)
        {
            if (index < 0 || index >= items.Count)
            {
                return null;
            }
            return items[index];
        }

        /// <summary>
        /// Null when job separation is off, even if filters exist. For example, UseJobSeparation
        /// false with 3 filters still gives null.
        /// </summary>
        public IImageFilterSetting CurrentFilter
        {
            get
            {
                if (UseJobSeparation && FilterCount > 0)
                {
                    return GetSeparatorItem(0);
                }
                return null;
            }
        }

        public bool EnableCombineSameResult()
        {
            // When CurrentFilter is null, typeId is null and none of the comparisons match, so the
            // result is false.
            var typeId = CurrentFilter?.TypeId;
            if (typeId == BarcodeFilterSetting.GetTypeId()
                || typeId == OcrFilterSetting.GetTypeId()
                || typeId == FormFilterSetting.GetTypeId())
            {
                return true;
            }
            return false;
        }

        public void Load(string fileName)
        {
            var ini = new IniDocument();
            ini.Load(fileName);

            // Any nonzero value means true; a missing key reads as 0, which means false.
            UseJobSeparation = (ini.GetValueAsInt(SaveKey, UserJobSeparationKey, 0) != 0);
            DeleteSeparatorPage = (ini.GetValueAsInt(SaveKey, DeleteSeparatorPageKey, 0) != 0);
            DeleteBacksideOfSeparator = (ini.GetValueAsInt(SaveKey, DeleteBacksideOfSeparatorKey, 0) != 0);
            CombineSameResult = (ini.GetValueAsInt(SaveKey, CombineSameResultKey, 0) != 0);
            Action = (SeparatorAction)ini.GetValueAsInt(SaveKey, ActionKey, -1);

            int itemCountNumber = ini.GetValueAsInt(SaveKey, ItemCountKey, 0);
            // Clearing first means calling Load again replaces the filters instead of adding to
            // them.
            items.Clear();
            for (int index = 0; index < itemCountNumber; index++)
            {
                // The invariant culture keeps the index digits the same in every locale, giving
                // "JobSeparation.Item0", "JobSeparation.Item1" and so on.
                string section = "JobSeparation.Item" + index.ToString(CultureInfo.InvariantCulture);
                // A missing TypeId defaults to the empty Guid text, which parses to Guid.Empty and
                // is skipped; text that isn't a Guid makes the Guid constructor throw.
                string typeIdString = ini.GetValueAsString(section, TypeIdKey, Guid.Empty.ToString());
                Guid typeId = new Guid(typeIdString);
                if (typeId != Guid.Empty)
                {
                    // Unknown type ids make the factory return null and are skipped, so fewer
                    // filters can load than ItemCount says; the next Save then numbers the rest
                    // with no gaps.
                    var setting = SeparationFilterFactory.Create(typeId);
                    if (setting != null)
                    {
                        setting.Load(fileName, section);
                        items.Add(setting);
                    }
                }
            }

            // A child is created only if its own section exists; it reads through the prefixed
            // overload, which adds ".JobSeparation" back onto "JobSeparation.Child".
            var childSection = "JobSeparation.Child.JobSeparation";
            if (ini.HasSection(childSection))
            {
                Child = new JobSeparationSetting();
                Child.Load(fileName, "JobSeparation.Child");
            }
        }

        /// <summary>
        /// For example, parentSection "JobSeparation.Child" reads
        /// "JobSeparation.Child.JobSeparation", its filters from
        /// "JobSeparation.Child.JobSeparation.Item0" and so on, and a grandchild from
        /// "JobSeparation.Child.JobSeparation.Child.JobSeparation".
        /// </summary>
        internal void Load(string fileName, string parentSection)
        {
            var ini = new IniDocument();
            ini.Load(fileName);

            var section = parentSection + ".JobSeparation";
            UseJobSeparation = (ini.GetValueAsInt(section, UserJobSeparationKey, 0) != 0);
            DeleteSeparatorPage = (ini.GetValueAsInt(section, DeleteSeparatorPageKey, 0) != 0);
            DeleteBacksideOfSeparator = (ini.GetValueAsInt(section, DeleteBacksideOfSeparatorKey, 0) != 0);
            CombineSameResult = (ini.GetValueAsInt(section, CombineSameResultKey, 0) != 0);
            Action = (SeparatorAction)ini.GetValueAsInt(section, ActionKey, -1);

            int itemCountNumber = ini.GetValueAsInt(section, ItemCountKey, 0);
            items.Clear();
            for (int index = 0; index < itemCountNumber; index++)
            {
                var itemSection = parentSection + ".JobSeparation.Item" + index.ToString(CultureInfo.InvariantCulture);
                string typeIdString = ini.GetValueAsString(itemSection, TypeIdKey, Guid.Empty.ToString());
                Guid typeId = new Guid(typeIdString);
                if (typeId != Guid.Empty)
                {
                    var setting = SeparationFilterFactory.Create(typeId);
                    if (setting != null)
                    {
                        setting.Load(fileName, itemSection);
                        items.Add(setting);
                    }
                }
            }

            var childSection = section + ".Child.JobSeparation";
            if (ini.HasSection(childSection))
            {
                Child = new JobSeparationSetting();
                Child.Load(fileName, section + ".Child");
            }
        }

        public void Save(string fileName)
        {
            var ini = new IniDocument();
            // The existing file is loaded first, so sections this method does not set are written
            // back unchanged.
            ini.Load(fileName);

            ini.SetValueAsInt(SaveKey, UserJobSeparationKey, (UseJobSeparation ? 1 : 0));
            ini.SetValueAsInt(SaveKey, DeleteSeparatorPageKey, (DeleteSeparatorPage ? 1 : 0));
            ini.SetValueAsInt(SaveKey, DeleteBacksideOfSeparatorKey, (DeleteBacksideOfSeparator ? 1 : 0));
            ini.SetValueAsInt(SaveKey, CombineSameResultKey, (CombineSameResult ? 1 : 0));
            ini.SetValueAsInt(SaveKey, ActionKey, (int)Action);

            // Only the count decides how many item sections Load reads back, so old item sections
            // beyond it are ignored.
            ini.SetValueAsInt(SaveKey, ItemCountKey, items.Count);
            if (Child == null)
            {
                // A removed child's section would otherwise stay in the file and Load would bring
                // the child back.
                ini.DeleteSection("JobSeparation.Child.JobSeparation");
            }
            // The scalar values are written to the file here, before each filter and the child
            // save their own sections by file name.
            ini.Save(fileName);
            for (int index = 0; index < items.Count; index++)
            {
                var section = "JobSeparation.Item" + index.ToString(CultureInfo.InvariantCulture);
                items[index].Save(fileName, section);
            }

            // The child writes under "JobSeparation.Child", matching where Load looks for it.
            Child?.Save(fileName, "JobSeparation.Child");
        }

        /// <summary>
        /// Mirrors the top-level Save, with every section name built from the parent prefix passed
        /// in.
        /// </summary>
        internal void Save(string file, string parentSetction)
        {
            var ini = new IniDocument();
            ini.Load(file);

            var section = parentSetction + ".JobSeparation";

            ini.SetValueAsInt(section, UserJobSeparationKey, (UseJobSeparation ? 1 : 0));
            ini.SetValueAsInt(section, DeleteSeparatorPageKey, (DeleteSeparatorPage ? 1 : 0));
            ini.SetValueAsInt(section, DeleteBacksideOfSeparatorKey, (DeleteBacksideOfSeparator ? 1 : 0));
            ini.SetValueAsInt(section, CombineSameResultKey, (CombineSameResult ? 1 : 0));
            ini.SetValueAsInt(section, ActionKey, (int)Action);

            ini.SetValueAsInt(section, ItemCountKey, items.Count);
            if (Child == null)
            {
                // Removes this level's child section when there is no child, so a later Load does
                // not bring it back.
                ini.DeleteSection(section + ".Child.JobSeparation");
            }
            ini.Save(file);
            for (int index = 0; index < items.Count; index++)
            {
                var itemSection = parentSetction + ".JobSeparation.Item" + index.ToString(CultureInfo.InvariantCulture);
                items[index].Save(file, itemSection);
            }

            Child?.Save(file, section + ".Child");
        }

        /// <summary>
        /// Swaps the matching filter with the one at index 0. For example, [A, B, C] with C's id
        /// becomes [C, B, A]. An unknown id leaves the order unchanged.
        /// </summary>
        public void SelectFilter(Guid typeId)
        {
            for (int index = 0; index < items.Count; index++)
            {
                if (items[index].TypeId == typeId)
                {
                    if (index != 0)
                    {
                        if (FilterCount > 1)
                        {
                            var temp = items[index];
                            items[index] = items[0];
                            items[0] = temp;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first filter whose TypeId matches, or null if none does.
        /// </summary>
        public IImageFilterSetting GetItem(Guid typeId)
        {
            for (int index = 0; index < items.Count; index++)
            {
                if (items[index].TypeId == typeId)
                {
                    return items[index];
                }
            }
            return null;
        }

        /// <summary>
        /// Clears the settings collection of the current filter only, and only for barcode, OCR,
        /// passport and TD1Doc types. The child chain is still visited when this level has no
        /// current filter.
        /// </summary>
        public void RemoveTempImages()
        {
            var item = CurrentFilter;

            if (item?.TypeId == BarcodeFilterSetting.GetTypeId())
            {
                (item as BarcodeFilterSetting)?.BarcodeSettings.Clear();
            }

            if (item?.TypeId == OcrFilterSetting.GetTypeId())
            {
                (item as OcrFilterSetting)?.OcrSettings.Clear();
            }

            if (item?.TypeId == PassportFilterSetting.GetTypeId())
            {
                (item as PassportFilterSetting)?.PassportSettings.Clear();
            }

            if (item?.TypeId == TD1DocFilterSetting.GetTypeId())
            {
                (item as TD1DocFilterSetting)?.TD1DocSettings.Clear();
            }

            Child?.RemoveTempImages();
        }
    }
}
