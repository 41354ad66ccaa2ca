/*
 * Sets up three folder-monitoring events (ids 3000, 3001, 3002), each shown in one row control
 * with a target folder, a polling interval and an assigned action project. Construction loads the
 * project files, lets the nested FolderEventManager build the event list and its event-to-project
 * mapping, then reads folder and interval values from the event settings INI. OK writes the
 * mapping file, then the folder settings, then asks DeviceManager to refresh each monitor. The
 * job-setting button rewrites the project directory from a child dialog and reloads every row's
 * project list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;
using System.Diagnostics;
using System.IO;

namespace DocumentCapture
{
	public class FolderEventSettingForm : Form
    {
        /// <summary>
        /// Section names pair by position with the row controls 1 to 3 and with the event ids 3000
        /// to 3002.
        /// </summary>
        private const string INISECTION = "EventSetting3000";
        private const string INISECTION2 = "EventSetting3001";
        private const string INISECTION3 = "EventSetting3002";
        private const string MONITORFOLDERPATH = "FolderPath";
        private const string CONFIGTIMEOUT = "Time";
        /// <summary>
        /// Interval written into a row when its section has no Time key.
        /// </summary>
        private const int DefaultMonitoringInterval = 60;
        private const int DocumentCaptureEvent3000 = 3000;
        private const int DocumentCaptureEvent3001 = 3001;
        private const int DocumentCaptureEvent3002 = 3002;
        private const string EventInfoFileName = "Watch Folder.plg";
        /// <summary>
        /// Used only as a length threshold before the project directory is deleted.
        /// </summary>
        private const string MonitorFolderProjectSubPath = "\\MonitorFolder2\\AppInfo1";

        private FolderActionManager folderActionManager = new FolderActionManager();
        /// <summary>
        /// Field initializers run before the constructor body, so events and mappings are already
        /// loaded when UpdateFolderProjects reads them.
        /// </summary>
        private FolderEventManager folderEvents = new FolderEventManager();

		public FolderEventSettingForm()
		{
			InitializeComponent();

			// プロジェクトファイル読込
			folderActionManager.LoadProjects(SpecialPath.MonitorFolderProjectDir);
			// Must follow InitializeComponent because it assigns to the row controls.
			UpdateFolderProjects();
			// 各種設定読込
			LoadFolderSettings();
		}

        /// <summary>
        /// A missing key leaves the row with an empty folder and a 60-second interval.
        /// </summary>
        private void LoadFolderSettings()
        {
            IniDocument iniDoc = new IniDocument();
            iniDoc.Load(SpecialPath.EventSettingFile);

            // イベント 3000
            monitorFolderSettingControl1.TargetFolder = iniDoc.GetValueAsString(INISECTION, MONITORFOLDERPATH, string.Empty);
            monitorFolderSettingControl1.MonitoringInterval = iniDoc.GetValueAsInt(INISECTION, CONFIGTIMEOUT, DefaultMonitoringInterval);
            // イベント 3001
            monitorFolderSettingControl2.TargetFolder = iniDoc.GetValueAsString(INISECTION2, MONITORFOLDERPATH, string.Empty);
            monitorFolderSettingControl2.MonitoringInterval = iniDoc.GetValueAsInt(INISECTION2, CONFIGTIMEOUT, DefaultMonitoringInterval);
            // イベント 3002
            monitorFolderSettingControl3.TargetFolder = iniDoc.GetValueAsString(INISECTION3, MONITORFOLDERPATH, string.Empty);
            monitorFolderSettingControl3.MonitoringInterval = iniDoc.GetValueAsInt(INISECTION3, CONFIGTIMEOUT, DefaultMonitoringInterval);
        }

        private void folderJobSettingButton_Click(object sender, EventArgs e)
        {
            // Current selections go into the mapping table first, because UpdateFolderProjects
            // later resets SelectedProject from that table and would otherwise discard them.
            UpdateEventMapping();
            using (FolderJobSettingForm form = new FolderJobSettingForm())
            {
                // Cancelling leaves the project directory and the lists untouched.
                if (form.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
				// The sub-path constant is 24 characters long, so a directory path of 24
				// characters or fewer is never deleted; the files are still written into it.
				String monitorFolderProjectDirPath = SpecialPath.MonitorFolderProjectDir;

				// 기준 경로보다 긴 경우에만 폴더가 있다면 폴더를 삭제한다.
				if (monitorFolderProjectDirPath.Length > MonitorFolderProjectSubPath.Length &&
					Directory.Exists(monitorFolderProjectDirPath))
				{
					ProjectUtility.DeleteDirectory(monitorFolderProjectDirPath);
				}

                // The whole directory is rebuilt from the dialog's database; each project is saved
                // as its Uid plus ".plg", and a project with an empty Guid is dropped.
                foreach (FolderActionProjectInfo pi in form.ActionDb.Projects)
                {
                    if (pi.Uid != Guid.Empty)
                    {
                        pi.Save(Path.Combine(
							monitorFolderProjectDirPath,
							pi.Uid.ToString() + ".plg"));
                    }
                }
                UpdateFolderProjects();
            }
        }

		/// <summary>
		/// Rebuilds the shared project array and rebinds rows 1 to 3 to events at indexes 0 to 2.
		/// Each selection is looked up from the mapped project id, which is 0 when the mapping file
		/// had no key for that event.
		/// </summary>
		private void UpdateFolderProjects()
		{
			List<FolderActionProjectInfo> projectList = new List<FolderActionProjectInfo>();

			// 폴더 프로젝트 리스트를 다시 얻어온다
			folderActionManager.ClearProjects();
			folderActionManager.LoadProjects(SpecialPath.MonitorFolderProjectDir);
			foreach (FolderActionProjectInfo fi in folderActionManager.Projects)
			{
				projectList.Add(fi);
			}
			FolderActionProjectInfo[] projects = projectList.ToArray();

			monitorFolderSettingControl1.EventInfo = folderEvents.GetEvent(0);
			monitorFolderSettingControl2.EventInfo = folderEvents.GetEvent(1);
			monitorFolderSettingControl3.EventInfo = folderEvents.GetEvent(2);

			monitorFolderSettingControl1.SetProjectList(projects);
			monitorFolderSettingControl2.SetProjectList(projects);
			monitorFolderSettingControl3.SetProjectList(projects);

			monitorFolderSettingControl1.SelectedProject =
				folderActionManager.GetProject(folderEvents.GetMappedProjectId(monitorFolderSettingControl1.EventInfo));
			monitorFolderSettingControl2.SelectedProject =
				folderActionManager.GetProject(folderEvents.GetMappedProjectId(monitorFolderSettingControl2.EventInfo));
			monitorFolderSettingControl3.SelectedProject =
				folderActionManager.GetProject(folderEvents.GetMappedProjectId(monitorFolderSettingControl3.EventInfo));
		}

		/// <summary>
		/// Steps run in this order: mappings are saved first, then folder settings, then the
		/// monitors are refreshed. The button's DialogResult closes the form after this handler
		/// returns.
		/// </summary>
		private void okButton_Click(object sender, EventArgs e)
		{
			// 이벤트별 프로젝트를 갱신하고 저장
			UpdateEventMapping();
			folderEvents.Save();
			// 폴더 감시 설정을 저장
			SaveFolderEventSettting();

			// The flag is true for a null or empty folder, e.g. "" gives true, which closes that
			// event's monitor.
			UpdateMonitor(DocumentCaptureEvent3000, string.IsNullOrEmpty(monitorFolderSettingControl1.TargetFolder));
            UpdateMonitor(DocumentCaptureEvent3001, string.IsNullOrEmpty(monitorFolderSettingControl2.TargetFolder));
            UpdateMonitor(DocumentCaptureEvent3002, string.IsNullOrEmpty(monitorFolderSettingControl3.TargetFolder));
		}
        private void UpdateMonitor(int nID, bool closeMonitor)
        {
            DeviceManager.UpdateFolderMonitor(nID, closeMonitor);
        }
		private void SaveFolderEventSettting()
		{
			// Loading the file first keeps any sections and keys this form does not write.
			IniDocument iniDoc = new IniDocument();
			string settingFile = SpecialPath.EventSettingFile;
			iniDoc.Load(settingFile);

			iniDoc.SetValueAsString(INISECTION, MONITORFOLDERPATH, monitorFolderSettingControl1.TargetFolder);
			iniDoc.SetValueAsInt(INISECTION, CONFIGTIMEOUT, monitorFolderSettingControl1.MonitoringInterval);
			iniDoc.SetValueAsString(INISECTION2, MONITORFOLDERPATH, monitorFolderSettingControl2.TargetFolder);
			iniDoc.SetValueAsInt(INISECTION2, CONFIGTIMEOUT, monitorFolderSettingControl2.MonitoringInterval);
			iniDoc.SetValueAsString(INISECTION3, MONITORFOLDERPATH, monitorFolderSettingControl3.TargetFolder);
			iniDoc.SetValueAsInt(INISECTION3, CONFIGTIMEOUT, monitorFolderSettingControl3.MonitoringInterval);

			iniDoc.Save(settingFile);
		}
		// 이벤트와 프로젝트 정보를 업데이트
		private void UpdateEventMapping()
		{
			// SetProject changes nothing when the event id has no table entry or the event rejects
			// the project, so the previous mapping stays.
			folderEvents.SetProject(monitorFolderSettingControl1.EventInfo, monitorFolderSettingControl1.SelectedProject);
			folderEvents.SetProject(monitorFolderSettingControl2.EventInfo, monitorFolderSettingControl2.SelectedProject);
			folderEvents.SetProject(monitorFolderSettingControl3.EventInfo, monitorFolderSettingControl3.SelectedProject);
		}
        private void helpButton_Click(object sender, EventArgs e)
        {
			Control control = this;
			// Passes this form as the control the help is shown for.
			DocumentCaptureCore.HelpUtility.ShowHelp(control, 21248);
        }

        /// <summary>
        /// Holds the event list and a table from event id to project id. LoadEvents must run before
        /// LoadEventMapping, because the mapping is read only for the events already in the list.
        /// </summary>
        private class FolderEventManager
        {
            private const String DocumentCaptureFolderEvent = "WatchFolder2";

            private const int DefaultJobEventId = 700;

            /// <summary>
            /// Yields lazily from the live list, so changing the list during enumeration makes
            /// List's enumerator throw.
            /// </summary>
            public IEnumerable<EventInfo> Events
			{
				get
				{
					foreach (EventInfo ei in eventInfoList)
					{
						yield return ei;
					}
				}
			}

            public FolderEventManager()
            {
                LoadEvents();
                LoadEventMapping();
            }

            /// <summary>
            /// With Conditional, calls to this method are removed from builds without DEBUG. It
            /// replaces both collections with the ones passed in.
            /// </summary>
            [Conditional("DEBUG")]
            internal void TestInitialize(List<EventInfo> eventInfo, Dictionary<int, int> eventProjectMapping)
            {
                eventMappingTable = eventProjectMapping;
                eventInfoList = eventInfo;
            }

            private Dictionary<int, int> eventMappingTable = new Dictionary<int, int>();

            private List<EventInfo> eventInfoList = new List<EventInfo>();

            /// <summary>
            /// Every loaded event gets an entry, with 0 when its key is missing. Because of that,
            /// GetMappedProjectId returns DefaultProjectId only for ids that were never loaded.
            /// </summary>
            private void LoadEventMapping()
            {
                IniDocument iniDoc = new IniDocument();
                iniDoc.Load(SpecialPath.EventMappingFile);

                foreach (EventInfo ei in eventInfoList)
                {
                    string keyString = ei.Id.ToString(CultureInfo.InvariantCulture);
                    // The key is the event id written with the invariant culture, e.g. "3001", so
                    // the file format does not change with locale.
                    eventMappingTable[ei.Id] = iniDoc.GetValueAsInt(DocumentCaptureFolderEvent, keyString, 0);
                }
            }

            /// <summary>
            /// A stored value of 0 counts as mapped and is returned as it is.
            /// </summary>
            public int GetMappedProjectId(EventInfo ei)
            {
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

            public void SetProject(EventInfo ei, ProjectInfoBase projectInfo)
            {
                // Only events already in the table can be remapped; SetProject never adds new ids.
                if (ContainsEventId(ei.Id) && ei.IsSupported(projectInfo))
                {
                    eventMappingTable[ei.Id] = projectInfo.Id;
                }
            }

            /// <summary>
            /// Clears the list, then builds one template event from the "Watch Folder.plg" file in
            /// the event info directory with id 0, and clones it once per id.
            /// </summary>
            private void LoadEvents()
            {
                eventInfoList.Clear();

                int[] eventIdTable = { DocumentCaptureEvent3000, DocumentCaptureEvent3001, DocumentCaptureEvent3002 };

                if (eventIdTable == null)
                {
                    throw new InvalidDataException();
                }

                string[] eventfilelist = { Path.Combine(SpecialPath.EventInfoDir, EventInfoFileName) };

                EventInfo defaultEvent = null;
                if (eventfilelist.Length > 0)
                {
                    defaultEvent = new EventInfo(eventfilelist[0], 0);
                }
                if (defaultEvent == null)
                {
                    defaultEvent = eventInfoList[0];
                }

                BuildJobEventInfo(defaultEvent, eventIdTable);
            }

            /// <summary>
            /// Ids already in the list are skipped, so a repeated id produces one event. List order
            /// follows the id table, which puts 3000 at index 0.
            /// </summary>
            private void BuildJobEventInfo(EventInfo templateEvent, int[] eventIdTable)
            {
                foreach (int eventId in eventIdTable)
                {
                    if (eventInfoList.FindIndex(ei => ei.Id == eventId) < 0)
                    {
                        EventInfo job = new EventInfo(templateEvent, eventId);
                        AddEvent(job);
                    }
                }
            }

            private void AddEvent(EventInfo ei)
            {
                eventInfoList.Add(ei);
            }

            /// <summary>
            /// Writes HasDCU=1 and one key per mapped event id; other keys already in the file are
            /// kept because it is loaded before saving.
            /// </summary>
            internal void Save()
            {
                string eventSource = SpecialPath.EventMappingFile;
                IniDocument iniDoc = new IniDocument();
                iniDoc.Load(eventSource);
                const string s = DocumentCaptureFolderEvent;
                iniDoc.SetValueAsInt(s, "HasDCU", 1);
                foreach (int eventId in eventMappingTable.Keys)
                {
                    iniDoc.SetValueAsInt(s,
                        eventId.ToString(CultureInfo.InvariantCulture), eventMappingTable[eventId]);
                }
                iniDoc.Save(eventSource);
            }

            internal EventInfo GetEvent(int index)
            {
                // Returns null for an index outside the list, e.g. index 3 when three events
                // exist.
                if (index >= 0 && index < eventInfoList.Count)
                {
                    return eventInfoList[index];
                }
                return null;
            }
        }

        /// <summary>
        /// Container for designer components, disposed in Dispose.
        /// </summary>
        private IContainer components;
        private MonitorFolderSettingControl monitorFolderSettingControl3;
        private MonitorFolderSettingControl monitorFolderSettingControl2;
        private MonitorFolderSettingControl monitorFolderSettingControl1;
        private Button folderJobSettingButton;
        private Label instructionLabel;
        private Label label7;
        private Button okButton;
        private Button cancelButton;
        private Button helpButton;
        private TableLayoutPanel tableLayoutPanel1;

        /// <summary>
        /// Releases the designer components only on an explicit dispose, not during finalization.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Text, size and position come from the form's resources. OK and Cancel carry DialogResult
        /// values and are set as AcceptButton and CancelButton, so Enter and Esc close the dialog
        /// with those results.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FolderEventSettingForm));
            this.folderJobSettingButton = new System.Windows.Forms.Button();
            this.instructionLabel = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.monitorFolderSettingControl3 = new MonitorFolderSettingControl();
            this.monitorFolderSettingControl2 = new MonitorFolderSettingControl();
            this.monitorFolderSettingControl1 = new MonitorFolderSettingControl();
            this.helpButton = new System.Windows.Forms.Button();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // folderJobSettingButton
            // 
            resources.ApplyResources(this.folderJobSettingButton, "folderJobSettingButton");
            this.folderJobSettingButton.Name = "folderJobSettingButton";
            this.folderJobSettingButton.UseVisualStyleBackColor = true;
            this.folderJobSettingButton.Click += new System.EventHandler(this.folderJobSettingButton_Click);
            // 
            // instructionLabel
            // 
            resources.ApplyResources(this.instructionLabel, "instructionLabel");
            this.instructionLabel.Name = "instructionLabel";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label7.Name = "label7";
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // monitorFolderSettingControl3
            // 
            resources.ApplyResources(this.monitorFolderSettingControl3, "monitorFolderSettingControl3");
            this.monitorFolderSettingControl3.MonitorInterval = 60;
            this.monitorFolderSettingControl3.Name = "monitorFolderSettingControl3";
            // 
            // monitorFolderSettingControl2
            // 
            resources.ApplyResources(this.monitorFolderSettingControl2, "monitorFolderSettingControl2");
            this.monitorFolderSettingControl2.MonitorInterval = 60;
            this.monitorFolderSettingControl2.Name = "monitorFolderSettingControl2";
            // 
            // monitorFolderSettingControl1
            // 
            resources.ApplyResources(this.monitorFolderSettingControl1, "monitorFolderSettingControl1");
            this.monitorFolderSettingControl1.MonitorInterval = 60;
            this.monitorFolderSettingControl1.Name = "monitorFolderSettingControl1";
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.cancelButton, 3, 0);
            this.tableLayoutPanel1.Controls.Add(this.helpButton, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.okButton, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.folderJobSettingButton, 0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // FolderEventSettingForm
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.instructionLabel);
            this.Controls.Add(this.monitorFolderSettingControl3);
            this.Controls.Add(this.monitorFolderSettingControl2);
            this.Controls.Add(this.monitorFolderSettingControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FolderEventSettingForm";
            this.ShowInTaskbar = false;
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
	}
}
