/*
 * Translates between a FileNamingScheme's stored settings, kept in NameItemSettings under fixed
 * slot GUIDs, and a working dictionary keyed by naming-item type ID. The Get methods fill the
 * dictionary in three passes: slots keyed by type ID, then items from Items, then the dedicated
 * slot GUIDs. Each pass writes under the same key, so a later find overwrites an earlier one. The
 * Set methods write working entries back into the dedicated slots. Folders have a second level
 * whose entries are keyed by the first-level FolderName GUIDs, so both levels share one dictionary
 * without clashing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DocumentCapture
{
    public static class NameItemHelper
    {
        /// <summary>
        /// Slot keys in NameItemSettings; the FileName keys are used by the file methods and the
        /// FolderName and FolderName2 keys by the folder methods.
        /// </summary>
        public static readonly Guid FileName_CounterItem = new Guid("{C165825A-D1E6-4805-BA11-F5C441853BB7}");
        public static readonly Guid FileName_DateItem = new Guid("{FA1A0002-2505-4517-ABC1-268CE6A49793}");
        public static readonly Guid FileName_BarcodeItem = new Guid("{28CBDB0C-AED8-440e-A5D5-C5AC49ECC5B6}");
        public static readonly Guid FileName_OcrItem = new Guid("{DDEF8280-F59B-4dd4-BFDA-5F9EC8305AD3}");
        public static readonly Guid FileName_FormItem = new Guid("{8617AB6F-7205-454f-9318-44C6A9832FAA}");
        public static readonly Guid FileName_FrontBackItem = new Guid("{F115E991-C131-F10A-83BD-97606B3706F2}");

        public static readonly Guid FolderName_CounterItem = new Guid("{6C684BE3-24E8-44a5-A541-1FD945A59C28}");
        public static readonly Guid FolderName_DateItem = new Guid("{86FB9C79-9418-4cee-9849-15D716107945}");

        public static readonly Guid FolderName2_CounterItem = new Guid("{EBC3F964-A7A1-449f-852A-15F98EFA215D}");
        public static readonly Guid FolderName2_DateItem = new Guid("{23EA2709-4F9F-4d9c-9F79-AF1E797E3117}");

        public static Dictionary<Guid, INamingSchemeItem> GetFileNameSettings(FileNamingScheme fileNamingScheme)
        {
            Dictionary<Guid, INamingSchemeItem> settings = new Dictionary<Guid, INamingSchemeItem>();

            // First pass: a setting stored under the item's own type ID. Example: if Counter has a
            // setting both here and under FileName_CounterItem, the later pass wins and the
            // dictionary holds the FileName_CounterItem value.
            AddSetting(fileNamingScheme, settings, DateTimeCharacterNamingItem.GetTypeId(), DateTimeCharacterNamingItem.GetTypeId());
            AddSetting(fileNamingScheme, settings, CounterCharacterNamingItem.GetTypeId(), CounterCharacterNamingItem.GetTypeId());

            // Second pass: file-level items from the scheme's Items. With false, the group-item
            // branch in AddSetting adds nothing.
            AddSetting(fileNamingScheme, settings, BarcodeCharacterNamingItem.GetTypeId(), false);
            AddSetting(fileNamingScheme, settings, OcrCharacterNamingItem.GetTypeId(), false);
            AddSetting(fileNamingScheme, settings, FormCharacterNamingItem.GetTypeId(), false);
            AddSetting(fileNamingScheme, settings, DateTimeCharacterNamingItem.GetTypeId(), false);
            AddSetting(fileNamingScheme, settings, CounterCharacterNamingItem.GetTypeId(), false);
            AddSetting(fileNamingScheme, settings, FrontBackCharacterNamingItem.GetTypeId(), false);

            // Third pass: the dedicated file-name slots, which override anything found earlier for
            // the same type.
            AddSetting(fileNamingScheme, settings, BarcodeCharacterNamingItem.GetTypeId(), FileName_BarcodeItem);
            AddSetting(fileNamingScheme, settings, OcrCharacterNamingItem.GetTypeId(), FileName_OcrItem);
            AddSetting(fileNamingScheme, settings, FormCharacterNamingItem.GetTypeId(), FileName_FormItem);
            AddSetting(fileNamingScheme, settings, DateTimeCharacterNamingItem.GetTypeId(), FileName_DateItem);
            AddSetting(fileNamingScheme, settings, CounterCharacterNamingItem.GetTypeId(), FileName_CounterItem);
            AddSetting(fileNamingScheme, settings, FrontBackCharacterNamingItem.GetTypeId(), FileName_FrontBackItem);

            return settings;
        }

        public static Dictionary<Guid, INamingSchemeItem> GetFolderNameSettings(FileNamingScheme fileNamingScheme)
        {
            Dictionary<Guid, INamingSchemeItem> settings = new Dictionary<Guid, INamingSchemeItem>();

            // Same three-pass order as for file names, but with directory items, the FolderName
            // slots, and then the second-level FolderName2 slots.
            AddSetting(fileNamingScheme, settings, DateTimeCharacterNamingItem.GetTypeId(), DateTimeCharacterNamingItem.GetTypeId());
            AddSetting(fileNamingScheme, settings, CounterCharacterNamingItem.GetTypeId(), CounterCharacterNamingItem.GetTypeId());

            AddSetting(fileNamingScheme, settings, DateTimeCharacterNamingItem.GetTypeId(), true);
            AddSetting(fileNamingScheme, settings, CounterCharacterNamingItem.GetTypeId(), true);

            AddSetting(fileNamingScheme, settings, DateTimeCharacterNamingItem.GetTypeId(), FolderName_DateItem);
            AddSetting(fileNamingScheme, settings, CounterCharacterNamingItem.GetTypeId(), FolderName_CounterItem);

            // Second-level values are keyed by the first-level slot GUIDs, not by type IDs, so
            // they sit beside the first-level entries.
            AddSetting(fileNamingScheme, settings, FolderName_DateItem, FolderName2_DateItem);
            AddSetting(fileNamingScheme, settings, FolderName_CounterItem, FolderName2_CounterItem);

            return settings;
        }

        /// <summary>
        /// Only keys present in nameSettings are written; missing ones leave the scheme's existing
        /// slot unchanged, and nothing is removed.
        /// </summary>
        public static void SetFileNameSettings(FileNamingScheme namingScheme, IDictionary<Guid, INamingSchemeItem> nameSettings)
        {
            SetNameSettings(namingScheme, nameSettings,
                BarcodeCharacterNamingItem.GetTypeId(),
                FileName_BarcodeItem);

            SetNameSettings(namingScheme, nameSettings,
                OcrCharacterNamingItem.GetTypeId(),
                FileName_OcrItem);

            SetNameSettings(namingScheme, nameSettings,
                FormCharacterNamingItem.GetTypeId(),
                FileName_FormItem);

            SetNameSettings(namingScheme, nameSettings,
                DateTimeCharacterNamingItem.GetTypeId(),
                FileName_DateItem);

            SetNameSettings(namingScheme, nameSettings,
                CounterCharacterNamingItem.GetTypeId(),
                FileName_CounterItem);

            SetNameSettings(namingScheme, nameSettings,
                FrontBackCharacterNamingItem.GetTypeId(),
                FileName_FrontBackItem);
        }

        /// <summary>
        /// Writes back to the same slots that the last two passes of GetFolderNameSettings read,
        /// including the second level under the FolderName keys.
        /// </summary>
        public static void SetFolderNameSettings(FileNamingScheme namingScheme, Dictionary<Guid, INamingSchemeItem> nameSettings)
        {
            SetNameSettings(namingScheme, nameSettings,
                DateTimeCharacterNamingItem.GetTypeId(),
                FolderName_DateItem);

            SetNameSettings(namingScheme, nameSettings,
                CounterCharacterNamingItem.GetTypeId(),
                FolderName_CounterItem);

            SetNameSettings(namingScheme, nameSettings,
                FolderName_DateItem,
                FolderName2_DateItem);

            SetNameSettings(namingScheme, nameSettings,
                FolderName_CounterItem,
                FolderName2_CounterItem);
        }

        /// <summary>
        /// Moves folder values into slot keys: type-ID entries go to the FolderName keys, and
        /// FolderName entries go to FolderName2 keys. If both arguments are the same dictionary,
        /// the first two copies overwrite the keys that the last two then read.
        /// </summary>
        internal static void SetFolder2NameSettings(Dictionary<Guid, INamingSchemeItem> fromDict, Dictionary<Guid, INamingSchemeItem> toDict)
        {
            CopyValue(fromDict, toDict,DateTimeCharacterNamingItem.GetTypeId(), FolderName_DateItem);
            CopyValue(fromDict, toDict, CounterCharacterNamingItem.GetTypeId(), FolderName_CounterItem);
            CopyValue(fromDict, toDict, FolderName_DateItem, FolderName2_DateItem);
            CopyValue(fromDict, toDict, FolderName_CounterItem, FolderName2_CounterItem);
        }

        private static void CopyValue(Dictionary<Guid, INamingSchemeItem> fromDict, Dictionary<Guid, INamingSchemeItem> toDict, Guid fromKey, Guid toKey)
        {
            // A missing source key leaves the target entry unchanged.
            if (fromDict.ContainsKey(fromKey))
            {
                toDict[toKey] = fromDict[fromKey];
            }
        }

        private static void SetNameSettings(FileNamingScheme namingScheme, IDictionary<Guid, INamingSchemeItem> nameSettings, Guid typeId, Guid settingsId)
        {
            if (nameSettings.ContainsKey(typeId))
            {
                // The indexer adds the slot or replaces its current value.
                namingScheme.NameItemSettings[settingsId] = nameSettings[typeId];
            }
        }

        private static void AddSetting(FileNamingScheme fileNamingScheme, Dictionary<Guid, INamingSchemeItem> settings, Guid typeId, Guid settingId)
        {
            // Copies the value stored under slot settingId into the working dictionary under
            // typeId, overwriting any earlier pass.
            if (fileNamingScheme.NameItemSettings.ContainsKey(settingId))
            {
                settings[typeId] = fileNamingScheme.NameItemSettings[settingId];
            }
        }

        private static void AddSetting(FileNamingScheme fileNamingScheme, Dictionary<Guid, INamingSchemeItem> settings, Guid typeId, bool isDirectory)
        {
            // Only the first item with a matching type and directory flag is used; later
            // duplicates are ignored.
            INamingSchemeItem plainItem = fileNamingScheme.Items.FirstOrDefault(i => i.TypeId == typeId && i.IsDirectory == isDirectory);
            if (plainItem != null)
            {
                settings[plainItem.TypeId] = plainItem;
            }

            // For directory lookups only, a matching child inside the first directory
            // NamingGroupSchemeItem is also taken and overwrites the plain item. The
            // null-conditional calls cover a missing group, a non-group cast, or a null Items
            // list.
            INamingSchemeItem groupItem = fileNamingScheme.Items.Where(i => i.TypeId == NamingGroupSchemeItem.GetTypeId() && (i.IsDirectory) && isDirectory)
                .Select(i => i as NamingGroupSchemeItem)?.FirstOrDefault()?.Items?.FirstOrDefault(gi => gi.TypeId == typeId);
            if (groupItem != null)
            {
                settings[groupItem.TypeId] = groupItem;
            }
        }
    }
}
