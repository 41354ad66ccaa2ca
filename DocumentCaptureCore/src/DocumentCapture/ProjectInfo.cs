/*
 * Describes one capture job: its scan profile, log settings, destination action, icon and display
 * order, read from an INI job file plus a .scp scan-setting file and a support folder named by the
 * job's Uid. The file constructor reads the keys in turn, and SaveProperties, called from the base
 * Save, writes them back and rebuilds the scan-setting path from the Uid. A second group of
 * methods checks whether a job's save, naming, job-separation and log settings need the enhanced
 * OCR license, and ConvertJobToStandardEdition rewrites many of those same settings. Deleting a
 * job moves its .jpg files to an image/<Id> folder, and a later save of a job with that Id moves
 * them back.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security;
using Mivolix.DocumentCaptureCore;
using Microsoft.Win32;

namespace DocumentCapture
{
	public class ProjectInfo : ProjectInfoBase
	{
		/// <summary>
		/// Extra key/value data for the action; created on the first SetAttchedActionProperties
		/// call and shared, not copied, by the copy constructor.
		/// </summary>
		private Dictionary<string, object> attachedActionProperties;

		public const int CustomJobIconIndex = -1;

		private const string LogSettingsSectionKey = "LogSettings";

		private const string LogOutputSettingsSectionKey = "LogOutputSettings";

		private const string LogSettings2SectionKey = "LogSettings2";

		private const string JobIconFileName = "icon.png";

		public ScanSetting ScanProfile { get; set; }

		public LogSetting LogSettings { get; set; }

		public LogSetting LogSettings2 { get; set; }

		public LogOutputSetting LogOutputSettings { get; set; }

		/// <summary>
		/// Path of the .scp scan profile; set by the file constructor and rebuilt from the Uid on
		/// every save.
		/// </summary>
		public string ScanSettingFile { get; protected set; }

		public string IconFile { get; set; }

		public bool Predefined { get; protected set; }

		public bool DeleteFileAfterSent { get; set; }

		public string AppRegKey { get; protected set; }

		public string AppExeName { get; protected set; }

		public string CmdOption { get; set; }

		public int ShowFlag { get; set; }

		public int OrderHint { get; set; }

		public bool PanelOperationLock { get; set; }

		/// <summary>
		/// True unless the action's Id is 900, in which case the program named through the registry
		/// must exist on disk.
		/// </summary>
		public bool IsActionValid
		{
			get
			{
				if (base.Action?.Id == 900)
				{
					return ValidateActionIsInstalled();
				}
				return true;
			}
		}

		/// <summary>
		/// Exact, case-sensitive match against display names as stored in the PDF LanguageName key;
		/// any other name, including null, gives false.
		/// </summary>
		private static bool IsLanguageSupportedOnlyKofax(string LanguageName)
		{
			if (LanguageName == "Arabic" || LanguageName == "Hebrew" || LanguageName == "Thai" || LanguageName == "Malay" || LanguageName == "Vietnamese" || LanguageName == "Serbian (Cyrillic)" || LanguageName == "Serbian (Latin)" || LanguageName == "Bulgarian" || LanguageName == "Slovenian" || LanguageName == "Croatian" || LanguageName == "Lithuanian" || LanguageName == "Bosnian (Latin)" || LanguageName == "Bosnian (Cyrillic)" || LanguageName == "Latvian" || LanguageName == "Estonian" || LanguageName == "Macedonian")
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// The same language set as the name check, as OcrLanguage values, used for OCR naming
		/// items and job-separation filters.
		/// </summary>
		private static bool IsOCRLanguageSupportedOnlyKofax(OcrLanguage lang)
		{
			if (lang == OcrLanguage.LNG_1BYTE_AR || lang == OcrLanguage.LNG_1BYTE_HE || lang == OcrLanguage.LNG_1BYTE_TH || lang == OcrLanguage.LNG_1BYTE_VI || lang == OcrLanguage.LNG_1BYTE_MS || lang == OcrLanguage.LNG_1BYTE_SRP_C || lang == OcrLanguage.LNG_1BYTE_SRP_L || lang == OcrLanguage.LNG_1BYTE_BUL || lang == OcrLanguage.LNG_1BYTE_SLN || lang == OcrLanguage.LNG_1BYTE_CRO || lang == OcrLanguage.LNG_1BYTE_LIT || lang == OcrLanguage.LNG_1BYTE_BOS_L || lang == OcrLanguage.LNG_1BYTE_BOS_C || lang == OcrLanguage.LNG_1BYTE_LAT || lang == OcrLanguage.LNG_1BYTE_EST || lang == OcrLanguage.LNG_1BYTE_MAC)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// A missing or unparsable HasSearchText value leaves result false, so searchable PDF then
		/// counts as off.
		/// </summary>
		private static bool IsSearchablePDFEnabled(SaveSetting setting)
		{
			bool.TryParse(setting.FileFormatSettings.GetData(SaveFormat.PDF, "HasSearchText", "false"), out var result);
			return result;
		}

		/// <summary>
		/// Falls back to English when the PDF settings have no LanguageName key.
		/// </summary>
		private static string GetSerachablePDFLanguageName(SaveSetting setting)
		{
			return setting.FileFormatSettings.GetData(SaveFormat.PDF, "LanguageName", "English");
		}

		/// <summary>
		/// Checks one save stream in order: office format, searchable PDF language, OCR naming
		/// items inside groups, then job-separation OCR filters; the first hit returns true, and a
		/// null setting returns false.
		/// </summary>
		private static bool IsEnhanceOCRLicenseRequiredSaveSettings(SaveSetting setting, bool canUseInternalOffice)
		{
			if (setting == null)
			{
				return false;
			}
			// Without internal office support, any PPTX, XLSX or DOCX output needs the license;
			// with it, only a LanguageSetting above 5120 does, so the default 256 passes and 6000
			// does not.
			if (!canUseInternalOffice)
			{
				if (setting.Format == SaveFormat.PPTX || setting.Format == SaveFormat.XLSX || setting.Format == SaveFormat.DOCX)
				{
					return true;
				}
			}
			else if ((setting.Format == SaveFormat.PPTX || setting.Format == SaveFormat.XLSX || setting.Format == SaveFormat.DOCX) && int.TryParse(setting.FileFormatSettings.GetData(setting.Format, "LanguageSetting", "256"), out var result) && result > 5120)
			{
				return true;
			}
			// Searchable PDF needs the license when its language is in the listed set or, for any
			// language, when the OCR component check fails.
			if (setting.Format == SaveFormat.PDF && IsSearchablePDFEnabled(setting))
			{
				string serachablePDFLanguageName = GetSerachablePDFLanguageName(setting);
				if (!string.IsNullOrEmpty(serachablePDFLanguageName) && (IsLanguageSupportedOnlyKofax(serachablePDFLanguageName) || !DocumentCaptureCore.OcrEngineConfiguration.IsSEC_OCRCompInstalled()))
				{
					return true;
				}
			}
			// Only items inside naming groups are inspected here; top-level OCR items are not
			// reached.
			foreach (INamingSchemeItem item in setting.FileNamingScheme.Items)
			{
				if (!(item is NamingGroupSchemeItem namingGroupSchemeItem))
				{
					continue;
				}
				foreach (INamingSchemeItem item2 in namingGroupSchemeItem.Items)
				{
					if (item2 is OcrCharacterNamingItem ocrCharacterNamingItem && IsOCRLanguageSupportedOnlyKofax(ocrCharacterNamingItem.OcrSettings.Language))
					{
						return true;
					}
				}
			}
			// Both the current filter and the child level's current filter are checked, and only
			// while job separation is on.
			if (setting.JobSeparationSettings?.UseJobSeparation ?? false)
			{
				if (setting.JobSeparationSettings.CurrentFilter is OcrFilterSetting ocrFilterSetting && IsOCRLanguageSupportedOnlyKofax(ocrFilterSetting.OcrSettings.Language))
				{
					return true;
				}
				if (setting.JobSeparationSettings.Child?.CurrentFilter is OcrFilterSetting ocrFilterSetting2 && IsOCRLanguageSupportedOnlyKofax(ocrFilterSetting2.OcrSettings.Language))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Simple-scan jobs never need the license; otherwise the second save stream counts only
		/// for multi-stream profiles, and any user index in LogSettings, or a per-document or
		/// file-name-based log output, also requires it.
		/// </summary>
		public bool IsEnhanceOCRLicenseRequired(bool canUseInternalOffice)
		{
			if (IsSimpleScan)
			{
				return false;
			}
			if (IsEnhanceOCRLicenseRequiredSaveSettings(ScanProfile.SaveSettings, canUseInternalOffice))
			{
				return true;
			}
			if (ScanProfile.IsMultiStream && IsEnhanceOCRLicenseRequiredSaveSettings(ScanProfile.SaveSettings2, canUseInternalOffice))
			{
				return true;
			}
			if (LogSettings.GetUserIndexList()?.Count > 0)
			{
				return true;
			}
			// A log per document, or a log name built from a file-name item at top level or inside
			// a group, needs the license.
			if (LogOutputSettings.CreateLog)
			{
				if (LogOutputSettings.LogUnit == LogOutputSetting.LogUnitIndex.Document)
				{
					return true;
				}
				foreach (INamingSchemeItem item in LogOutputSettings.FileNamingScheme.Items)
				{
					if (!(item is NamingGroupSchemeItem namingGroupSchemeItem))
					{
						if (item is FileNameNamingItem)
						{
							return true;
						}
						continue;
					}
					foreach (INamingSchemeItem item2 in namingGroupSchemeItem.Items)
					{
						if (item2 is FileNameNamingItem)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Resets LanguageSetting to 256 only when it parses to more than 5120; a missing key reads
		/// as 256 and is left alone.
		/// </summary>
		private static void ConvertToSupportedOfficeLanguage(SaveSetting setting, SaveFormat format)
		{
			if (int.TryParse(setting.FileFormatSettings.GetData(format, "LanguageSetting", "256"), out var result) && result > 5120)
			{
				setting.FileFormatSettings.SetData(format, "LanguageSetting", "256");
			}
		}

		/// <summary>
		/// Office output falls back to PDF without internal office support; the language reset runs
		/// for all three office formats whatever the current format, so stored settings of unused
		/// formats change too.
		/// </summary>
		private static void RemoveLicenseRequiredOfficeFunc(bool canUseInternalOffice, SaveSetting setting)
		{
			if (setting.Format == SaveFormat.PPTX || setting.Format == SaveFormat.XLSX || setting.Format == SaveFormat.DOCX)
			{
				if (!canUseInternalOffice)
				{
					setting.Format = SaveFormat.PDF;
				}
			}
			ConvertToSupportedOfficeLanguage(setting, SaveFormat.PPTX);
			ConvertToSupportedOfficeLanguage(setting, SaveFormat.XLSX);
			ConvertToSupportedOfficeLanguage(setting, SaveFormat.DOCX);
		}

		/// <summary>
		/// A listed language is replaced by English and search text stays on; any other language
		/// loses search text only if the OCR component check fails. HasSearchText is not read
		/// first, so these edits also reach non-searchable PDF settings.
		/// </summary>
		private static void RemoveLicenseRequiredPDFFunc(SaveSetting setting)
		{
			string serachablePDFLanguageName = GetSerachablePDFLanguageName(setting);
			if (!string.IsNullOrEmpty(serachablePDFLanguageName))
			{
				if (IsLanguageSupportedOnlyKofax(serachablePDFLanguageName))
				{
					setting.FileFormatSettings.SetData(SaveFormat.PDF, "LanguageName", "English");
				}
				else if (!DocumentCaptureCore.OcrEngineConfiguration.IsSEC_OCRCompInstalled())
				{
					setting.FileFormatSettings.SetData(SaveFormat.PDF, "HasSearchText", "false");
				}
			}
		}

		/// <summary>
		/// Changes both the entries in NameItemSettings and the items inside naming groups, so
		/// stored item settings and group members end up with the same language.
		/// </summary>
		private static void RemoveLicenseRequiredFileNameFunc(SaveSetting setting)
		{
			foreach (INamingSchemeItem value in setting.FileNamingScheme.NameItemSettings.Values)
			{
				if (value is OcrCharacterNamingItem ocrCharacterNamingItem && IsOCRLanguageSupportedOnlyKofax(ocrCharacterNamingItem.OcrSettings.Language))
				{
					ocrCharacterNamingItem.OcrSettings.Language = OcrLanguage.LNG_1BYTE_EN;
				}
			}
			foreach (INamingSchemeItem item in setting.FileNamingScheme.Items)
			{
				if (!(item is NamingGroupSchemeItem namingGroupSchemeItem))
				{
					continue;
				}
				foreach (INamingSchemeItem item2 in namingGroupSchemeItem.Items)
				{
					if (item2 is OcrCharacterNamingItem ocrCharacterNamingItem2 && IsOCRLanguageSupportedOnlyKofax(ocrCharacterNamingItem2.OcrSettings.Language))
					{
						ocrCharacterNamingItem2.OcrSettings.Language = OcrLanguage.LNG_1BYTE_EN;
					}
				}
			}
		}

		/// <summary>
		/// Finds the OCR filter by type id rather than taking the current filter, so it is changed
		/// even when another filter is selected; the child level is handled the same way.
		/// </summary>
		private static void RemoveLicenseRequiredJobSeparationFunc(SaveSetting setting)
		{
			if ((setting.JobSeparationSettings?.GetItem(OcrFilterSetting.GetTypeId()) as OcrFilterSetting) is OcrFilterSetting ocrFilterSetting && IsOCRLanguageSupportedOnlyKofax(ocrFilterSetting.OcrSettings.Language))
			{
				ocrFilterSetting.OcrSettings.Language = OcrLanguage.LNG_1BYTE_EN;
			}
			if ((setting.JobSeparationSettings?.Child?.GetItem(OcrFilterSetting.GetTypeId()) as OcrFilterSetting) is OcrFilterSetting ocrFilterSetting2 && IsOCRLanguageSupportedOnlyKofax(ocrFilterSetting2.OcrSettings.Language))
			{
				ocrFilterSetting2.OcrSettings.Language = OcrLanguage.LNG_1BYTE_EN;
			}
		}

		/// <summary>
		/// Applies the office, PDF, file-name and job-separation conversions to one save stream.
		/// </summary>
		private static void ConvertToStandardSaveSetting(bool canUseInternalOffice, SaveSetting setting)
		{
			RemoveLicenseRequiredOfficeFunc(canUseInternalOffice, setting);
			RemoveLicenseRequiredPDFFunc(setting);
			RemoveLicenseRequiredFileNameFunc(setting);
			RemoveLicenseRequiredJobSeparationFunc(setting);
		}

		/// <summary>
		/// Converts the primary stream, and the second only for multi-stream profiles, then clears
		/// user indexes, forces per-job logging and drops file-name log naming; every path returns
		/// false.
		/// </summary>
		public bool ConvertJobToStandardEdition(bool canUseInternalOffice)
		{
			ConvertToStandardSaveSetting(canUseInternalOffice, ScanProfile.SaveSettings);
			if (ScanProfile.IsMultiStream)
			{
				ConvertToStandardSaveSetting(canUseInternalOffice, ScanProfile.SaveSettings2);
			}
			LogSettings?.ResetUesrIndex();
			// Deleting index 0 until FilterCount reaches 0 empties the list; a null
			// UserIndexSettings makes the comparison false and skips the loop.
			while (ScanProfile.SaveSettings.UserIndexSettings?.FilterCount > 0)
			{
				ScanProfile.SaveSettings.UserIndexSettings.Delete(0);
			}
			LogSettings2?.ResetUesrIndex();
			while (ScanProfile.SaveSettings2?.UserIndexSettings?.FilterCount > 0)
			{
				ScanProfile.SaveSettings2.UserIndexSettings.Delete(0);
			}
			LogOutputSettings.LogUnit = LogOutputSetting.LogUnitIndex.Job;
			// flag records whether any file-name item exists at top level or in a group; the inner
			// break only leaves the group loop, so the check after it is what stops the outer
			// loop.
			bool flag = false;
			foreach (INamingSchemeItem item in LogOutputSettings.FileNamingScheme.Items)
			{
				if (!(item is NamingGroupSchemeItem namingGroupSchemeItem))
				{
					if (item is FileNameNamingItem)
					{
						flag = true;
						break;
					}
					continue;
				}
				foreach (INamingSchemeItem item2 in namingGroupSchemeItem.Items)
				{
					if (item2 is FileNameNamingItem)
					{
						flag = true;
						break;
					}
				}
				if (flag)
				{
					break;
				}
			}
			if (flag)
			{
				LogOutputSettings.ResetFileNamingScheme();
			}
			LogOutputSettings.DisableUserIndexOutput();
			return false;
		}

		public int JobIconIndex { get; set; }

		public int JobColorIndex { get; set; }

		public byte[] JobIconData { get; set; }

		public bool IsSimpleScan { get; set; }

		/// <summary>
		/// A new unsaved job with a default scan profile at resolution 200, automatic source, size,
		/// image type and orientation, type mask 3 and fresh log settings; LogSettings2 stays null.
		/// </summary>
		public ProjectInfo()
		{
			Predefined = false;
			ScanSettingFile = string.Empty;
			ScanProfile = new ScanSetting
			{
				ResolutionIndex = ResolutionIndex.Low,
				Resolution = 200,
				DocumentSource = DocumentSource.Auto,
				PaperSize = PaperSize.AutoDetect,
				ImageType = ImageType.Auto,
				InputOrientation = ScanOrientation.Auto
			};
			ProjectTypeMask = 3;
			LogSettings = new LogSetting();
			LogOutputSettings = new LogOutputSetting();
		}

		/// <summary>
		/// Copies from pi, but the base constructor draws a new Uid and ScanSettingFile is cleared,
		/// so saving the copy writes new files. Scan and log settings are rebuilt through their
		/// copy constructors, while JobIconData, Action and the attached property dictionary are
		/// shared references.
		/// </summary>
		public ProjectInfo(ProjectInfo pi)
			: base(pi)
		{
			ScanSettingFile = string.Empty;
			Predefined = pi.Predefined;
			CmdOption = pi.CmdOption;
			IconFile = pi.IconFile;
			ShowFlag = pi.ShowFlag;
			DeleteFileAfterSent = pi.DeleteFileAfterSent;
			ScanProfile = new ScanSetting(pi.ScanProfile);
			OrderHint = pi.OrderHint;
			LogSettings = new LogSetting(pi.LogSettings);
			LogOutputSettings = new LogOutputSetting(pi.LogOutputSettings);
			// A null LogSettings2 stays null in the copy.
			if (pi.LogSettings2 != null)
			{
				LogSettings2 = new LogSetting(pi.LogSettings2);
			}
			PanelOperationLock = pi.PanelOperationLock;
			JobIconIndex = pi.JobIconIndex;
			JobColorIndex = pi.JobColorIndex;
			JobIconData = pi.JobIconData;
			IsSimpleScan = pi.IsSimpleScan;
			attachedActionProperties = pi.attachedActionProperties;
		}

		/// <summary>
		/// Two-digit index in invariant culture: index 3 gives job03.png and index 12 gives
		/// job12.png.
		/// </summary>
		public static string GetJobIconPath(int jobIconIndex)
		{
			return Path.Combine(SpecialPath.JobIconFolder, "job" + jobIconIndex.ToString("D2", CultureInfo.InvariantCulture) + ".png");
		}

		/// <summary>
		/// The built-in job icons: the files job00.png, job01.png ... of the icon folder, up to
		/// the first number missing.
		/// </summary>
		public static string[] DefaultIconFileNames
		{
			get
			{
				var names = new System.Collections.Generic.List<string>();
				while (File.Exists(GetJobIconPath(names.Count)))
				{
					names.Add(Path.GetFileName(GetJobIconPath(names.Count)));
				}
				return names.ToArray();
			}
		}

		/// <summary>
		/// Probes the disk again on every read.
		/// </summary>
		public static int NumberJobIcon => DefaultIconFileNames.Length;

		/// <summary>
		/// Order matters: ProjectFile and Uid are set before the scan-setting fallback, caption and
		/// icon loading, which build paths from them. A missing ProjectUid yields a new random
		/// Guid.
		/// </summary>
		public ProjectInfo(string fileName, bool predfined)
		{
			Predefined = predfined;
			base.ProjectFile = fileName;
			IniDocument iniDocument = new IniDocument();
			iniDocument.Load(fileName);
			base.Id = iniDocument.GetValueAsInt(LaunchKey, "ProjectID", 0);
			base.Uid = new System.Guid(iniDocument.GetValueAsString(LaunchKey, "ProjectUid", System.Guid.NewGuid().ToString()));
			ActionProject action = new ActionProject
			{
				Id = iniDocument.GetValueAsInt(LaunchKey, "ActionID", 0),
				Uid = new System.Guid(iniDocument.GetValueAsString(ProjectInfoBase.EventLaunchKey, "ExtActionUid", System.Guid.Empty.ToString())),
				TypeId = new System.Guid(iniDocument.GetValueAsString(ProjectInfoBase.EventLaunchKey, "ExtActionTypeId", System.Guid.Empty.ToString()))
			};
			// A job saved with no destination (no type, ActionID -1) has no action.
			base.Action = action.TypeId == System.Guid.Empty && action.Id == NoActionId ? null : action;
			// Show and ProjectType are hex strings; Convert with base 16 accepts an optional 0x
			// prefix, so 0x1F gives 31.
			ShowFlag = System.Convert.ToInt32(iniDocument.GetValueAsString(LaunchKey, "Show", "0x0").Trim(), 16);
			base.ProjectTypeMask = System.Convert.ToInt32(iniDocument.GetValueAsString(LaunchKey, "ProjectType", "0x0").Trim(), 16);
			IsSimpleScan = iniDocument.GetValueAsInt(LaunchKey, "IsSimpleScan", 0) != 0;
			ScanSettingFile = iniDocument.GetValueAsString(LaunchKey, "ScanSetting", "");
			// With no ScanSetting key, <name>.scp beside the job file is tried first, then
			// <Uid>.scp.
			if (string.IsNullOrEmpty(ScanSettingFile))
			{
				ScanSettingFile = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName) + ".scp");
				if (!File.Exists(ScanSettingFile))
				{
					ScanSettingFile = Path.Combine(Path.GetDirectoryName(fileName), base.Uid.ToString() + ".scp");
				}
			}
			ScanProfile = new ScanSetting(ScanSettingFile, fileName);
			OrderHint = iniDocument.GetValueAsInt(LaunchKey, "OrderHint", 0);
			AppRegKey = iniDocument.GetValueAsString(ProjectInfoBase.EventLaunchKey, "Reg", "");
			AppExeName = iniDocument.GetValueAsString(ProjectInfoBase.EventLaunchKey, "Path", "");
			CmdOption = iniDocument.GetValueAsString(ProjectInfoBase.EventLaunchKey, "Option", "");
			DeleteFileAfterSent = iniDocument.GetValueAsInt(LaunchKey, "DeleteFileAfterSent", 0) != 0;
			LoadCaptionString(fileName);
			string directoryName = Path.GetDirectoryName(fileName);
			LoadIcon(fileName, iniDocument, directoryName);
			LogSettings = new LogSetting();
			LogSettings.Load(iniDocument, "LogSettings");
			LogOutputSettings = new LogOutputSetting();
			// Log output settings also receive the scan-setting path.
			LogOutputSettings.Load(iniDocument, "LogOutputSettings", ScanSettingFile);
			LogSettings2 = new LogSetting();
			LogSettings2.Load(iniDocument, "LogSettings2");
			PanelOperationLock = iniDocument.GetValueAsInt(LaunchKey, "PanelOperationLock", 0) != 0;
			JobIconIndex = iniDocument.GetValueAsInt(LaunchKey, "JobIconIndex", 0);
			JobColorIndex = iniDocument.GetValueAsInt(LaunchKey, "JobColorIndex", 0);
		}

		/// <summary>
		/// An empty Icon key falls back to icon.png in a folder named after the job file for
		/// predefined jobs, or to the shared custom-project icon otherwise; the job icon bytes are
		/// then loaded separately.
		/// </summary>
		private void LoadIcon(string fileName, IniDocument doc, string dir)
		{
			string iconFile = doc.GetValueAsString(LaunchKey, "Icon", "");
			if (string.IsNullOrEmpty(iconFile))
			{
				if (Predefined)
				{
					iconFile = dir + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(fileName) + "\\icon.png";
				}
				else
				{
					iconFile = SpecialPath.AppInfoFolder + "\\Custom Project\\icon.png";
				}
			}
			IconFile = iconFile;
			LoadJobIcon(dir);
		}

		/// <summary>
		/// Reads icon.png from the Uid support folder into JobIconData; a missing file leaves
		/// JobIconData as it was, and read errors are swallowed.
		/// </summary>
		private void LoadJobIcon(string dir)
		{
			string path = Path.Combine(base.SupportDataDirectory, "icon.png");
			if (!File.Exists(path))
			{
				return;
			}
			try
			{
				using FileStream fileStream = new FileStream(path, FileMode.Open);
				JobIconData = new byte[fileStream.Length];
				fileStream.Read(JobIconData, 0, (int)fileStream.Length);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Predefined jobs cannot be deleted. Removes the job file, scan settings, caption and
		/// icon, moves .jpg files aside through BackupImageFiles, then deletes the support folder.
		/// A non-recursive Directory.Delete succeeds only if the folder is empty by then, and an
		/// IOException silently ends the remaining steps.
		/// </summary>
		public void DeleteProjectFile()
		{
			if (Predefined)
			{
				throw new System.InvalidOperationException();
			}
			if (string.IsNullOrEmpty(ScanSettingFile) || string.IsNullOrEmpty(base.ProjectFile))
			{
				return;
			}
			try
			{
				File.Delete(base.ProjectFile);
				File.Delete(ScanSettingFile);
				ScanProfile.DeleteSetting(Path.GetDirectoryName(base.ProjectFile));
				if (File.Exists(base.CaptionFileName))
				{
					File.Delete(base.CaptionFileName);
				}
				// CaptionFileName lies in the support folder, so this is the support directory.
				string directoryName = Path.GetDirectoryName(base.CaptionFileName);
				string path = Path.Combine(base.SupportDataDirectory, "icon.png");
				if (File.Exists(path))
				{
					File.Delete(path);
				}
				BackupImageFiles();
				if (Directory.Exists(directoryName))
				{
					Directory.Delete(directoryName);
				}
			}
			catch (IOException)
			{
			}
		}

		/// <summary>
		/// Runs inside the base Save after ProjectFile is set. The scan-setting path is always
		/// rebuilt as &lt;Uid&gt;.scp beside the job file, so a job loaded from &lt;name&gt;.scp is
		/// saved in the Uid form.
		/// </summary>
		protected override void SaveProperties(IniDocument document)
		{
			base.SaveProperties(document);
			document.SetValueAsInt(LaunchKey, "OrderHint", OrderHint);
			document.SetValueAsInt(LaunchKey, "DeleteFileAfterSent", DeleteFileAfterSent ? 1 : 0);
			document.SetValueAsInt(LaunchKey, "IsSimpleScan", IsSimpleScan ? 1 : 0);
			document.SetValueAsString(ProjectInfoBase.EventLaunchKey, "Reg", AppRegKey);
			document.SetValueAsString(ProjectInfoBase.EventLaunchKey, "Path", AppExeName);
			document.SetValueAsString(ProjectInfoBase.EventLaunchKey, "Option", CmdOption);
			document.SetValueAsString(ProjectInfoBase.EventLaunchKey, "ProjectAppName", string.Empty);
			ScanSettingFile = Path.GetDirectoryName(base.ProjectFile) + Path.DirectorySeparatorChar + base.Uid.ToString() + ".scp";
			document.SetValueAsString(LaunchKey, "ScanSetting", ScanSettingFile);
			ScanProfile.Save(ScanSettingFile);
			// If a .ssf file sits next to the new scan settings, the job's <name>_merge.ssf is
			// deleted; failures are logged instead of thrown.
			if (!string.IsNullOrEmpty(ScanSettingFile))
			{
				try
				{
					if (File.Exists(Path.ChangeExtension(ScanSettingFile, ".ssf")))
					{
						string path = Path.Combine(Path.GetDirectoryName(base.ProjectFile), Path.GetFileNameWithoutExtension(base.ProjectFile) + "_merge.ssf");
						if (File.Exists(path))
						{
							File.Delete(path);
						}
					}
				}
				catch (System.Exception value)
				{
					DCPLog.Error(value);
				}
			}
			LogSettings?.Save(document, "LogSettings");
			LogOutputSettings?.Save(document, "LogOutputSettings", ScanSettingFile);
			LogSettings2?.Save(document, "LogSettings2");
			document.SetValueAsInt(LaunchKey, "PanelOperationLock", PanelOperationLock ? 1 : 0);
			document.SetValueAsInt(LaunchKey, "JobIconIndex", JobIconIndex);
			document.SetValueAsInt(LaunchKey, "JobColorIndex", JobColorIndex);
			// Icon and image files are written into the support folder, which the base Save
			// creates before calling this method.
			SaveJobIcon();
			RestoreImageFiles();
		}

		/// <summary>
		/// Overwrites icon.png whenever JobIconData is set; nothing is deleted when it is null.
		/// </summary>
		private void SaveJobIcon()
		{
			if (JobIconData != null)
			{
				using FileStream fileStream = new FileStream(Path.Combine(base.SupportDataDirectory, "icon.png"), FileMode.Create);
				fileStream.Write(JobIconData, 0, JobIconData.Length);
			}
		}

		/// <summary>
		/// AppRegKey is either a full registry key or "key,value"; with any other comma count the
		/// whole string is the key and its default value is read. The action counts as installed
		/// only if that value names an existing file; a missing key gives null, which File.Exists
		/// treats as false.
		/// </summary>
		private bool ValidateActionIsInstalled()
		{
			try
			{
				string keyName = AppRegKey;
				if (keyName == null)
				{
					return false;
				}
				string valueName = string.Empty;
				if (AppRegKey.IndexOf(',') >= 0)
				{
					string[] parts = AppRegKey.Split(',');
					if (parts.Length == 2)
					{
						keyName = parts[0];
						valueName = parts[1];
					}
				}
				return File.Exists((string)Registry.GetValue(keyName, valueName, string.Empty));
			}
			catch (SecurityException)
			{
				return false;
			}
		}

		/// <summary>
		/// A placeholder job labelled with the take-no-action resource, with Id 0, an empty Uid and
		/// type mask 1; it has no ProjectFile, so support-folder paths throw for it.
		/// </summary>
		public static ProjectInfo CreateNullProject()
		{
			return new ProjectInfo
			{
				Name = global::DocumentCaptureCore.Properties.Resources.Label_TakeNoAction,
				Predefined = true,
				Id = 0,
				Uid = System.Guid.Empty,
				ProjectTypeMask = 1
			};
		}

		/// <summary>
		/// Adds the value for key or overwrites the existing one.
		/// </summary>
		public void SetAttchedActionProperties(string key, object value)
		{
			if (attachedActionProperties == null)
			{
				attachedActionProperties = new Dictionary<string, object>();
			}
			attachedActionProperties[key] = value;
		}

		/// <summary>
		/// Lazy iterator over the live dictionary; adding properties while it is being enumerated
		/// throws.
		/// </summary>
		public IEnumerable<string> AttachedActionPropertyKeys
		{
			get
			{
				if (attachedActionProperties == null)
				{
					yield break;
				}
				foreach (string key in attachedActionProperties.Keys)
				{
					yield return key;
				}
			}
		}

		/// <summary>
		/// Returns null both for a missing key and for a stored null.
		/// </summary>
		public object GetAttachedActionProperty(string key)
		{
			if (attachedActionProperties == null)
			{
				return null;
			}
			if (attachedActionProperties.ContainsKey(key))
			{
				return attachedActionProperties[key];
			}
			return null;
		}

		/// <summary>
		/// Empties image/&lt;Id&gt; beside the job file, clearing file attributes first, then moves
		/// the support folder's .jpg files into it; any error silently stops the move.
		/// </summary>
		private void BackupImageFiles()
		{
			try
			{
				string backupDirectory = Path.Combine(base.TempDirectory + Path.DirectorySeparatorChar + base.Id);
				if (!Directory.Exists(backupDirectory))
				{
					Directory.CreateDirectory(backupDirectory);
				}
				else
				{
					string[] files = Directory.GetFiles(backupDirectory);
					foreach (string file in files)
					{
						File.SetAttributes(file, FileAttributes.Normal);
						File.Delete(file);
					}
				}
				DirectoryInfo directoryInfo = new DirectoryInfo(base.SupportDataDirectory);
				foreach (FileInfo fileInfo in directoryInfo.GetFiles())
				{
					if (fileInfo.Extension.ToLower().CompareTo(".jpg") == 0)
					{
						fileInfo.MoveTo(Path.Combine(new string[1]
						{
							backupDirectory + Path.DirectorySeparatorChar + fileInfo.Name
						}));
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Moves .jpg files from image/&lt;Id&gt; into the current support folder, deleting any
		/// whose name already exists there, then removes the backup folder, which fails if other
		/// files remain; all errors are ignored. Because the folder is keyed by Id, a job saved
		/// with a deleted job's Id picks up that job's images.
		/// </summary>
		private void RestoreImageFiles()
		{
			try
			{
				DirectoryInfo directoryInfo = new DirectoryInfo(Path.Combine(new string[1] { base.TempDirectory + Path.DirectorySeparatorChar + base.Id }));
				FileInfo[] files = directoryInfo.GetFiles();
				foreach (FileInfo fileInfo in files)
				{
					if (fileInfo.Extension.ToLower().CompareTo(".jpg") != 0)
					{
						continue;
					}
					string destination = Path.Combine(new string[1]
					{
						base.SupportDataDirectory + Path.DirectorySeparatorChar + fileInfo.Name
					});
					if (!File.Exists(destination))
					{
						fileInfo.MoveTo(destination);
					}
					else
					{
						fileInfo.Delete();
					}
				}
				directoryInfo.Delete();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Copies each .jpg from srcDir to dstDir; a file already present at the destination makes
		/// CopyTo throw, and it is skipped while the rest continue.
		/// </summary>
		public void CopyImageFiles(string srcDir, string dstDir)
		{
			try
			{
				DirectoryInfo directoryInfo = new DirectoryInfo(srcDir);
				FileInfo[] files = directoryInfo.GetFiles();
				foreach (FileInfo fileInfo in files)
				{
					if (fileInfo.Extension.ToLower().CompareTo(".jpg") != 0)
					{
						continue;
					}
					string destFileName = Path.Combine(new string[1]
					{
						dstDir + Path.DirectorySeparatorChar + fileInfo.Name
					});
					try
					{
						fileInfo.CopyTo(destFileName);
					}
					catch
					{
					}
				}
			}
			catch
			{
			}
		}
	}
}
