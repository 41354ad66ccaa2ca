/*
 * Holds an ordered list of naming items that together produce an output path, plus a map of per-id
 * item settings, and stores both in an INI document. ToString escapes each item's text and joins
 * the pieces: a directory item ends with a path separator, and a non-directory date-time item is
 * followed by an underscore. Save writes a header section with counts and a version, then one
 * section per item, then a hidden placeholder section after the last item, then one section per
 * setting. Load reads the same layout back and rebuilds each item through Create from its stored
 * TypeId. The nested overloads put a parent section and a dot in front of every section name, so
 * one file can hold several schemes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.IO;

namespace DocumentCapture
{
  /// <summary>
  /// ファイル名の命名規則を表すクラス
  /// </summary>
  public class FileNamingScheme
  {
    /// <summary>
    /// Shared by every instance. It holds one default instance of each known item type, which
    /// Create searches by TypeId to decide which concrete type to build. InitPrototype fills it
    /// once.
    /// </summary>
    private static List<INamingSchemeItem> itemPrototypes;
    /// <summary>
    /// Ordered parts of the name. The order sets both the text ToString produces and the index n of
    /// each "FileName.Item{n}" section that Save writes.
    /// </summary>
    private List<INamingSchemeItem> items = new List<INamingSchemeItem>();

    /// <summary>
    /// Name of the header section that holds ItemCount, the settings count and Version. Nested
    /// schemes use "&lt;parent&gt;.File Naming Scheme" instead.
    /// </summary>
    private const string SaveKey = "File Naming Scheme";
    private const string ItemCountKey = "ItemCount";
    private const string TypeIdKey = "TypeId";
    private const string FolderKey = "IsFolder";

    /// <summary>
    /// Keys for the NameItemSettings map. Each setting is written as its own numbered section, with
    /// its Guid stored under SettingId.
    /// </summary>
    private const string NameItemSettingsCountKey = "NameItemSettings.v2.Count";
    private const string NameItemIdKey = "SettingId";
    private const string FileNameItemKey = "FileName.Item";
    private const string NameItemSettingItemKey = "NameItemSettings.v2.Item";
    private const string VersionKey = "Version";
    /// <summary>
    /// Text that SetFormNameItem gives to form items.
    /// </summary>
    private const string DefaultFormName = "[Form]";

    public int Count
    {
      get
      {
        return this.items.Count;
      }
    }

    public int PageIndex { get; set; }

    /// <summary>
    /// itemのIDと設定のマッピング
    /// </summary>
    public Dictionary<Guid, INamingSchemeItem> NameItemSettings { get; set; } = new Dictionary<Guid, INamingSchemeItem>();

    /// <summary>
    /// Makes sure the shared prototype list exists before any item is created from a stored TypeId.
    /// </summary>
    public FileNamingScheme()
    {
      InitPrototype();
    }

    public IEnumerable<INamingSchemeItem> Items
    {
      get
      {
        return this.items;
      }
    }

    /// <summary>
    /// Deep copy: each item and each setting is cloned, so edits to the copy do not reach the
    /// source. Item order and setting ids are kept.
    /// </summary>
    public FileNamingScheme(FileNamingScheme fileNamingScheme)
    {
      foreach (var item in fileNamingScheme.items)
      {
        this.items.Add((INamingSchemeItem)item.Clone());
      }

      foreach (var id in fileNamingScheme.NameItemSettings.Keys)
      {
        this.NameItemSettings[id] = (INamingSchemeItem)fileNamingScheme.NameItemSettings[id].Clone();
      }
    }

    public void Add(INamingSchemeItem item)
    {
      this.items.Add(item);
    }

    /// <summary>
    /// Builds the relative output path from the items in order, escaping each item's text with the
    /// directory or file-name rules from PathUtility.
    /// </summary>
    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();

      int i = 0;
      INamingSchemeItem lastItem = null;
      foreach (INamingSchemeItem item in this.items)
      {
        string str = item.ToString();
        if (item.IsDirectory)
        {
          str = PathUtility.CreateEscasedDirectoryName(str);
        }
        else
        {
          str = PathUtility.CreateEscasedFileName(str);
        }

        // An underscore separates a non-directory date-time item from whatever follows it. For
        // example, date-time text D followed by counter text "001" gives "D_001", while the same
        // pair in the other order gives "001D".
        if (lastItem != null && !lastItem.IsDirectory && lastItem is DateTimeCharacterNamingItem)
        {
          if (i > 0)
          {
            sb.Append("_");
          }
        }

        sb.Append(str);

        // A directory item becomes a folder level. For example, a directory item "A" followed by a
        // file item "B" yields "A", a separator, then "B".
        if (item.IsDirectory)
        {
          sb.Append(Path.DirectorySeparatorChar);
        }

        lastItem = item;

        i++;
      }

      return sb.ToString();
    }

    /// <summary>
    /// Fills the shared list only on its first call; later calls and later instances reuse it.
    /// </summary>
    private static void InitPrototype()
    {
      if (itemPrototypes == null)
      {
        itemPrototypes = new List<INamingSchemeItem>()
        {
          new DateTimeCharacterNamingItem(DateTime.Now),
          new FixedStringCharacterNamingItem(false),
          new CounterCharacterNamingItem(3, 1),
          new BarcodeCharacterNamingItem(),
          new OcrCharacterNamingItem(),
          new FormCharacterNamingItem(),
          new NamingGroupSchemeItem(),
          new UserNameNamingItem(),
          new MachineNameNamingItem(),
          new JobNameNamingItem(),
          new FileNameNamingItem(),
          new FrontBackCharacterNamingItem()
        };
      }
    }

    /// <summary>
    /// Sets the form text on every top-level form item and on form items directly inside a group
    /// item. Deeper nesting is not visited, and any exception silently ends the walk.
    /// </summary>
    public void SetFormNameItem()
    {
      try
      {
        for (int i = 0; i < this.Count; i++)
        {
          var item = this.GetItem(i);
          if (item is NamingGroupSchemeItem nItem)
          {
            foreach (var value in nItem.Items)
            {
              (value as FormCharacterNamingItem)?.SetText(DefaultFormName);
            }
          }
          else
          {
            (item as FormCharacterNamingItem)?.SetText(DefaultFormName);
          }
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// ファイルに設定を保存する
    /// </summary>
    /// <param name="fileName"></param>
    public void Save(string fileName)
    {
      // Loads the file's existing contents first, so the values set below are applied on top of
      // them and the whole document is written back.
      IniDocument document = new IniDocument();
      document.Load(fileName);

      // The count includes the hidden placeholder written after the real items. With 3 items this
      // writes 4: sections Item0 to Item2 hold the items and Item3 holds the placeholder, which
      // Load reads and then drops.
      document.SetValueAsInt(SaveKey, ItemCountKey, this.items.Count + 1); // +1 is dummy value
      document.SetValueAsInt(SaveKey, NameItemSettingsCountKey, this.NameItemSettings.Count);
      document.SetValueAsString(SaveKey, VersionKey, "2.5");

      for (int i = 0; i < this.items.Count; i++)
      {
        var sectionName = FileNameItemKey + i.ToString(CultureInfo.InvariantCulture);
        var item = this.items[i];
        // The item writes its own keys first. TypeId and IsFolder are then set here, so every item
        // section carries the two keys Load needs to recreate it.
        item.Save(document, sectionName, fileName);
        document.SetValueAsString(sectionName, TypeIdKey, item.TypeId.ToString());
        document.SetValueAsInt(sectionName, FolderKey, item.IsDirectory ? 1 : 0);
      }

      // The placeholder goes at index items.Count, the slot that the +1 in ItemCount accounts for.
      this.SaveDummySection(document, null);

      {
        int i = 0;
        // The section index i is only the enumeration position. The setting's Guid is stored
        // separately under SettingId so Load can rebuild the map keys.
        foreach (var id in this.NameItemSettings.Keys)
        {
          var sectionName = NameItemSettingItemKey + i.ToString(CultureInfo.InvariantCulture);
          var item = this.NameItemSettings[id];
          item.Save(document, sectionName, fileName);
          document.SetValueAsString(sectionName, NameItemIdKey, id.ToString());
          document.SetValueAsString(sectionName, TypeIdKey, item.TypeId.ToString());
          document.SetValueAsInt(sectionName, FolderKey, item.IsDirectory ? 1 : 0);
          i++;
        }

        document.Save(fileName);
      }
    }

    /// <summary>
    /// 自動切り分けにおいて、画像（モノクロ、グレー変換対象）が選択されてない場合に
    /// カラーでも切り出せるように、ダミーの値をセクションに設定する。
    /// </summary>
    /// <param name="doc"></param>
    private void SaveDummySection(IniDocument doc, string parentSection)
    {
      // The placeholder is a fixed "img" text marked Hidden. AppendItem recognises hidden
      // fixed-string items and leaves them out of the loaded list.
      var item = new FixedStringCharacterNamingItem("img", false);
      item.Hidden = true;

      string sectionName = null;
      if (string.IsNullOrEmpty(parentSection))
      {
        // These names match GetFileNameItemSectionKeyName. For three items this gives
        // "FileName.Item3", or "Job.FileName.Item3" when nested.
        sectionName = FileNameItemKey + this.items.Count.ToString(CultureInfo.InvariantCulture);
      }
      else
      {
        sectionName = parentSection + ".FileName.Item" + this.items.Count.ToString(CultureInfo.InvariantCulture);
      }

      item.Save(doc, sectionName, string.Empty);
      doc.SetValueAsString(sectionName, TypeIdKey, item.TypeId.ToString());
      doc.SetValueAsInt(sectionName, FolderKey, item.IsDirectory ? 1 : 0);
    }

    /// <summary>
    /// ファイルに保存する
    /// </summary>
    /// <param name="file"></param>
    /// <param name="parentSection"></param>
    internal void Save(string @file, string parentSection)
    {
      // Uses the same layout as Save(string) with every section prefixed by the parent section and
      // a dot. For example, parent "Job" gives "Job.File Naming Scheme", "Job.FileName.Item0" and
      // "Job.NameItemSettings.v2.Item0".
      IniDocument document = new IniDocument();
      document.Load(@file);

      var section = parentSection + "." + SaveKey;
      document.SetValueAsInt(section, ItemCountKey, this.items.Count + 1); // +1 is dummy value
      document.SetValueAsInt(section, NameItemSettingsCountKey, this.NameItemSettings.Count);
      document.SetValueAsString(section, VersionKey, "2.5");

      for (int i = 0; i < this.items.Count; i++)
      {
        var subSection = parentSection + "." + FileNameItemKey + i.ToString(CultureInfo.InvariantCulture);
        var item = this.items[i];
        item.Save(document, subSection, file);
        document.SetValueAsString(subSection, TypeIdKey, item.TypeId.ToString());
        document.SetValueAsInt(subSection, FolderKey, item.IsDirectory ? 1 : 0);
      }

      this.SaveDummySection(document, parentSection);

      {
        int i = 0;
        foreach (var id in this.NameItemSettings.Keys)
        {
          var subSection = parentSection + "." + NameItemSettingItemKey + i.ToString(CultureInfo.InvariantCulture);
          var item = this.NameItemSettings[id];
          item.Save(document, subSection, file);
          document.SetValueAsString(subSection, NameItemIdKey, id.ToString());
          document.SetValueAsString(subSection, TypeIdKey, item.TypeId.ToString());
          document.SetValueAsInt(subSection, FolderKey, item.IsDirectory ? 1 : 0);
          i++;
        }
      }

      document.Save(file);
    }

    /// <summary>
    /// Items are loaded before settings. Each loader clears its collection first, so the result
    /// reflects only the file and not earlier state.
    /// </summary>
    public void Load(string fileName)
    {
      IniDocument document = new IniDocument();
      document.Load(fileName);

      this.LoadNameItems(null, document, fileName);
      this.LoadNameItemSettings(null, document, fileName);
    }

    internal void Load(string fileName, string parentSection)
    {
      IniDocument document = new IniDocument();
      document.Load(fileName);
      this.LoadNameItems(parentSection, document, fileName);
      this.LoadNameItemSettings(parentSection, document, fileName);
    }

    /// <summary>
    /// Adds one item rebuilt from its section. A Guid.Empty TypeId (key missing) and a TypeId with
    /// no matching prototype are both skipped without error.
    /// </summary>
    private void AppendItem(IniDocument doc, string sectionName, Guid typeId, string fileName)
    {
      if (typeId == Guid.Empty)
      {
        return;
      }

      var item = Create(typeId);
      if (item != null)
      {
        item.Load(doc, sectionName, fileName);

        // 自動切り分けの場合、画像がないケースで分割できるように、非表示のパーツを保存しているため
        // 分割時にはスキップする
        var fs = item as FixedStringCharacterNamingItem;
        // Any hidden fixed-string item is dropped wherever it sits, not only the trailing
        // placeholder.
        if (fs == null || !fs.Hidden)
        {
          this.items.Add(item);
        }
      }
    }

    private void LoadNameItems(string parentSection, IniDocument doc, string fileName)
    {
      var sectionName = GetFileNamingSectionName(parentSection);
      // A missing count reads as 0, which leaves the item list empty.
      var nameItemSettingsCount = doc.GetValueAsInt(sectionName, ItemCountKey, 0);
      this.items.Clear();
      for (int i = 0; i < nameItemSettingsCount; i++)
      {
        var subSection = GetFileNameItemSectionKeyName(parentSection, i);
        // Unlike the settings loop, there is no catch here. A TypeId string that is not a valid
        // Guid throws out of Load, leaving the items read so far in the list and the settings not
        // loaded.
        var typeId = new Guid(doc.GetValueAsString(subSection, TypeIdKey, Guid.Empty.ToString()));

        AppendItem(doc, subSection, typeId, fileName);
      }
    }

    /// <summary>
    /// Root and nested names differ only by the "&lt;parent&gt;." prefix. Index 2 gives
    /// "FileName.Item2", or "Job.FileName.Item2" when nested.
    /// </summary>
    private static string GetFileNameItemSectionKeyName(string parentSection, int index)
    {
      string sectionName = null;
      if (string.IsNullOrEmpty(parentSection))
      {
        sectionName = FileNameItemKey + index.ToString(CultureInfo.InvariantCulture);
      }
      else
      {
        sectionName = parentSection + ".FileName.Item" + index.ToString(CultureInfo.InvariantCulture);
      }

      return sectionName;
    }

    private void LoadNameItemSettings(string parentSection, IniDocument doc, string fileName)
    {
      var sectionName = GetFileNamingSectionName(parentSection);
      var nameItemSettingsCount = doc.GetValueAsInt(sectionName, NameItemSettingsCountKey, 0);
      this.NameItemSettings.Clear();
      for (int i = 0; i < nameItemSettingsCount; i++)
      {
        // Each entry is guarded on its own, so a malformed Guid or a failing item Load skips just
        // that setting.
        try
        {
          var subSection = GetNameItemSectionName(parentSection, i);
          var typeId = new Guid(doc.GetValueAsString(subSection, TypeIdKey, Guid.Empty.ToString()));
          if (typeId != Guid.Empty)
          {
            var item = Create(typeId);
            if (item != null)
            {
              item.Load(doc, subSection, fileName);
              // A missing SettingId becomes Guid.Empty. If two sections share a SettingId, only
              // the later one stays in the map.
              var settingId = new Guid(doc.GetValueAsString(subSection, NameItemIdKey, Guid.Empty.ToString()));
              this.NameItemSettings[settingId] = item;
            }
          }
        }
        catch
        {
        }
      }
    }

    private static string GetFileNamingSectionName(string parentSection)
    {
      string sectionName = null;
      if (string.IsNullOrEmpty(parentSection))
      {
        sectionName = SaveKey;
      }
      else
      {
        sectionName = parentSection + ".File Naming Scheme";
      }

      return sectionName;
    }

    private static string GetNameItemSectionName(string parentSection, int index)
    {
      string sectionName = null;
      if (string.IsNullOrEmpty(parentSection))
      {
        sectionName = NameItemSettingItemKey + index.ToString(CultureInfo.InvariantCulture);
      }
      else
      {
        sectionName = parentSection + ".NameItemSettings.v2.Item" + index.ToString(CultureInfo.InvariantCulture);
      }

      return sectionName;
    }

    /// <summary>
    /// Returns a fresh default instance of the matching prototype's type, not a copy of the
    /// prototype, so that type needs a public parameterless constructor for Activator. Returns null
    /// when no prototype has the TypeId.
    /// </summary>
    public static INamingSchemeItem Create(Guid typeId)
    {
      if (itemPrototypes == null)
      {
        InitPrototype();
      }

      foreach (var item in itemPrototypes)
      {
        if (item.TypeId == typeId)
        {
          return (INamingSchemeItem)Activator.CreateInstance(item.GetType());
        }
      }

      return null;
    }

    /// <summary>
    /// Valid indexes are 0 to Count-1. Anything else throws IndexOutOfRangeException rather than
    /// returning null.
    /// </summary>
    public INamingSchemeItem GetItem(int i)
    {
      if (i >= 0 && i < this.items.Count)
      {
        return this.items[i];
      }
      else
      {
        throw new IndexOutOfRangeException();
      }
    }

    /// <summary>
    /// Returns the first item with the given TypeId, or null when none matches. Later items of the
    /// same type cannot be reached through this method.
    /// </summary>
    public INamingSchemeItem GetItem(Guid typeId)
    {
      foreach (var item in this.items)
      {
        if (item.TypeId == typeId)
        {
          return item;
        }
      }

      return null;
    }

    /// <summary>
    /// 保持している一時的な画像情報（QRやOCRの設定で保持）を解放する。
    /// </summary>
    public void RemoveTempImages()
    {
      // Only the settings map is visited; barcode and OCR items in the item list are not cleared
      // here.
      foreach (var id in this.NameItemSettings.Keys)
      {
        var item = this.NameItemSettings[id];
        if (item.TypeId == BarcodeCharacterNamingItem.GetTypeId())
        {
          (item as BarcodeCharacterNamingItem)?.Clear();
        }

        if (item.TypeId == OcrCharacterNamingItem.GetTypeId())
        {
          (item as OcrCharacterNamingItem)?.Clear();
        }
      }
    }
  }
}
