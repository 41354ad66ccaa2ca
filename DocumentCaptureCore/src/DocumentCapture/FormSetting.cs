/*
 * Holds form-recognition options and a per-form enabled flag, and reads and writes them as keys of
 * one INI section. That section is "FormSetting" at the root or "<root>.FormSetting" when nested.
 * The file-based Load and Save overloads open the file, work out the section name and hand off to
 * the IniDocument overloads, which do the key mapping. Clone and the copy constructor duplicate
 * both the flags and the form map.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DocumentCapture
{
  public class FormSetting : IFileNameSetting, ICloneable
  {
    private const string KeyName = "FormSetting";

    /// <summary>
    /// フォームID - 有効フラグ
    /// </summary>
    private Dictionary<Guid, int> formEnableState = new Dictionary<Guid, int>();

    /// <summary>
    /// Defaults for a fresh setting; ShowConfirmationDialog stays false.
    /// </summary>
    public FormSetting()
    {
      this.Threashold = FormRecognitionThreashold.Middle;
      this.GenerateUnclassifiedForm = true;
      this.AutoRotation = true;
      this.DetectAll = true;
    }

    /// <summary>
    /// 認識の際のしきい値を設定します。。
    /// </summary>
    public FormRecognitionThreashold Threashold { get; set; }

    /// <summary>
    /// 未登録の原稿に対して、一時フォームを作成するか？
    /// </summary>
    public bool GenerateUnclassifiedForm { get; set; }

    public bool ShowConfirmationDialog { get; set; }

    public bool AutoRotation { get; set; }

    public bool DetectAll { get; set; }

    /// <summary>
    /// ファイルからインスタンスを構築する
    /// </summary>
    /// <param name="fileName"></param>
    public FormSetting(string fileName)
    {
      // Load overwrites these defaults, because it assigns all five properties and uses its own
      // fallback values for missing keys.
      this.Threashold = FormRecognitionThreashold.Middle;
      this.GenerateUnclassifiedForm = true;
      this.AutoRotation = true;
      this.DetectAll = true;
      this.LoadWithKey(fileName, KeyName);
    }

    /// <summary>
    /// An empty rootKey selects the root section. rootKey "Job" selects "Job.FormSetting", the same
    /// name that Save(string, string) writes.
    /// </summary>
    public void Load(string fileName, string rootKey)
    {
      this.LoadWithKey(fileName, string.IsNullOrEmpty(rootKey) ? KeyName : rootKey + ".FormSetting");
    }

    private void LoadWithKey(string fileName, string saveKey)
    {
      var ini = new IniDocument();
      ini.Load(fileName);
      this.Load(ini, saveKey);
    }

    /// <summary>
    /// Form entries read here are added to the existing map or overwrite matching ones. Entries
    /// already present but absent from the file are kept, so reloading without ClearEnableState
    /// merges.
    /// </summary>
    public void Load(IniDocument document, string sectionName)
    {
      // The stored integer is cast to the enum without a range check.
      this.Threashold = (FormRecognitionThreashold)document.GetValueAsInt(sectionName, "FormRecognitionThreashold", 1);
      this.GenerateUnclassifiedForm = document.GetValueAsInt(sectionName, "GenerateUnclassifiedForm", 1) > 0;
      this.ShowConfirmationDialog = document.GetValueAsInt(sectionName, "ShowConfirmationDialog", 0) > 0;
      this.AutoRotation = document.GetValueAsInt(sectionName, "AutoRotation", 1) > 0;
      this.DetectAll = document.GetValueAsInt(sectionName, "DetectAll", 1) > 0;
      var n = document.GetValueAsInt(sectionName, "FormCount", 0);
      for (int i = 0; i < n; i++)
      {
        try
        {
          // The Id and Enabled values of entry i are paired by the shared index, such as
          // "Form.0.Id" and "Form.0.Enabled". A missing or malformed Id makes the Guid constructor
          // throw, and the catch skips that entry.
          var id = new Guid(document.GetValueAsString(sectionName, "Form." + i.ToString(System.Globalization.CultureInfo.InvariantCulture) + ".Id", string.Empty));
          var enabled = document.GetValueAsInt(sectionName, "Form." + i.ToString(System.Globalization.CultureInfo.InvariantCulture) + ".Enabled", 0);
          this.formEnableState[id] = enabled;
        }
        catch
        {
        }
      }
    }

    /// <summary>
    /// ファイルから設定を読み込む
    /// </summary>
    public FormSetting(string fileName, string rootKey)
    {
      this.Threashold = FormRecognitionThreashold.Middle;
      this.GenerateUnclassifiedForm = true;
      this.AutoRotation = true;
      this.DetectAll = true;
      this.Load(fileName, rootKey);
    }

    /// <summary>
    /// The map entries are copied into this instance's own dictionary, so enabling or disabling
    /// forms on the copy leaves the source unchanged.
    /// </summary>
    public FormSetting(FormSetting formSetting)
    {
      this.Threashold = formSetting.Threashold;
      this.GenerateUnclassifiedForm = formSetting.GenerateUnclassifiedForm;
      this.AutoRotation = formSetting.AutoRotation;
      this.DetectAll = formSetting.DetectAll;
      this.ShowConfirmationDialog = formSetting.ShowConfirmationDialog;
      foreach (var id in formSetting.formEnableState.Keys)
      {
        this.formEnableState[id] = formSetting.formEnableState[id];
      }
    }

    /// <summary>
    /// ファイルに保存する
    /// </summary>
    /// <param name="fileName"></param>
    public void Save(string fileName)
    {
      this.Save(fileName, string.Empty);
    }

    public void Save(IniDocument document, string sectionName)
    {
      document.SetValueAsInt(sectionName, "GenerateUnclassifiedForm", this.GenerateUnclassifiedForm ? 1 : 0);
      document.SetValueAsInt(sectionName, "FormRecognitionThreashold", (int)this.Threashold);
      document.SetValueAsInt(sectionName, "ShowConfirmationDialog", this.ShowConfirmationDialog ? 1 : 0);
      document.SetValueAsInt(sectionName, "AutoRotation", this.AutoRotation ? 1 : 0);
      document.SetValueAsInt(sectionName, "DetectAll", this.DetectAll ? 1 : 0);
      // FormCount is the map size. Indexes 0 to FormCount-1 follow the dictionary's enumeration
      // order; Load does not depend on that order because each Id travels with its own Enabled
      // value.
      document.SetValueAsInt(sectionName, "FormCount", this.formEnableState.Count);

      int i = 0;
      foreach (var id in this.formEnableState.Keys)
      {
        document.SetValueAsString(sectionName, "Form." + i.ToString(System.Globalization.CultureInfo.InvariantCulture) + ".Id", id.ToString());
        document.SetValueAsInt(sectionName, "Form." + i.ToString(System.Globalization.CultureInfo.InvariantCulture) + ".Enabled", this.formEnableState[id]);
        i++;
      }
    }

    /// <summary>
    /// Lazily yields the ids that have any stored state, enabled or not. Changing the map during
    /// enumeration makes the dictionary enumerator throw.
    /// </summary>
    public System.Collections.Generic.IEnumerable<Guid> FormIDs
    {
      get
      {
        if (this.formEnableState == null)
        {
          yield break;
        }

        foreach (var id in this.formEnableState.Keys)
        {
          yield return id;
        }
      }
    }

    /// <summary>
    /// ファイルに保存する
    /// </summary>
    /// <param name="fileName"></param>
    public void Save(string fileName, string rootKey)
    {
      var ini = new IniDocument();
      ini.Load(fileName);

      // Section names follow the same rule as Load(string, string), so a save and a load with the
      // same rootKey meet in one section.
      string key = KeyName;
      if (!string.IsNullOrEmpty(rootKey))
      {
        key = rootKey + ".FormSetting";
      }

      this.Save(ini, key);

      ini.Save(fileName);
    }

    public bool GetEnableState(Guid formId)
    {
      // True only for a stored 1. An unknown form id, a stored 0, or any other integer read from
      // the file gives false.
      return this.formEnableState.ContainsKey(formId) && this.formEnableState[formId] == 1;
    }

    public void SetEnableState(Guid formId, bool enable)
    {
      this.formEnableState[formId] = enable ? 1 : 0;
    }

    public void ClearEnableState()
    {
      this.formEnableState.Clear();
    }

    /// <summary>
    /// Goes through the copy constructor, so the form map is duplicated rather than shared.
    /// </summary>
    public object Clone()
    {
      return new FormSetting(this);
    }
  }
}
