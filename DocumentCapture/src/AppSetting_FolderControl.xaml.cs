/*
 * Builds the settings page for three monitored folders, each shown in its own setting control with
 * a target folder, a polling interval and a chosen folder-action project. The nested
 * FolderEventManager creates three events with ids 3000, 3001 and 3002 from one template and keeps
 * a map from each event id to a project id, read from and written to the event mapping INI. On
 * load, the projects are read from the monitor-folder project directory and each control gets its
 * event and mapped project. Save pushes the controls' choices into the map, writes both INI files,
 * then updates each folder monitor.
 */
using DocumentCapture;
using DocumentCaptureCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace DocumentCapture
{
	/// <summary>
	/// AppSetting_FolderControl.xaml の相互作用ロジック
	/// </summary>
	public partial class AppSetting_FolderControl : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// Holds the folder-action projects read from the monitor-folder project directory;
		/// UpdateFolderProjects clears and refills it, so other code should read projects from here
		/// only after that call.
		/// </summary>
		private FolderActionManager folderActionManager = new FolderActionManager();

		/// <summary>
		/// Created by a field initializer, so its constructor reads the template event and the
		/// mapping INI before the control's constructor body runs.
		/// </summary>
		private FolderEventManager folderEvents = new FolderEventManager();

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Keeps the list of folder events and a table from event id to project id; the table is
		/// the only state Save writes back.
		/// </summary>
		class FolderEventManager
		{
			/// <summary>
			/// One INI section name, used for both reading and writing the mapping so a saved value
			/// is found again on the next load.
			/// </summary>
			const string DocumentCaptureFolderEvent = "WatchFolder2";
			const int DefaultJobEventId = 700; // ジョブボタン(ボタン:0)のイベントID

			public IEnumerable<EventInfo> Events
			{
				get
				{
					foreach (var e in eventInfoList)
					{
						yield return e;
					}
				}
			}

			/// <summary>
			/// Key is an event Id, value is a project Id; after LoadEventMapping it has one entry
			/// per loaded event.
			/// </summary>
			private Dictionary<int, int> eventMappingTable = new Dictionary<int, int>();

			private List<EventInfo> eventInfoList = new List<EventInfo>();

			public FolderEventManager()
			{
				// LoadEvents must run first because LoadEventMapping walks eventInfoList; in the
				// reverse order the table would stay empty and SetProject would ignore every
				// event.
				LoadEvents();
				LoadEventMapping();
			}

			/// <summary>
			/// Calls to this method are removed in non-DEBUG builds; it swaps in the caller's own
			/// list and dictionary instances.
			/// </summary>
			[Conditional("DEBUG")]
			internal void TestInitialize(
				List<EventInfo> eventInfo,
				Dictionary<int, int> eventProjectMapping
			)
			{
				this.eventMappingTable = eventProjectMapping;
				this.eventInfoList = eventInfo;
			}

			private void LoadEventMapping()
			{
				var iniDoc = new IniDocument();
				iniDoc.Load(SpecialPath.EventMappingFile);
				foreach (var e in eventInfoList)
				{
					var key = e.Id.ToString(CultureInfo.InvariantCulture);
					// A key missing from the INI reads as 0, so every event still gets an entry;
					// for example, event 3001 with no stored value maps to project 0.
					eventMappingTable[e.Id] = iniDoc.GetValueAsInt(DocumentCaptureFolderEvent, key, 0);
				}
			}

			/// <summary>
			/// イベントにマッピングされているプロジェクトIDを取得する。
			///　プロジェクトがマッピングされていない場合はイベント情報のデフォルトプロジェクトのIDを取得する。
			/// </summary>
			/// <param name="ei">取得対象イベント情報</param>
			/// <returns>プロジェクトID</returns>
			public int GetMappedProjectId(EventInfo ei)
			{
				// Because LoadEventMapping adds every loaded event, the DefaultProjectId fallback
				// is reached only for events absent from the table, such as after TestInitialize.
				if (eventMappingTable.ContainsKey(ei.Id))
				{
					return eventMappingTable[ei.Id];
				}
				return ei.DefaultProjectId;
			}

			public bool ContainsEventId(int eventId)
			{
				return eventMappingTable.ContainsKey(eventId);
			}

			/// <summary>
			/// イベント情報にプロジェクトをマッピングする
			/// </summary>
			/// <param name="ei">対象イベント情報</param>
			/// <param name="projectInfo">プロジェクト情報</param>
			public void SetProject(EventInfo ei, ProjectInfoBase projectInfo)
			{
				// Only ids already in the table can change, so this never adds an event; an
				// unsupported project leaves the earlier mapping in place.
				if (!ContainsEventId(ei.Id))
				{
					return;
				}
				if (!ei.IsSupported(projectInfo))
				{
					return;
				}
				eventMappingTable[ei.Id] = projectInfo.Id;
			}

			private void LoadEvents()
			{
				eventInfoList.Clear();

				// These ids match the EventSetting3000 to EventSetting3002 INI sections and the
				// ids passed to UpdateMonitor; their order here sets the index GetEvent uses, so
				// index 0 is event 3000.
				int[] eventIds = new int[] { 3000, 3001, 3002 };

				string[] templates = new string[] { System.IO.Path.Combine(SpecialPath.EventInfoDir, "Watch Folder.plg") };
				EventInfo templateEvent = null;
				// The array literal has one element, so a template is always built from the Watch
				// Folder plug-in file with id 0.
				if (templates.Length > 0)
				{
					templateEvent = new EventInfo(templates[0], 0);
				}

				BuildJobEventInfo(templateEvent, eventIds);
			}

			private void BuildJobEventInfo(
				EventInfo templateEvent,
				int[] eventIdTable
			)
			{
				foreach (var eventId in eventIdTable)
				{
					// LoadEvents clears the list first, so on a normal load no id is found here
					// and all three events are added.
					int index = eventInfoList.FindIndex(
						ei => ei.Id == eventId
					);
					if (index >= 0)
					{
						// 既存のイベント情報は更新しない
						continue;
					}
					// Each event is made from the same template but gets its own id.
					EventInfo newInfo = new EventInfo(templateEvent, eventId);
					AddEvent(newInfo);
				}
			}

			private void AddEvent(EventInfo ei)
			{
				eventInfoList.Add(ei);
			}

			internal void Save()
			{
				var mappingFile = SpecialPath.EventMappingFile;

				var iniDocument = new IniDocument();
				// The file is loaded before values are set, so the saved file starts from its
				// current contents rather than from an empty document.
				iniDocument.Load(mappingFile);

				string section = DocumentCaptureFolderEvent;
				iniDocument.SetValueAsInt(section, "HasDCU", 1);

				foreach (var key in eventMappingTable.Keys)
				{
					string valueName = key.ToString(CultureInfo.InvariantCulture);
					iniDocument.SetValueAsInt(
						section,
						valueName,
						eventMappingTable[key]
					);
				}
				iniDocument.Save(mappingFile);
			}

			/// <summary>
			/// Returns null for an index outside the list, and the caller then assigns that null as
			/// a control's EventInfo.
			/// </summary>
			internal EventInfo GetEvent(int index)
			{
				if (index >= 0 && index < eventInfoList.Count)
				{
					return eventInfoList[index];
				}
				return null;
			}
		}

		public AppSetting_FolderControl()
		{
			InitializeComponent();
			ApplicationUtility.SetLayout(this);
			// The control binds to itself, so XAML bindings resolve against this class's members.
			this.DataContext = this;
			
			folderActionManager.LoadProjects(SpecialPath.MonitorFolderProjectDir);

			// Projects are loaded again inside UpdateFolderProjects, which clears the manager
			// first, so the earlier LoadProjects does not leave duplicates.
			UpdateFolderProjects();

			LoadFolderSettings();
		}

		/// <summary>
		/// フォルダー監視の設定を反映する。
		/// </summary>
		private void LoadFolderSettings()
		{
			var iniDoc = new IniDocument();
			iniDoc.Load(SpecialPath.EventSettingFile);

			monitorFolderSettingControl1.FolderLabel.Text = Properties.Resources.String_Preference_MonitoringSetting_Folder + "1";
			monitorFolderSettingControl1.TargetFolder = iniDoc.GetValueAsString("EventSetting3000", "FolderPath", string.Empty);
			// An empty path and an interval of 60 are used when a section or key is missing; the
			// number suffix on each label matches the control's position.
			monitorFolderSettingControl1.MonitoringInterval = iniDoc.GetValueAsInt("EventSetting3000", "Time", 60);

			monitorFolderSettingControl2.FolderLabel.Text = Properties.Resources.String_Preference_MonitoringSetting_Folder + "2";
			monitorFolderSettingControl2.TargetFolder = iniDoc.GetValueAsString("EventSetting3001", "FolderPath", string.Empty);
			monitorFolderSettingControl2.MonitoringInterval = iniDoc.GetValueAsInt("EventSetting3001", "Time", 60);

			monitorFolderSettingControl3.FolderLabel.Text = Properties.Resources.String_Preference_MonitoringSetting_Folder + "3";
			monitorFolderSettingControl3.TargetFolder = iniDoc.GetValueAsString("EventSetting3002", "FolderPath", string.Empty);
			monitorFolderSettingControl3.MonitoringInterval = iniDoc.GetValueAsInt("EventSetting3002", "Time", 60);
		}

		/// <summary>
		/// フォルダー監視用のプロジェクト一覧を読み込み、各設定コントロールに反映します
		/// </summary>
		private void UpdateFolderProjects()
		{
			var plist = new List<FolderActionProjectInfo>();
			this.folderActionManager.ClearProjects();
			this.folderActionManager.LoadProjects(SpecialPath.MonitorFolderProjectDir);
			foreach (var project in this.folderActionManager.Projects)
			{
				plist.Add(project);
			}
			FolderActionProjectInfo[] projectArray = plist.ToArray();

			// Events must be assigned before SelectedProject below, since each project lookup
			// reads the control's EventInfo.
			this.monitorFolderSettingControl1.EventInfo = this.folderEvents.GetEvent(0);
			this.monitorFolderSettingControl2.EventInfo = this.folderEvents.GetEvent(1);
			this.monitorFolderSettingControl3.EventInfo = this.folderEvents.GetEvent(2);

			// All three controls share the same project array instance.
			this.monitorFolderSettingControl1.SetProjectList(projectArray);
			this.monitorFolderSettingControl2.SetProjectList(projectArray);
			this.monitorFolderSettingControl3.SetProjectList(projectArray);

			this.monitorFolderSettingControl1.SelectedProject
				= this.folderActionManager.GetProject(
					this.folderEvents.GetMappedProjectId(this.monitorFolderSettingControl1.EventInfo)
				);
			this.monitorFolderSettingControl2.SelectedProject
				= this.folderActionManager.GetProject(
					this.folderEvents.GetMappedProjectId(this.monitorFolderSettingControl2.EventInfo)
				);
			this.monitorFolderSettingControl3.SelectedProject
				= this.folderActionManager.GetProject(
					this.folderEvents.GetMappedProjectId(this.monitorFolderSettingControl3.EventInfo)
				);
		}

		private void customJobSettingButton_Click(object sender, RoutedEventArgs e)
		{
			FolderJobSettingWindow dialog = new FolderJobSettingWindow();
			dialog.Owner = Window.GetWindow(this);
			var result = dialog.ShowDialog();
			if (result == true)
			{
				string tempFolder = SpecialPath.MonitorFolderProjectDir;
				// The directory is deleted only when its path string is longer than the 24
				// characters of this literal, so a very short path such as a drive root is never
				// removed.
				if (tempFolder.Length > @"\MonitorFolder2\AppInfo1".Length) // 安全策
				{
					if (Directory.Exists(tempFolder))
					{
						ProjectUtility.DeleteDirectory(tempFolder);
					}
				}
				// Each project is written to the emptied directory as "<Uid>.plg"; a project whose
				// Uid is Guid.Empty is not written and so is absent after the reload below.
				foreach (FolderActionProjectInfo project in dialog.ActionDb.Projects)
				{
					var tempPath = tempFolder;
					if (project.Uid != Guid.Empty)
					{
						project.Save(System.IO.Path.Combine(
							tempPath,
							project.Uid + ".plg"
						));
					}
				}
				// Reloads the projects from disk and reselects each control's mapped project.
				UpdateFolderProjects();
			}
		}
		private void UpdateMonitor(int nID, bool closeMonitor)
		{
			DeviceManager.UpdateFolderMonitor(nID, closeMonitor);
		}

		/// <summary>
		///　フォルダー監視設定の保存を行います。
		/// </summary>
		private void SaveFolderEventSettting()
		{
			var iniDoc = new IniDocument();
			string profile = SpecialPath.EventSettingFile;
			iniDoc.Load(profile);

			iniDoc.SetValueAsString("EventSetting3000", "FolderPath", monitorFolderSettingControl1.TargetFolder);
			iniDoc.SetValueAsInt("EventSetting3000", "Time", monitorFolderSettingControl1.MonitoringInterval);
			iniDoc.SetValueAsString("EventSetting3001", "FolderPath", monitorFolderSettingControl2.TargetFolder);
			iniDoc.SetValueAsInt("EventSetting3001", "Time", monitorFolderSettingControl2.MonitoringInterval);
			iniDoc.SetValueAsString("EventSetting3002", "FolderPath", monitorFolderSettingControl3.TargetFolder);
			iniDoc.SetValueAsInt("EventSetting3002", "Time", monitorFolderSettingControl3.MonitoringInterval);

			iniDoc.Save(profile);
		}

		private void UpdateEventMapping()
		{
			this.folderEvents.SetProject(
				this.monitorFolderSettingControl1.EventInfo,
				this.monitorFolderSettingControl1.SelectedProject
			);
			this.folderEvents.SetProject(
				this.monitorFolderSettingControl2.EventInfo,
				this.monitorFolderSettingControl2.SelectedProject
			);
			this.folderEvents.SetProject(
				this.monitorFolderSettingControl3.EventInfo,
				this.monitorFolderSettingControl3.SelectedProject
			);
		}

		public void Save()
		{
			// The controls' selections go into the table before folderEvents.Save, otherwise the
			// previously loaded mapping would be written.
			UpdateEventMapping();
			this.folderEvents.Save();

			SaveFolderEventSettting();
			// Passes true as closeMonitor when a control has no target folder, and monitors are
			// updated only after both INI files have been saved.
			UpdateMonitor(3000,  string.IsNullOrEmpty(monitorFolderSettingControl1.TargetFolder));
			UpdateMonitor(3001,  string.IsNullOrEmpty(monitorFolderSettingControl2.TargetFolder));
			UpdateMonitor(3002,  string.IsNullOrEmpty(monitorFolderSettingControl3.TargetFolder));
		}

		public void ReloadProject()
		{
			UpdateFolderProjects();
		}

	}
}
