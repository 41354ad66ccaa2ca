/*
 * Builds a modal dialog for editing a capped list of folder jobs, each a FolderActionProjectInfo
 * with a name, a description and one action of one action type. The constructor loads the projects
 * into ActionDb, fills the action-type combo and its icons, and then fills the job list. Selecting
 * a job cascades through the combos: the job's action type is selected, the action combo is
 * rebuilt, and the job's action is then looked up in it. Name, description and action edits are
 * written straight into the job objects held in jobListCombo. OK replaces ActionDb's project list
 * with the combo's items in their current order.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using Mivolix.Action;
using System.Globalization;

namespace DocumentCapture
{
    /// <summary>
    /// FolderJobSettingFormのクラス。
    /// </summary>
    public class FolderJobSettingForm : Form
    {
        /// <summary>
        /// Upper bound on the number of jobs; New and Duplicate are disabled once the list holds
        /// this many, e.g. 10 jobs disables both.
        /// </summary>
        const int MaxItem = 10;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label jobSettingLabel;
        private System.Windows.Forms.ComboBox jobListCombo;
        private System.Windows.Forms.Button newButton;
        private System.Windows.Forms.Label descriptionLabel;
        private System.Windows.Forms.TextBox descriptionText;
        private System.Windows.Forms.Button duplicateButton;
        private System.Windows.Forms.Button renameButton;
        private System.Windows.Forms.Button deleteButton;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.GroupBox destinationGroup;
        private System.Windows.Forms.Button destinationSettingButton;
        private System.Windows.Forms.ComboBox actionCombo;
        private System.Windows.Forms.ComboBox actionTypesCombo;
        private System.Windows.Forms.ImageList actionImages;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;

        /// <summary>
        /// The order of the calls below matters. UpdateActionTypes must fill actionTypesCombo
        /// before InitializeJobList selects the first job, because that selection looks up the
        /// job's action type in actionTypesCombo.
        /// </summary>
        internal FolderJobSettingForm()
        {
            this.ActionDb = new FolderActionManager();
            this.ActionDb.LoadProjects(Mivolix.Common.Paths.SpecialPath.MonitorFolderProjectDir);


            this.InitializeComponent();

            // Mirrors the destination group's child controls when the form is laid out right to
            // left.
            if (this.RightToLeft == RightToLeft.Yes)
            {
                ProjectUtility.SetRtlLayout(this.destinationGroup);
            }

            // Runs while both combos are still empty, so every job-dependent control starts
            // disabled until a job is selected.
            this.UpdateButtonState();
            this.UpdateActionTypes();
            this.InitializeJobList();
        }

        /// <summary>
        /// Projects whose Uid is Guid.Empty are never listed. Setting SelectedIndex to 0 raises
        /// jobListCombo_SelectedIndexChanged, which loads the first job into the controls.
        /// </summary>
        private void InitializeJobList()
        {
            foreach (FolderActionProjectInfo pi in this.ActionDb.Projects)
            {
                if (pi.Uid != Guid.Empty)
                {
                    this.jobListCombo.Items.Add(pi);
                }
            }

            if (this.jobListCombo.Items.Count > 0)
            {
                this.jobListCombo.SelectedIndex = 0;
            }
            this.jobListCombo.Enabled = (this.jobListCombo.Items.Count > 0);
            this.newButton.Enabled = (this.jobListCombo.Items.Count < MaxItem);
            this.duplicateButton.Enabled = (this.jobListCombo.Items.Count < MaxItem) && (this.jobListCombo.Items.Count > 0);
        }

        /// <summary>
        /// アクションタイプのコンボボックスを設定します。
        /// </summary>
        private void UpdateActionTypes()
        {
            // Adds exactly one image per action type in the same order as the combo items, so
            // DrawDestinationComboItem can use the item index to find its icon. When the icon file
            // is missing, or the Bitmap constructor throws IOException or ArgumentException, a
            // blank 16x16 bitmap keeps the indexes aligned.
            foreach (ActionManager action in this.ActionDb.ActionDataStore.Item)
            {
                this.actionTypesCombo.Items.Add(action);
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
                catch (System.IO.IOException)
                {
                    this.actionImages.Images.Add(new Bitmap(16, 16));
                }
                catch (ArgumentException)
                {
                    this.actionImages.Images.Add(new Bitmap(16, 16));
                }
            }
        }


        /// <summary>
        /// Holds the loaded job projects and the ActionDataStore that creates and updates the
        /// actions of each type.
        /// </summary>
        internal FolderActionManager ActionDb
        {
            get;
            set;
        }

        /// <summary>
        /// The ActionManager of the selected action type, or null when no type is selected.
        /// </summary>
        private ActionManager SelectedActionManager
        {
            get
            {
                if (this.actionTypesCombo.SelectedItem == null)
                {
                    return null;
                }
                else
                {
                    return (ActionManager)this.actionTypesCombo.SelectedItem;
                }
            }
        }


        
        /// <summary>
        /// 名前を設定します。
        /// </summary>
        /// <param name="pi"></param>
        private void SetNewName(ProjectInfoBase pi)
        {
            // Tries the job-title resource filled with 1, 2, and so on up to 50, and takes the
            // first result that no listed job already uses (exact string comparison). For example,
            // with jobs holding the titles for 1 and 2, the new job gets the title for 3. The new
            // project is not yet in the list while this runs. If all 50 are taken, the name is
            // left as created.
            int count = 0;
            for (count = 0; count < 50; count++)
            {
                string name = string.Format(CultureInfo.CurrentCulture, Properties.Resources.String_Job_Title, (count + 1).ToString(CultureInfo.CurrentCulture));
                Boolean isExist = false;

                foreach (ProjectInfoBase repetitionPi in this.jobListCombo.Items)
                {
                    if (name == repetitionPi.Name)
                    {
                        isExist = true;
                        break;
                    }
                }

                if (!isExist)
                {
                    pi.Name = name;
                    break;
                }
            }
        }

        /// <summary>
        /// New ボタンが押されたときの処理です。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void newButton_Click(object sender, EventArgs e)
        {
            // Selecting the new last item raises jobListCombo_SelectedIndexChanged, which loads
            // the new job into the controls.
            FolderActionProjectInfo newProject = this.ActionDb.CreateNewProject();
            this.SetNewName(newProject);

            this.jobListCombo.Items.Add(newProject);
            this.jobListCombo.SelectedIndex = this.jobListCombo.Items.Count - 1;

            this.jobListCombo.Enabled = (this.jobListCombo.Items.Count > 0);
            this.newButton.Enabled = (this.jobListCombo.Items.Count < MaxItem);
            this.duplicateButton.Enabled = (this.jobListCombo.Items.Count < MaxItem) && (this.jobListCombo.Items.Count > 0);
        }

        /// <summary>
        /// ジョブリストで選択されているアクション設定を取得します。
        /// </summary>
        /// <returns>取得できた場合は<see cref="FolderActionProjectInfo"/>。<br/>取得できなかった場合はnull。</returns>
        [
            System.ComponentModel.Browsable(false),
            System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)
        ]
        private FolderActionProjectInfo SelectedProject
        {
            // Null when no job is selected. The attributes keep the property out of the designer's
            // property grid and generated code.
            get
            {
                if (this.jobListCombo.SelectedItem == null)
                {
                    return null;
                }
                else
                {
                    return (FolderActionProjectInfo)this.jobListCombo.SelectedItem;
                }
            }
        }


        /// <summary>
        /// その他ジョブを複製するボタンが押されたときの処理です。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void duplicateButton_Click(object sender, EventArgs e)
        {
            // The copy comes from ActionDb.DuplicateProject. It gets a fresh unused title instead
            // of the source's name, and is selected the same way as a new job.
            FolderActionProjectInfo curProject = this.SelectedProject;

            if (curProject != null)
            {
                FolderActionProjectInfo newProject = this.ActionDb.DuplicateProject(curProject);
                this.SetNewName(newProject);
                this.jobListCombo.Items.Add(newProject);
                this.jobListCombo.SelectedIndex = this.jobListCombo.Items.Count - 1;
            }

            this.jobListCombo.Enabled = (this.jobListCombo.Items.Count > 0);
            this.newButton.Enabled = (this.jobListCombo.Items.Count < MaxItem);
            this.duplicateButton.Enabled = (this.jobListCombo.Items.Count < MaxItem) && (this.jobListCombo.Items.Count > 0);
        }

        /// <summary>
        /// その他ジョブの名称を変更するボタンが押されたときの処理です。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void renameButton_Click(object sender, EventArgs e)
        {
            this.DoRename();
        }
        
        /// <summary>
        /// 名前変更の作業を行います。
        /// </summary>
        private void DoRename()
        {
            // Opens RenameDialog prefilled with the current name. If another listed job already
            // has the entered name, a warning is shown and, after the dialog is disposed, DoRename
            // calls itself. The dialog then reopens with the unchanged old name, so the loop ends
            // only with a unique name or a cancel.
            Boolean msgFlag = false;


            FolderActionProjectInfo curProject = this.SelectedProject;

            if (curProject != null)
            {
                using (RenameDialog rd = new RenameDialog())
                {
                    int index = this.jobListCombo.SelectedIndex;

                    rd.RenameText = curProject.Name;

                    if (rd.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                    {
                        foreach (FolderActionProjectInfo project in this.jobListCombo.Items)
                        {
                            if ((project != curProject) && (project.Name == rd.RenameText))
                            {
                                MessageBox.Show(this, Properties.Resources.Message_SameNameExist, Properties.Resources.String_AppName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1, ProjectUtility.GetMessageBoxOptions(this));
                                msgFlag = true;
                                break;
                            }
                        }
                        if (!msgFlag)
                        {
                            curProject.Name = rd.RenameText;

                            // The combo does not notice property changes on its items, so the job
                            // is removed and reinserted at the same index to make the new name
                            // display. Reselecting the index reloads the job into the controls.
                            this.jobListCombo.Items.RemoveAt(index);
                            this.jobListCombo.Items.Insert(index, curProject);
                            this.jobListCombo.SelectedIndex = index;
                        }
                    }
                }
            }

            if (msgFlag)
            {
                this.DoRename();
            }
        }

        /// <summary>
        /// その他ジョブを削除するボタンが押されたときの処理です。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void deleteButton_Click(object sender, EventArgs e)
        {
            // The removal reaches ActionDb at once through Delete, not when OK is pressed.
            if (this.jobListCombo.SelectedItem != null)
            {
                this.ActionDb.Delete((FolderActionProjectInfo)this.jobListCombo.SelectedItem);
                this.jobListCombo.Items.Remove(this.jobListCombo.SelectedItem);
            }



            // The first remaining job is selected, and that change refreshes the buttons through
            // the selection handler. When no job is left there is nothing to select, so the button
            // state is refreshed directly.
            if (this.jobListCombo.Items.Count > 0)
            {
                this.jobListCombo.SelectedIndex = 0;
            }
            else
            {
                this.UpdateButtonState();
            }

            this.jobListCombo.Enabled = (this.jobListCombo.Items.Count > 0);
            this.newButton.Enabled = (this.jobListCombo.Items.Count < MaxItem);
            this.duplicateButton.Enabled = (this.jobListCombo.Items.Count < MaxItem) && (this.jobListCombo.Items.Count > 0);

        }


        /// <summary>
        /// アクションリストの作成
        /// </summary>
        /// <returns></returns>
        private IAction[] CreateActionList()
        {
            // Copies the current actionCombo items into a new array for the settings dialogs.
            List<IAction> actionList = new List<IAction>();
            foreach (IAction action in this.actionCombo.Items)
            {
                actionList.Add(action);
            }
            return actionList.ToArray();
        }

        /// <summary>
        /// Chooses TransferSettingListForm when the type reports HasUIExtension2, and otherwise the
        /// type's own settings form. Any exception from either path is discarded by the empty
        /// catch.
        /// </summary>
        private void destinationSettingButton_Click(object sender, EventArgs e)
        {
            ActionManager actionManager = this.SelectedActionManager;
            if (actionManager == null)
            {
                return;
            }
            try
            {
                if (actionManager.HasUIExtension2)
                {
                    this.ShowUIExtenstion2(actionManager);
                }
                else
                {
                    this.ShowUIExtension1(actionManager);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// UI拡張1を使用するのアクションの各設定を表示します。
        /// </summary>
        /// <param name="actionManager"></param>
        private void ShowUIExtension1(ActionManager actionManager)
        {
            // CreateSettingForm may return null, and then nothing happens. On OK the returned
            // actions replace the combo contents and are stored under the type's TypeId, and the
            // combo is then rebuilt from the manager. On any other result ResetActionValues
            // restores the list.
            using (IActionSettingUI form = actionManager.CreateSettingForm())
            {
                if (form != null)
                {
                    form.SetActions(this.CreateActionList());

                    if (form.ShowSetting(this) == DialogResult.OK)
                    {
                        IAction[] actionList = form.GetActions();
                        this.actionCombo.Items.Clear();
                        this.actionCombo.Items.AddRange(actionList);

                        this.ActionDb.ActionDataStore.Update(actionManager.TypeId, actionList);
                        this.UpdateActionList();
                    }
                    else
                    {
                        this.ResetActionValues();
                    }
                }
            }
        }
        /// <summary>
        /// Works like ShowUIExtension1, but also passes the action manager and the currently
        /// selected action, which is null when none is selected.
        /// </summary>
        private void ShowUIExtenstion2(ActionManager actionManager)
        {
            using (TransferSettingListForm form = new TransferSettingListForm())
            {
                IAction selectedAction = null;
                if (this.actionCombo.SelectedItem != null)
                {
                    selectedAction = (IAction)this.actionCombo.SelectedItem;
                }

                form.SetActionManager(actionManager);
                form.SetActions(this.CreateActionList(), selectedAction);
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    IAction[] actionList = form.GetActions();
                    this.actionCombo.Items.Clear();
                    this.actionCombo.Items.AddRange(actionList);

                    this.ActionDb.ActionDataStore.Update(actionManager.TypeId, actionList);
                    this.UpdateActionList();
                }
                else
                {
                    this.ResetActionValues();
                }
            }
        }


        /// <summary>
        /// 設定値のリセット
        /// </summary>
        private void ResetActionValues()
        {
            // Remembers the Id of the selected action, rebuilds the list, and then reselects the
            // entry with that Id. When nothing matches, the first entry chosen by UpdateActionList
            // stays selected.
            Guid id = Guid.Empty;
            if (this.actionCombo.SelectedItem != null)
            {
                IAction ia = (IAction)this.actionCombo.SelectedItem;
                if (ia != null)
                {
                    id = ia.Id;
                }
            }

            this.UpdateActionList();

            for (int k = 0; k < this.actionCombo.Items.Count; k++)
            {
                if (((IAction)this.actionCombo.Items[k]).Id == id)
                {
                    this.actionCombo.SelectedIndex = k;
                    break;
                }
            }
        }

        /// <summary>
        /// アクションリストを更新します。
        /// </summary>
        private void UpdateActionList()
        {
            // Nothing is done when no data store is loaded. Each ActionProject of the selected
            // type is turned into an IAction through the store, and entries for which CreateAction
            // returns null are skipped.
            if (this.ActionDb.ActionDataStore == null)
            {
                return;
            }

            ActionManager actionManager = this.SelectedActionManager;

            this.actionCombo.Items.Clear();
            this.actionCombo.Enabled = (actionManager.TypeId != Guid.Empty);
            this.destinationSettingButton.Enabled = actionManager.HasSettingUI;

            foreach (ActionProject ap in actionManager.Actions)
            {
                IAction iaction = this.ActionDb.ActionDataStore.CreateAction(actionManager.TypeId, ap.Uid);
                if (iaction != null)
                {
                    this.actionCombo.Items.Add(iaction);
                }
            }

            // Clear has set the index to -1, so selecting index 0 raises
            // actionCombo_SelectedIndexChanged, which writes the first action into the selected
            // job. Callers that want a specific action call SelectAction afterwards.
            if (this.actionCombo.Items.Count > 0)
            {
                this.actionCombo.SelectedIndex = 0;
            }

            this.actionCombo.Enabled = (this.actionCombo.Items.Count > 0);
        }


        /// <summary>
        /// 読み込みジョブリストコンボボックスの選択が変更されたときの処理です。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void jobListCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Button state is refreshed first. Next the job's type is selected, which may rebuild
            // the action list, then its action, then its description. Setting the description
            // raises TextChanged, which writes the same text back to the job.
            this.UpdateButtonState();

            FolderActionProjectInfo project = this.SelectedProject;

            if (project != null)
            {
                SelectActionType(project.Action);
                SelectAction(project.Action);

                this.descriptionText.Text = project.Description;
            }
        }

        /// <summary>
        /// アクションタイプを選択
        /// </summary>
        /// <param name="actionProject"></param>
        private void SelectActionType(ActionProject actionProject)
        {
            // Matches on TypeId. If no type matches, the selection stays as it is. If the matching
            // index is already selected, no change event fires and the action list is not rebuilt.
            for (int i = 0; i < this.actionTypesCombo.Items.Count; i++)
            {
                if (((ActionManager)this.actionTypesCombo.Items[i]).TypeId == actionProject.TypeId)
                {
                    this.actionTypesCombo.SelectedIndex = i;
                    break;
                }
            }
        }

        /// <summary>
        /// ボタンの状態を更新します。
        /// </summary>
        private void UpdateButtonState()
        {
            // Every job-dependent control requires a selected job. Duplicate also requires room
            // below MaxItem, the settings button requires a type with a setting UI when a type is
            // selected, and the action combo requires at least one entry.
            Boolean isProjectSelected = (this.jobListCombo.SelectedItem != null) && (this.jobListCombo.Items.Count > 0);

            this.duplicateButton.Enabled = isProjectSelected && (this.jobListCombo.Items.Count < MaxItem);
            this.deleteButton.Enabled = isProjectSelected;
            this.renameButton.Enabled = isProjectSelected;

            if (this.SelectedActionManager != null)
            {
                this.destinationSettingButton.Enabled = isProjectSelected && this.SelectedActionManager.HasSettingUI;
            }
            else
            {
                this.destinationSettingButton.Enabled = isProjectSelected;
            }

            this.actionTypesCombo.Enabled = isProjectSelected;
            this.actionCombo.Enabled = isProjectSelected && (this.actionCombo.Items.Count > 0);
        }

        /// <summary>
        /// Items are job objects, so the text shown for them is taken from each job's Name whenever
        /// a string is requested. actionTypesCombo_Format and actionCombo_Format do the same for
        /// their items.
        /// </summary>
        private void jobListCombo_Format(object sender, ListControlConvertEventArgs e)
        {
            if (e.DesiredType == typeof(string))
            {
                e.Value = ((FolderActionProjectInfo)e.ListItem).Name;
            }
        }

        private void actionTypesCombo_Format(object sender, ListControlConvertEventArgs e)
        {
            if (e.DesiredType == typeof(string))
            {
                e.Value = ((ActionManager)e.ListItem).Name;
            }
        }


        /// <summary>
        /// Draws the type's icon in a square one pixel smaller than the row height, for example
        /// 17x17 for an 18-pixel row. The icon sits at the left edge, or at the right edge in
        /// right-to-left layout. The name is drawn 16 pixels in from that edge. The count check
        /// skips the icon when no image exists at that index.
        /// </summary>
        private void DrawDestinationComboItem(DrawItemEventArgs e, ComboBox cmb)
        {
            string text = ((ActionManager)cmb.Items[e.Index]).Name;
            if (this.actionImages != null && this.actionImages.Images.Count > e.Index)
            {
                if (this.RightToLeft == RightToLeft.Yes)
                {
                    e.Graphics.DrawImage(this.actionImages.Images[e.Index], new Rectangle(e.Bounds.Right - e.Bounds.Height + 1, e.Bounds.Top, e.Bounds.Height - 1, e.Bounds.Height - 1));
                }
                else
                {
                    e.Graphics.DrawImage(this.actionImages.Images[e.Index], new Rectangle(e.Bounds.Location, new Size(e.Bounds.Height - 1, e.Bounds.Height - 1)));
                }
            }
            using (Brush brush = new SolidBrush(e.ForeColor))
            {
                if (this.RightToLeft == RightToLeft.Yes)
                {
                    using (StringFormat f = new StringFormat(StringFormat.GenericDefault))
                    {
                        f.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
                        e.Graphics.DrawString(text, e.Font, brush, e.Bounds.Right - 16, e.Bounds.Top, f);
                    }
                }
                else
                {
                    e.Graphics.DrawString(text, e.Font, brush, e.Bounds.Left + 16, e.Bounds.Top, StringFormat.GenericDefault);
                }
            }
        }

        /// <summary>
        /// The list rebuild already writes the first action into the job. For types whose
        /// CanCreateEmptyAction is true, the job's action is then replaced with a freshly created
        /// one, and afterwards the job's current action is looked up in the rebuilt list.
        /// </summary>
        private void actionTypesCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateActionList();
            
            
            
            FolderActionProjectInfo project = this.SelectedProject;


            if (this.actionTypesCombo.SelectedItem is ActionManager)
            {
                ActionManager actionManager = (ActionManager)this.actionTypesCombo.SelectedItem;
                if (actionManager.CanCreateEmptyAction)
                {
                    project.Action = new ActionProject(actionManager.CreateAction(string.Empty));
                }
            }



            if (project != null)
            {
                SelectAction(project.Action);
            }
        
        }

        /// <summary>
        /// 保存先アクションの選択
        /// </summary>
        /// <param name="actionProject"></param>
        private void SelectAction(ActionProject actionProject)
        {
            // Matches an IAction's Id against the ActionProject's Uid. With no match the selection
            // is left unchanged.
            for (int i = 0; i < this.actionCombo.Items.Count; i++)
            {
                if (((IAction)this.actionCombo.Items[i]).Id == actionProject.Uid)
                {
                    this.actionCombo.SelectedIndex = i;
                    break;
                }
            }
        }

        /// <summary>
        /// The actionTypesCombo is owner-drawn. An index of -1, as when nothing is selected, gets
        /// only the background and the focus rectangle.
        /// </summary>
        private void actionTypesCombo_DrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();

            ComboBox cmb = (ComboBox)sender;
            if (e.Index >= 0 && e.Index < cmb.Items.Count)
            {
                DrawDestinationComboItem(e, cmb);
            }

            e.DrawFocusRectangle();
        }

        private void actionCombo_Format(object sender, ListControlConvertEventArgs e)
        {
            if (e.DesiredType == typeof(string))
            {
                e.Value = ((IAction)e.ListItem).Name;
            }
        }


        /// <summary>
        /// Each new selection replaces the job's Action with a new ActionProject wrapping the
        /// chosen IAction.
        /// </summary>
        private void actionCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.actionCombo.SelectedItem != null)
            {
                FolderActionProjectInfo project = (FolderActionProjectInfo)this.jobListCombo.SelectedItem;
                if (project != null)
                {
                    project.Action = new ActionProject((IAction)this.actionCombo.SelectedItem);
                }
            }
        }

        /// <summary>
        /// okButton has DialogResult.OK, so the dialog closes after this handler. ActionDb's
        /// project list is cleared and refilled in the combo's order.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            this.ActionDb.ClearProjects();
            foreach (FolderActionProjectInfo project in this.jobListCombo.Items)
            {
                this.ActionDb.AddProject(project);
            }
        }

        /// <summary>
        /// Runs on every text change and copies the full text into the selected job, if there is
        /// one.
        /// </summary>
        private void descriptionText_TextChanged(object sender, EventArgs e)
        {
            FolderActionProjectInfo curProject = (FolderActionProjectInfo)this.jobListCombo.SelectedItem;
            if (curProject != null)
            {
                curProject.Description = this.descriptionText.Text;
            }
        }

        private void FolderJobSettingForm_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// 使用中のリソースを解放します。
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // components owns the ImageList created in InitializeComponent, so disposing it
            // releases the icons as well.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// フォームのコントロールを初期化します。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FolderJobSettingForm));
            this.jobSettingLabel = new System.Windows.Forms.Label();
            this.jobListCombo = new System.Windows.Forms.ComboBox();
            this.newButton = new System.Windows.Forms.Button();
            this.descriptionLabel = new System.Windows.Forms.Label();
            this.descriptionText = new System.Windows.Forms.TextBox();
            this.duplicateButton = new System.Windows.Forms.Button();
            this.renameButton = new System.Windows.Forms.Button();
            this.deleteButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.destinationGroup = new System.Windows.Forms.GroupBox();
            this.destinationSettingButton = new System.Windows.Forms.Button();
            this.actionCombo = new System.Windows.Forms.ComboBox();
            this.actionTypesCombo = new System.Windows.Forms.ComboBox();
            this.actionImages = new System.Windows.Forms.ImageList(this.components);
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.destinationGroup.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // jobSettingLabel
            // 
            resources.ApplyResources(this.jobSettingLabel, "jobSettingLabel");
            this.jobSettingLabel.Name = "jobSettingLabel";
            // 
            // jobListCombo
            // 
            resources.ApplyResources(this.jobListCombo, "jobListCombo");
            this.jobListCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.jobListCombo.FormattingEnabled = true;
            this.jobListCombo.Name = "jobListCombo";
            this.jobListCombo.SelectedIndexChanged += new System.EventHandler(this.jobListCombo_SelectedIndexChanged);
            this.jobListCombo.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.jobListCombo_Format);
            // 
            // newButton
            // 
            resources.ApplyResources(this.newButton, "newButton");
            this.newButton.Name = "newButton";
            this.newButton.UseVisualStyleBackColor = true;
            this.newButton.Click += new System.EventHandler(this.newButton_Click);
            // 
            // descriptionLabel
            // 
            resources.ApplyResources(this.descriptionLabel, "descriptionLabel");
            this.descriptionLabel.Name = "descriptionLabel";
            // 
            // descriptionText
            // 
            resources.ApplyResources(this.descriptionText, "descriptionText");
            this.descriptionText.Name = "descriptionText";
            this.descriptionText.TextChanged += new System.EventHandler(this.descriptionText_TextChanged);
            // 
            // duplicateButton
            // 
            resources.ApplyResources(this.duplicateButton, "duplicateButton");
            this.duplicateButton.Name = "duplicateButton";
            this.duplicateButton.UseVisualStyleBackColor = true;
            this.duplicateButton.Click += new System.EventHandler(this.duplicateButton_Click);
            // 
            // renameButton
            // 
            resources.ApplyResources(this.renameButton, "renameButton");
            this.renameButton.Name = "renameButton";
            this.renameButton.UseVisualStyleBackColor = true;
            this.renameButton.Click += new System.EventHandler(this.renameButton_Click);
            // 
            // deleteButton
            // 
            resources.ApplyResources(this.deleteButton, "deleteButton");
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.UseVisualStyleBackColor = true;
            this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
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
            // destinationGroup
            // 
            resources.ApplyResources(this.destinationGroup, "destinationGroup");
            this.destinationGroup.Controls.Add(this.destinationSettingButton);
            this.destinationGroup.Controls.Add(this.actionCombo);
            this.destinationGroup.Controls.Add(this.actionTypesCombo);
            this.destinationGroup.Name = "destinationGroup";
            this.destinationGroup.TabStop = false;
            // 
            // destinationSettingButton
            // 
            resources.ApplyResources(this.destinationSettingButton, "destinationSettingButton");
            this.destinationSettingButton.Name = "destinationSettingButton";
            this.destinationSettingButton.UseVisualStyleBackColor = true;
            this.destinationSettingButton.Click += new System.EventHandler(this.destinationSettingButton_Click);
            // 
            // actionCombo
            // 
            resources.ApplyResources(this.actionCombo, "actionCombo");
            this.actionCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.actionCombo.FormattingEnabled = true;
            this.actionCombo.Name = "actionCombo";
            this.actionCombo.SelectedIndexChanged += new System.EventHandler(this.actionCombo_SelectedIndexChanged);
            this.actionCombo.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.actionCombo_Format);
            // 
            // actionTypesCombo
            // 
            resources.ApplyResources(this.actionTypesCombo, "actionTypesCombo");
            this.actionTypesCombo.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.actionTypesCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.actionTypesCombo.DropDownWidth = 240;
            this.actionTypesCombo.FormattingEnabled = true;
            this.actionTypesCombo.Name = "actionTypesCombo";
            this.actionTypesCombo.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.actionTypesCombo_DrawItem);
            this.actionTypesCombo.SelectedIndexChanged += new System.EventHandler(this.actionTypesCombo_SelectedIndexChanged);
            this.actionTypesCombo.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.actionTypesCombo_Format);
            // 
            // actionImages
            // 
            this.actionImages.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
            resources.ApplyResources(this.actionImages, "actionImages");
            this.actionImages.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 1, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.jobListCombo);
            this.panel1.Controls.Add(this.jobSettingLabel);
            this.panel1.Controls.Add(this.descriptionLabel);
            this.panel1.Controls.Add(this.descriptionText);
            this.panel1.Name = "panel1";
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.newButton, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.duplicateButton, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.renameButton, 0, 2);
            this.tableLayoutPanel2.Controls.Add(this.deleteButton, 0, 3);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // tableLayoutPanel3
            // 
            resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
            this.tableLayoutPanel3.Controls.Add(this.cancelButton, 1, 0);
            this.tableLayoutPanel3.Controls.Add(this.okButton, 0, 0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            // 
            // FolderJobSettingForm
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.tableLayoutPanel3);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.destinationGroup);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FolderJobSettingForm";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.FolderJobSettingForm_Load);
            this.destinationGroup.ResumeLayout(false);
            this.destinationGroup.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
