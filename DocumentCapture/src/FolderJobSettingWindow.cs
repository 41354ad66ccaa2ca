/*
 * Drives a dialog for editing folder-monitor jobs, where each job wraps a project that a
 * FolderActionManager loads from the monitor-folder project directory and refers to one action of
 * a chosen action type. Choosing a job in the job combo selects its action type, which rebuilds
 * ActionList from that type's manager, and then selects the job's action. The selection getters
 * fall back to the first entry when nothing matches. The new, duplicate, rename and delete buttons
 * edit JobList, and PropertyChanged is raised by hand after each change so bound flags refresh. OK
 * writes the window's job list back into the manager and closes with a true result.
 */
#nullable disable
namespace DocumentCapture;

#region using

using Mivolix.Action;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

#endregion

/// <summary>
/// FolderJobSettingWindow.xaml の相互作用ロジック
/// </summary>
public partial class FolderJobSettingWindow : Window, INotifyPropertyChanged
{
    #region Public Properties

    /// <summary>
    /// Holds one FolderJob per loaded project with a non-empty Uid, and okButton_Click writes this
    /// list back to ActionDb in its current order.
    /// </summary>
    public ObservableCollection<FolderJob> JobList { get; set; } = new();

    /// <summary>
    /// Holds the actions of the currently selected action type; UpdateActionList rebuilds it
    /// whenever the type changes or the type's settings are saved.
    /// </summary>
    public ObservableCollection<ActionInfo> ActionList { get; set; } = new();

    #endregion Public Properties

    #region Constructor

    /// <summary>
    /// ActionDb is loaded first because InitializeActionTypes and InitializeJobList both read its
    /// data store and projects. The SelectedActionType notification is posted through the
    /// dispatcher so it runs after construction has finished, and any exception it raises is
    /// swallowed.
    /// </summary>
    public FolderJobSettingWindow()
    {
        ActionDb = new FolderActionManager();
        ActionDb.LoadProjects(SpecialPath.MonitorFolderProjectDir);
        this.InitializeComponent();
        ApplicationUtility.SetLayout(this);
        this.InitializeActionTypes();
        this.InitializeJobList();
        DataContext = this;
        // The pending-update flag is read once here; AddConnectorButton_Click reads it again after
        // the add-connector dialog closes.
        IsReservedUpdate = DocumentCaptureCore.AppGlobalSettings.Instance.IsResrvedUpdateInstall;
        Application.Current.Dispatcher.BeginInvoke(() =>
        {
            try
            {
                if (PropertyChanged is not null)
                {
                    PropertyChanged.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedActionType)));
                }
            }
            catch { }
        });
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsReservedUpdate)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ToolTipText)));
    }

    /// <summary>
    /// 新規ジョブを作る作る場合はtrueを指定する
    /// </summary>
    /// <param name="bCreate"></param>
    public FolderJobSettingWindow(bool bCreate)

    {
        // Does the same setup as the parameterless constructor and adds create mode; unlike that
        // constructor, it does not read the pending-update flag or post the deferred
        // notifications.
        ActionDb = new FolderActionManager();
        ActionDb.LoadProjects(SpecialPath.MonitorFolderProjectDir);
        this.InitializeComponent();
        ApplicationUtility.SetLayout(this);
        this.InitializeActionTypes();
        this.InitializeJobList();
        this.InitializeCreateMode(bCreate);
        this.DataContext = this;
    }

    #endregion Constructor

    #region INotifyPropertyChanged Members

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    #endregion INotifyPropertyChanged Members

    #region Private Methods

    /// <summary>
    /// Projects whose Uid is Guid.Empty are skipped, so they are never listed as jobs.
    /// </summary>
    private void InitializeJobList()
    {
        foreach (var p in ActionDb.Projects)
        {
            if (p.Uid != Guid.Empty)
            {
                JobList.Add(new FolderJob(p));
            }
        }
        if (PropertyChanged is not null)
        {
            PropertyChanged.Invoke(this, new PropertyChangedEventArgs(nameof(HasJob)));
        }
    }

    /// <summary>
    /// In create mode only the delete button is hidden; false leaves it as the markup defines it.
    /// </summary>
    private void InitializeCreateMode(bool bCreate)
    {
        if (bCreate)
        {
            deleteButton.Visibility = Visibility.Hidden;
        }
    }

    #endregion Private Methods

    #region Public Properties

    private FolderJob selectedJob;
    /// <summary>
    /// The getter returns the stored job only while it is still in JobList and has a non-null
    /// project. Otherwise it resets the field to the first job, for example after the stored job
    /// was removed; when the list is empty it returns the stored value unchanged.
    /// </summary>
    public FolderJob SelectedJob
    {
        get
        {
            var elem = JobList.Where(item => selectedJob == item);
            if (elem.FirstOrDefault()?.project is not null)
            {
                return elem.FirstOrDefault();
            }
            if (JobList.Count > 0)
            {
                selectedJob = JobList[0];
            }
            return selectedJob;
        }
        set
        {
            selectedJob = value;
        }
    }

    /// <summary>
    /// Reads and writes the description of the project behind the selected combo item; a write is
    /// dropped when no job is selected.
    /// </summary>
    public string JobDescription
    {
        get
        {
            return SelectedProject?.Description;
        }
        set
        {
            if (SelectedProject is not null)
            {
                SelectedProject.Description = value;
            }
        }
    }

    public bool isReservedUpdate = false;
    public bool IsReservedUpdate
    {
        get
        {
            return isReservedUpdate;
        }
        set
        {
            isReservedUpdate = value;
            if (PropertyChanged is not null)
            {
                PropertyChanged.Invoke(this, new(nameof(IsReservedUpdate)));
            }
        }
    }

    /// <summary>
    /// The resource text contains literal backslash-n pairs, and these are turned into real line
    /// breaks here.
    /// </summary>
    public string ToolTipText
    {
        get
        {
            return Properties.Resources.ADD_CONNECTOR_TOOLTIP_PENDING_INSTALL.Replace(@"\n", Environment.NewLine);
        }
    }

    /// <summary>
    /// True while fewer than MaxItem jobs exist: 29 jobs gives true, and 30 gives false.
    /// </summary>
    public bool CanCreateJob
    {
        get
        {
            return JobList.Count < MaxItem;
        }
    }

    public bool HasJob
    {
        get
        {
            return JobList.Count > 0;
        }
    }

    /// <summary>
    /// Requires both room for one more job and an existing job to copy, so it is false with 0 jobs
    /// and false with 30 jobs.
    /// </summary>
    public bool CanDuplicateJob
    {
        get
        {
            return CanCreateJob & HasJob;
        }
    }

    private ActionTypeInfo selectedTypeInfo;

    /// <summary>
    /// ActionTypeInfo is a struct, so FirstOrDefault returns a default value with a null
    /// actionManager when no type matches selectedTypeInfo. The getter then falls back to the first
    /// type and raises SelectedAction so the action binding re-reads.
    /// </summary>
    public ActionTypeInfo SelectedActionType
    {
        get
        {
            var elem = ActionTypes.FirstOrDefault(IsSelectedActionType);
            if (elem.actionManager is null)
            {
                selectedTypeInfo = ActionTypes[0];
                if (PropertyChanged is not null)
                {
                    PropertyChanged.Invoke(this, new(nameof(SelectedAction)));
                }
                return selectedTypeInfo;
            }
            return elem;
        }
        set
        {
            // oldSelect is kept so that CancelSelection can restore it if building the type's
            // setting control throws.
            var oldSelect = this.selectedTypeInfo;
            selectedTypeInfo = value;
            if (selectedTypeInfo.actionManager is not null)
            {
                // Building the setting control here checks that the type's UI can be created; the
                // control itself is not kept.
                var am = ActionDb.ActionDataStore?.GetActionManager(selectedTypeInfo.actionManager.TypeId);
                var form = am?.CreateSettingControl() as Mivolix.Action.IActionSettingUI2;
                try
                {
                    if (form is not null)
                    {
                        form.CreateControl();
                    }
                }
                catch
                {
                    CancelSelection(oldSelect);
                }
            }
            // For types that can create an empty action, the selected project gets a new action
            // created with Guid.Empty, and the action combo's selection is cleared.
            var selectedActionManager = value.actionManager;
            if (selectedActionManager?.CanCreateEmptyAction == true)
            {
                SelectedProject.Action = new ActionProject(ActionDb.ActionDataStore.CreateAction(value.actionManager.TypeId, Guid.Empty));
                actionListCombo.SelectedIndex = -1;
            }
            if (PropertyChanged is not null)
            {
                PropertyChanged.Invoke(this, new(nameof(SelectedActionType)));
            }
            // ActionList is rebuilt after the field changes, so it reflects the new type. The
            // notifications that follow let bound controls re-read the list, its flags and the
            // selected action.
            this.UpdateActionList();
            if (PropertyChanged is not null)
            {
                PropertyChanged.Invoke(this, new(nameof(ActionList)));
            }
            if (PropertyChanged is not null)
            {
                PropertyChanged.Invoke(this, new(nameof(HasAction)));
            }
            if (PropertyChanged is not null)
            {
                PropertyChanged.Invoke(this, new(nameof(HasActionSettings)));
            }
            if (PropertyChanged is not null)
            {
                PropertyChanged.Invoke(this, new(nameof(SelectedAction)));
            }
        }
    }
#pragma warning restore 0067

#pragma warning disable 0067
    /// <summary>
    /// Restores only the field to the previous type. The notifications are posted to the dispatcher
    /// so they fire after the current setter finishes, and exceptions from them are swallowed.
    /// </summary>
    private void CancelSelection(ActionTypeInfo oldActionTypeInfo)
    {
        try
        {
            selectedTypeInfo = oldActionTypeInfo;
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    if (PropertyChanged is not null)
                    {
                        PropertyChanged.Invoke(this, new(nameof(SelectedActionType)));
                    }
                    if (PropertyChanged is not null)
                    {
                        PropertyChanged.Invoke(this, new(nameof(SelectedAction)));
                    }
                }
                catch { }
            });
        }
        catch { }
    }

    /// <summary>
    /// True only when the selected type has a manager and that manager reports
    /// CanCreateEmptyAction.
    /// </summary>
    public bool CanCreateEmptyAction
    {
        get
        {
            return SelectedActionType.actionManager?.CanCreateEmptyAction == true;
        }
    }

    /// <summary>
    /// ActionInfo is a struct, so a failed match yields a default value with a null Action. The
    /// getter then writes the first action into the selected project as a side effect and returns
    /// it; if the list is empty it returns the default value. The setter leaves the project
    /// unchanged for a value with a null Action but still raises the notification.
    /// </summary>
    public ActionInfo SelectedAction
    {
        get
        {
            var elem = ActionList.Where(IsSelectedProjectAction);
            if (elem.FirstOrDefault().Action is not null)
            {
                return elem.FirstOrDefault();
            }
            if (ActionList.Count > 0)
            {
                SelectedProject.Action = new ActionProject(ActionList[0].Action);
                return ActionList[0];
            }
            return default(ActionInfo);
        }
        set
        {
            ActionInfo ai = value;
            if (ai.Action is not null)
            {
                if (SelectedProject is not null)
                {
                    SelectedProject.Action = new ActionProject(ai.Action);
                }
            }
            if (PropertyChanged is not null)
            {
                PropertyChanged.Invoke(this, new(nameof(SelectedAction)));
            }
        }
    }

    public ReadOnlyCollection<ActionTypeInfo> ActionTypes { get; set; }

    /// <summary>
    /// Requires both at least one action of the selected type and at least one job.
    /// </summary>
    public bool HasAction
    {
        get
        {
            return ActionList.Count > 0 && HasJob;
        }
    }

    /// <summary>
    /// Builds one ActionTypeInfo per manager in the data store, in store order. ActionTypes[0] is
    /// the fallback type used by SelectedActionType and jobListCombo_SelectionChanged.
    /// </summary>
    private void InitializeActionTypes()
    {
        var l = new List<ActionTypeInfo>();

        foreach (var am in ActionDb.ActionDataStore.Item)
        {
            l.Add(new ActionTypeInfo(am));
        }
        ActionTypes = new ReadOnlyCollection<ActionTypeInfo>(l);
    }

    #endregion Public Properties

    #region Private Fields

    internal FolderActionManager ActionDb
    {
        get;
        set;
    }

    #endregion Private Fields

    #region Private Internal Members

    /// <summary>
    /// Reads the backing field directly, so unlike SelectedActionType it applies no fallback and
    /// returns null until a type has been set.
    /// </summary>
    private ActionManager SelectedActionManager
    {
        get { return this.selectedTypeInfo.actionManager; }
    }

    #endregion Private Internal Members

    #region Private Methods

    /// <summary>
    /// Tries names built from String_Job_Title with the numbers 1 to 50 and assigns the first one
    /// no listed job uses; if numbers 1 and 2 are taken, the job gets number 3. If all fifty names
    /// are taken, the name is left unchanged.
    /// </summary>
    private void SetNewName(ProjectInfoBase pi)
    {
        for (int i = 0; i < 50; i++)
        {
            var name = string.Format(CultureInfo.CurrentCulture, Properties.Resources.String_Job_Title, (i + 1).ToString(CultureInfo.CurrentCulture));
            var exist = false;
            foreach (var p in jobListCombo.Items)
            {
                if (name == (p as FolderJob).project.Name)
                {
                    exist = true;
                    break;
                }
            }
            if (!exist)
            {
                pi.Name = name;
                return;
            }
        }
    }

    /// <summary>
    /// Returns null when no job is selected; otherwise returns the project of the selected
    /// FolderJob.
    /// </summary>
    private FolderActionProjectInfo SelectedProject
    {
        get
        {
            if (this.jobListCombo.SelectedItem == null)
            {
                return null;
            }
            return (this.jobListCombo.SelectedItem as FolderJob).project;
        }
    }

    /// <summary>
    /// Opens the name editor with the current name, and on OK checks the trimmed name against every
    /// other job's name. A clash shows a warning and calls DoRename again, so the dialog reopens
    /// until a unique name is entered or the dialog is cancelled. On success the job is replaced at
    /// the same index so the combo shows the new name, and that index is selected again.
    /// </summary>
    private void DoRename()
    {
        var pi = this.SelectedProject;
        var retry = false;
        if (pi is not null)
        {
            var id = new NameEditorWindow();
            id.Owner = this;
            var jobSelectedIndex = jobListCombo.SelectedIndex;
            id.NameText = pi.Name;
            if (id.ShowDialog() == true)
            {
                var newName = id.NameText.Trim();

                foreach (FolderJob folderJob in jobListCombo.Items)
                {
                    if (folderJob.project != pi)
                    {
                        if (folderJob.project?.Name == newName)
                        {
                            MessageBox.Show(this, Properties.Resources.Message_SameNameExist, Properties.Resources.String_AppName, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions());
                            retry = true;
                            break;
                        }
                    }
                }

                if (!retry)
                {
                    pi.Name = newName;
                    this.JobList.RemoveAt(jobSelectedIndex);
                    this.JobList.Insert(jobSelectedIndex, new FolderJob(pi));
                    this.jobListCombo.SelectedIndex = jobSelectedIndex;
                }
            }
        }
        if (retry)
        {
            DoRename();
        }
    }

    /// <summary>
    /// Collects the Action of each ActionList entry, in list order, to hand to the settings form.
    /// </summary>
    private IAction[] CreateActionList()
    {
        List<IAction> al = new List<IAction>();
        foreach (var c in ActionList)
        {
            al.Add(c.Action);
        }
        return al.ToArray();
    }

    /// <summary>
    /// Shows the manager's WinForms settings form, owned by this window through a DummyWindow that
    /// wraps the WPF handle. On OK the returned actions replace ActionList, are stored in the data
    /// store, and the list is then rebuilt from the manager. Otherwise ResetActionValues rebuilds
    /// the list and keeps the previously selected action. The using block disposes the form in both
    /// cases.
    /// </summary>
    private void ShowUIExtension1(ActionManager actionManager)
    {
        using (var form = actionManager.CreateSettingForm())
        {
            if (form is not null)
            {
                form.SetActions(this.CreateActionList());
                if (form.ShowSetting(new DummyWindow(new System.Windows.Interop.WindowInteropHelper(this).Handle)) == System.Windows.Forms.DialogResult.OK)
                {
                    var actions = form.GetActions();
                    this.ActionList.Clear();
                    foreach (IAction action in actions)
                    {
                        this.ActionList.Add(new ActionInfo(action));
                    }
                    if (PropertyChanged is not null)
                    {
                        PropertyChanged.Invoke(this, new(nameof(ActionList)));
                    }

                    this.ActionDb.ActionDataStore.Update(actionManager.TypeId, actions);
                    this.UpdateActionList();
                }
                else
                {
                    ResetActionValues();
                }
            }
        }
    }

    /// <summary>
    /// Follows the same flow as ShowUIExtension1, but through a TransferWindow opened on the data
    /// store and the manager.
    /// </summary>
    private void ShowUIExtenstion2(ActionManager actionManager)
    {
        var tw = new TransferWindow();

        tw.InitializeViewModel(this.ActionDb.ActionDataStore, actionManager);
        if (tw.ShowDialog() == true)
        {
            var actions = tw.GetActions();
            this.ActionList.Clear();
            foreach (IAction action in actions)
            {
                this.ActionList.Add(new ActionInfo(action));
            }
            if (PropertyChanged is not null)
            {
                PropertyChanged.Invoke(this, new(nameof(ActionList)));
            }

            this.ActionDb.ActionDataStore.Update(actionManager.TypeId, actions);
            this.UpdateActionList();
        }
        else
        {
            ResetActionValues();
        }
    }

    /// <summary>
    /// Remembers the Id of the selected action, or Guid.Empty when none is selected, rebuilds the
    /// list, and reselects the entry with that Id. When nothing matches, no index is set here.
    /// </summary>
    private void ResetActionValues()
    {
        Guid actionId = Guid.Empty;
        if (actionListCombo.SelectedItem is not null)
        {
            var action = (actionListCombo.SelectedItem as ActionInfo?).GetValueOrDefault().Action;
            if (action is not null)
            {
                actionId = action.Id;
            }
        }
        this.UpdateActionList();
        for (int i = 0; i < actionListCombo.Items.Count; i++)
        {
            if ((actionListCombo.Items[i] as ActionInfo?).GetValueOrDefault().Action.Id == actionId)
            {
                actionListCombo.SelectedIndex = i;
                break;
            }
        }
    }

    /// <summary>
    /// True only when a type is set and its manager reports a setting UI.
    /// </summary>
    public bool HasActionSettings
    {
        get
        {
            return this.SelectedActionManager?.HasSettingUI == true;
        }
    }

    /// <summary>
    /// Returns early when there is no data store. Otherwise it creates a fresh instance of each of
    /// the selected manager's saved actions by Uid and skips any Uid the store cannot create, so
    /// ActionList holds only actions that currently resolve.
    /// </summary>
    private void UpdateActionList()
    {
        if (this.ActionDb.ActionDataStore == null)
        {
            return;
        }
        var am = this.SelectedActionManager;
        this.ActionList.Clear();
        foreach (var a in am.Actions)
        {
            var action = this.ActionDb.ActionDataStore.CreateAction(am.TypeId, a.Uid);
            if (action is not null)
            {
                this.ActionList.Add(new ActionInfo(action));
            }
        }
        if (PropertyChanged is not null)
        {
            PropertyChanged.Invoke(this, new(nameof(HasAction)));
        }

        if (PropertyChanged is not null)
        {
            PropertyChanged.Invoke(this, new(nameof(HasActionSettings)));
        }
    }

    /// <summary>
    /// Removes the project from ActionDb immediately rather than when OK is pressed. Afterwards the
    /// first remaining job is selected and the enable flags are refreshed.
    /// </summary>
    private void deleteButton_Click(object sender, RoutedEventArgs e)
    {
        if (jobListCombo.SelectedItem is not null)
        {
            ActionDb.Delete((jobListCombo.SelectedItem as FolderJob).project);
            JobList.Remove(jobListCombo.SelectedItem as FolderJob);
        }
        if (jobListCombo.Items.Count > 0)
        {
            jobListCombo.SelectedIndex = 0;
        }
        if (PropertyChanged is not null)
        {
            PropertyChanged.Invoke(this, new(nameof(CanCreateJob)));
        }

        if (PropertyChanged is not null)
        {
            PropertyChanged.Invoke(this, new(nameof(CanDuplicateJob)));
        }

        if (PropertyChanged is not null)
        {
            PropertyChanged.Invoke(this, new(nameof(HasJob)));
        }

        if (PropertyChanged is not null)
        {
            PropertyChanged.Invoke(this, new(nameof(HasAction)));
        }
    }

    private void renameButton_Click(object sender, RoutedEventArgs e)
    {
        DoRename();
    }

    /// <summary>
    /// Duplicates the selected project in ActionDb, gives the copy the next free title, appends it
    /// and selects it, so the selection handler loads its type and action.
    /// </summary>
    private void duplicateButton_Click(object sender, RoutedEventArgs e)
    {
        var pi = this.SelectedProject;
        if (pi is not null)
        {
            var newGi = this.ActionDb.DuplicateProject(pi);
            this.SetNewName(newGi);
            this.JobList.Add(new FolderJob(newGi));

            this.jobListCombo.SelectedIndex = this.jobListCombo.Items.Count - 1;
            if (PropertyChanged is not null)
            {
                PropertyChanged.Invoke(this, new(nameof(CanCreateJob)));
            }

            if (PropertyChanged is not null)
            {
                PropertyChanged.Invoke(this, new(nameof(CanDuplicateJob)));
            }

            if (PropertyChanged is not null)
            {
                PropertyChanged.Invoke(this, new(nameof(HasJob)));
            }

            if (PropertyChanged is not null)
            {
                PropertyChanged.Invoke(this, new(nameof(HasAction)));
            }
        }
    }

    /// <summary>
    /// Creates a project in ActionDb, names it, appends it to JobList and selects it; the selection
    /// change then loads its type and action.
    /// </summary>
    private void newButton_Click(object sender, RoutedEventArgs e)
    {
        FolderActionProjectInfo pi = ActionDb.CreateNewProject();
        this.SetNewName(pi);
        JobList.Add(new FolderJob(pi));
        jobListCombo.SelectedIndex = jobListCombo.Items.Count - 1;
        if (PropertyChanged is not null)
        {
            PropertyChanged.Invoke(this, new(nameof(CanCreateJob)));
        }

        if (PropertyChanged is not null)
        {
            PropertyChanged.Invoke(this, new(nameof(CanDuplicateJob)));
        }

        if (PropertyChanged is not null)
        {
            PropertyChanged.Invoke(this, new(nameof(HasJob)));
        }
        if (PropertyChanged is not null)
        {
            PropertyChanged.Invoke(this, new(nameof(HasAction)));
        }
    }

    private void cancelButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }

    /// <summary>
    /// Rebuilds ActionDb's project set from JobList in its current order; setting DialogResult
    /// closes the window with a true result.
    /// </summary>
    private void okButton_Click(object sender, RoutedEventArgs e)
    {
        ActionDb.ClearProjects();
        foreach (FolderJob project in JobList)
        {
            ActionDb.AddProject(project.project);
        }
        DialogResult = true;
    }

    private void actionListCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {

    }

    /// <summary>
    /// Opens the transfer settings for the selected type with save-setting and auto-delete turned
    /// off. On OK the actions are stored and ActionList is rebuilt. Any exception from the dialog
    /// or the update is swallowed.
    /// </summary>
    private void destinationSettings_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var tw = new TransferWindow();
            tw.Owner = this;
            var am = this.SelectedActionManager;
            tw.InitializeViewModel(this.ActionDb.ActionDataStore, am);
            tw.DisableSaveSetting = true;
            tw.DisableAutoDelete = true;
            if (tw.ShowDialog() == true)
            {
                var actions = tw.GetActions();
                this.ActionDb.ActionDataStore.Update(am.TypeId, actions);
                this.UpdateActionList();
                if (PropertyChanged is not null)
                {
                    PropertyChanged.Invoke(this, new(nameof(ActionList)));
                }

                if (PropertyChanged is not null)
                {
                    PropertyChanged.Invoke(this, new(nameof(HasAction)));
                }

                if (PropertyChanged is not null)
                {
                    PropertyChanged.Invoke(this, new(nameof(SelectedAction)));
                }
            }
        }
        catch { }
    }

    /// <summary>
    /// Runs on each job selection. When the job has an action, its type is looked up in the data
    /// store, with a fallback to the first type if the store has no manager for it. Setting
    /// SelectedActionType rebuilds ActionList, and SelectedAction is then set to a fresh instance
    /// created from the project's action Uid.
    /// </summary>
    private void jobListCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (SelectedProject is not null)
        {
            FolderActionProjectInfo project = SelectedProject;
            if (project.Action is not null)
            {
                ActionManager t = ActionDb.ActionDataStore.GetActionManager(project.Action.TypeId);
                if (t is null)
                {
                    t = ActionTypes[0].actionManager;
                }
                SelectedActionType = new ActionTypeInfo(t);
                IAction actn = ActionDb.ActionDataStore.CreateAction(t.TypeId, project.Action.Uid);
                SelectedAction = new ActionInfo(actn);
                if (PropertyChanged is not null)
                {
                    PropertyChanged.Invoke(this, new(nameof(JobDescription)));
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Sets the upper bound on the job count checked by CanCreateJob.
    /// </summary>
    private const int MaxItem = 30;

    /// <summary>
    /// After the add-connector dialog closes, the pending-update flag is read again. The
    /// ActionTypes and SelectedActionType notifications are posted so they run after this handler,
    /// and exceptions from them are swallowed.
    /// </summary>
    private void AddConnectorButton_Click(object sender, RoutedEventArgs e)
    {
        var win = new AddConnectorWindow();
        win.Owner = Window.GetWindow(this);
        win.ShowDialog();
        IsReservedUpdate = DocumentCaptureCore.AppGlobalSettings.Instance.IsResrvedUpdateInstall;
        if (PropertyChanged is not null)
        {
            PropertyChanged.Invoke(this, new(nameof(IsReservedUpdate)));
        }
        if (PropertyChanged is not null)
        {
            PropertyChanged.Invoke(this, new(nameof(ToolTipText)));
        }
        Application.Current.Dispatcher.BeginInvoke(() =>
        {
            try
            {
                if (PropertyChanged is not null)
                {
                    PropertyChanged.Invoke(this, new(nameof(ActionTypes)));
                }
                if (PropertyChanged is not null)
                {
                    PropertyChanged.Invoke(this, new(nameof(SelectedActionType)));
                }
            }
            catch { }
        });
    }

    /// <summary>
    /// Matches by TypeId; when no type is selected the right-hand side is null, so nothing matches.
    /// </summary>
    private bool IsSelectedActionType(ActionTypeInfo a)
    {
        return a.actionManager.TypeId == selectedTypeInfo.actionManager?.TypeId;
    }

    /// <summary>
    /// Matches the action whose Id equals the selected project's action Uid; with no job or no
    /// action the right-hand side is null, so nothing matches.
    /// </summary>
    private bool IsSelectedProjectAction(ActionInfo a)
    {
        return a.Action.Id == SelectedProject?.Action?.Uid;
    }
    /// <summary>
    /// Wraps one action manager, and ToString returns the manager's Name.
    /// </summary>
    public struct ActionTypeInfo
    {
        public ActionManager actionManager;

        public ActionTypeInfo(ActionManager am)
        {
            this.actionManager = am;
        }

        public override string ToString()
        {
            return this.actionManager.Name;
        }
    }

    /// <summary>
    /// Wraps one action, and equality and hashing use only the action's Id, so two instances of the
    /// same saved action compare equal. If obj is not an ActionInfo, the cast throws and
    /// base.Equals decides. Two empty wrappers are equal because both Ids are null.
    /// </summary>
    public struct ActionInfo
    {
        private IAction action;
        public override bool Equals(object obj)
        {
            try
            {
                return this.action?.Id == ((ActionInfo)obj).action?.Id;
            }
            catch
            {
            }
            return base.Equals(obj);
        }

        public static bool operator ==(ActionInfo a0, ActionInfo a1)
        {
            return a0.Equals(a1);
        }
        public static bool operator !=(ActionInfo a0, ActionInfo a1)
        {
            return !a0.Equals(a1);
        }

        public override int GetHashCode()
        {
            return this.action?.Id.GetHashCode() ?? 0;
        }

        public ActionInfo(IAction am)
        {
            this.action = am;
        }

        public override string ToString()
        {
            return this.action.Name;
        }

        public IAction Action
        {
            get { return this.action; }
        }
    }

    /// <summary>
    /// Lets a WPF window handle act as the owner for WinForms dialogs that take an IWin32Window.
    /// </summary>
    private class DummyWindow : System.Windows.Forms.IWin32Window
    {
        public DummyWindow(IntPtr handle)
        {
            this.Handle = handle;
        }
        public IntPtr Handle { get; set; }
    }
}
