/*
 * Edits one scan job in a modal dialog: its name, scan settings, save settings for one or two
 * output streams, destination action, delete-after-send and panel-lock flags, and log options. The
 * constructor fills the destination-kind combo from the action store and wires the scan and save
 * controls. Assigning Project then pushes the job's values into the controls, builds the second
 * output tab when the scan is multi-stream, and selects the stored destination. From then on,
 * control handlers write straight into the shared project object, and ValidateProject, run by OK
 * and Test, copies the remaining checkbox values and corrects the save format for the chosen
 * destination. Test runs the job through the project manager with this form as progress and
 * confirmation callback, locking the controls and blocking close until the run returns.
 */
using Mivolix.Action;
using ArrayList = System.Collections.ArrayList;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;

using DocumentCaptureCore;
using System.Drawing.Drawing2D;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

using DocumentCapture.Properties;

namespace DocumentCapture
{
    /// <summary>
    /// Job setting window.
    /// </summary>
    internal class JobSettingForm : Form, IProjectProgressCallback, IRecognitionResultWindow
    {
        /// <summary>
        /// Set once in InitializeProjectContext and never replaced; it supplies the device, the
        /// list of jobs for the duplicate-name check, and RunProject for tests.
        /// </summary>
        private ProjectManager projectManager = null;
        /// <summary>
        /// Backing field for Project. Handlers modify this object in place while the user edits,
        /// not only when OK is pressed.
        /// </summary>
        private ProjectInfo project = null;
        /// <summary>
        /// True only while DoTest is inside RunProject; OnClosing reads it to refuse closing
        /// mid-run.
        /// </summary>
        private bool isScanning = false;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="pm">Project database.</param>
        public JobSettingForm(ProjectManager pm)
        {
            // The guard runs before InitializeComponent, so a null manager fails before any
            // control is built.
            if (pm == null)
            {
                throw new ArgumentNullException("pm");
            }

            InitializeComponent();
            // Mirroring needs the controls created by InitializeComponent, so it must follow that
            // call.
            if (RightToLeft == RightToLeft.Yes)
            {
                ProjectUtility.SetRtlLayout(destinationGroup);
            }

            // Must run before Project is assigned, because the Project setter selects a
            // destination kind from the combo items this fills and reads ActionDb, which is
            // assigned here.
            InitializeProjectContext(pm, pm.ActionDataStore);
            this.simpleScanControl1.Initialize(pm.Device);
            this.fileSaveControl1.IsJobEditMode = true;
            this.fileSaveControl1.Initialize(null, pm.Device);
            // Keeps the duplex flag on both save controls in step with the scan setting whenever
            // the user changes it.
            this.simpleScanControl1.ScanSettingChanged += new EventHandler(simpleScanControl1_ScanSettingChanged);
            // Any exception from InitFileFormats skips the premium check as well, so the log check
            // box and button then keep their designer visibility.
            try
            {
                this.fileSaveControl1.InitFileFormats(pm.Device.ModelId);

                if (DocumentCaptureCore.AppEnvironment.IsPremiumMode == false)
                {
                    this.createLogCheck.Visible = false;
                    this.logSettingsButton.Visible = false;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Single point that reads the duplex flag; the Project setter, the scan-change handler and
        /// InitSave2Control all go through it.
        /// </summary>
        private bool IsDuplex(ScanSetting setting)
        {
            return setting.IsDuplex;
        }

        private void simpleScanControl1_ScanSettingChanged(object sender, EventArgs e)
        {
            if (this.simpleScanControl1.ScanSetting != null)
            {
                // Sets scan setting information.
                bool duplex = IsDuplex(this.simpleScanControl1.ScanSetting);
                this.fileSaveControl1.IsDuplexScan = duplex;
                // fileSaveControl2 only exists while the second output tab is built for a
                // multi-stream scan.
                if (this.fileSaveControl2 != null)
                {
                    this.fileSaveControl2.IsDuplexScan = duplex;
                }
            }
        }


        #region Properties
        /// <summary>
        /// Gets or sets the action database.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ActionStore ActionDb { get; set; }

        /// <summary>
        /// Gets or sets the project UID except this one.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Guid ProjectUid { get; set; }

        /// <summary>
        /// Gets or sets the project.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ProjectInfo Project
        {
            get
            {
                return project;
            }

            // The order matters: the scan setting is pushed first because ShowMultiStreamUI reads
            // simpleScanControl1.ScanSetting.IsMultiStream, and the save-control key and duplex
            // flag are set before the second stream is built. Assigning null only clears the name
            // box and leaves the other controls as they were.
            set
            {
                project = value;
                this.jobNameText.Text = value != null ? value.Name : string.Empty;
                if (value != null)
                {
                    this.simpleScanControl1.ScanSetting = project.ScanProfile;
                    this.fileSaveControl1.SaveSettings = project.ScanProfile.SaveSettings;
                    this.fileSaveControl1.IsDuplexScan = IsDuplex(project.ScanProfile);
                    int machineId = 0;
                    if (projectManager != null)
                    {
                        machineId = this.projectManager.Device.ModelId;
                    }
                    // Stream index 0 names the first stream's key; InitSave2Control uses index 1
                    // for the second stream of the same job.
                    this.fileSaveControl1.RegistryKeyName = ProjectUtility.MakeSaveRegistryName(machineId, this.project.Id, 0);
                    this.showConfirmationCheck.Checked = project.ScanProfile.ShowConfirmation;

                    ShowMultiStreamUI();

                    UpdateActionInfo();
                    // When the job has no LogSettings, the check box keeps whatever state it
                    // already had.
                    if (value.LogSettings != null)
                    {
                        this.createLogCheck.Checked = project.LogSettings.CreateLog;
                    }
                }
            }
        }


        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        private ActionManager SelectedActionManager
        {
            get
            {
                // Items are the ActionManager objects added by SetActionList; no selection returns
                // null, which callers such as ValidateProject and the Setting button check for.
                if (this.destinationKindCombo.SelectedIndex >= 0)
                {
                    return (ActionManager)this.destinationKindCombo.Items[this.destinationKindCombo.SelectedIndex];
                }
                return null;
            }
        }
        #endregion

        #region Public interfaces

        /// <summary>
        /// Sets action list.
        /// </summary>
        /// <param name="store"></param>
        public void SetActionList(ActionStore store)
        {
            // Returning early makes repeated calls harmless and keeps actionImages index-aligned
            // with the combo items, which DrawDestinationComboItem relies on.
            if (this.destinationKindCombo.Items.Count > 0)
            {   // Already set the action list.
                return;
            }

            this.destinationKindCombo.Items.Clear();

            List<ActionManager> list = new List<ActionManager>();
            foreach (ActionManager m in store.Item)
            {
                list.Add(m);
            }
            // Ascending by OrderHint; List.Sort is not stable, so managers with equal hints may
            // appear in any order relative to each other.
            list.Sort(delegate(ActionManager item0, ActionManager item1)
            {
                if (item0.OrderHint == item1.OrderHint) return 0;
                return (item0.OrderHint < item1.OrderHint) ? -1 : +1;
            });

            foreach (ActionManager action in list)
            {
                this.destinationKindCombo.Items.Add(action);
                // Exactly one image is added per item, with a blank 16x16 bitmap when there is no
                // icon file or it fails to load. For example, if the third icon cannot be read, a
                // blank still takes image index 2 so later icons stay matched to their items.
                try
                {
                    if (!string.IsNullOrEmpty(action.IconFile))
                    {
                        this.actionImages.Images.Add(new Bitmap(action.IconFile));
                    }
                    else
                    {
                        this.actionImages.Images.Add(new Bitmap(16, 16));
                    }
                }
                catch (Exception)
                {
                    this.actionImages.Images.Add(new Bitmap(16, 16));
                }
            }

            // ActionDb is set before the selection so the SelectedIndexChanged handler sees it. At
            // construction Project is still null, so UpdateActionList returns at once. An empty
            // store makes the index-0 assignment throw ArgumentOutOfRangeException.
            this.ActionDb = store;
            this.destinationKindCombo.SelectedIndex = 0;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Updates the action info.
        /// </summary>
        private void UpdateActionInfo()
        {
            // Without a job or a stored action, the destination controls keep their current state.
            if (project == null)
            {
                return;
            }
            if (project.Action == null)
            {
                return;
            }

            // The stored action is captured first because the calls below replace project.Action:
            // UpdateActionList may assign an empty action, and selecting index 0 fires
            // destinationCombo_SelectedIndexChanged. The Uid read afterwards must be the one the
            // job was saved with.
            ActionProject action = project.Action;

            // If this changes the selection, its SelectedIndexChanged handler already rebuilds the
            // destination list; the explicit call below covers the case where the kind was already
            // selected.
            SelectDestinationKind(action.TypeId);
            UpdateActionList();
            SelectDestination(action.Uid);
            this.deleteFileCheck.Checked = project.DeleteFileAfterSent;
            this.panelOperationLockCheck.Checked = project.PanelOperationLock;
        }

        /// <summary>
        /// Matches the combo item's Id against the stored action's Uid; with no match the selection
        /// stays on whatever UpdateActionList chose, normally the first item.
        /// </summary>
        private void SelectDestination(Guid id)
        {
            foreach (IAction a in destinationCombo.Items)
            {
                if (a.Id == id)
                {
                    destinationCombo.SelectedItem = a;
                    break;
                }
            }
        }

        /// <summary>
        /// With no manager of that type id, the current kind stays selected.
        /// </summary>
        private void SelectDestinationKind(Guid typeId)
        {
            foreach (ActionManager manager in destinationKindCombo.Items)
            {
                if (manager.TypeId == typeId)
                {
                    destinationKindCombo.SelectedItem = manager;
                    break;
                }
            }
        }

        /// <summary>
        /// The icon is drawn as a square one pixel smaller than the row height, at the left edge
        /// or, for right-to-left layout, at the right edge. The text starts 16 pixels in from that
        /// side whatever the row height. For a row 18 pixels high the icon is 17x17 and the
        /// left-to-right text begins at Left + 16.
        /// </summary>
        private void DrawDestinationComboItem(DrawItemEventArgs e, ComboBox cmb)
        {
            string text = ((ActionManager)cmb.Items[e.Index]).Name;
            // If there are fewer images than items, the item's text is drawn without an icon.
            if (actionImages != null && actionImages.Images.Count > e.Index)
            {
                if (RightToLeft == RightToLeft.Yes)
                {
                    e.Graphics.DrawImage(actionImages.Images[e.Index], new Rectangle(e.Bounds.Right - e.Bounds.Height + 1, e.Bounds.Top, e.Bounds.Height - 1, e.Bounds.Height - 1));
                }
                else
                {
                    e.Graphics.DrawImage(actionImages.Images[e.Index], new Rectangle(e.Bounds.Location, new Size(e.Bounds.Height - 1, e.Bounds.Height - 1)));
                }
            }

            using (Brush brush = new SolidBrush(e.ForeColor))
            {
                if (RightToLeft == RightToLeft.Yes)
                {
                    using (StringFormat drawFormat = new StringFormat(StringFormat.GenericDefault))
                    {
                        drawFormat.FormatFlags = drawFormat.FormatFlags | StringFormatFlags.DirectionRightToLeft;
                        // In right-to-left mode the text is anchored 16 pixels from the right edge
                        // and laid out right to left by the format flag.
                        e.Graphics.DrawString(text, e.Font, brush, e.Bounds.Right - 16, e.Bounds.Top, drawFormat);
                    }
                }
                else
                {
                    e.Graphics.DrawString(text, e.Font, brush, e.Bounds.Left + 16, e.Bounds.Top, StringFormat.GenericDefault);
                }
            }
        }

        private void destinationKindCombo_DrawItem(object sender, DrawItemEventArgs e)
        {
            // Background and focus rectangle are drawn for every call; the item itself only for a
            // valid index, since the index can be -1 when the closed box has no selection.
            e.DrawBackground();

            ComboBox cmb = (ComboBox)sender;
            if ((e.Index >= 0) && (e.Index < cmb.Items.Count))
            {
                DrawDestinationComboItem(e, cmb);
            }

            e.DrawFocusRectangle();
        }

        /// <summary>
        /// Rebuilds the destination list for the selected kind. It does nothing until both the
        /// action store and a job are present, which is why the call triggered during construction
        /// has no effect.
        /// </summary>
        private void UpdateActionList()
        {
            if (ActionDb == null || Project == null)
            {
                return;
            }
            var action = SelectedActionManager;

            this.destinationCombo.Items.Clear();
            this.destinationSettingButton.Enabled = action.HasSettingUI;

            // For kinds that can create an empty action, the job's action is replaced with a fresh
            // one made from an empty name before the list is filled.
            if (action.CanCreateEmptyAction)
            {
                this.Project.Action = new ActionProject(action.CreateAction(String.Empty));
            }

            foreach (ActionProject a in action.Actions)
            {
                // Each stored action is turned into a live IAction through the store by type id
                // and uid; entries the store cannot create are left out of the list.
                var item = ActionDb.CreateAction(action.TypeId, a.Uid);
                if (item != null)
                {
                    this.destinationCombo.Items.Add(item);
                }
            }

            if (this.destinationCombo.Items.Count > 0)
            {
                // Selecting the first item fires destinationCombo_SelectedIndexChanged, which
                // writes that destination into project.Action.
                this.destinationCombo.SelectedIndex = 0;
            }

            this.destinationCombo.Enabled = this.destinationCombo.Items.Count > 0;
            // Visibility alone does not reset the check box; ValidateProject also requires
            // CanDeleteFile, so a checked but hidden box is not saved as true.
            if (action.CanDeleteFile)
            {   // action supports deletion of sent file
                this.deleteFileCheck.Visible = true ;
            }
            else
            {
                this.deleteFileCheck.Visible = false ;
            }
        }

        private void destinationKindCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateActionList();
        }

        /// <summary>
        /// Stores the manager and fills the destination kinds; the constructor calls it before any
        /// job is assigned.
        /// </summary>
        private void InitializeProjectContext(ProjectManager pm, ActionStore actionTable)
        {
            this.projectManager = pm;

            // build project related controls
            SetActionList(actionTable);
        }

        /// <summary>
        /// Validate member variable of Project, and correct wrong value.
        /// </summary>
        public void ValidateProject()
        {
            // Without a job there is nothing to validate or copy.
            if (Project == null)
            {
                return;
            }
            // Runs first because it commits the selected destination to project.Action and may
            // change the save format.
            ValidateSaveFormat();

            var action = SelectedActionManager;
            if (action != null)
            {
                // Saved as true only if the kind supports deletion and the box is checked; a
                // checked box under a kind that cannot delete gives false.
                Project.DeleteFileAfterSent = action.CanDeleteFile && this.deleteFileCheck.Checked;
            }
            Project.PanelOperationLock = this.panelOperationLockCheck.Checked;
        }

        private void ValidateSaveFormat()
        {
            // Commits the selected destination to the job again, in the same way the combo's
            // selection handler does.
            if (destinationCombo.SelectedIndex >= 0 && destinationCombo.SelectedIndex < destinationCombo.Items.Count && (project != null))
            {
                project.Action = new ActionProject((IAction)destinationCombo.Items[destinationCombo.SelectedIndex]);
            }
            if (this.Project.Action == null)
            {
                return;
            }
            // The manager is looked up from the committed action's type, falling back to the
            // selected kind.
            ActionManager actionManager = FindActionManager();
            SaveFormat[] fileFormats = actionManager.GetSupportedFileFormat();
            // An unsupported format shows the list of allowed formats and switches the job to the
            // first of them.
            if (!actionManager.IsSupported(this.project.ScanProfile.SaveSettings.Format))
            {
                ShowFileFormatError(fileFormats);

            }

            // Check if encoder used for selected save format is valid.
            FileEncodeManager fileEncodeManager = new FileEncodeManager();
            // The encoder check runs after the format correction, so the Bmp fallback can override
            // the format chosen in ShowFileFormatError.
            if (!fileEncodeManager.IsValidEncoder(project.ScanProfile.SaveSettings.Format, this))
            {
                project.ScanProfile.SaveSettings.Format = SaveFormat.Bmp;
            }
        }

        /// <summary>
        /// Starts from the selected kind and replaces it with the combo item whose TypeId matches
        /// the job's action; any exception during the search, such as a missing action, keeps the
        /// selected kind.
        /// </summary>
        private ActionManager FindActionManager()
        {
            ActionManager actionManager = this.SelectedActionManager;
            try
            {
                foreach (ActionManager wkActionManager in this.destinationKindCombo.Items)
                {
                    if (wkActionManager.TypeId == this.project.Action.TypeId)
                    {
                        actionManager = wkActionManager;
                        break;
                    }
                }
            }
            catch
            {
            }
            return actionManager;
        }

        /// <summary>
        /// Formats are joined with " ," between them, so two formats A and B give "A ,B" in the
        /// message.
        /// </summary>
        private void ShowFileFormatError(SaveFormat[] fileFormats)
        {
            string wk = string.Empty;
            foreach (SaveFormat format in fileFormats)
            {
                wk += wk.Length > 0 ? " ," : "";
                wk += format.ToString();
            }

            string message = string.Format(CultureInfo.CurrentCulture, Resources.Message_FormatError, wk);

            MessageBox.Show(
                this,
                message,
                Resources.String_AppName,
                MessageBoxButtons.OK,
                MessageBoxIcon.Asterisk,
                MessageBoxDefaultButton.Button1,
                ProjectUtility.GetMessageBoxOptions(this));
            // The job is moved to the first supported format, and the save control is refreshed so
            // the corrected format is shown.
            project.ScanProfile.SaveSettings.Format = fileFormats[0];
            fileSaveControl1.SaveSettings = project.ScanProfile.SaveSettings;
        }
        #endregion

        #region EventHandlers

        /// <summary>
        /// Validation runs first so the test uses the same project state that OK would save.
        /// </summary>
        private void testButton_Click(object sender, EventArgs e)
        {
            ValidateProject();
            DoTest();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // we don't like to close this while in testing
            if (isScanning)
            {
                e.Cancel = isScanning;
            }
            base.OnClosing(e);
        }

        /// <summary>
        /// The job runner may call this from another thread; Invoke runs the prompt on the UI
        /// thread and blocks until it returns the chosen mode.
        /// </summary>
        private FileNameCreationMode DoFileNamePrompt()
        {
            if (InvokeRequired)
            {
                return (FileNameCreationMode)Invoke(new FileNameRequiredDelegate(FileNamePrompt));
            }
            else
            {
                return FileNamePrompt();
            }
        }

        private FileNameCreationMode FileNamePrompt()
        {
            // Modal and owned by this form; the chosen mode is read before the form is disposed.
            using (FileNamePromptForm form = new FileNamePromptForm())
            {
                form.ShowDialog(this);
                return form.Mode;
            }
        }

        /// <summary>
        /// Controls are disabled and the scanning flag is set before the run so the user cannot
        /// edit or close the dialog meanwhile. Every exception, cancellation included, is caught,
        /// so the controls are always re-enabled and the flag cleared afterwards.
        /// </summary>
        private void DoTest()
        {
            var project = this.Project;

            UpdateEnabledControls(false);
            isScanning = true ;
            try
            {
                // The form serves as the progress callback, and through ConfirmationUI also as the
                // confirmation window for filter results.
                var context = new JobContext(this.Handle, this.projectManager.Device, project)
                {
                    ProgressCallback = this,
                    FileNamePromptCallback = new FileNameRequiredDelegate(this.DoFileNamePrompt),
                };
                projectManager.RunProject(context);
            }
            catch (OperationCanceledException)
            {
                // user cancel, does nothing
            }
            catch (Exception)
            {
                // don't let application faulted by errors
            }
            UpdateEnabledControls(true);
            isScanning = false;
        }

        /// <summary>
        /// Unlike simpleScanControl1_UpdateUIState, this also toggles the Help button.
        /// </summary>
        private void UpdateEnabledControls(bool bEnabled)
        {
            tabControl1.Enabled = bEnabled;
            testButton.Enabled = bEnabled;
            okButton.Enabled = bEnabled;
            cancelButton.Enabled = bEnabled;
            jobNameText.Enabled = bEnabled;
            destinationGroup.Enabled = bEnabled;
            helpButton.Enabled = bEnabled;
        }
        private void jobNameText_TextChanged(object sender, EventArgs e)
        {
            // Whitespace-only names count as empty: "   " trims to length 0 and disables OK.
            string txt = this.jobNameText.Text.Trim();
            this.okButton.Enabled = txt.Length > 0;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // The duplicate check runs before anything is written to the job, so a clash leaves
            // the dialog open and the job unchanged.
            foreach (ProjectInfo pi in projectManager.Projects)
            {
                if (HasSameName(pi))
                {
                    MessageBox.Show(this,
                        Resources.Message_SameNameExist,
                        Resources.String_AppName,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning,
                        MessageBoxDefaultButton.Button1,
                        ProjectUtility.GetMessageBoxOptions(this));
                    return;
                }
            }
            // The trimmed name is what gets stored, and ValidateProject then commits the remaining
            // settings before the dialog closes with OK.
            this.Project.Name = this.jobNameText.Text.Trim();
            ValidateProject();
            this.DialogResult = DialogResult.OK;
        }

        private bool HasSameName(ProjectInfo pi)
        {
            // Predefined jobs and the job being edited (ProjectUid) are excluded. The comparison
            // uses the untrimmed box text with ==, so it is exact and case-sensitive.
            bool same = !pi.Predefined && pi.Uid != ProjectUid && pi.Name == this.jobNameText.Text;
            return same;
        }

        private void jobNameText_Validating(object sender, CancelEventArgs e)
        {
            // The limit is 30 bytes as measured by ProjectUtility, not 30 characters. On overflow,
            // focus stays in the box and the text is cut to fit, so the next validation passes.
            e.Cancel = !ProjectUtility.IsValidLengthStringInBytes(this.jobNameText.Text, 30);
            if (e.Cancel)
            {
                this.jobNameText.Text = ProjectUtility.SubStringWithByteLength(this.jobNameText.Text, 30);
            }
        }

        private void destinationCombo_Format(object sender, ListControlConvertEventArgs e)
        {
            // Shows each destination by its IAction name instead of the object's default string.
            if (e.DesiredType == typeof(string))
            {
                e.Value = ((IAction)e.ListItem).Name;
            }
        }

        private void destinationCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The selection is written into the job immediately, not only when OK is pressed.
            if (destinationCombo.SelectedIndex >= 0 && destinationCombo.SelectedIndex < destinationCombo.Items.Count && (project != null))
            {
                project.Action = new ActionProject((IAction)destinationCombo.Items[destinationCombo.SelectedIndex]);
            }
        }

        /// <summary>
        /// Snapshot array of the current destination items, handed to the setting dialogs.
        /// </summary>
        private IAction[] CreateActionList()
        {
            List<IAction> list = new List<IAction>();
            foreach (object o in this.destinationCombo.Items)
            {
                list.Add((IAction)o);
            }
            return list.ToArray();
        }

        // "Setting" button event handler.
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "everything are sent to the second layer, DLL")]
        private void destinationSettingButton_Click(object sender, EventArgs e)
        {
            // Kinds with the second UI extension use the shared list form; others supply their own
            // setting form. Any exception from either dialog is swallowed, and the destination
            // list is left as it was at that point.
            var actionManager = SelectedActionManager;
            if (actionManager == null)
            {   // no action manager selected
                return;
            }

            try
            {
                if (actionManager.HasUIExtension2)
                {
                    ShowUIExtenstion2(actionManager);
                }
                else
                {
                    ShowUIExtension1(actionManager);
                }
            }
            catch
            {
                // ignore everything
            }
        }

        /// <summary>
        /// CreateSettingForm may return null, in which case nothing happens. On OK the edited
        /// actions are saved to ActionDb and UpdateActionList rebuilds the combo from the manager,
        /// which resets the selection to the first item. On cancel, ResetActionValues restores the
        /// list and the previous selection.
        /// </summary>
        private void ShowUIExtension1(ActionManager actionManager)
        {
            using (var ui = actionManager.CreateSettingForm())
            {
                if (ui != null)
                {
                    ui.SetActions(CreateActionList());

                    if (ui.ShowSetting(this) == DialogResult.OK)
                    {
                        var settings = ui.GetActions();

                        this.destinationCombo.Items.Clear();
                        this.destinationCombo.Items.AddRange(settings);

                        // set actions to database.
                        ActionDb.Update(actionManager.TypeId, settings);
                        UpdateActionList();
                    }
                    else
                    {
                        ResetActionValues();
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as ShowUIExtension1, but through TransferSettingListForm, which also receives
        /// the manager and the currently selected destination.
        /// </summary>
        private void ShowUIExtenstion2(ActionManager actionManager)
        {
            using (var form = new TransferSettingListForm())
            {
                IAction selected = null;
                if (this.destinationCombo.SelectedItem != null)
                {
                    selected = (IAction)this.destinationCombo.SelectedItem;
                }

                form.SetActionManager(actionManager);
                form.SetActions(CreateActionList(), selected);

                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    var settings = form.GetActions();

                    this.destinationCombo.Items.Clear();
                    this.destinationCombo.Items.AddRange(settings);

                    // set actions to database.
                    ActionDb.Update(actionManager.TypeId, settings);
                    UpdateActionList();
                }
                else
                {
                    ResetActionValues();
                }
            }
        }


        /// <summary>
        /// Remembers the selected destination's Id, rebuilds the list, then reselects the item with
        /// that Id. If it is gone, the first item chosen by UpdateActionList stays selected.
        /// </summary>
        private void ResetActionValues()
        {
            Guid selectedId = Guid.Empty;
            if (destinationCombo.SelectedItem != null)
            {
                var selectedItem = (IAction)destinationCombo.SelectedItem;
                if (selectedItem != null)
                {
                    selectedId = selectedItem.Id;
                }
            }

            // restore previous settings
            UpdateActionList();

            for (int i = 0; i < destinationCombo.Items.Count; i++)
            {
                if (((IAction)destinationCombo.Items[i]).Id == selectedId)
                {
                    destinationCombo.SelectedIndex = i;
                    break;
                }
            }
        }

        /// <summary>
        /// Handles the UpdateUIState event of the SimpleScanControl1 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="enableUI">if set to <c>true</c> [enable UI].</param>
        private void simpleScanControl1_UpdateUIState(object sender, bool enableUI)
        {
            // Raised by the scan control. It toggles the same controls as UpdateEnabledControls
            // except the Help button.
            if (enableUI == false)
            {
                this.tabControl1.Enabled = false;
                this.testButton.Enabled = false;
                this.okButton.Enabled = false;
                this.cancelButton.Enabled = false;
                this.jobNameText.Enabled = false;
                this.destinationGroup.Enabled = false;
            }
            else
            {
                this.tabControl1.Enabled = true;
                this.testButton.Enabled = true;
                this.okButton.Enabled = true;
                this.cancelButton.Enabled = true;
                this.jobNameText.Enabled = true;
                this.destinationGroup.Enabled = true;
            }
        }

        #endregion

        #region IProjectProgressCallback Members

        /// <summary>
        /// Gets the save progress change event finish call back.
        /// </summary>
        public ProgressChangedEventHandler SaveProgressChangedEvent
        {
            // Returns no handler, so no save progress is reported to this form.
            get { return null; }
        }

        #endregion

        #region IActionProgressCallback Members

        /// <summary>
        /// Gets the action progress change event finish call back.
        /// </summary>
        public ProgressChangedEventHandler ActionProgressChangedEvent
        {
            // Returns no handler, so no action progress is reported to this form.
            get { return null; }
        }

        /// <summary>
        /// Returns no handler, so no prefilter progress is reported to this form.
        /// </summary>
        public ProgressChangedEventHandler PrefilterProgressChangedEvent
        {
            get { return null; }
        }

        #endregion

        #region IFilterConfirmationUI Members

        /// <summary>
        /// The form itself is the confirmation window, so ShowConfirmation below handles filter
        /// result prompts.
        /// </summary>
        public IRecognitionResultWindow ConfirmationUI
        {
            get
            {
                return this;
            }
        }

        public DialogResult ShowConfirmation(IImageFilterSetting setting, IImageDatabase database, bool isSeparator)
        {
            // Delegates to the separation filter manager with this form as owner and returns that
            // dialog's result.
            return JobSeparationFilterManager.ShowFilterResultConfirmation(this, setting, database, isSeparator);
        }

        #endregion

        private void showConfirmationCheck_CheckedChanged(object sender, EventArgs e)
        {
            // Written into the scan profile immediately while a job is loaded.
            if (project != null)
            {
                this.project.ScanProfile.ShowConfirmation = this.showConfirmationCheck.Checked;
            }
        }

        /// <summary>
        /// The detail settings can switch multi-stream on or off, so the second output tab is
        /// rebuilt or removed.
        /// </summary>
        private void simpleScanControl1_DetailSettingFinished(object sender, EventArgs e)
        {
            ShowMultiStreamUI();
        }

        /// <summary>
        /// For a multi-stream scan this makes sure SaveSettings2 exists, creates the tab once, and
        /// reinitialises the second save control from the job. Log controls are added only in
        /// premium mode. Any exception disposes the partly built tab and control, leaving a single
        /// output. A single-stream scan removes the second-stream controls.
        /// </summary>
        private void ShowMultiStreamUI()
        {
            if (this.simpleScanControl1.ScanSetting.IsMultiStream == true)
            {
                try
                {
                    if (project.ScanProfile.SaveSettings2 == null)
                    {
                        project.ScanProfile.SaveSettings2 = new SaveSetting();
                    }

                    if (this.outputTab2 == null)
                    {
                        CreateOutput2Tab();
                    }

                    if (this.fileSaveControl2 != null)
                    {
                        InitSave2Control();
                        if (DocumentCaptureCore.AppEnvironment.IsPremiumMode == true)
                        {
                            this.outputTab2.SuspendLayout();
                            // The button is created before the check box because the check box's
                            // handler enables or disables logSettingsButton2.
                            CreateLog2Button();
                            CreateLog2CheckBox();
                            this.outputTab2.ResumeLayout();
                        }
                    }
                }
                catch (Exception)
                {
                    if (this.outputTab2 != null)
                    {
                        this.outputTab2.Dispose();
                        this.outputTab2 = null;
                    }
                    if (this.fileSaveControl2 != null)
                    {
                        this.fileSaveControl2.Dispose();
                        this.fileSaveControl2 = null;
                    }
                }
            }
            else
            {
                DisposeOutput2Controls();
            }
        }

        private void DisposeOutput2Controls()
        {
            // The tab and its save control are detached from their parents before disposal, and
            // only when both exist. All four fields are reset to null so later code can test for
            // them.
            if (this.fileSaveControl2 != null && this.outputTab2 != null)
            {
                this.outputTab2.Controls.Remove(this.fileSaveControl2);
                this.tabControl1.Controls.Remove(this.outputTab2);
                this.fileSaveControl2.Dispose();
                this.outputTab2.Dispose();
                this.fileSaveControl2 = null;
                this.outputTab2 = null;

            }

            if (this.createLogCheck2 != null)
            {
                this.createLogCheck2.Dispose();
                this.createLogCheck2 = null;
            }
            if (this.logSettingsButton2 != null)
            {
                this.logSettingsButton2.Dispose();
                this.logSettingsButton2 = null;
            }
        }

        /// <summary>
        /// Uses stream index 1 for the registry key to keep it apart from the first stream's, and
        /// takes the duplex flag from the current scan setting.
        /// </summary>
        private void InitSave2Control()
        {
            int machineId = 0;
            if (projectManager != null)
            {
                machineId = this.projectManager.Device.ModelId;
            }
            this.fileSaveControl2.Initialize(null, projectManager.Device);
            this.fileSaveControl2.InitFileFormats(machineId);
            this.fileSaveControl2.IsJobEditMode = true;
            this.fileSaveControl2.SaveSettings = project.ScanProfile.SaveSettings2;
            this.fileSaveControl2.RegistryKeyName = ProjectUtility.MakeSaveRegistryName(machineId, this.project.Id, 1);
            this.fileSaveControl2.IsDuplexScan = IsDuplex(simpleScanControl1.ScanSetting);
        }

        /// <summary>
        /// Adds a new tab to tabControl1 holding a new save control at a fixed position, with its
        /// caption from resources.
        /// </summary>
        private void CreateOutput2Tab()
        {
            this.outputTab2 = new TabPage();
            this.tabControl1.Controls.Add(this.outputTab2);


            this.fileSaveControl2 = new FileSaveControl();
            this.outputTab2.Controls.Add(this.fileSaveControl2);

            this.fileSaveControl2.Location = new Point(83, 3);
            this.outputTab2.Text = Resources.String_SaveSetting2_Label;
            this.outputTab2.Name = "outputTab2";
            this.outputTab2.UseVisualStyleBackColor = true;
        }

        /// <summary>
        /// Copies text, size and location from the first-stream button so it sits in the same place
        /// on the second tab. It is enabled only when the job has LogSettings2 with CreateLog set.
        /// </summary>
        private void CreateLog2Button()
        {
            this.logSettingsButton2 = new Button();
            this.outputTab2.Controls.Add(this.logSettingsButton2);
            this.logSettingsButton2.Name = "logSettingsButton2";
            this.logSettingsButton2.UseVisualStyleBackColor = true;
            this.logSettingsButton2.Text = this.logSettingsButton.Text;
            this.logSettingsButton2.Size = this.logSettingsButton.Size;
            this.logSettingsButton2.Location = this.logSettingsButton.Location;
            this.logSettingsButton2.Click += new EventHandler(logSettingsButton2_Click);

            if (this.project != null && this.project.LogSettings2 != null)
            {
                logSettingsButton2.Enabled = this.project.LogSettings2.CreateLog;
            }
            else
            {
                logSettingsButton2.Enabled = false;
            }
        }

        /// <summary>
        /// Checked is set after the handler is attached, so a true value runs
        /// createLogCheck2_CheckedChanged, which also enables the second log button.
        /// </summary>
        private void CreateLog2CheckBox()
        {
            this.createLogCheck2 = new CheckBox();
            this.outputTab2.Controls.Add(this.createLogCheck2);
            this.createLogCheck2.Name = "createLogCheck2";
            this.createLogCheck2.UseVisualStyleBackColor = true;
            this.createLogCheck2.Text = this.createLogCheck.Text;
            this.createLogCheck2.Size = this.createLogCheck.Size;
            this.createLogCheck2.Location = this.createLogCheck.Location;
            this.createLogCheck2.CheckedChanged += new EventHandler(this.createLogCheck2_CheckedChanged);

            if (this.project != null && this.project.LogSettings2 != null)
            {
                this.createLogCheck2.Checked = this.project.LogSettings2.CreateLog;
            }
        }

        /// <summary>
        /// The dialog edits a copy made by the LogSetting constructor, and the result is stored
        /// only on OK, so Cancel leaves the job's log settings unchanged.
        /// </summary>
        private void logSettingsButton_Click(object sender, EventArgs e)
        {
            using (IndexSettingForm indexSettingForm = new IndexSettingForm())
            {
                LogSetting tmpLogSettings = new LogSetting(project.LogSettings);
                indexSettingForm.Settings = tmpLogSettings;
                if (indexSettingForm.ShowDialog(this) == DialogResult.OK)
                {
                    project.LogSettings = indexSettingForm.Settings;
                }
            }
        }

        private void logSettingsButton2_Click(object sender, EventArgs e)
        {
            using (IndexSettingForm indexSettingForm = new IndexSettingForm())
            {
                // Same as for the first stream, but for LogSettings2.
                LogSetting tmpLogSettings = new LogSetting(project.LogSettings2);
                indexSettingForm.Settings = tmpLogSettings;
                if (indexSettingForm.ShowDialog(this) == DialogResult.OK)
                {
                    project.LogSettings2 = indexSettingForm.Settings;
                }
            }
        }

        /// <summary>
        /// Creates LogSettings on first use; the settings button is enabled only while logging is
        /// on.
        /// </summary>
        private void createLogCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (this.project.LogSettings == null)
            {
                this.project.LogSettings = new LogSetting();
            }
            this.project.LogSettings.CreateLog = this.createLogCheck.Checked;

            this.logSettingsButton.Enabled = this.project.LogSettings.CreateLog;
        }

        /// <summary>
        /// Creates LogSettings2 on first use and keeps the second log button's enabled state in
        /// step with the check box.
        /// </summary>
        private void createLogCheck2_CheckedChanged(object sender, EventArgs e)
        {
            if (this.project.LogSettings2 == null)
            {
                this.project.LogSettings2 = new LogSetting();
            }
            this.project.LogSettings2.CreateLog = this.createLogCheck2.Checked;

            this.logSettingsButton2.Enabled = this.project.LogSettings2.CreateLog;
        }

        private void helpButton_Click(object sender, EventArgs e)
        {
            HelpUtility.ShowHelp(this, 8448);
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The components container holds non-control parts such as actionImages; base.Dispose
            // disposes the child controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(JobSettingForm));
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.testButton = new System.Windows.Forms.Button();
            this.jobLabel = new System.Windows.Forms.Label();
            this.jobNameText = new System.Windows.Forms.TextBox();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.scanTab = new System.Windows.Forms.TabPage();
            this.showConfirmationCheck = new System.Windows.Forms.CheckBox();
            this.outputTab = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.createLogCheck = new System.Windows.Forms.CheckBox();
            this.logSettingsButton = new System.Windows.Forms.Button();
            this.destinationGroup = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.deleteFileCheck = new System.Windows.Forms.CheckBox();
            this.destinationSettingButton = new System.Windows.Forms.Button();
            this.destinationCombo = new System.Windows.Forms.ComboBox();
            this.destinationKindCombo = new System.Windows.Forms.ComboBox();
            this.actionImages = new System.Windows.Forms.ImageList(this.components);
            this.helpButton = new System.Windows.Forms.Button();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.panelOperationLockCheck = new System.Windows.Forms.CheckBox();
            this.simpleScanControl1 = new DocumentCapture.SimpleScanControl();
            this.fileSaveControl1 = new DocumentCapture.FileSaveControl();
            this.tabControl1.SuspendLayout();
            this.scanTab.SuspendLayout();
            this.outputTab.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.destinationGroup.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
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
            // testButton
            // 
            resources.ApplyResources(this.testButton, "testButton");
            this.testButton.Name = "testButton";
            this.testButton.UseVisualStyleBackColor = true;
            this.testButton.Click += new System.EventHandler(this.testButton_Click);
            // 
            // jobLabel
            // 
            resources.ApplyResources(this.jobLabel, "jobLabel");
            this.jobLabel.Name = "jobLabel";
            // 
            // jobNameText
            // 
            resources.ApplyResources(this.jobNameText, "jobNameText");
            this.jobNameText.Name = "jobNameText";
            this.jobNameText.TextChanged += new System.EventHandler(this.jobNameText_TextChanged);
            this.jobNameText.Validating += new System.ComponentModel.CancelEventHandler(this.jobNameText_Validating);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.scanTab);
            this.tabControl1.Controls.Add(this.outputTab);
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            // 
            // scanTab
            // 
            this.scanTab.Controls.Add(this.showConfirmationCheck);
            this.scanTab.Controls.Add(this.simpleScanControl1);
            resources.ApplyResources(this.scanTab, "scanTab");
            this.scanTab.Name = "scanTab";
            this.scanTab.UseVisualStyleBackColor = true;
            // 
            // showConfirmationCheck
            // 
            resources.ApplyResources(this.showConfirmationCheck, "showConfirmationCheck");
            this.showConfirmationCheck.Name = "showConfirmationCheck";
            this.showConfirmationCheck.UseVisualStyleBackColor = true;
            this.showConfirmationCheck.CheckedChanged += new System.EventHandler(this.showConfirmationCheck_CheckedChanged);
            // 
            // outputTab
            // 
            this.outputTab.Controls.Add(this.tableLayoutPanel2);
            this.outputTab.Controls.Add(this.fileSaveControl1);
            resources.ApplyResources(this.outputTab, "outputTab");
            this.outputTab.Name = "outputTab";
            this.outputTab.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.createLogCheck, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.logSettingsButton, 1, 1);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // createLogCheck
            // 
            resources.ApplyResources(this.createLogCheck, "createLogCheck");
            this.createLogCheck.Name = "createLogCheck";
            this.createLogCheck.UseVisualStyleBackColor = true;
            this.createLogCheck.CheckedChanged += new System.EventHandler(this.createLogCheck_CheckedChanged);
            // 
            // logSettingsButton
            // 
            resources.ApplyResources(this.logSettingsButton, "logSettingsButton");
            this.logSettingsButton.Name = "logSettingsButton";
            this.logSettingsButton.UseVisualStyleBackColor = true;
            this.logSettingsButton.Click += new System.EventHandler(this.logSettingsButton_Click);
            // 
            // destinationGroup
            // 
            this.destinationGroup.Controls.Add(this.tableLayoutPanel1);
            this.destinationGroup.Controls.Add(this.destinationCombo);
            this.destinationGroup.Controls.Add(this.destinationKindCombo);
            resources.ApplyResources(this.destinationGroup, "destinationGroup");
            this.destinationGroup.Name = "destinationGroup";
            this.destinationGroup.TabStop = false;
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.deleteFileCheck, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.destinationSettingButton, 0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // deleteFileCheck
            // 
            resources.ApplyResources(this.deleteFileCheck, "deleteFileCheck");
            this.deleteFileCheck.Name = "deleteFileCheck";
            this.deleteFileCheck.UseVisualStyleBackColor = true;
            // 
            // destinationSettingButton
            // 
            resources.ApplyResources(this.destinationSettingButton, "destinationSettingButton");
            this.destinationSettingButton.Name = "destinationSettingButton";
            this.destinationSettingButton.UseVisualStyleBackColor = true;
            this.destinationSettingButton.Click += new System.EventHandler(this.destinationSettingButton_Click);
            // 
            // destinationCombo
            // 
            resources.ApplyResources(this.destinationCombo, "destinationCombo");
            this.destinationCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.destinationCombo.FormattingEnabled = true;
            this.destinationCombo.Name = "destinationCombo";
            this.destinationCombo.SelectedIndexChanged += new System.EventHandler(this.destinationCombo_SelectedIndexChanged);
            this.destinationCombo.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.destinationCombo_Format);
            // 
            // destinationKindCombo
            // 
            this.destinationKindCombo.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.destinationKindCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.destinationKindCombo.DropDownWidth = 240;
            this.destinationKindCombo.FormattingEnabled = true;
            resources.ApplyResources(this.destinationKindCombo, "destinationKindCombo");
            this.destinationKindCombo.Name = "destinationKindCombo";
            this.destinationKindCombo.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.destinationKindCombo_DrawItem);
            this.destinationKindCombo.SelectedIndexChanged += new System.EventHandler(this.destinationKindCombo_SelectedIndexChanged);
            // 
            // actionImages
            // 
            this.actionImages.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
            resources.ApplyResources(this.actionImages, "actionImages");
            this.actionImages.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
            // 
            // tableLayoutPanel3
            // 
            resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
            this.tableLayoutPanel3.Controls.Add(this.testButton, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.helpButton, 1, 0);
            this.tableLayoutPanel3.Controls.Add(this.okButton, 2, 0);
            this.tableLayoutPanel3.Controls.Add(this.cancelButton, 3, 0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            // 
            // panelOperationLockCheck
            // 
            resources.ApplyResources(this.panelOperationLockCheck, "panelOperationLockCheck");
            this.panelOperationLockCheck.Name = "panelOperationLockCheck";
            this.panelOperationLockCheck.UseVisualStyleBackColor = true;
            // 
            // simpleScanControl1
            // 
            resources.ApplyResources(this.simpleScanControl1, "simpleScanControl1");
            this.simpleScanControl1.MaxResolution = 1200;
            this.simpleScanControl1.MinResolution = 50;
            this.simpleScanControl1.Name = "simpleScanControl1";
            this.simpleScanControl1.UpdateUIState += new DocumentCapture.SimpleScanControl.InvokeUIState(this.simpleScanControl1_UpdateUIState);
            this.simpleScanControl1.DetailSettingFinished += new System.EventHandler(this.simpleScanControl1_DetailSettingFinished);
            // 
            // fileSaveControl1
            // 
            resources.ApplyResources(this.fileSaveControl1, "fileSaveControl1");
            this.fileSaveControl1.Name = "fileSaveControl1";
            // 
            // JobSettingForm
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.panelOperationLockCheck);
            this.Controls.Add(this.tableLayoutPanel3);
            this.Controls.Add(this.destinationGroup);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.jobNameText);
            this.Controls.Add(this.jobLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "JobSettingForm";
            this.ShowInTaskbar = false;
            this.tabControl1.ResumeLayout(false);
            this.scanTab.ResumeLayout(false);
            this.outputTab.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.destinationGroup.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private IContainer components = null;
        private Button okButton;
        private Button cancelButton;
        private Button testButton;
        private Label jobLabel;
        private TextBox jobNameText;
        private TabControl tabControl1;
        private TabPage scanTab;
        private SimpleScanControl simpleScanControl1;
        private TabPage outputTab;
        private FileSaveControl fileSaveControl1;
        /// <summary>
        /// outputTab2, logSettingsButton2, createLogCheck2 and fileSaveControl2 are not built by
        /// InitializeComponent; they are created at run time for multi-stream scans and are null
        /// otherwise.
        /// </summary>
        private TabPage outputTab2;
        private Button logSettingsButton2;
        private CheckBox createLogCheck2;
        private FileSaveControl fileSaveControl2;
        private GroupBox destinationGroup;
        private CheckBox deleteFileCheck;
        private Button destinationSettingButton;
        private ComboBox destinationCombo;
        private ComboBox destinationKindCombo;
        /// <summary>
        /// Holds one image per destination-kind item, in the same order, filled by SetActionList.
        /// </summary>
        private ImageList actionImages;
        private CheckBox showConfirmationCheck;
        private Button helpButton;
        private Button logSettingsButton;
        private CheckBox createLogCheck;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel2;
        private TableLayoutPanel tableLayoutPanel3;
        private CheckBox panelOperationLockCheck;
    }
}
