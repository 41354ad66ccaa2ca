/*
 * Backs the job settings window, which edits one project through five panels: scan, save, index,
 * destination and confirm. Each panel has its own child view model, built from the project in a
 * fixed order. Their PropertyChanged events are forwarded or copied back into the project. Reading
 * Project copies the current scan and save settings into the project, so callers always see the
 * edited values. The class also validates the job name for WPF through IDataErrorInfo, checks
 * destination settings and file formats, loads job icons and builds a preview tree of the files a
 * job would write.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using Mivolix.Action;
using Mivolix.DocumentCaptureCore.ImagingCore;
using DocumentCapture.Properties;

namespace DocumentCapture
{
	public class JobSettingsWindowViewModel : IDataErrorInfo, INotifyPropertyChanged
	{
		internal enum PanelViewMode
		{
			Scan,
			Save,
			Index,
			Destination,
			Confirm,
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private PanelViewMode viewMode;

		public string HeaderTitle { get; set; }
		public string HeaderDescription { get; set; }

		/// <summary>
		/// Changing ViewMode does not call this, so callers refresh the header themselves after a
		/// Set*View call. Any value not listed falls through to the scan text. The two header
		/// properties are plain auto-properties, so both change events are raised by hand here.
		/// </summary>
		public void UpdateTitle()
		{
			switch (ViewMode)
			{
				case PanelViewMode.Scan:
				default:
					HeaderTitle = Resources.String_JobSetting_1Scan;
					HeaderDescription = Resources.String_JobSetting_1Scan_NavigationText;
					break;
				case PanelViewMode.Save:
					HeaderTitle = Resources.String_JobSetting_2Save;
					HeaderDescription = Resources.String_JobSetting_2Save_NavigationText;
					break;
				case PanelViewMode.Index:
					HeaderTitle = Resources.String_JobSetting_3Index;
					HeaderDescription = Resources.String_JobSetting_3Index_NavigationText;
					break;
				case PanelViewMode.Destination:
					HeaderTitle = Resources.String_JobSetting_4Send;
					HeaderDescription = Resources.String_JobSetting_4Send_NavigationText;
					break;
				case PanelViewMode.Confirm:
					HeaderTitle = Resources.String_JobSetting_5Confirm;
					HeaderDescription = Resources.String_JobSetting_5Confirm_NavigationText;
					break;
			}

			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HeaderTitle"));
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HeaderDescription"));
		}

		/// <summary>
		/// IDataErrorInfo entry point used by WPF binding. It reads the named property by
		/// reflection and runs DataAnnotations validation for that member alone, which for JobName
		/// reaches ValidateJobName through its CustomValidation attribute. Only the first error
		/// message is returned; null means the value is valid.
		/// </summary>
		public string this[string columnName]
		{
			get
			{
				var value = GetValue(columnName);
				var results = new List<ValidationResult>();
				var context = new ValidationContext(this)
				{
					MemberName = columnName
				};
				var isValid = Validator.TryValidateProperty(value, context, results);

				foreach (var result in results)
				{
					return result.ErrorMessage;
				}

				return null;
			}
		}

		public object GetValue(string propName)
		{
			return this.GetValue(propName, this);
		}

		/// <summary>
		/// The name must match a public instance property of the model's runtime type, because the
		/// result of GetProperty is used without a check.
		/// </summary>
		public object GetValue(string propName, object model)
		{
			if (model == null)
				throw new ArgumentNullException("model");
			var prop = model.GetType().GetProperty(
				propName,
				BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty
			);
			//パブリック・インスタンス・プロパティのゲッターを呼び出す
			return prop.GetValue(model);
		}

		/// <summary>
		/// スキャン設定ビューモデルを取得する。
		/// </summary>
		public ScanSettingsControlViewModel ScanSettingsViewModel { get; private set; }

		/// <summary>
		/// 保存設定ビューモデルを取得する。
		/// </summary>
		public SaveSettingsControlViewModel SaveSettingsViewModel { get; private set; }

		/// <summary>
		/// 分離・登録設定ビューモデルを取得する。
		/// </summary>
		public IndexSettingsControlViewModel IndexSettingsViewModel { get; private set; }

		/// <summary>
		/// 送信設定ビューモデルを取得する。
		/// </summary>
		public DestinationSettingsControlViewModel DestinationSettingsViewModel { get; private set; }

		/// <summary>
		/// 確認設定ビューモデルを取得する。
		/// </summary>
		public ConfirmSettingsControlViewModel ConfirmSettingsViewModel { get; private set; }

		/// <summary>
		/// Only the save view model exists here, created with a null device. The other child view
		/// models stay null, so the wrapper properties below fall back to defaults through their
		/// null-conditional reads.
		/// </summary>
		public JobSettingsWindowViewModel()
		{
			viewMode = PanelViewMode.Scan;
			SaveSettingsViewModel = new SaveSettingsControlViewModel(null);
			SaveSettingsViewModel.PropertyChanged += SaveSettingsViewModel_PropertyChanged;
		}

		/// <summary>
		/// The fields are assigned first because the Initialize methods read JobName, which comes
		/// from the project field. Save is built before Scan because InitializeScanViewModel calls
		/// SetMultiStreamMode, which reads and writes SaveSettingsViewModel.
		/// </summary>
		internal JobSettingsWindowViewModel(ProjectManager projectManager, ProjectInfo project, bool duplicate = false, bool newJob = false)
		{
			viewMode = PanelViewMode.Scan;
			this.projectManager = projectManager;
			this.project = project;

			InitializeSaveViewModel(projectManager, project, newJob);
			InitializeScanViewModel(projectManager, project, duplicate);
			InitializeIndexViewModel(projectManager, project);
			InitializeDestinationViewModel(projectManager, project);
			InitializeConfirmViewModel(projectManager, project);

			if (duplicate)
			{
				DuplicateJobSettings();
			}
		}

		private void InitializeScanViewModel(ProjectManager projectManager, ProjectInfo project, bool duplicate)
		{
			ScanSettingsViewModel = new ScanSettingsControlViewModel(projectManager?.Device, false)
			{
				IsProfileVisible = false,
				IsJobSettingsMode = true
			};

			if (project != null)
			{
				// The flag passed is true only when no existing project has this Id and the job is
				// not a duplicate; an empty project list also gives true.
				ScanSettingsViewModel.SetCurrentSettings(
					project.ScanProfile,
					!projectManager.Projects.Any(a => (a.Id == project.Id || duplicate)));

				SetMultiStreamMode();
			}

			ScanSettingsViewModel.PropertyChanged += ScanSettingsViewModel_PropertyChanged;
		}

		private void InitializeSaveViewModel(ProjectManager projectManager, ProjectInfo project, bool newJob = false)
		{
			SaveSettingsViewModel = new SaveSettingsControlViewModel(projectManager.Device)
			{
				IsJobSettingsMode = true,
				JobName = this.JobName,
				SaveSettings = project.ScanProfile.SaveSettings,
				SaveSettings2 = project.ScanProfile.SaveSettings2,
				HasPageIndex = ApplicationUtility.IsPageIndexSupported(projectManager?.Device)
			};

			SaveSettingsViewModel.PropertyChanged += SaveSettingsViewModel_PropertyChanged;

			if (newJob)
			{
				// For a new job the format setting version is stamped on the first save setting,
				// which SaveSettings reads from the save view model assigned just above.
				this.SaveSettings?.SetCurrentFileFormatSettingVersion();
			}
		}

		private void InitializeIndexViewModel(ProjectManager projectManager, ProjectInfo project)
		{
			IndexSettingsViewModel = new IndexSettingsControlViewModel(projectManager?.Device)
			{
				JobName = this.JobName,
				SaveSettings = project.ScanProfile.SaveSettings,
				LogSettings = project.LogSettings,
				LogOutputSettings = project.LogOutputSettings,
				IsAdvancedIndexFunctionSupported = projectManager.Device.IsAdvancedIndexFunctionSupported
			};

			IndexSettingsViewModel.PropertyChanged += IndexSettingsViewModel_PropertyChanged;
		}

		private void InitializeDestinationViewModel(ProjectManager projectManager, ProjectInfo project)
		{
			// Guid.Empty stands for a project with no action.
			DestinationSettingsViewModel = new DestinationSettingsControlViewModel(projectManager.ActionDataStore)
			{
				DeleteLocalFile = project.DeleteFileAfterSent,
				ActionTypeId = project.Action?.TypeId ?? Guid.Empty,
				ActionId = project.Action?.Uid ?? Guid.Empty,
				modelId = projectManager.Device.ModelId
			};

			DestinationSettingsViewModel.PropertyChanged += DestinationSettingsViewModel_PropertyChanged;
		}

		private void InitializeConfirmViewModel(ProjectManager projectManager, ProjectInfo project)
		{
			ConfirmSettingsViewModel = new ConfirmSettingsControlViewModel(projectManager?.Device)
			{
				IsPanelLocked = project.PanelOperationLock,
				Project = project,
			};

			ConfirmSettingsViewModel.PropertyChanged += ConfirmSettingsViewModel_PropertyChanged;
		}

		private void DuplicateJobSettings()
		{
			SaveSettingsViewModel.DuplicateImageData();
		}

		public void SetScanView()
		{
			ViewMode = PanelViewMode.Scan;
		}

		public void SetSaveView()
		{
			ViewMode = PanelViewMode.Save;
		}

		public void SetIndexView()
		{
			ViewMode = PanelViewMode.Index;
		}

		public void SetSendView()
		{
			ViewMode = PanelViewMode.Destination;
		}

		public void SetConfirmView()
		{
			ViewMode = PanelViewMode.Confirm;
		}

		internal PanelViewMode GetCurrentPanelView()
		{
			return ViewMode;
		}

		/// <summary>
		/// Keeps the second save setting in step with the scan mode. In multi-stream mode a missing
		/// one is created with ShowConfirmation and the file-format version taken from the first
		/// save setting, while an existing one is kept as is. Outside multi-stream mode it is
		/// dropped.
		/// </summary>
		private void SetMultiStreamMode()
		{
			if (ScanSettings.IsMultiStream)
			{
				if (SaveSettingsViewModel.SaveSettings2 == null)
				{// 作成
					SaveSettingsViewModel.SaveSettings2 = new SaveSetting(true);
					SaveSettingsViewModel.SaveSettings2.ShowConfirmation = SaveSettingsViewModel.SaveSettings.ShowConfirmation;
					SaveSettingsViewModel.SaveSettings2.SetCurrentFileFormatSettingVersion(SaveSettingsViewModel.SaveSettings);
				}
			}
			else
			{// 削除
				if (SaveSettingsViewModel.SaveSettings2 != null)
				{
					SaveSettingsViewModel.SaveSettings2 = null;
				}
			}
		}

		/// <summary>
		/// Rebuilds the icon list in this order: the project's custom icon (index -1) when
		/// selected, then each default icon whose file exists and loads, then two entries with no
		/// image and item types -1 and -2. Files that fail to load are skipped silently.
		/// SelectedJobIcon is raised because its lookup depends on the list.
		/// </summary>
		public void LoadJobIcons()
		{
			JobIcons.Clear();
			if (Project?.JobIconIndex == -1)
			{
				JobIcons.Add(new JobIconViewModel(-1, ApplicationUtility.LoadJobIconData(Project), 0));
			}
			for (int i = 0; i < ProjectInfo.DefaultIconFileNames.Length; i++)
			{
				var path = ProjectInfo.GetJobIconPath(i);
				if (File.Exists(path))
				{
					try
					{
						var bitmap = DcBitmapFactory.CreateBitmap(path).Bitmap;
						if (bitmap != null)
						{
							JobIcons.Add(new JobIconViewModel(i, bitmap, 0));
						}
					}
					catch { }
				}
			}
			JobIcons.Add(new JobIconViewModel(0, null, -1));
			JobIcons.Add(new JobIconViewModel(0, null, -2));
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedJobIcon"));
		}

		private const int MaxJobNameNumber = 30;

		/// <summary>
		/// Static so that CustomValidation can call it; it acts only when the context object is
		/// this view model. A blank or whitespace-only name gives the instruction message, and a
		/// name used by another project gives the duplicate message.
		/// </summary>
		public static ValidationResult ValidateJobName(string value, ValidationContext context)
		{
			var obj = context?.ObjectInstance as JobSettingsWindowViewModel;
			if (obj != null)
			{
				if (string.IsNullOrEmpty(obj.JobName?.Trim()))
				{
					return new ValidationResult(Resources.String_NameInstruction);
				}
				else if (HasSameName(obj.ProjectManager, obj.Project))
				{
					return new ValidationResult(Resources.Message_SameNameExist);
				}
			}
			return ValidationResult.Success;
		}

		/// <summary>
		/// Compares the trimmed name exactly against every non-predefined project whose Id differs,
		/// so the project never clashes with itself.
		/// </summary>
		private static bool HasSameName(ProjectManager projectManager, ProjectInfo project)
		{
			var newName = project.Name.Trim();
			return projectManager.Projects.Any(pi => !pi.Predefined && pi.Name == newName && !(pi.Id == project.Id));
		}

		/// <summary>
		/// Every scan change is forwarded as ScanSettings and re-evaluates multi-stream mode.
		/// HasBacksidePage is updated only for DocumentSource changes, and becomes true when the
		/// source value equals 3.
		/// </summary>
		private void ScanSettingsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ScanSettings"));

			if (e.PropertyName == "DocumentSource")
			{
				SaveSettingsViewModel.HasBacksidePage = ScanSettingsViewModel.DocumentSource.Value == 3;
			}
			SetMultiStreamMode();
		}

		/// <summary>
		/// Every save change is forwarded as SaveSettings and FileName, since the file name preview
		/// depends on the save settings. Reading Project first replaces the scan profile with the
		/// scan view model's setting, so SaveSettings2 is stored on that object.
		/// </summary>
		private void SaveSettingsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SaveSettings"));
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FileName"));

			if (e.PropertyName == "SaveSettings2")
			{// マルチストリーム設定は保持するので作る
				Project.ScanProfile.SaveSettings2 = SaveSettingsViewModel.SaveSettings2;
			}
		}

		private void IndexSettingsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
		}

		private void DestinationSettingsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// A destination type change also refreshes DestinationSettingName, because the setting
			// shown depends on the type.
			if (e.PropertyName == "DestinationTypeName")
			{
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DestinationTypeName"));
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DestinationSettingName"));
			}
			if (e.PropertyName == "DestinationSettingName")
			{
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DestinationSettingName"));
			}
		}

		/// <summary>
		/// Any confirm change, whatever its name, copies the panel lock flag into the project.
		/// </summary>
		private void ConfirmSettingsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (Project != null)
			{
				Project.PanelOperationLock = ConfirmSettingsViewModel.IsPanelLocked;
			}
		}

		/// <summary>
		/// Joins the supported formats with " ,", so two formats such as Pdf and Tiff read "Pdf
		/// ,Tiff", then shows them in the localized format error message.
		/// </summary>
		private void ShowFileFormatError(Window window, SaveFormat[] fileFormats)
		{
			string formats = string.Empty;
			foreach (var format in fileFormats)
			{
				formats += formats.Length == 0 ? format.ToString() : " ," + format.ToString();
			}

			string message = string.Format(CultureInfo.CurrentCulture, Resources.Message_FormatError, formats);
			MessageBox.Show(window,
					message,
					Resources.String_AppName,
					MessageBoxButton.OK,
					MessageBoxImage.Asterisk,
					MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions());
		}

		internal bool IsValidFormat(Window window)
		{
			// The manager is looked up by the project's action type, or by Guid.Empty when there
			// is no action; its supported formats are only used for the error text.
			ActionManager manager = this.projectManager.ActionDataStore.GetActionManager(this.Project.Action?.TypeId ?? Guid.Empty);
			SaveFormat[] fileFormats = manager?.GetSupportedFileFormat();

			// Only the format of the first save setting is checked against the destination; a job
			// with no destination saves in any format.
			if (manager != null && !manager.IsSupported(project.ScanProfile.SaveSettings.Format))
			{
				ShowFileFormatError(window, fileFormats);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Maps an action type id to a check on the created action and the message to show. Each
		/// predicate reads properties by name through reflection and returns true when the settings
		/// are incomplete. The first treats a missing or empty ItemId as incomplete, the second an
		/// empty Folder when IsRootFolder is false.
		/// </summary>
		public readonly List<DestinationInfo> DestinationList = new List<DestinationInfo>()
		{
			new DestinationInfo(
				Guid.Parse("7A824824-E3E6-4BEF-A7CD-514E37C8F7F2"),
				obj => string.IsNullOrEmpty(obj.GetType().GetProperty("ItemId")?.GetValue(obj)?.ToString()),
				Resources.Message_NoSelectSettingExist + "\n" + Resources.Message_ConfirmSaveJob),
			new DestinationInfo(
				Guid.Parse("D6E2B268-AF8F-4BA2-B7B3-6931466675E1"),
				obj =>
				{
					var folder = obj.GetType().GetProperty("Folder")?.GetValue(obj)?.ToString();
					var isRootFolder = (bool)obj.GetType().GetProperty("IsRootFolder")?.GetValue(obj);
					return string.IsNullOrEmpty(folder) && !isRootFolder;
				},
				Resources.Message_NoSpecifySettingExist + "\n" + Resources.Message_ConfirmSaveJob2),
		};

		/// <summary>
		/// An empty string means there is nothing to report. This happens when there is no action,
		/// no manager, the action cannot be created, the type has no DestinationInfo, or its check
		/// finds nothing. Otherwise the entry's message is returned.
		/// </summary>
		internal string ValidateActionSettings()
		{
			if (this.Project?.Action == null)
			{
				return string.Empty;
			}

			ActionManager manager = this.projectManager.ActionDataStore.GetActionManager(this.Project.Action.TypeId);
			if (manager == null)
			{
				return string.Empty;
			}

			IAction action = this.projectManager.ActionDataStore.CreateAction(
				manager.TypeId, this.Project.Action.Uid);
			if (action == null)
			{
				return string.Empty;
			}

			var destinationInfo = DestinationList.FirstOrDefault(di => di.Guid == this.Project?.Action.TypeId);
			if (destinationInfo != null)
			{
				if (destinationInfo.ValidateSettings(action))
				{
					return destinationInfo.ValidateErrorMessage;
				}
			}

			return string.Empty;
		}

		public class DestinationInfo
		{
			public Guid Guid { get; private set; }

			public Func<IAction, Boolean> ValidateAction { get; private set; }

			public string ValidateErrorMessage { get; private set; }

			public DestinationInfo(Guid guid, Func<IAction, bool> validateAction, string validateErrorMessage)
			{
				this.Guid = guid;
				this.ValidateAction = validateAction;
				this.ValidateErrorMessage = validateErrorMessage;
			}

			/// <summary>
			/// True means the action's settings are incomplete and ValidateErrorMessage applies.
			/// </summary>
			public bool ValidateSettings(IAction obj)
			{
				return ValidateAction.Invoke(obj);
			}
		}

		/// <summary>
		/// A value type, so SelectedJobIcon's FirstOrDefault returns a default entry (index 0, no
		/// image) when nothing matches.
		/// </summary>
		public struct JobIconViewModel
		{
			public JobIconViewModel(int iconIndex, ImageSource imageSource, int itemType)
			{
				Icon = imageSource;
				ItemType = itemType;
				IconIndex = iconIndex;
			}

			public int ItemType { get; set; }
			public ImageSource Icon { get; set; }
			public int IconIndex { get; set; }
		}

		public ObservableCollection<JobIconViewModel> JobIcons { get; private set; } = new ObservableCollection<JobIconViewModel>();

		public JobIconViewModel SelectedJobIcon
		{
			get 
			{ 
				// The first entry whose IconIndex equals the project's index wins. For index 0
				// this is the default icon 0 when it loaded, otherwise the trailing entry with
				// item type -1, which also carries index 0.
				return JobIcons.FirstOrDefault(i => i.IconIndex == Project?.JobIconIndex); 
			}
			set 
			{ 
				if(Project != null) 
				{ 
					Project.JobIconIndex = value.IconIndex; 
				} 
			}
		}

		/// <summary>
		/// Whole-object errors are never reported; validation is per property through the indexer.
		/// </summary>
		public string Error => null;

		/// <summary>
		/// Exactly one of these five flags is true at a time, matching the current panel.
		/// </summary>
		public bool IsScanSettingsPanelVisible => viewMode == PanelViewMode.Scan;
		public bool IsSaveSettingsPanelVisible => viewMode == PanelViewMode.Save;
		public bool IsIndexSettingsPanelVisible => viewMode == PanelViewMode.Index;
		public bool IsDestinationSettingsPanelVisible => viewMode == PanelViewMode.Destination;
		public bool IsConfirmSettingsPanelVisible => viewMode == PanelViewMode.Confirm;

		private PanelViewMode ViewMode
		{
			get { return viewMode; }
			// All five visibility flags are raised on every change, because the flag that was true
			// and the one that becomes true both change.
			set
			{
				viewMode = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsScanSettingsPanelVisible"));
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSaveSettingsPanelVisible"));
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsIndexSettingsPanelVisible"));
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsDestinationSettingsPanelVisible"));
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsConfirmSettingsPanelVisible"));
			}
		}


		private ProjectManager projectManager;
		internal ProjectManager ProjectManager { get { return projectManager; } }

		private ProjectInfo project;

		[CustomValidation(typeof(JobSettingsWindowViewModel), "ValidateJobName")]
		public string JobName
		{
			get
			{
				return (project as ProjectInfoBase)?.Name ?? string.Empty;
			}
			// A name over 30 characters throws before anything changes. The save view model
			// receives the name even without a project, but change events are raised only when a
			// project exists.
			set
			{
				if (value.Length > MaxJobNameNumber)
				{
					throw new ArgumentException();
				}
				if (SaveSettingsViewModel != null)
				{
					SaveSettingsViewModel.JobName = value;
				}
				if (Project != null)
				{
					Project.Name = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("JobName"));
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HasValidJobName"));
				}
			}
		}

		/// <summary>
		/// The same blank and duplicate rules as ValidateJobName plus the 30-character limit,
		/// exposed as a single bindable flag. The length is measured on the untrimmed name.
		/// </summary>
		public bool HasValidJobName
		{
			get
			{
				return !string.IsNullOrEmpty(Project?.Name?.Trim()) &&
				!HasSameName(this.ProjectManager, this.Project) &&
				Project?.Name?.Length <= MaxJobNameNumber;
			}
		}

		public SaveSetting SaveSettings
		{
			// Without a save view model a new default SaveSetting is returned on each read, and
			// edits made to it are not kept.
			get { return this.SaveSettingsViewModel?.SaveSettings ?? new SaveSetting(); }
		}

		public ScanSetting ScanSettings
		{
			get { return this.ScanSettingsViewModel?.ScanSetting ?? new ScanSetting(); }
		}

		public string FileName
		{
			get { return this.SaveSettingsViewModel?.FileName ?? string.Empty; }
		}

		/// <summary>
		/// Each read pushes the scan view model's setting and the first save setting into the
		/// project, so it reflects the panels' current edits. Exceptions raised while copying are
		/// swallowed and the project is returned unchanged.
		/// </summary>
		public ProjectInfo Project
		{
			get
			{
				if (project != null)
				{
					try
					{
						project.ScanProfile = ScanSettingsViewModel.ScanSetting;
						project.ScanProfile.SaveSettings = SaveSettingsViewModel.SaveSettings;
					}
					catch { }
				}
				return project;
			}
		}

		public string DestinationTypeName
		{
			get { return DestinationSettingsViewModel?.DestinationTypeName; }
		}

		public string DestinationSettingName
		{
			get { return DestinationSettingsViewModel?.DestinationSettingName; }
		}

		/// <summary>
		/// A tree node that is also a collection; the preview adds nodes to the root collection and
		/// nests each node's children in a separate Children collection.
		/// </summary>
		public class VirtualFile : ObservableCollection<VirtualFile>
		{
			public VirtualFile()
			{
			}

			public VirtualFile(string filename, string image)
			{
				Filename = filename;
				Image = image;
			}

			public string Filename { get; set; }
			public string Image { get; set; }
			public VirtualFile Children { get; set; }
		}

		public VirtualFile VirtualFiles { get; set; } = new VirtualFile();

		/// <summary>
		/// Rebuilds the preview tree with two top-level nodes: the save folder holding sample
		/// files, and a node for an index log kept in a custom folder, which stays empty otherwise.
		/// Single-page formats show two sample files and multi-page formats one. For example, a
		/// multi-page PDF with no separation and no index gives the save folder containing only
		/// "file.pdf".
		/// </summary>
		public void UpdateVirtualFileView()
		{
			VirtualFiles.Clear();
			string rootFolder = SaveSettings.GetSaveFolder();
			bool isMultiFile = false;
			string objName = "page";
			// The extension comes from the previewed file name, so "scan.pdf" gives ".pdf" and the
			// samples read "page.pdf" or "file.pdf".
			string ext = Path.GetExtension(FileName);
			bool isSeparate = SaveSettings.JobSeparationSettings.UseJobSeparation;
			var filter = SaveSettings.JobSeparationSettings.CurrentFilter;
			bool usingFolderSeparation = false;
			bool usingFolderName = false;
			string folderName = "folder";
			string fileIcon = "Resources/i_job_page.png";
			bool outputIndex = IndexSettingsViewModel.OutputIndex;
			var mainFolder = new VirtualFile(rootFolder, "Resources/i_job_folder.png");

			isMultiFile = SaveSettings.IsMultiPageFormat;
			if (isMultiFile)
			{
				objName = "file";
			}
			// Counter, barcode or OCR naming items marked as directories make folder names vary
			// per document, which the preview shows with a second sample folder. Inside a group,
			// the group's own IsDirectory flag decides, not the inner item's.
			foreach(var item in SaveSettings.FileNamingScheme.Items)
			{
				if(item is NamingGroupSchemeItem)
				{//グループ内を再チェック
					foreach(var inner in (item as NamingGroupSchemeItem).Items)
					{
						if (inner is CounterCharacterNamingItem ||
							inner is BarcodeCharacterNamingItem ||
							inner is OcrCharacterNamingItem)
						{
							if(item.IsDirectory) { usingFolderName = true; }
						}
					}
					continue;
				}
				if (item is CounterCharacterNamingItem ||
					item is BarcodeCharacterNamingItem ||
					item is OcrCharacterNamingItem    )
				{
					if (item.IsDirectory) { usingFolderName = true; }
				}
			}
			

			// ジョブ分離かつジョブ分離設定が存在するなら
			if (isSeparate && filter != null)
			{
				usingFolderSeparation = SaveSettings.JobSeparationSettings.Action == SeparatorAction.CreateFolder;
				
				if (usingFolderSeparation)
				{
					// With varying folder names the placeholder "folder" is shown; otherwise the
					// name is taken from SaveSettingsViewModel.FolderName.
					folderName = usingFolderName ? "folder" : SaveSettingsViewModel.FolderName.FirstOrDefault()?.ToString();
				}

				if (filter != null)
				{
					fileIcon = getSeparationIcon(filter.TypeId);
				}

			}

			string sampleFile = objName + ext;
			var file = new VirtualFile()
			{
				Filename = sampleFile,
				Image = fileIcon
			};
			var multifile = new VirtualFile()
			{
				Filename = sampleFile,
				Image = fileIcon
			};
			if (usingFolderSeparation)
			{
				//フォルダ名をユーザー設定か、インデックス値にする
				var sampleFolder = new VirtualFile()
				{
					Filename = folderName,
					Image = "Resources/i_job_folder.png"
				};
				mainFolder.Children = new VirtualFile();
				mainFolder.Children.Add(sampleFolder);

				//ひとつめのファイル
				sampleFolder.Children = new VirtualFile();
				sampleFolder.Children.Add(file);
				if (!isMultiFile)
				{
					sampleFolder.Children.Add(multifile);
				}

				if (usingFolderName)
				{
					//ふたつめのファイル
					var sampleFolder2 = new VirtualFile()
					{
						Filename = folderName,
						Image = "Resources/i_job_folder.png"
					};
					mainFolder.Children.Add(sampleFolder2);

					sampleFolder2.Children = new VirtualFile();
					sampleFolder2.Children.Add(file);
					if (!isMultiFile)
					{
						sampleFolder2.Children.Add(multifile);
					}
				}
			}
			else
			{
				mainFolder.Children = new VirtualFile();
				mainFolder.Children.Add(file);
				if (!isMultiFile)
				{
					mainFolder.Children.Add(multifile);
				}
			}
			var indexFile = new VirtualFile();
			if (outputIndex)
			{
				// The log file is named from its format in lower case; for example a format named
				// Csv gives "index.csv".
				string logSampleName = "index." + IndexSettingsViewModel.LogOutputSettings.LogFormat.ToString().ToLower();
				var logSampleFile = new VirtualFile()
				{
					Filename = logSampleName,
					Image = "Resources/i_job_file.png"
				};
				// A custom location fills the second top-level node with the log path and the log
				// file inside it.
				if (IndexSettingsViewModel.LogOutputSettings.LogLocation == LogOutputSetting.LogLocationIndex.CustomFolder)
				{
					indexFile.Filename = IndexSettingsViewModel.LogOutputSettings.LogPath;
					indexFile.Image = "Resources/i_job_folder.png";
					indexFile.Children = new VirtualFile();
					indexFile.Children.Add(logSampleFile);
				}
				else if (IndexSettingsViewModel.LogOutputSettings.LogLocation == LogOutputSetting.LogLocationIndex.ImageFolder)
				{
					// For the image folder the children are rebuilt so that the log file sits next
					// to the images in each sample folder; without folder separation it goes into
					// the save folder.
					if (usingFolderSeparation)
					{
						//フォルダ名をユーザー設定か、インデックス値にする
						var sampleFolder = new VirtualFile()
						{
							Filename = folderName,
							Image = "Resources/i_job_folder.png"
						};
						mainFolder.Children = new VirtualFile();
						mainFolder.Children.Add(sampleFolder);

						//ひとつめのファイル
						sampleFolder.Children = new VirtualFile();
						sampleFolder.Children.Add(file);
						if (!isMultiFile)
						{
							sampleFolder.Children.Add(multifile);
						}
						sampleFolder.Children.Add(logSampleFile);

						if (usingFolderName)
						{
							//ふたつめのファイル
							var sampleFolder2 = new VirtualFile()
							{
								Filename = folderName,
								Image = "Resources/i_job_folder.png"
							};
							mainFolder.Children.Add(sampleFolder2);

							sampleFolder2.Children = new VirtualFile();
							sampleFolder2.Children.Add(file);
							if (!isMultiFile)
							{
								sampleFolder2.Children.Add(multifile);
							}
							sampleFolder2.Children.Add(logSampleFile);
						}
					}
					else
					{
						mainFolder.Children.Add(logSampleFile);
					}

				}
				else
				{
					mainFolder.Children.Add(logSampleFile);
				}

			}
			VirtualFiles.Add(mainFolder);
			VirtualFiles.Add(indexFile);
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("VirtualFiles"));
		}

		/// <summary>
		/// Maps a separation filter type to its preview file icon. An unknown type returns an empty
		/// string, so the sample files show no icon.
		/// </summary>
		private string getSeparationIcon(Guid typeid)
		{
			string icon = "";
			if (FixedPageFilterSetting.GetTypeId() == typeid)
			{
				icon = "Resources/i_job_file_fixpage.png";
			}

			else if (BlankPageFilterSetting.GetTypeId() == typeid)
			{
				icon = "Resources/i_job_file_blankpage.png";
			}
			else if (BarcodeFilterSetting.GetTypeId() == typeid)
			{
				icon = "Resources/i_job_file_barcode.png";
			}
			else if (OcrFilterSetting.GetTypeId() == typeid)
			{
				icon = "Resources/i_job_file_ocr.png";
			}
			else if (FormFilterSetting.GetTypeId() == typeid)
			{
				icon = "Resources/i_job_file_form.png";
			}
			else if (SizeFilterSetting.GetTypeId() == typeid)
			{
				icon = "Resources/i_job_file_size.png";
			}
			else if (PatchCodeFilterSetting.GetTypeId() == typeid)
			{
				icon = "Resources/i_job_file_patchcode.png";
			}
			return icon;
		}
	}
}
