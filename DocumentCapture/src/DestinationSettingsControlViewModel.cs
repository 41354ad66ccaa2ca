using Mivolix.Action;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace DocumentCapture
{
    /// <summary>
    /// The send step of a job (DestinationSettingsControl): the destination type (an action
    /// plug-in of the device's action store), its stored setting and the plug-in's own setting
    /// control, whose action is saved into the store and named in the job.
    /// </summary>
    public class DestinationSettingsControlViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The device's action store the settings are read from and saved into.
        /// </summary>
        public ActionStore actionStore;

        /// <summary>
        /// The device model, for the formats its destinations accept.
        /// </summary>
        public int modelId;

        private Guid actionTypeId;
        private Guid actionId;
        private bool isEditMode;
        private IActionSettingUI2 settingUI2;
        private IActionSettingUI3 settingUI3;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when the setting control must be built again (another type or setting); the
        /// control builds it and lets a failure through.
        /// </summary>
        public event Action CreateControlWithoutCatch;

        public DestinationSettingsControlViewModel(ActionStore actionStore)
        {
            this.actionStore = actionStore;
        }

        public bool DeleteLocalFile { get; set; }

        /// <summary>
        /// Hides the choice to delete the saved files after sending.
        /// </summary>
        public bool DisableAutoDelete { get; set; }

        public Guid ActionTypeId
        {
            get { return this.actionTypeId; }
            set
            {
                this.actionTypeId = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DestinationTypeName)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentActionManager)));
            }
        }

        public Guid ActionId
        {
            get { return this.actionId; }
            set
            {
                this.actionId = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ActionId)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DestinationSettingName)));
            }
        }

        /// <summary>
        /// Set by the edit and new-setting menus; nothing reads it, as saving always writes the
        /// setting in place of the stored one with its id.
        /// </summary>
        public bool IsEditMode
        {
            get { return this.isEditMode; }
            set
            {
                this.isEditMode = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEditMode)));
            }
        }

        /// <summary>
        /// The destination type; choosing another in the type combo selects it.
        /// </summary>
        public ActionManager CurrentActionManager
        {
            get { return this.actionStore?.GetActionManager(this.actionTypeId); }
            set
            {
                if (value != null && value.TypeId != this.actionTypeId)
                {
                    SelectActionType(value.TypeId);
                }
            }
        }

        /// <summary>
        /// The destination types of the store, in their order.
        /// </summary>
        public IEnumerable<ActionManager> ActionManagers
        {
            get { return (this.actionStore?.Item ?? new ActionManager[0]).Where(am => am.Enabled).OrderBy(am => am.OrderHint); }
        }

        /// <summary>
        /// The stored settings of the chosen type, with their names.
        /// </summary>
        public IEnumerable<ActionProject> ActionSettings
        {
            get
            {
                var manager = CurrentActionManager;
                return manager?.Actions.Select(a => this.actionStore.CreateAction(manager.TypeId, a.Uid))
                    .Where(a => a != null).Select(a => new ActionProject(a)).ToList() ?? new List<ActionProject>();
            }
        }

        public string DestinationTypeName
        {
            get { return CurrentActionManager?.Name ?? string.Empty; }
        }

        public string DestinationSettingName
        {
            get { return CreateCurrentAction()?.Name ?? string.Empty; }
        }

        public bool HasSettingUI3
        {
            get { return CurrentActionManager?.HasUIExtension3 ?? false; }
        }

        /// <summary>
        /// Chooses a destination type and its first stored setting (none for Guid.Empty), then
        /// has the setting control built again.
        /// </summary>
        public void SelectActionType(Guid typeId)
        {
            this.ActionTypeId = typeId;
            this.ActionId = CurrentActionManager?.Actions.FirstOrDefault()?.Uid ?? Guid.Empty;
            CreateControlWithoutCatch?.Invoke();
        }

        /// <summary>
        /// The plug-in's WPF setting control, showing the current setting.
        /// </summary>
        public System.Windows.Controls.UserControl CreateControl()
        {
            DisposeSettingUI();
            this.settingUI3 = CurrentActionManager?.CreateSettingControl3();
            if (this.settingUI3 == null)
            {
                return null;
            }
            var control = this.settingUI3.CreateControl();
            this.settingUI3.Action = CreateCurrentAction();
            this.settingUI3.SettingValueChanged += SettingValueChanged;
            return control;
        }

        /// <summary>
        /// The plug-in's WinForms setting control (hosted through WindowsFormsHost), showing the
        /// current setting.
        /// </summary>
        public System.Windows.Forms.Control CreateWinFormUI()
        {
            DisposeSettingUI();
            this.settingUI2 = CurrentActionManager?.CreateSettingControl();
            if (this.settingUI2 == null)
            {
                return null;
            }
            var control = this.settingUI2.CreateControl();
            this.settingUI2.Action = CreateCurrentAction();
            this.settingUI2.SettingValueChanged += SettingValueChanged;
            return control;
        }

        public void UpdateSettingArea()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ActionSettings)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DestinationSettingName)));
        }

        /// <summary>
        /// Starts a new setting of the chosen type.
        /// </summary>
        public void CreateNewSetting()
        {
            this.ActionId = Guid.Empty;
            this.IsEditMode = true;
            CreateControlWithoutCatch?.Invoke();
        }

        /// <summary>
        /// Removes the current setting from the store and shows the next one left.
        /// </summary>
        public void DeleteSetting()
        {
            var manager = CurrentActionManager;
            if (manager == null || this.actionId == Guid.Empty)
            {
                return;
            }
            this.actionStore.Update(manager.TypeId, CreateOtherActions(manager, this.actionId).ToArray());
            SelectActionType(manager.TypeId);
        }

        /// <summary>
        /// Renames the current setting through NameEditorWindow and saves it under the new name.
        /// </summary>
        public void RenameSetting(Window owner)
        {
            var manager = CurrentActionManager;
            var action = CreateCurrentAction();
            if (manager == null || action == null || this.actionId == Guid.Empty)
            {
                return;
            }
            var dialog = new NameEditorWindow() { Owner = owner, NameText = action.Name };
            if (dialog.ShowDialog() == true)
            {
                action.Name = dialog.NameText.Trim();
                SaveAction(manager, action);
                UpdateSettingArea();
            }
        }

        /// <summary>
        /// Lets the user install connectors; the store then lists the new destination types.
        /// </summary>
        public void AddConnector(AddConnectorWindow connectorWindow)
        {
            if (connectorWindow.ShowDialog() == true)
            {
                this.actionStore?.Load();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ActionManagers)));
            }
        }

        /// <summary>
        /// Writes the destination into the job: the setting control's action is saved into the
        /// store in place of the stored setting it shows (keeping its id and name; a new one gets
        /// its own id) and the job names its type and id; no destination type leaves the job
        /// without an action.
        /// </summary>
        public void UpdateProject(ActionStore store, ProjectInfo project)
        {
            if (store != null)
            {
                this.actionStore = store;
            }
            project.DeleteFileAfterSent = this.DeleteLocalFile;
            var manager = CurrentActionManager;
            if (manager == null)
            {
                project.Action = null;
                return;
            }
            IAction stored = CreateCurrentAction();
            IAction action = this.settingUI3?.CreateAction() ?? this.settingUI2?.CreateAction() ?? stored;
            if (action == null)
            {
                project.Action = new ActionProject() { TypeId = manager.TypeId };
                return;
            }
            action.Id = this.actionId;
            if (this.actionId != Guid.Empty && stored != null)
            {
                action.Name = stored.Name;
            }
            SaveAction(manager, action);
            this.ActionId = action.Id;
            project.Action = new ActionProject(action) { SettingBaseLocation = this.actionStore.Location };
        }

        private void SaveAction(ActionManager manager, IAction action)
        {
            var actions = CreateOtherActions(manager, action.Id);
            actions.Add(action);
            this.actionStore.Update(manager.TypeId, actions.ToArray());
        }

        /// <summary>
        /// The stored settings of the type but the one with the given id, read from the store.
        /// </summary>
        private List<IAction> CreateOtherActions(ActionManager manager, Guid id)
        {
            return manager.Actions.Where(a => a.Uid != id)
                .Select(a => this.actionStore.CreateAction(manager.TypeId, a.Uid))
                .Where(a => a != null).ToList();
        }

        /// <summary>
        /// The stored setting in use, or an empty one of the type when there is none.
        /// </summary>
        private IAction CreateCurrentAction()
        {
            var manager = CurrentActionManager;
            if (manager == null || this.actionStore == null)
            {
                return null;
            }
            return this.actionStore.CreateAction(manager.TypeId, this.actionId)
                ?? this.actionStore.CreateAction(manager.TypeId, Guid.Empty);
        }

        private void SettingValueChanged(object sender, EventArgs e)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DestinationSettingName)));
        }

        private void DisposeSettingUI()
        {
            this.settingUI2?.Dispose();
            this.settingUI2 = null;
            this.settingUI3?.Dispose();
            this.settingUI3 = null;
        }
    }
}
