/*
 * Shows the user-defined (non-predefined) scan jobs of one device in a list and lets the user add,
 * edit, duplicate, delete, reorder, import and export them, with a text summary of the selected
 * job. The constructor resolves the device into a ProjectManager, fills the list from it, and
 * builds a DeviceEventManager from an EventIdTable for the same device. Edits go to both the list
 * box and the ProjectManager, and moving a job swaps OrderHint values between neighbours. Closing
 * with the OK button first maps a default job to a device event, saves the event mapping when
 * events exist, and then rewrites a destination INI cache with each action's PDF support.
 * Importing reloads the ProjectManager and, when the file's device matches the current one, also
 * rebuilds the DeviceEventManager.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Security.Cryptography;
using DocumentCaptureCore;
using Mivolix.Action;

namespace DocumentCapture
{
	/// <summary>
	/// Document Capture application's main form.
	/// </summary>
	public class DocumentCaptureForm : Form
	{
		/// <summary>
		/// Job limit: UpdateButtonState disables Add and Duplicate once the list holds this many
		/// items.
		/// </summary>
		private const int MaxJob = 30;

		/// <summary>
		/// Manages all device projects.
		/// </summary>
		private ProjectManager projectManager;

		/// <summary>
		/// Manages job settings of the current device.
		/// </summary>
		private DeviceEventManager deviceEventManager;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		private Button closeButton;
		private ListBox jobListBox;
		private Label label2;
		private Button eventSettingButton;
		private Button button2;
		private Button addButton;
		private Button editButton;
		private Button deleteButton;
		private Button duplicateButton;
		private Panel panel1;
		private ToolStrip toolStrip1;
		private ToolStripButton upToolStripButton;
		private ToolStripButton downToolStripButton;
		private ToolStripSeparator toolStripSeparator1;
		private Button cancelButton;
		private Label label1;
		private TextBox jobInfoText;
		private Button exportButton;
		private Button importButton;
		private TableLayoutPanel tableLayoutPanel1;
		private TableLayoutPanel tableLayoutPanel2;
		private TableLayoutPanel tableLayoutPanel3;
		private TableLayoutPanel tableLayoutPanel4;
		private TableLayoutPanel tableLayoutPanel5;

		/// <summary>
		/// Throws ArgumentException when the device name cannot be resolved.
		/// </summary>
		public DocumentCaptureForm(string deviceName)
		{
			// Windows Form designer's private method.
			this.InitializeComponent();

			// Must run first, because it assigns projectManager, which the list filling and the
			// event manager creation below both read.
			this.InitializeJobSettings(deviceName);
			this.Text = Properties.Resources.JobList_Label + " - " + deviceName;

			this.ShowAdvancedModeProjects();

			EventIdTable idTable = new EventIdTable(this.projectManager.Device);
			this.deviceEventManager = new DeviceEventManager(
				idTable, 
				this.projectManager.Device.DriverInfo.Name, 
                this.projectManager.Device.EventType,
				this.projectManager.Device.ModelId
				);
			// Replaces the Enabled value InitializeJobSettings set from the button table, so the
			// final state depends only on the event count.
			this.eventSettingButton.Enabled = (this.deviceEventManager.EventCount > 0);
		}

		private void closeButton_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
			// Runs before Save so that any mapping it assigns is included in what gets saved.
			SelectDefaultProject();

            if (this.deviceEventManager.EventCount > 0)
            {
                this.deviceEventManager.Save();
            }
			

			this.UpdateDestinationCache();

			this.Close();
		}

		/// <summary>
		/// Loads the INI cache at JobContext.DestinationInfoCachePath, updates one entry per action
		/// manager and writes the file back. Any exception is swallowed, so closing the dialog
		/// continues even when the cache cannot be read or written.
		/// </summary>
		private void UpdateDestinationCache()
		{
			try {
				String path = JobContext.DestinationInfoCachePath;
				IniDocument ini = new IniDocument();
				ini.Load(path);

				foreach (ActionManager am in projectManager.ActionDataStore.Item) {
					UpdateCacheEntry(ini, am);
				}

				ini.Save(path);
			} catch {
				// ignore
			}
		}

		/// <summary>
		/// The section is the action type's TypeId string and the key is IsPDFSupported. For
		/// example, supported formats {JPEG, PDF} give 1 and {JPEG} gives 0. A null manager is
		/// skipped, and exceptions are ignored per entry so the other actions are still written.
		/// </summary>
		private static void UpdateCacheEntry(IniDocument infoCache, ActionManager am)
		{
			try {
				if (am != null) {
					if (Array.IndexOf(am.GetSupportedFileFormat(), SaveFormat.PDF) >= 0) {
						infoCache.SetValueAsInt(am.TypeId.ToString(), "IsPDFSupported", 1);
					} else {
						infoCache.SetValueAsInt(am.TypeId.ToString(), "IsPDFSupported", 0);
					}
				}
			} catch {
				//ignore
			}
		}

		/// <summary>
		/// Only the first event in Events is examined, because each path through the loop body ends
		/// in break or return. Suppose that event maps to id 3 and project 3 is user-defined:
		/// nothing changes. If it maps to 0, or only to a predefined project, the first
		/// user-defined project is assigned. With no user-defined projects, nothing is assigned.
		/// </summary>
		private void SelectDefaultProject()
		{
			bool projErr = false;
			foreach (EventInfo ei in deviceEventManager.Events) {
				int id = deviceEventManager.GetMappedProjectId(ei);
				if (id > 0) {
					foreach (ProjectInfo project in projectManager.Projects) {
						if (!project.Predefined && project.Id == id) {
							projErr = true;
							break;
						}
					}
				}
				if (projErr) {
					break;
				}

				foreach (ProjectInfo project in projectManager.Projects) {
					if (!project.Predefined) {
						deviceEventManager.SetProject(ei, project);
						return;
					}
				}
				return;
			}            
		}

		/// <summary>
		/// Resolves the device through DeviceManager and creates the ProjectManager that the rest
		/// of the form works on.
		/// </summary>
		private void InitializeJobSettings(string deviceName)
		{
			DeviceManager dm = new DeviceManager();
			DeviceInfo deviceInfo = dm.GetDeviceInfo(deviceName);

			if (deviceInfo == null)
				throw new ArgumentException("Cannot load device info", deviceName);

			this.projectManager = new ProjectManager(deviceInfo);
			EventIdTable idTable = new EventIdTable(this.projectManager.Device);
			int[] buttons = idTable.CreateTable();

			this.eventSettingButton.Enabled = (buttons != null && buttons.Length != 0);
            
		}


		/// <summary>
		/// After Clear the selection is -1, so setting index 0 raises SelectedIndexChanged, which
		/// refreshes the buttons and the info text. Predefined projects are left out, and the rest
		/// keep the manager's enumeration order.
		/// </summary>
		private void ShowAdvancedModeProjects()
		{
			this.jobListBox.Items.Clear();

			foreach (ProjectInfo info in projectManager.Projects)
			{
				if (!info.Predefined)
					this.jobListBox.Items.Add(info);
			}

			// Select the first topmost project as default.
			if (this.jobListBox.Items.Count > 0)
				this.jobListBox.SelectedIndex = 0;
		}


		/// <summary>
		/// Returns null when nothing is selected.
		/// </summary>
		private ProjectInfo GetSelectedProject()
		{
			ProjectInfo projectInfo = (ProjectInfo)this.jobListBox.SelectedItem;
						
			return projectInfo;
		}


		/// <summary>
		/// Convert Project to a string to display.
		/// </summary>
		/// <remarks>
		/// Without this function, each items are represented as the tyext returned from ToString(),
		/// and it does not work. Though it is not documented, it is probably that the 
		/// default ToString outputs class name thats are clutter to users.
		/// </remarks>
		private void jobProfileCombo_Format(object sender, ListControlConvertEventArgs e)
		{
			if (e.DesiredType == typeof(System.String))
			{
				ProjectInfo project = (ProjectInfo)e.ListItem;
				e.Value = project.Name;
			}
		}


		/// <summary>
		/// Attached to the list box's Format event (FormattingEnabled is set), so each item shows
		/// its project Name rather than ToString.
		/// </summary>
		private void jobListBox_Format(object sender, ListControlConvertEventArgs e)
		{
			if (e.DesiredType == typeof(System.String))
			{
				ProjectInfo project = (ProjectInfo)e.ListItem;
				e.Value = project.Name;
			}
		}


		private void jobListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.UpdateButtonState();

			// Example with 3 items: index 0 enables only Down, index 2 enables only Up, and -1
			// disables both.
			this.upToolStripButton.Enabled = (this.jobListBox.SelectedIndex > 0);

			this.downToolStripButton.Enabled = (this.jobListBox.SelectedIndex >= 0
				&& this.jobListBox.SelectedIndex < this.jobListBox.Items.Count - 1);

			this.DisplaySelectedJobInformation();
		}

		// Restores the form name item of the file naming scheme before it is displayed.
		private static void SetFormNameItem(FileNamingScheme scheme)
		{
			if (scheme != null) {
				scheme.SetFormNameItem();
			}
		}

		/// <summary>
		/// Clears the text first, so an empty selection leaves the box blank. The job separation
		/// line appears only when separation is on, and the action name is appended in parentheses
		/// only when GetActionName returns text.
		/// </summary>
		private void DisplaySelectedJobInformation()
		{
			this.jobInfoText.Text = string.Empty;
			ProjectInfo pi = this.GetSelectedProject();
			if (pi != null) {

				// The destination name comes from the action manager registered for the job's
				// action TypeId, and stays empty when none is found.
				ActionManager am = this.projectManager.ActionDataStore.GetAcionManager(pi.Action.TypeId);
				string actionName = GetActionName(pi);
				string jobSeparationName = GetJobSeparationName(pi);
				// Called before ToString so the scheme's text includes the restored form name
				// item.
				DocumentCaptureForm.SetFormNameItem(pi.ScanProfile.SaveSettings.FileNamingScheme);
				string fileName = pi.ScanProfile.SaveSettings.FileNamingScheme.ToString();

				string destinationName = String.Empty;
				if (am != null) {
					destinationName = am.Name;
				}


				string jobInformationText = Properties.Resources.String_ScanSettings_Label + Environment.NewLine
					+ "- " + Properties.Resources.InputSource_Label + " " + PropertyFormatter.GetString(pi.ScanProfile.DocumentSource, projectManager.Device) + Environment.NewLine
					+ "- " + Properties.Resources.DocumentSize_Label + " " + PropertyFormatter.GetString(pi.ScanProfile.PaperSize) + Environment.NewLine
					+ "- " + Properties.Resources.Resolution_Label + " " + pi.ScanProfile.Resolution.ToString(CultureInfo.CurrentCulture) + "dpi" + Environment.NewLine
					+ Properties.Resources.String_OutputSettings_Label + Environment.NewLine
					+ (pi.ScanProfile.SaveSettings.JobSeparationSettings.UseJobSeparation ? "- " + Properties.Resources.JobSeparation_Label + " " + jobSeparationName + Environment.NewLine : string.Empty)
					+ "- " + Properties.Resources.FileName_Label + " " + fileName + Environment.NewLine
					+ "- " + Properties.Resources.FileType_Label + " " + PropertyFormatter.GetString(pi.ScanProfile.SaveSettings.Format) + Environment.NewLine
					+ Properties.Resources.Destination_Label + " " + Environment.NewLine
					+ "- " + destinationName;
				if (!string.IsNullOrEmpty(actionName)) {
					jobInformationText += "(" + actionName + ")";
				}
				this.jobInfoText.Text = jobInformationText;
			}
		}

		/// <summary>
		/// Looks up a name only when both TypeId and Uid are non-empty. If creating the action
		/// throws or returns null, the result is an empty string.
		/// </summary>
		private string GetActionName(ProjectInfo pi)
		{
			string actionName = string.Empty;
			if (pi.Action.TypeId != Guid.Empty && pi.Action.Uid != Guid.Empty) {
				try {
					IAction a = this.projectManager.ActionDataStore.CreateAction(pi.Action.TypeId, pi.Action.Uid);
					if (a != null) {
						actionName = a.Name;
					}
				} catch (Exception) {
					// if this happened, the plug-in is not available...
				}
			}
			return actionName;
		}

		/// <summary>
		/// Only the first separation filter is inspected. The checks are separate ifs, so an object
		/// matching several of these types gets the label of the last match. Returns an empty
		/// string when separation is off or the type is none of these.
		/// </summary>
		private static string GetJobSeparationName(ProjectInfo pi)
		{
			string filter = String.Empty;

			if (pi.ScanProfile.SaveSettings.JobSeparationSettings.UseJobSeparation) {
				IImageFilterSetting imageFilter = pi.ScanProfile.SaveSettings.JobSeparationSettings.GetItem(0);

				if (imageFilter is BarcodeFilterSetting) {
					filter = Properties.Resources.Barcode_Label;
				}
				if (imageFilter is BlankPageFilterSetting) {
					filter = Properties.Resources.BlankPage_Label;
				}
				if (imageFilter is OcrFilterSetting) {
					filter = Properties.Resources.OCR_Label;
				}
				if (imageFilter is FixedPageFilterSetting) {
					filter = Properties.Resources.FixedPage_Label;
				}
				if (imageFilter is FormFilterSetting) {
					filter = Properties.Resources.Form_Label;
				}
				if (imageFilter is SizeFilterSetting) {
					filter = Properties.Resources.FileSize_Label;
				}
			}
			return filter;
		}

		/// <summary>
		/// The project is created in the manager before the dialog opens, and deleted from it again
		/// if the dialog is not confirmed. On OK it is appended with an OrderHint one above the
		/// last list item (last hint 4 gives 5). An empty list leaves the hint CreateProject set.
		/// </summary>
		private void addButton_Click(object sender, EventArgs e)
		{
			ProjectInfo projectInfo = this.projectManager.CreateProject();

			SetNewName(projectInfo);

			using (JobSettingForm printerSetupForm = new JobSettingForm(this.projectManager))
			{
				printerSetupForm.Project = projectInfo;
				printerSetupForm.ProjectUid = projectInfo.Uid;

				if (printerSetupForm.ShowDialog() == DialogResult.OK)
				{
					if (this.jobListBox.Items.Count > 0)
					{
						projectInfo.OrderHint = ((ProjectInfo)this.jobListBox.Items[this.jobListBox.Items.Count-1]).OrderHint + 1;
					}
					this.jobListBox.Items.Add(projectInfo);
					this.jobListBox.SelectedIndex = this.jobListBox.Items.Count - 1;
				}
				else
				{
					this.projectManager.DeleteProject(projectInfo);
				}
			}
			this.UpdateButtonState();
		}

		/// <summary>
		/// Formats String_Job_Title with the numbers 1 to 50 and takes the first result not already
		/// used by any project, predefined or not. For example, if numbers 1 and 2 are taken,
		/// number 3 is used. If all 50 are taken, the name is left unchanged.
		/// </summary>
		private void SetNewName(ProjectInfoBase pi)
		{
			for (int i = 0; i < 50; i++) {
				string newName = String.Format(
					CultureInfo.CurrentCulture, 
					Properties.Resources.String_Job_Title,
					(i + 1).ToString(CultureInfo.CurrentCulture)
					);

				bool found = false;
				foreach (ProjectInfo p2 in projectManager.Projects) {
					if (newName == p2.Name) {
						found = true;
						break;
					}
				}
				if (!found) {
					pi.Name = newName;
					return;
				}
			}
		}

		private void jobListBox_DoubleClick(object sender, EventArgs e)
		{
			ProjectInfo projectInfo = this.GetSelectedProject();
			if (projectInfo != null)
			{
				this.ShowEditDialog(projectInfo);
			}
		}


		/// <summary>
		/// The getter returns 0 when nothing is selected. The setter selects the first list item
		/// with that Id and leaves the selection as it is when no item matches.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int SelectedProjectId
		{
			get
			{
				ProjectInfo info = this.GetSelectedProject();
				if (info != null) {
					return info.Id;
				}
				return 0;
			}

			set
			{
				for (int i = 0; i < this.jobListBox.Items.Count; ++i)
				{
					ProjectInfo info = (ProjectInfo)this.jobListBox.Items[i];
					if (info.Id == value)
					{
						this.jobListBox.SelectedIndex = i;
						break;
					}
				}
			}
		}


		/// <summary>
		/// Yields every project in the manager, predefined ones included, lazily on enumeration,
		/// and yields nothing while projectManager is null.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IEnumerable<ProjectInfo> Projects
		{
			get {
				if (projectManager != null) {
					foreach (ProjectInfo project in this.projectManager.Projects) {
						yield return project;
					}
				}
			}
		}

		/// <summary>
		/// The dialog edits a copy, so cancelling leaves the original untouched. On OK the copy
		/// replaces the original in the manager, keeps its OrderHint, and is put into the list at
		/// the selected index, which assumes the target is the selected item.
		/// </summary>
		private void ShowEditDialog(ProjectInfo targetProject)
		{
			using (JobSettingForm printerSetupForm = new JobSettingForm(this.projectManager))
			{
				ProjectInfo orgTarget = targetProject;
				ProjectInfo copyProject = new ProjectInfo(targetProject);
				printerSetupForm.Project = copyProject;
				printerSetupForm.ProjectUid = targetProject.Uid;

				// Carries CustomDSData over when the copy came out without it.
				if (string.IsNullOrEmpty(copyProject.ScanProfile.CustomDSData))
				{
					copyProject.ScanProfile.CustomDSData = targetProject.ScanProfile.CustomDSData;
				}
				if (printerSetupForm.ShowDialog() == DialogResult.OK)
				{
					this.projectManager.ReplaceProject(orgTarget, printerSetupForm.Project);
					ProjectInfo p2 = printerSetupForm.Project;
					p2.OrderHint = orgTarget.OrderHint;
					int idx = jobListBox.SelectedIndex;
					this.jobListBox.Items.RemoveAt(idx);
					this.jobListBox.Items.Insert(idx, p2);
					this.jobListBox.SelectedIndex = idx;
				}
			}
		}

		/// <summary>
		/// Returns the stored CustomDSData only when the project has a ScanSettingFile, and an
		/// empty string otherwise.
		/// </summary>
		private string LoadCustomDSData(ProjectInfo project)
		{
			if (!string.IsNullOrEmpty(project.ScanSettingFile))
			{
				return project.ScanProfile.CustomDSData;
			}
			else
			{
				return string.Empty;
			}
		}

		private void editButton_Click(object sender, EventArgs e)
		{
			this.ShowEditDialog(this.GetSelectedProject());
		}

		/// <summary>
		/// The duplicate gets a fresh name and is appended with an OrderHint one above the last
		/// item, then selected. A NotImplementedException from DuplicateProject is shown to the
		/// user instead.
		/// </summary>
		private void duplicateButton_Click(object sender, EventArgs e)
		{
			try {
				ProjectInfo pi = this.projectManager.DuplicateProject(this.GetSelectedProject());
				SetNewName(pi);

				if (this.jobListBox.Items.Count > 0)
				{
					pi.OrderHint = ((ProjectInfo)this.jobListBox.Items[this.jobListBox.Items.Count-1]).OrderHint + 1;
				}
		
				this.jobListBox.Items.Add(pi);
				this.jobListBox.SelectedIndex = this.jobListBox.Items.Count - 1;
			}
			catch (NotImplementedException ex) {
				MessageBox.Show(
					this,
					ex.Message,
					Properties.Resources.String_AppName,
					MessageBoxButtons.OK,
					MessageBoxIcon.Error,
					MessageBoxDefaultButton.Button1,
					ProjectUtility.GetMessageBoxOptions(this)
					 );
			}

			this.UpdateButtonState();
		}
		/// <summary>
		/// notEmpty means a valid item is selected. Delete also needs at least two items, so the
		/// last remaining job cannot be deleted. At 30 items, Add and Duplicate are disabled.
		/// </summary>
		private void UpdateButtonState() {
			bool notEmpty = jobListBox.SelectedIndex >= 0 && jobListBox.SelectedIndex < jobListBox.Items.Count;
			editButton.Enabled = notEmpty;
			addButton.Enabled = jobListBox.Items.Count < MaxJob;
			duplicateButton.Enabled = jobListBox.Items.Count < MaxJob && notEmpty;
			deleteButton.Enabled = (jobListBox.Items.Count > 1) && notEmpty;
		}

		/// <summary>
		/// Removes the project from both the list and the manager, so the two stay in step.
		/// </summary>
		private void deleteButton_Click(object sender, EventArgs e)
		{
			ProjectInfo pi = this.GetSelectedProject();
			this.jobListBox.Items.Remove(pi);
			this.projectManager.DeleteProject(pi);
			this.UpdateButtonState();
		}

		/// <summary>
		/// The dialog works on the same projectManager and deviceEventManager instances that
		/// closeButton_Click later uses.
		/// </summary>
		private void eventSettingButton_Click(object sender, EventArgs e)
		{
			using(ScanEventSettingForm form = new ScanEventSettingForm(this.projectManager, this.deviceEventManager))
			{
				form.ShowDialog(this);
			}
		}
		
		/// <summary>
		/// Unlike duplicateButton_Click, the copy keeps its name and OrderHint as DuplicateProject
		/// returned them.
		/// </summary>
		private void duplicateJobMenuItem_Click(object sender, EventArgs e)
		{
			try {
				ProjectInfo pi = this.projectManager.DuplicateProject(this.GetSelectedProject());
				this.jobListBox.Items.Add(pi);
				this.jobListBox.SelectedIndex = this.jobListBox.Items.Count - 1;
				this.UpdateButtonState();
			}
			catch (NotImplementedException ex) {
				MessageBox.Show(
					this,
					ex.Message,
					Properties.Resources.String_AppName,
					MessageBoxButtons.OK,
					MessageBoxIcon.Error,
					MessageBoxDefaultButton.Button1,
					ProjectUtility.GetMessageBoxOptions(this)
				);
			}
		}

		private void importJobSettingsButton_Click(object sender, System.EventArgs e) {
			ImportJobSettings();
			this.UpdateButtonState();
		}
		
		private void exportJobSettingsButton_Click(object sender, EventArgs e)
		{
			ExportJobSettings();
			this.UpdateButtonState();
		}

		/// <summary>
		/// The current driver name is read first so it can be compared with the imported file's
		/// device. An encrypted file needs a password, and cancelling that prompt aborts the
		/// import. The caution box defaults to Cancel. A wrong password surfaces as
		/// CryptographicException and shows a warning, while other exceptions are not caught here.
		/// </summary>
		private void ImportJobSettings()
		{
			string oldDeviceName = string.Empty;
			if (projectManager != null) {
				oldDeviceName = projectManager.Device.DriverInfo.Name;
			}
			
			using (OpenFileDialog openFileDialog = new OpenFileDialog())
			{
				openFileDialog.Filter = Properties.Resources.String_JobExportFile + "(.jxz)|*.jxz";

				if (openFileDialog.ShowDialog(this) == DialogResult.OK)
				{
					string password = string.Empty;
					JobListSerializer serializer = new JobListSerializer();
					if (serializer.IsEncrypted(openFileDialog.FileName))
					{
						using (ImportJobSettingsForm form = new ImportJobSettingsForm())
						{
							if (form.ShowDialog(this) != DialogResult.OK)
							{
								return;
							}
							password = form.Password;
						}
					}
					try
					{
						string deviceName = serializer.GetDeviceName(openFileDialog.FileName, password);
						string cautionMessage = CreateCautionMessage(deviceName);
						DialogResult result = MessageBox.Show(
							this,
							cautionMessage,
							Properties.Resources.String_AppName,
							MessageBoxButtons.OKCancel,
							MessageBoxIcon.Question,
							MessageBoxDefaultButton.Button2,
							ProjectUtility.GetMessageBoxOptions(this)
							);

						if (result != DialogResult.OK)
						{
							return;
						}
						
						// The device name returned by the import replaces the one read for the
						// caution message.
						deviceName = serializer.ImportJxzFile(openFileDialog.FileName, password);
						// Reloads the manager's projects for the current device so the list
						// reflects the imported jobs.
						this.projectManager.Create(this.projectManager.Device);
						// When the device differs, the existing event manager is kept and the user
						// is only informed. When it matches, the event manager is rebuilt from the
						// device.
						if (oldDeviceName != deviceName) {
							cautionMessage = Properties.Resources.Message_ImportAnotherScanner;
							cautionMessage = string.Format(CultureInfo.CurrentCulture, cautionMessage, deviceName);
							// The resource text holds literal backslash-n sequences, which are
							// turned into real line breaks here.
							cautionMessage = cautionMessage.Replace("\\n", Environment.NewLine);
							MessageBox.Show(
								this,
								cautionMessage,
								Properties.Resources.String_AppName,
								MessageBoxButtons.OK,
								MessageBoxIcon.Information,
								MessageBoxDefaultButton.Button1,
								ProjectUtility.GetMessageBoxOptions(this)
							);
						} else {
							EventIdTable idTable = new EventIdTable(this.projectManager.Device);
							this.deviceEventManager = new DeviceEventManager(
								idTable, 
								this.projectManager.Device.DriverInfo.Name, 
								this.projectManager.Device.EventType,
								this.projectManager.Device.ModelId
							);
						}
						this.ShowAdvancedModeProjects(); 
					}
					catch (CryptographicException)
					{
						MessageBox.Show(
							this,
							Properties.Resources.Message_PasswordError,
							Properties.Resources.String_AppName,
							MessageBoxButtons.OK,
							MessageBoxIcon.Warning,
							MessageBoxDefaultButton.Button1,
							ProjectUtility.GetMessageBoxOptions(this)
							);
					}
				}
			}
		}
		/// <summary>
		/// Chooses the premium or the standard template, inserts the device name and converts
		/// backslash-n sequences into line breaks. If formatting throws, the chosen template is
		/// returned unformatted.
		/// </summary>
		private static string CreateCautionMessage(string device)
		{
			string message = Properties.Resources.Message_ImportCaution;
			try
			{
				if (AppEnvironment.IsPremiumMode)
				{
					message = Properties.Resources.Message_ImportCaution_Premium;
				}
				message = string.Format(CultureInfo.CurrentCulture, message, device);
				message = message.Replace("\\n", Environment.NewLine);
				return message;
			}
			catch
			{
			}

			return message;
		}

		private void exportToolStripButton_Click(object sender, EventArgs e)
		{
			ExportJobSettings();
		}

		/// <summary>
		/// The password is asked for before the file location, and cancelling it aborts the export.
		/// Only user-defined projects are written, together with the device, its directory and the
		/// event manager.
		/// </summary>
		private void ExportJobSettings()
		{
			string password = string.Empty;
			using (ExportJobSettingForm form = new ExportJobSettingForm())
			{
				if (form.ShowDialog(this) != DialogResult.OK)
				{
					return;
				}
				password = form.Password;
			}

			using (SaveFileDialog saveFileDialog = new SaveFileDialog())
			{
				saveFileDialog.Filter = Properties.Resources.String_JobExportFile + "(.jxz)|*.jxz";

				if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
				{
					string filePath = saveFileDialog.FileName;
					List<ProjectInfo> projects = new List<ProjectInfo>();
					foreach (ProjectInfo pi in this.projectManager.Projects) {
						if (!pi.Predefined) {
							projects.Add(pi);
						}
					}
					JobListSerializer serializer = new JobListSerializer();
					serializer.ExportJxzFile(projects.ToArray(), projectManager.Device, projectManager.CurrentDeviceDir, filePath, password, this.deviceEventManager);
				}
			}
		}

		/// <summary>
		/// Swaps OrderHint with the item above, then moves the item. Example with [A,B,C] and B
		/// selected: insert B at 0 gives [B,A,B,C], removing index 2 gives [B,A,C], and index 0 is
		/// selected.
		/// </summary>
		private void upToolStripButton_Click(object sender, EventArgs e)
		{
			if (this.jobListBox.SelectedIndex > 0)
			{
				int oldIndex = this.jobListBox.SelectedIndex;
				ProjectInfo p1 = (ProjectInfo)jobListBox.Items[jobListBox.SelectedIndex-1];
				ProjectInfo p2 = (ProjectInfo)jobListBox.Items[jobListBox.SelectedIndex];
				int hint = p1.OrderHint;
				p1.OrderHint = p2.OrderHint;
				p2.OrderHint = hint;
				jobListBox.Items.Insert(jobListBox.SelectedIndex - 1, p2);
				jobListBox.Items.RemoveAt(oldIndex + 1);
				jobListBox.SelectedIndex = oldIndex - 1;
			}
		}

		/// <summary>
		/// Example with [A,B,C] and B selected: inserting B at 3 gives [A,B,C,B], removing index 1
		/// gives [A,C,B], and index 2 is selected. The insert uses oldIndex + 2 because the copy
		/// must land after the next item before the original is removed.
		/// </summary>
		private void downToolStripButton_Click(object sender, EventArgs e)
		{
			if (this.jobListBox.SelectedIndex < this.jobListBox.Items.Count - 1)
			{
				int oldIndex = this.jobListBox.SelectedIndex;
				ProjectInfo p1 = (ProjectInfo)jobListBox.Items[jobListBox.SelectedIndex + 1];
				ProjectInfo p2 = (ProjectInfo)jobListBox.Items[jobListBox.SelectedIndex];
				int hint = p1.OrderHint;
				p1.OrderHint = p2.OrderHint;
				p2.OrderHint = hint;
				jobListBox.Items.Insert(oldIndex + 2, p2);
				jobListBox.Items.RemoveAt(oldIndex);
				jobListBox.SelectedIndex = oldIndex + 1;
			}
		}

		/// <summary>
		/// Opens help through HelpUtility with a fixed topic number.
		/// </summary>
		private void button2_Click(object sender, EventArgs e)
		{
			HelpUtility.ShowHelp(this, 8192);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// closeButton is the AcceptButton and returns OK. cancelButton is the CancelButton and has
		/// no Click handler, so cancelling skips the event save and cache update done in
		/// closeButton_Click.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DocumentCaptureForm));
			this.closeButton = new System.Windows.Forms.Button();
			this.jobListBox = new System.Windows.Forms.ListBox();
			this.label2 = new System.Windows.Forms.Label();
			this.eventSettingButton = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.addButton = new System.Windows.Forms.Button();
			this.editButton = new System.Windows.Forms.Button();
			this.deleteButton = new System.Windows.Forms.Button();
			this.duplicateButton = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.upToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.downToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.cancelButton = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.jobInfoText = new System.Windows.Forms.TextBox();
			this.exportButton = new System.Windows.Forms.Button();
			this.importButton = new System.Windows.Forms.Button();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel5 = new System.Windows.Forms.TableLayoutPanel();
			this.panel1.SuspendLayout();
			this.toolStrip1.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			this.tableLayoutPanel2.SuspendLayout();
			this.tableLayoutPanel3.SuspendLayout();
			this.tableLayoutPanel4.SuspendLayout();
			this.tableLayoutPanel5.SuspendLayout();
			this.SuspendLayout();
			// 
			// closeButton
			// 
			resources.ApplyResources(this.closeButton, "closeButton");
			this.closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.closeButton.Name = "closeButton";
			this.closeButton.UseVisualStyleBackColor = true;
			this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
			// 
			// jobListBox
			// 
			resources.ApplyResources(this.jobListBox, "jobListBox");
			this.jobListBox.FormattingEnabled = true;
			this.jobListBox.Name = "jobListBox";
			this.jobListBox.SelectedIndexChanged += new System.EventHandler(this.jobListBox_SelectedIndexChanged);
			this.jobListBox.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.jobListBox_Format);
			this.jobListBox.DoubleClick += new System.EventHandler(this.jobListBox_DoubleClick);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// eventSettingButton
			// 
			resources.ApplyResources(this.eventSettingButton, "eventSettingButton");
			this.eventSettingButton.Name = "eventSettingButton";
			this.eventSettingButton.UseVisualStyleBackColor = true;
			this.eventSettingButton.Click += new System.EventHandler(this.eventSettingButton_Click);
			// 
			// button2
			// 
			resources.ApplyResources(this.button2, "button2");
			this.button2.Name = "button2";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// addButton
			// 
			resources.ApplyResources(this.addButton, "addButton");
			this.addButton.Name = "addButton";
			this.addButton.UseVisualStyleBackColor = true;
			this.addButton.Click += new System.EventHandler(this.addButton_Click);
			// 
			// editButton
			// 
			resources.ApplyResources(this.editButton, "editButton");
			this.editButton.Name = "editButton";
			this.editButton.UseVisualStyleBackColor = true;
			this.editButton.Click += new System.EventHandler(this.editButton_Click);
			// 
			// deleteButton
			// 
			resources.ApplyResources(this.deleteButton, "deleteButton");
			this.deleteButton.Name = "deleteButton";
			this.deleteButton.UseVisualStyleBackColor = true;
			this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
			// 
			// duplicateButton
			// 
			resources.ApplyResources(this.duplicateButton, "duplicateButton");
			this.duplicateButton.Name = "duplicateButton";
			this.duplicateButton.UseVisualStyleBackColor = true;
			this.duplicateButton.Click += new System.EventHandler(this.duplicateButton_Click);
			// 
			// panel1
			// 
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Controls.Add(this.jobListBox);
			this.panel1.Controls.Add(this.toolStrip1);
			this.panel1.Name = "panel1";
			this.panel1.TabStop = true;
			// 
			// toolStrip1
			// 
			resources.ApplyResources(this.toolStrip1, "toolStrip1");
			this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.upToolStripButton,
				this.downToolStripButton,
				this.toolStripSeparator1});
			this.toolStrip1.Name = "toolStrip1";
			// 
			// upToolStripButton
			// 
			resources.ApplyResources(this.upToolStripButton, "upToolStripButton");
			this.upToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.upToolStripButton.Name = "upToolStripButton";
			this.upToolStripButton.Click += new System.EventHandler(this.upToolStripButton_Click);
			// 
			// downToolStripButton
			// 
			resources.ApplyResources(this.downToolStripButton, "downToolStripButton");
			this.downToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.downToolStripButton.Name = "downToolStripButton";
			this.downToolStripButton.Click += new System.EventHandler(this.downToolStripButton_Click);
			// 
			// toolStripSeparator1
			// 
			resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.Cursor = System.Windows.Forms.Cursors.Default;
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// jobInfoText
			// 
			resources.ApplyResources(this.jobInfoText, "jobInfoText");
			this.jobInfoText.Name = "jobInfoText";
			this.jobInfoText.ReadOnly = true;
			this.jobInfoText.TabStop = false;
			// 
			// exportButton
			// 
			resources.ApplyResources(this.exportButton, "exportButton");
			this.exportButton.Name = "exportButton";
			this.exportButton.UseVisualStyleBackColor = true;
			this.exportButton.Click += new System.EventHandler(this.exportJobSettingsButton_Click);
			// 
			// importButton
			// 
			resources.ApplyResources(this.importButton, "importButton");
			this.importButton.Name = "importButton";
			this.importButton.UseVisualStyleBackColor = true;
			this.importButton.Click += new System.EventHandler(this.importJobSettingsButton_Click);
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 1, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// tableLayoutPanel2
			// 
			resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
			this.tableLayoutPanel2.Controls.Add(this.tableLayoutPanel3, 0, 0);
			this.tableLayoutPanel2.Controls.Add(this.tableLayoutPanel4, 0, 1);
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			// 
			// tableLayoutPanel3
			// 
			resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
			this.tableLayoutPanel3.Controls.Add(this.addButton, 0, 0);
			this.tableLayoutPanel3.Controls.Add(this.editButton, 0, 1);
			this.tableLayoutPanel3.Controls.Add(this.duplicateButton, 0, 2);
			this.tableLayoutPanel3.Controls.Add(this.deleteButton, 0, 3);
			this.tableLayoutPanel3.Name = "tableLayoutPanel3";
			// 
			// tableLayoutPanel4
			// 
			resources.ApplyResources(this.tableLayoutPanel4, "tableLayoutPanel4");
			this.tableLayoutPanel4.Controls.Add(this.importButton, 0, 0);
			this.tableLayoutPanel4.Controls.Add(this.exportButton, 0, 1);
			this.tableLayoutPanel4.Name = "tableLayoutPanel4";
			// 
			// tableLayoutPanel5
			// 
			resources.ApplyResources(this.tableLayoutPanel5, "tableLayoutPanel5");
			this.tableLayoutPanel5.Controls.Add(this.cancelButton, 3, 0);
			this.tableLayoutPanel5.Controls.Add(this.closeButton, 2, 0);
			this.tableLayoutPanel5.Controls.Add(this.button2, 1, 0);
			this.tableLayoutPanel5.Controls.Add(this.eventSettingButton, 0, 0);
			this.tableLayoutPanel5.Name = "tableLayoutPanel5";
			// 
			// DocumentCaptureForm
			// 
			this.AcceptButton = this.closeButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.tableLayoutPanel5);
			this.Controls.Add(this.tableLayoutPanel1);
			this.Controls.Add(this.jobInfoText);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label2);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DocumentCaptureForm";
			this.ShowInTaskbar = false;
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.tableLayoutPanel2.ResumeLayout(false);
			this.tableLayoutPanel2.PerformLayout();
			this.tableLayoutPanel3.ResumeLayout(false);
			this.tableLayoutPanel3.PerformLayout();
			this.tableLayoutPanel4.ResumeLayout(false);
			this.tableLayoutPanel4.PerformLayout();
			this.tableLayoutPanel5.ResumeLayout(false);
			this.tableLayoutPanel5.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
