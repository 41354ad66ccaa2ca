/*
 * Hosts a modal dialog that configures a transfer action for one action manager and, optionally, a
 * local save copy. SetActionManager loads the manager's stored actions into the setting list and
 * embeds the manager's own setting control, whose validity drives the Send button. The setting
 * list always starts with a "no selection" entry, so list index i+1 maps to actions[i]. Save, Save
 * As, Rename and Delete rewrite the whole action list through the action store, with the updating
 * flag muting the list's change handler meanwhile. The save half edits a SaveSetting (format,
 * folder, naming scheme), and closing with OK rejects a format whose encoder is not valid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Mivolix.Action;
using Mivolix.Imaging.IO;
using DocumentCaptureCore;

namespace DocumentCapture
{
    public partial class TransferToolForm : Form
    {
        /// <summary>
        /// Model whose save formats fill the format list; InitFileFormats sets it and
        /// InitializeFileTypes falls back to it when given no filter.
        /// </summary>
        private int modelId = 0;
        private SaveFormat[] supportedFileTypes = null;

        /// <summary>
        /// In-memory copies of the manager's stored actions, kept aligned with settingListCombo
        /// offset by one because index 0 is the "no selection" entry.
        /// </summary>
        private List<IAction> actions = new List<IAction>();
        private SaveSetting saveSetting = new SaveSetting();
        private ActionManager actionManager = null;
        private ActionStore actionDb = null;

        /// <summary>
        /// Embedded setting control from the action manager; BuildSettingUI creates it once and
        /// later calls reuse it.
        /// </summary>
        private IActionSettingUI2 settingUI = null;
        private IImageDatabase _imageDatabase = null;
        private DeviceInfo _deviceInfo = null;
        /// <summary>
        /// Holds only the leading directory item of the naming scheme, or null, so the file-name
        /// dialog can edit folder naming separately.
        /// </summary>
        private FileNamingScheme folderNaming = null;
        /// <summary>
        /// Starts at -1 so the first list change never counts as switching back to "no selection".
        /// </summary>
        private int previousSelectedSettingIndex = -1;

        private bool _disableSaveSetting = false;
        /// <summary>
        /// Setting true greys out every save-related control and hides the file name preview;
        /// formatCombo_SelectedIndexChanged also checks this flag before enabling
        /// saveSettingButton.
        /// </summary>
        public bool DisableSaveSetting
        {
            get
            {
                return _disableSaveSetting;
            }
            set
            {
                _disableSaveSetting = value;
                fileSettingsButton.Enabled = !value;
                formatCombo.Enabled = !value;
                createLocalCopyCheck.Enabled = !value;
                saveSettingButton.Enabled = !value;
                browseButton.Enabled = !value;
                fileNameText.Visible = !value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public bool CreateLocalCopy
        {
            get { return createLocalCopyCheck.Checked; }
            set { createLocalCopyCheck.Checked = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public SaveSetting SaveSettings
        {
            get { return saveSetting; }
            set
            {
                saveSetting = value;
                folderNaming = GetFolderName(value);
                UpdateInfo();
            }
        }

        /// <summary>
        /// Returns a one-item scheme holding the first item when it is a directory item, else null;
        /// for [dir, name, counter] the result is [dir], for [name, counter] or an empty scheme it
        /// is null.
        /// </summary>
        private FileNamingScheme GetFolderName(SaveSetting value)
        {
            if (value.FileNamingScheme.Count > 0 && value.FileNamingScheme.GetItem(0).IsDirectory)
            {
                FileNamingScheme fileNamingScheme = new FileNamingScheme();
                fileNamingScheme.Add(value.FileNamingScheme.GetItem(0));
                return fileNamingScheme;
            }
            return null;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public SaveFormat[] FormatFilter
        {
            get { return supportedFileTypes; }
            set
            {
                supportedFileTypes = value;
                InitializeFileTypes(value);
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public Guid TargetActionId
        {
            // SelectedIndex 3 yields actions[2].Id; the "no selection" entry, no selection (-1) or
            // an index past the list gives Guid.Empty.
            get
            {
                if (actions.Count > settingListCombo.SelectedIndex - 1 && settingListCombo.SelectedIndex >= 1)
                {
                    return actions[settingListCombo.SelectedIndex - 1].Id;
                }
                else
                {
                    return Guid.Empty;
                }
            }
            // Selects the first action with a matching Id at list index i+1; if no action matches,
            // or the list is shorter, the selection is left as it was.
            set
            {
                for (int i = 0; i < actions.Count; i++)
                {
                    if (actions[i].Id == value)
                    {
                        if (settingListCombo.Items.Count <= i + 1)
                        {
                            break;
                        }
                        settingListCombo.SelectedIndex = i + 1;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Selecting the format can raise formatCombo_SelectedIndexChanged, which writes the format
        /// back into saveSetting and refreshes the file name before SetFileName runs again here.
        /// </summary>
        private void UpdateInfo()
        {
            SelectItem(formatCombo, (int)saveSetting.Format, (int)SaveFormat.Undefined);
            folderText.Text = ApplicationUtility.CompactPathString(SaveSettings.GetSaveFolder(), folderText, toolTip1);

            SetFileName();
        }

        /// <summary>
        /// Picks the first item whose integer value matches, otherwise the first item equal to
        /// defaultValue; if neither is present the selection is left unchanged.
        /// </summary>
        private static void SelectItem(ComboBox comboBox, int value, int defaultValue)
        {
            for (int i = 0; i < comboBox.Items.Count; i++)
            {
                if ((int)comboBox.Items[i] == value)
                {
                    comboBox.SelectedIndex = i;
                    return;
                }
            }

            // If no match, set to the default value
            for (int i = 0; i < comboBox.Items.Count; i++)
            {
                if ((int)comboBox.Items[i] == defaultValue)
                {
                    comboBox.SelectedIndex = i;
                    return;
                }
            }
        }

        /// <summary>
        /// Paints tool strip backgrounds in the form's colour so the strips blend into the dialog.
        /// </summary>
        public class ToolCustomRenderer : ToolStripProfessionalRenderer
        {
            private readonly Color backColor;

            public ToolCustomRenderer(TransferToolForm transferToolForm)
            {
                backColor = transferToolForm.BackColor;
            }

            /// <summary>
            /// A bounds rectangle of (0,0,100,25) becomes (-2,-2,104,29) after Inflate and
            /// (-3,-3,104,29) after Offset, so the fill reaches 3 pixels past the left and top
            /// edges and 1 past the right and bottom.
            /// </summary>
            protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
            {
                using (Brush brush = new SolidBrush(backColor))
                {
                    Rectangle bounds = e.AffectedBounds;
                    bounds.Inflate(2, 2);
                    bounds.Offset(-1, -1);

                    e.Graphics.FillRectangle(brush, bounds);
                }
            }
        }

        public TransferToolForm()
        {
            InitializeComponent();

            // Mirrors the hand-placed panels when the form is laid out right to left.
            if (this.RightToLeft == System.Windows.Forms.RightToLeft.Yes)
            {
                ProjectUtility.SetRtlLayout(this.savePanel);
                ProjectUtility.SetRtlLayout(this.destinationHeaderPanel);
            }

            // The tool strips are given the form's font and the custom renderer so they look like
            // the rest of the dialog.
            this.destinationSectionToolStrip.Font = Font;
            this.settingToolStrip.Font = Font;
            this.destinationSectionToolStrip.Renderer = new ToolCustomRenderer(this);
            this.settingToolStrip.Renderer = new ToolCustomRenderer(this);

            // Default folder text shows the user's documents folder until a SaveSetting is
            // assigned.
            this.folderText.Text = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            InitFileFormats(0);
        }

        /// <summary>
        /// Replaces the format list with the formats for the given model and selects the first one;
        /// an empty format list makes the SelectedIndex assignment throw.
        /// </summary>
        public void InitFileFormats(int modelId)
        {
            formatCombo.Items.Clear();
            SaveFormat[] formats = ProjectUtility.GetAvailableSaveFormats(modelId);
            foreach (SaveFormat format in formats)
            {
                formatCombo.Items.Add(format);
            }
            formatCombo.SelectedIndex = 0;

            this.modelId = modelId;
        }

        /// <param name="imageDatabase">NULL can be specified.</param>
        /// <param name="deviceInfo">NULL can be specified.</param>
        public void Initialize(IImageDatabase imageDatabase, DeviceInfo deviceInfo)
        {
            _imageDatabase = imageDatabase;
            _deviceInfo = deviceInfo;
        }

        private void InitializeFileTypes(SaveFormat[] formats)
        {
            formatCombo.Items.Clear();

            SaveFormat[] sourceList = null;
            if (formats != null)
            {
                sourceList = formats;
            }
            else
            {
                sourceList = ProjectUtility.GetAvailableSaveFormats(modelId);
            }

            foreach (SaveFormat format in sourceList)
            {
                formatCombo.Items.Add(format);
            }
            formatCombo.SelectedIndex = 0;
        }

        /// <summary>
        /// Must be called before the dialog is shown. Returns false only when the manager's setting
        /// control supplies no Windows control (NotSupportedException); any other failure while
        /// building the UI is ignored and true is returned.
        /// </summary>
        internal bool SetActionManager(ActionStore actionDb, ActionManager am)
        {
            actionManager = am;
            this.actionDb = actionDb;
            if (actionManager != null)
            {
                toolLabel2.Text = actionManager.Name;
                // A missing or unreadable icon file leaves the tool strip without an image instead
                // of failing.
                try
                {
                    toolIconPicture2.Image = new Bitmap(actionManager.Icon32File);
                }
                catch
                {
                    toolIconPicture2.Image = null;
                }

                UpdateActionList();
            }

            try
            {
                BuildSettingUI();
            }
            catch (NotSupportedException)
            {
                return false;
            }
            catch
            {
            }
            return true;
        }

        /// <summary>
        /// Builds the setting control only once; later calls just return. The panel is resized to
        /// the control's height and the control is placed 16 pixels from the left.
        /// </summary>
        private void BuildSettingUI()
        {
            if (settingUI != null)
            {
                return;
            }

            settingUI = actionManager.CreateSettingControl();

            if (settingUI != null)
            {
                settingUI.SettingValueChanged += settingUI_SettingValueChanged;
                destinationSettingPanel.Controls.Clear();
                Control control = settingUI.CreateControl();
                if (control != null)
                {
                    destinationSettingPanel.ClientSize = new Size(destinationSettingPanel.ClientSize.Width, control.Height);
                    control.Location = new Point(16, 0);
                    destinationSettingPanel.Controls.Add(control);
                    if (this.RightToLeft == System.Windows.Forms.RightToLeft.Yes)
                    {
                        ProjectUtility.SetRtlLayout(control);
                    }
                }
                else
                {
                    // Signals SetActionManager to return false.
                    throw new NotSupportedException();
                }
            }

            ValidateSettings();
        }

        void settingUI_SettingValueChanged(object sender, EventArgs e)
        {
            ValidateSettings();
        }

        /// <summary>
        /// The Send button follows the setting control's validity; with no setting control the
        /// button keeps its current state.
        /// </summary>
        private void ValidateSettings()
        {
            if (settingUI != null)
            {
                sendButton.Enabled = settingUI.IsValidSetting;
            }
        }

        /// <summary>
        /// Does nothing until both the manager and the store are set; the setting list is disabled
        /// when it has no entries.
        /// </summary>
        private void UpdateActionList()
        {
            if (actionManager == null || actionDb == null)
            {
                return;
            }

            ActionManager manager = actionManager;
            bool canCreateEmptyAction = manager.CanCreateEmptyAction;
            BuildActionList(manager, true);

            settingListCombo.Enabled = settingListCombo.Items.Count > 0;
        }

        /// <summary>
        /// Recreates every action from the store by project UID, so in-memory edits not yet saved
        /// are discarded. Actions the store cannot create are skipped in both lists, keeping list
        /// index i+1 paired with actions[i].
        /// </summary>
        private void BuildActionList(ActionManager manager, bool selectDefault)
        {
            actions = new List<IAction>();

            settingListCombo.Items.Clear();
            settingListCombo.Items.Add(Properties.Resources.String_NoSelection);

            foreach (ActionProject actionProject in manager.Actions)
            {
                IAction actionObject = actionDb.CreateAction(manager.TypeId, actionProject.Uid);
                if (actionObject != null)
                {
                    this.actions.Add(actionObject);
                    settingListCombo.Items.Add(actionObject.Name);
                }
            }

            // With selectDefault the "no selection" entry is chosen.
            if (settingListCombo.Items.Count > 0 & selectDefault)
            {
                settingListCombo.SelectedIndex = 0;
            }
        }

        private IAction[] CreateActionList()
        {
            return actions.ToArray();
        }

        private void destinationCombo_Format(object sender, ListControlConvertEventArgs e)
        {
            if (e.DesiredType == typeof(string))
            {
                e.Value = ((IAction)e.ListItem).Name;
            }
        }

        private void helpButton_Click(object sender, EventArgs e)
        {
            HelpUtility.ShowHelp(this, 4368);
        }

        /// <summary>
        /// Clicking the button part opens the same drop-down as the arrow.
        /// </summary>
        private void editSettingButton_ButtonClick_1(object sender, EventArgs e)
        {
            this.editSettingButton.ShowDropDown();
        }

        private void saveMenuItem_Click(object sender, EventArgs e)
        {
            SaveActionSettings();
        }

        /// <summary>
        /// Writes the whole action list for the manager's type to the store; any exception is
        /// caught and ignored. Used by both the Save item and the Send button.
        /// </summary>
        private void SaveActionSettings()
        {
            try
            {
                actionDb.Update(actionManager.TypeId, actions.ToArray());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Re-shows the dialog after each duplicate name until the user enters a unique name or
        /// cancels. Guid.Empty excludes no action, so every existing name counts as taken.
        /// </summary>
        private void saveAsMenuItem_Click(object sender, EventArgs e)
        {
            using (RenameDialog renameDialog = new RenameDialog())
            {
                renameDialog.RenameText = string.Empty;
                bool isValidName = false;
                while (renameDialog.ShowDialog(this) == DialogResult.OK)
                {
                    if (IsValidName(Guid.Empty, renameDialog.RenameText))
                    {
                        isValidName = true;
                        break;
                    }
                    else
                    {
                        MessageBox.Show(this, Properties.Resources.Message_SameNameExist, Properties.Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1, ProjectUtility.GetMessageBoxOptions(this));
                    }
                }

                if (isValidName)
                {
                    //checks for empty and duplicate settings names done.
                    SaveSettingAs(renameDialog.RenameText);
                }
            }
        }

        /// <summary>
        /// Compares names with ordinal, case-sensitive equality against the in-memory actions,
        /// ignoring the action whose Id is actionId so a setting may keep its own name.
        /// </summary>
        private bool IsValidName(Guid actionId, string name)
        {
            foreach (IAction action in actions)
            {
                if (action.Name == name && action.Id != actionId)
                {
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// The new action is taken from the current UI values before the list is reloaded from the
        /// store, then appended and selected as the last entry. The updating flag keeps the
        /// selection change from reloading the list again; exceptions are written to debug output.
        /// </summary>
        private void SaveSettingAs(string settingName)
        {
            updating = true;
            try
            {
                IAction action = settingUI.CreateAction();
                BuildActionList(actionManager, false);

                action.Name = settingName;
                this.actions.Add(action);

                settingListCombo.Items.Add(settingName);
                settingListCombo.SelectedIndex = settingListCombo.Items.Count - 1;

                settingUI.Action = action;
                previousSelectedSettingIndex = settingListCombo.SelectedIndex;

                actionDb.Update(action.TypeId, actions.ToArray());
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e);
            }
            updating = false;
        }

        /// <summary>
        /// Rename is only enabled while a stored setting is selected (see
        /// editSettingButton_DropDownOpening), so SelectedIndex - 1 is a valid actions index here.
        /// The selected action's own Id is excluded from the duplicate check.
        /// </summary>
        private void renameMenuItem_Click(object sender, EventArgs e)
        {
            using (RenameDialog renameDialog = new RenameDialog())
            {
                bool isValidName = false;
                renameDialog.RenameText = (string)settingListCombo.Items[settingListCombo.SelectedIndex];
                while (renameDialog.ShowDialog(this) == DialogResult.OK)
                {
                    if (IsValidName(actions[settingListCombo.SelectedIndex - 1].Id, renameDialog.RenameText))
                    {
                        isValidName = true;
                        break;
                    }
                    else
                    {
                        MessageBox.Show(this, Properties.Resources.Message_SameNameExist, Properties.Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1, ProjectUtility.GetMessageBoxOptions(this));
                    }
                }

                if (isValidName)
                {
                    //checks for empty and duplicate settings names done.
                    RenameAction(renameDialog.RenameText);
                }
            }
        }
        /// <summary>
        /// The list entry is replaced by removing and reinserting at the same index, then
        /// reselected under the updating flag so the change handler does not reload the list. For
        /// SelectedIndex 2 the renamed action is actions[1].
        /// </summary>
        private void RenameAction(string actionName)
        {
            updating = true;
            int selectedIndex = settingListCombo.SelectedIndex;
            settingListCombo.Items.RemoveAt(selectedIndex);
            settingListCombo.Items.Insert(selectedIndex, actionName);
            settingListCombo.SelectedIndex = selectedIndex;
            previousSelectedSettingIndex = selectedIndex;

            try
            {
                actions[settingListCombo.SelectedIndex - 1].Name = actionName;
                actionDb.Update(actions[settingListCombo.SelectedIndex - 1].TypeId, actions.ToArray());
            }
            catch
            {
            }
            updating = false;
        }

        /// <summary>
        /// Only a stored setting (index above 0) is deleted: its entry is removed, "no selection"
        /// is chosen, the matching action is removed and stored, and the setting control is reset
        /// to defaults.
        /// </summary>
        private void deleteMenuItem_Click(object sender, EventArgs e)
        {
            updating = true;

            if (settingListCombo.SelectedIndex > 0)
            {
                int deleteIndex = settingListCombo.SelectedIndex;
                settingListCombo.Items.RemoveAt(settingListCombo.SelectedIndex);
                settingListCombo.SelectedIndex = 0;
                previousSelectedSettingIndex = 0;

                DeleteAction(deleteIndex - 1);
                ResetToDefaultActionSettings();
            }
            updating = false;
        }

        /// <summary>
        /// Builds a throwaway setting control, creates its Windows control and takes a fresh action
        /// from it, so the visible control shows default values; both temporary objects are
        /// disposed afterwards and failures are ignored.
        /// </summary>
        private void ResetToDefaultActionSettings()
        {
            try
            {
                using (IActionSettingUI2 uiControl = actionManager.CreateSettingControl())
                {
                    using (uiControl.CreateControl())
                    {
                        settingUI.Action = uiControl.CreateAction();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// index is the actions index, which is one less than the list index.
        /// </summary>
        private void DeleteAction(int index)
        {
            try
            {
                actions.RemoveAt(index);
                actionDb.Update(actionManager.TypeId, actions.ToArray());
            }
            catch
            {
            }
        }

        /// <summary>
        /// With "no selection" chosen only Save As can be enabled; with a stored setting Rename and
        /// Delete are enabled and Save needs valid settings. Save As also needs valid settings and
        /// fewer than 30 actions.
        /// </summary>
        private void editSettingButton_DropDownOpening(object sender, EventArgs e)
        {
            if (settingListCombo.SelectedIndex <= 0)
            {
                renameMenuItem.Enabled = false;
                saveAsMenuItem.Enabled = IsValidSetting() && actions.Count < 30;
                saveMenuItem.Enabled = false;
                deleteMenuItem.Enabled = false;
            }
            else
            {
                renameMenuItem.Enabled = true;
                saveAsMenuItem.Enabled = IsValidSetting() && actions.Count < 30;
                saveMenuItem.Enabled = IsValidSetting();
                deleteMenuItem.Enabled = true;
            }
        }

        /// <summary>
        /// Returns false when the setting control is missing or its validity check throws.
        /// </summary>
        private bool IsValidSetting()
        {
            try
            {
                return settingUI.IsValidSetting;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Loads the selected stored action into the setting control; "no selection" leaves the
        /// control's current values untouched.
        /// </summary>
        private void ShowSettings()
        {
            try
            {
                if (settingListCombo.SelectedIndex > 0 && settingListCombo.SelectedIndex - 1 < actions.Count)
                {
                    settingUI.Action = actions[settingListCombo.SelectedIndex - 1];
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Set while the code itself changes settingListCombo, so the handler below ignores those
        /// changes.
        /// </summary>
        private bool updating = false;
        /// <summary>
        /// Each user selection reloads the actions from the store and restores the same index,
        /// falling back to 0 if it is now out of range. Moving from a stored setting to "no
        /// selection" (index 0) resets the control to defaults; moving to a stored setting loads
        /// that action.
        /// </summary>
        private void settingListCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (updating)
            {
                return;
            }

            try
            {
                bool newSettingSelected = false;
                updating = true;
                int selectedIndex = settingListCombo.SelectedIndex;
                if (previousSelectedSettingIndex != -1)
                {
                    newSettingSelected = (previousSelectedSettingIndex != selectedIndex) && (selectedIndex == 0);
                }
                BuildActionList(actionManager, false);
                if (selectedIndex >= 0 && selectedIndex < settingListCombo.Items.Count)
                {
                    settingListCombo.SelectedIndex = selectedIndex;
                }
                else if (settingListCombo.Items.Count > 0)
                {
                    settingListCombo.SelectedIndex = 0;
                }
                previousSelectedSettingIndex = settingListCombo.SelectedIndex;
                if (newSettingSelected)
                {
                    ResetToDefaultActionSettings();
                }

                ShowSettings();
                ValidateSettings();
            }
            catch
            {
            }
            updating = false;
        }

        /// <summary>
        /// Reads or replaces the action shown in the setting control; the setter revalidates and
        /// ignores failures, including when no setting control exists yet.
        /// </summary>
        public IAction DefaultAction
        {
            get { return settingUI.Action; }
            set
            {
                try
                {
                    settingUI.Action = value;
                    ValidateSettings();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The folder label and Browse button are only shown while a local copy is requested.
        /// </summary>
        private void createLocalCopy_CheckedChanged(object sender, EventArgs e)
        {
            this.browseButton.Visible = this.createLocalCopyCheck.Checked;
            this.folderText.Visible = this.createLocalCopyCheck.Checked;
        }

        /// <summary>
        /// Opens at the current save folder when it exists. Choosing a folder switches the target
        /// to an explicit folder and stores its path.
        /// </summary>
        private void browseButton_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
            {
                string folderPath = SaveSettings.GetSaveFolder();
                if (!string.IsNullOrEmpty(folderPath) && System.IO.Directory.Exists(folderPath))
                {
                    folderBrowserDialog.SelectedPath = folderPath;
                }

                if (folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
                {
                    folderText.Text = ApplicationUtility.CompactPathString(folderBrowserDialog.SelectedPath, folderText, toolTip1);
                    SaveSettings.TargetFolderIndex = TargetFolderIndex.Folder;
                    SaveSettings.TargetFolder = folderBrowserDialog.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Shows the encoder options for the selected format: the settings are copied into the
        /// encoder UI, and copied back only when the user confirms. Formats without an encoder UI
        /// do nothing.
        /// </summary>
        private void saveSettingButton_Click(object sender, EventArgs e)
        {
            SaveFormat format = (SaveFormat)formatCombo.SelectedItem;
            IFileEncoderUI uiControl = (new FileEncodeManager()).CreateEncoderUI(format);
            if (uiControl != null)
            {
                FileEncodeManager.SyncToUI(SaveSettings, uiControl);
                if (uiControl.ShowSetting(Handle))
                {
                    FileEncodeManager.SyncFromUI(SaveSettings, uiControl);
                }
            }
        }

        /// <summary>
        /// The preview is the naming scheme's text plus the extension for the selected format. When
        /// the label has to shorten it, the full name goes into the tooltip; otherwise the tooltip
        /// is cleared.
        /// </summary>
        private void SetFileName()
        {
            SaveSettings.FileNamingScheme.SetFormNameItem();

            string fileName = SaveSettings.FileNamingScheme.ToString() + SaveSetting.GetFileExtension((SaveFormat)this.formatCombo.SelectedItem);
            fileNameText.Text = ApplicationUtility.FileNameCompact(fileName, fileNameText);
            if (fileNameText.Text != fileName)
            {
                toolTip1.SetToolTip(fileNameText, fileName);
            }
            else
            {
                toolTip1.SetToolTip(fileNameText, string.Empty);
            }
        }

        /// <summary>
        /// SelectedIndex is -1 while the list is cleared and refilled, so that case is ignored. The
        /// encoder settings button needs a module path for the format and an enabled save section.
        /// </summary>
        private void formatCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (formatCombo.SelectedIndex < 0)
            {
                return;
            }

            string modulePath = SpecialPath.GetSavetFormatModulePath((SaveFormat)formatCombo.SelectedItem);

            saveSettingButton.Enabled = !string.IsNullOrEmpty(modulePath) && !DisableSaveSetting;

            SetFileName();

            if (formatCombo.SelectedIndex >= 0)
            {
                SaveSettings.Format = (SaveFormat)formatCombo.SelectedItem;
            }
        }

        /// <summary>
        /// With job separation on, scheme [F] as folder and [A, B] as file gives [F, A, B]; with it
        /// off, or with no folder scheme, the result is [A, B]. Only the folder scheme's first item
        /// is used.
        /// </summary>
        private static FileNamingScheme CreateScheme(bool useJobSeparation, FileNamingScheme folderNameScheme, FileNamingScheme fileNameScheme)
        {
            FileNamingScheme scheme = new FileNamingScheme();

            if (useJobSeparation && folderNameScheme != null && folderNameScheme.Count > 0)
            {
                scheme.Add(folderNameScheme.GetItem(0));
            }
            for (int i = 0; i < fileNameScheme.Count; i++)
            {
                scheme.Add(fileNameScheme.GetItem(i));
            }
            return scheme;
        }

        /// <summary>
        /// The dialog gets new objects built from the current naming and job-separation settings,
        /// and SaveSettings is only changed on OK, so Cancel leaves it unchanged.
        /// </summary>
        private void fileSettingsButton_Click(object sender, EventArgs e)
        {
            using (FileNameSettingForm fileNameSettingForm = new FileNameSettingForm(_imageDatabase, _deviceInfo))
            {
                fileNameSettingForm.FileNameScheme = new FileNamingScheme(SaveSettings.FileNamingScheme);
                fileNameSettingForm.JobSeparationSettings = new JobSeparationSetting(SaveSettings.JobSeparationSettings);
                fileNameSettingForm.IsJobEditMode = false;
                fileNameSettingForm.IsDuplexScan = false;
                fileNameSettingForm.FolderNamingScheme = folderNaming;

                if (fileNameSettingForm.ShowDialog(this) == DialogResult.OK)
                {
                    // 通常
                    // 保存フォルダ、ファイル名の設定処理
                    SaveSettings.JobSeparationSettings = fileNameSettingForm.JobSeparationSettings;
                    folderNaming = fileNameSettingForm.FolderNamingScheme;
                    SaveSettings.JobSeparationSettings = fileNameSettingForm.JobSeparationSettings;
                    SaveSettings.FileNamingScheme = CreateScheme(fileNameSettingForm.JobSeparationSettings.UseJobSeparation, fileNameSettingForm.FolderNamingScheme, fileNameSettingForm.FileNameScheme);

                    SetFileName();
                }
            }
        }

        /// <summary>
        /// Shows each format through its formatted display string instead of the enum name.
        /// </summary>
        private void formatCombo_Format(object sender, ListControlConvertEventArgs e)
        {
            if (e.DesiredType == typeof(string))
            {
                e.Value = PropertyFormatter.GetString((SaveFormat)e.ListItem);
            }
        }

        /// <summary>
        /// The designer sets this button's DialogResult to OK, so the stored actions are written
        /// before the form closes.
        /// </summary>
        private void sendButton_Click(object sender, EventArgs e)
        {
            SaveActionSettings();
        }

        /// <summary>
        /// On an OK close the selected format's encoder is checked; if it is not valid the format
        /// is set to Undefined in both the settings and the list, and the close is cancelled.
        /// Exceptions are ignored, letting the close go ahead.
        /// </summary>
        private void TransferToolForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                if (this.DialogResult == DialogResult.OK)
                {
                    SaveFormat format = (SaveFormat)formatCombo.SelectedItem;
                    FileEncodeManager fileEncodeManager = new FileEncodeManager();
                    bool result = fileEncodeManager.IsValidEncoder(format, this);
                    if (!result)
                    {
                        SaveSettings.Format = SaveFormat.Undefined;
                        formatCombo.SelectedItem = SaveFormat.Undefined;
                        e.Cancel = true;
                    }
                }
            }
            catch
            {
            }
        }
    }
}
