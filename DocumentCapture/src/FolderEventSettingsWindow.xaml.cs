/*
 * Lets the user configure three monitored folders, each shown by its own setting control. On
 * opening, the window loads folder-action projects from the monitor project directory. It takes
 * three event entries from the nested FolderEventManager, gives each control the whole project
 * list and selects the project mapped to its event. It then fills each folder path and interval
 * from the event settings INI. OK writes the selections back into the mapping table, saves the
 * mapping INI and the folder settings INI, and then updates or closes each monitor through
 * DeviceManager, while Cancel writes nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Mivolix.DocumentCaptureCore;
using System.Linq;
using System.Windows;
using DocumentCaptureCore;

using DcaProperties = DocumentCapture.Properties;

namespace DocumentCapture
{
	/// <summary>
	/// FolderEventSettingWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class FolderEventSettingsWindow : Window
	{
        /// <summary>
        /// Holds the projects read from the project directory; UpdateFolderProjects clears and
        /// reloads it, so lookups by project id follow any project files written by the custom job
        /// editor.
        /// </summary>
        private FolderActionManager folderActionManager = new FolderActionManager();
        /// <summary>
        /// Created as a field initializer, so its constructor builds the three events and reads the
        /// mapping INI before the window constructor body runs and before any control is bound.
        /// </summary>
        private FolderEventManager folderEvents = new FolderEventManager();

        /// <summary>
        /// Constractor
        /// </summary>
		public FolderEventSettingsWindow()
		{
			InitializeComponent();

            ApplicationUtility.SetLayout(this);

            //Load direct action
            folderActionManager.LoadProjects(SpecialPath.MonitorFolderProjectDir);
            // Binds each control to its event and selected project; the folder path and interval
            // are filled afterwards by LoadFolderSettings.
            UpdateFolderProjects();

            //Load folder settings
            LoadFolderSettings();
        }
        
        /// <summary>
        /// Reads sections EventSetting3000 to EventSetting3002 of the event settings file, whose
        /// numbers match the ids passed to UpdateMonitor; a missing path becomes an empty string
        /// and a missing interval becomes 60.
        /// </summary>
        private void LoadFolderSettings()
        {
            IniDocument ini = new IniDocument();
            ini.Load(SpecialPath.EventSettingFile);
            this.monitorFolderSettingControl1.TargetFolder = ini.GetValueAsString("EventSetting3000", "FolderPath", string.Empty);
            this.monitorFolderSettingControl1.MonitoringInterval = ini.GetValueAsInt("EventSetting3000", "Time", 60);
            this.monitorFolderSettingControl2.TargetFolder = ini.GetValueAsString("EventSetting3001", "FolderPath", string.Empty);
            this.monitorFolderSettingControl2.MonitoringInterval = ini.GetValueAsInt("EventSetting3001", "Time", 60);
            this.monitorFolderSettingControl3.TargetFolder = ini.GetValueAsString("EventSetting3002", "FolderPath", string.Empty);
            this.monitorFolderSettingControl3.MonitoringInterval = ini.GetValueAsInt("EventSetting3002", "Time", 60);
        }

        /// <summary>
        /// Control n gets the event at list index n-1, and LoadEvents adds ids in the order 3000,
        /// 3001, 3002, so control 1 belongs to event 3000.
        /// </summary>
        private void UpdateFolderProjects()
        {
            //Get direct action
            var projectList = new List<FolderActionProjectInfo>();
            folderActionManager.ClearProjects();
            folderActionManager.LoadProjects(SpecialPath.MonitorFolderProjectDir);
            foreach (var project in folderActionManager.Projects)
            {
                projectList.Add(project);
            }

            // One array is shared by all three controls, so each lists the same projects.
            var projects = projectList.ToArray();

            //Settings page 1
            this.monitorFolderSettingControl1.EventInfo = this.folderEvents.GetEvent(0);
            //Settings page 2
            this.monitorFolderSettingControl2.EventInfo = this.folderEvents.GetEvent(1);
            //Settings page 3
            this.monitorFolderSettingControl3.EventInfo = this.folderEvents.GetEvent(2);

            this.monitorFolderSettingControl1.SetProjectList(projects);
            this.monitorFolderSettingControl2.SetProjectList(projects);
            this.monitorFolderSettingControl3.SetProjectList(projects);

            // The selection is the mapped id looked up in the reloaded projects; for example, if
            // the mapping INI has 3000=5 under WatchFolder2, control 1 gets the project whose id
            // GetProject matches to 5.
            this.monitorFolderSettingControl1.SelectedProject = folderActionManager.GetProject(folderEvents.GetMappedProjectId(this.monitorFolderSettingControl1.EventInfo));
            this.monitorFolderSettingControl2.SelectedProject = folderActionManager.GetProject(folderEvents.GetMappedProjectId(this.monitorFolderSettingControl2.EventInfo));
            this.monitorFolderSettingControl3.SelectedProject = folderActionManager.GetProject(folderEvents.GetMappedProjectId(this.monitorFolderSettingControl3.EventInfo));
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// The mapping table is updated before folderEvents.Save because Save writes that table;
        /// both files are written before any monitor is updated.
        /// </summary>
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            this.UpdateEventMapping();

            this.folderEvents.Save();
            this.SaveFolderEventSettting();

            // An empty folder path passes true as closeMonitor; for example, clearing control 2's
            // path closes monitor 3001 while the others are updated.
            this.UpdateMonitor(3000, string.IsNullOrEmpty(this.monitorFolderSettingControl1.TargetFolder));
            this.UpdateMonitor(3001, string.IsNullOrEmpty(this.monitorFolderSettingControl2.TargetFolder));
            this.UpdateMonitor(3002, string.IsNullOrEmpty(this.monitorFolderSettingControl3.TargetFolder));


            this.DialogResult = true;
        }

        private void UpdateMonitor(int nID, bool closeMonitor)
        {
            //Update monitor
            DeviceManager.UpdateFolderMonitor(nID, closeMonitor);
        }

        /// <summary>
        /// Loads the existing file first, so other sections and keys are kept and only the six keys
        /// below change.
        /// </summary>
        private void SaveFolderEventSettting()
        {
            IniDocument ini = new IniDocument();
            string iniFileName = SpecialPath.EventSettingFile;
            ini.Load(iniFileName);
            ini.SetValueAsString("EventSetting3000", "FolderPath", this.monitorFolderSettingControl1.TargetFolder);
            ini.SetValueAsInt("EventSetting3000", "Time", this.monitorFolderSettingControl1.MonitoringInterval);
            ini.SetValueAsString("EventSetting3001", "FolderPath", this.monitorFolderSettingControl2.TargetFolder);
            ini.SetValueAsInt("EventSetting3001", "Time", this.monitorFolderSettingControl2.MonitoringInterval);
            ini.SetValueAsString("EventSetting3002", "FolderPath", this.monitorFolderSettingControl3.TargetFolder);
            ini.SetValueAsInt("EventSetting3002", "Time", this.monitorFolderSettingControl3.MonitoringInterval);
            ini.Save(iniFileName);
        }

        /// <summary>
        /// SetProject ignores a selection the event does not support, so that event keeps its
        /// previous mapping.
        /// </summary>
        private void UpdateEventMapping()
        {
            this.folderEvents.SetProject(this.monitorFolderSettingControl1.EventInfo, this.monitorFolderSettingControl1.SelectedProject);
            this.folderEvents.SetProject(this.monitorFolderSettingControl2.EventInfo, this.monitorFolderSettingControl2.SelectedProject);
            this.folderEvents.SetProject(this.monitorFolderSettingControl3.EventInfo, this.monitorFolderSettingControl3.SelectedProject);
        }

        private void customJobSettingButton_Click(object sender, RoutedEventArgs e)
        {
            var window = new FolderJobSettingWindow();
            window.Owner = this;

            // The editor is modal, and its projects are written to disk only when it returns true.
            var result = window.ShowDialog();

            if (result == true)
            {
                //Save to file
                string projectDirectory = SpecialPath.MonitorFolderProjectDir;

                // The project directory is deleted only when its path is longer than that literal;
                // a shorter path skips the delete, so saving below overwrites files of the same
                // name and keeps the rest.
                if (projectDirectory.Length > @"\MonitorFolder2\AppInfo1".Length)
                {
                    if (System.IO.Directory.Exists(projectDirectory))
                    {
                        ProjectUtility.DeleteDirectory(projectDirectory);
                    }
                }

                foreach (var project in window.ActionDb.Projects)
                {
                    // A project whose Uid is Guid.Empty is not written; every other project is
                    // saved as "<Uid>.plg" in the project directory.
                    if (project.Uid != Guid.Empty)
                    {
                        string filePath = System.IO.Path.Combine(projectDirectory, project.Uid.ToString() + ".plg");
                        project.Save(filePath);
                    }
                }

                // Reloads from disk so the controls list the new projects and reselect their
                // mapped ones.
                UpdateFolderProjects();
            }
        }

        private void helpButton_Click(object sender, RoutedEventArgs e)
        {
            HelpUtility.ShowHelp(this, 21248);
        }

        /// <summary>
        /// Class to manage folder events
        /// </summary>
        private class FolderEventManager
        {
            /// <summary>
            /// The mapping INI section that holds one key per event id (the id as an invariant
            /// string, mapped to a project id) plus the HasDCU flag written by Save.
            /// </summary>
            private const string DocumentCaptureFolderEvent = "WatchFolder2";
            private const int DefaultJobEventId = 700;

            /// <summary>
            /// Mapping from event id to project id
            /// </summary>
            private Dictionary<int, int> eventMappingTable = new Dictionary<int, int>();

            /// <summary>
            /// Job settings
            /// </summary>
            private List<EventInfo> eventInfoList = new List<EventInfo>();

            /// <summary>
            /// Event Information
            /// </summary>
            public IEnumerable<EventInfo> Events
            {
                get
                {
                    foreach (EventInfo ei in this.eventInfoList)
                    {
                        yield return ei;
                    }
                }
            }

            /// <summary>
            /// Constructor
            /// </summary>
            public FolderEventManager()
            {
                // Events must be loaded first, because LoadEventMapping builds one mapping entry
                // per loaded event.
                this.LoadEvents();
                this.LoadEventMapping();
            }

            /// <summary>
            /// Initialize for unit test
            /// </summary>
            /// <param name="eventInfo">Event informations</param>
            /// <param name="eventProjectMapping">Mapping table</param>
            [System.Diagnostics.Conditional("DEBUG")]
            internal void TestInitialize(List<EventInfo> eventInfo, Dictionary<int, int> eventProjectMapping)
            {
                // Replaces both collections directly, so tests can supply events and a mapping
                // without reading any file.
                this.eventMappingTable = eventProjectMapping;
                this.eventInfoList = eventInfo;
            }

            private void LoadEventMapping()
            {
                IniDocument ini = new IniDocument();
                ini.Load(SpecialPath.EventMappingFile);

                foreach (var ei in this.eventInfoList)
                {
                    string key = ei.Id.ToString(CultureInfo.InvariantCulture);
                    // Every loaded event gets an entry, with 0 when its key is absent, so for
                    // these ids ContainsEventId is true and GetMappedProjectId does not fall back
                    // to DefaultProjectId.
                    this.eventMappingTable[ei.Id] = ini.GetValueAsInt(DocumentCaptureFolderEvent, key, 0);
                }
            }

            /// <summary>
            /// Get mapped project id to event
            /// </summary>
            /// <param name="ei">Event information</param>
            /// <returns>Project ID</returns>
            public int GetMappedProjectId(EventInfo ei)
            {
                if (this.eventMappingTable.ContainsKey(ei.Id))
                {
                    return this.eventMappingTable[ei.Id];
                }
                else
                {
                    // The fallback applies only to events with no entry in the table, such as
                    // those supplied through TestInitialize with a partial mapping.
                    return ei.DefaultProjectId;
                }
            }

            /// <summary>
            /// Determine whether the event id exist in event mapping table?
            /// </summary>
            /// <param name="eventId"></param>
            /// <returns></returns>
            public bool ContainsEventId(int eventId)
            {
                return eventMappingTable.ContainsKey(eventId);
            }

            /// <summary>
            /// Assign job to event
            /// </summary>
            /// <param name="ei">Event information</param>
            /// <param name="projectInfo">Project information</param>
            public void SetProject(EventInfo ei, ProjectInfoBase projectInfo)
            {
                // Both checks must pass: the id must already be in the table and the event must
                // support the project; otherwise the old mapping stays.
                if (this.ContainsEventId(ei.Id) && ei.IsSupported(projectInfo))
                {
                    this.eventMappingTable[ei.Id] = projectInfo.Id;
                }
            }

            private void LoadEvents()
            {
                eventInfoList.Clear();

                int[] supportedEvents = { 3000, 3001, 3002 };
                if (supportedEvents == null)
                {
                    throw new System.IO.InvalidDataException();
                }

                // All three events come from one template file, "Watch Folder.plg" in the event
                // info directory, which is read once with id 0 and then copied for each id.
                string[] eventInfoFileNames = { System.IO.Path.Combine(SpecialPath.EventInfoDir, "Watch Folder.plg") };
                EventInfo templateEvent = null;

                if (eventInfoFileNames.Length > 0)
                {
                    templateEvent = new EventInfo(eventInfoFileNames[0], 0);
                }

                if (templateEvent == null)
                {
                    templateEvent = this.eventInfoList[0];
                }

                this.BuildJobEventInfo(templateEvent, supportedEvents);
            }

            private void BuildJobEventInfo(EventInfo templateEvent, int[] eventIdTable)
            {
                foreach (int eventId in eventIdTable)
                {
                    // Ids already in the list are skipped; because LoadEvents clears the list
                    // first, all three are added in table order.
                    if (this.eventInfoList.FindIndex(ei => ei.Id == eventId) < 0)
                    {
                        EventInfo ei = new EventInfo(templateEvent, eventId);

                        this.AddEvent(ei);
                    }
                }
            }

            private void AddEvent(EventInfo ei)
            {
                this.eventInfoList.Add(ei);
            }

            /// <summary>
            /// Save event mapping table
            /// </summary>
            ///
            internal void Save()
            {
                string filePath = SpecialPath.EventMappingFile;
                IniDocument ini = new IniDocument();
                // Loads the existing file so that other sections survive, then writes HasDCU=1 and
                // one key per table entry.
                ini.Load(filePath);

                const string section = DocumentCaptureFolderEvent;
                ini.SetValueAsInt(section, "HasDCU", 1);

                foreach (int eventId in this.eventMappingTable.Keys)
                {
                    string key = eventId.ToString(CultureInfo.InvariantCulture);
                    ini.SetValueAsInt(section, key, this.eventMappingTable[eventId]);
                }

                ini.Save(filePath);
            }

            /// <summary>
            /// Get event information
            /// </summary>
            /// <param name="index">List index</param>
            /// <returns>Event information</returns>
            internal EventInfo GetEvent(int index)
            {
                // An out-of-range index returns null instead of throwing.
                if (index >= 0 && index < eventInfoList.Count)
                {
                    return eventInfoList[index];
                }
                return null;
            }
        }
    }
}
