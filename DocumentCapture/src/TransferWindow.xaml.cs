using DocumentCaptureCore;
using Mivolix.Action;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DocumentCapture
{
    /// <summary>
    /// The destination settings of one action type: its stored settings (choose, save as,
    /// rename, delete), the plug-in's setting control for the one in use, and the file format and
    /// delete-copy options (which DisableSaveSetting and DisableAutoDelete hide). OK keeps the
    /// settings for the caller, which writes them into its action store (GetActions).
    /// </summary>
    public partial class TransferWindow : Window
    {
        private ActionStore actionDb;
        private ActionManager actionManager;
        private IActionSettingUI2 settingUI;
        private IActionSettingUI3 settingUI3;
        private List<IAction> actions = new List<IAction>();
        private bool updating;

        public TransferWindow()
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
        }

        /// <summary>
        /// Hides the file format choice (the files are already saved, or the job saves them).
        /// </summary>
        public bool DisableSaveSetting
        {
            get { return this.saveSettingPanel.Visibility != Visibility.Visible; }
            set { this.saveSettingPanel.Visibility = value ? Visibility.Collapsed : Visibility.Visible; }
        }

        public bool DisableAutoDelete
        {
            get { return this.deleteLocalCopyCheck.Visibility != Visibility.Visible; }
            set { this.deleteLocalCopyCheck.Visibility = value ? Visibility.Collapsed : Visibility.Visible; }
        }

        /// <summary>
        /// Lists the stored settings of the type and builds its setting control; false when the
        /// plug-in has no setting control to show.
        /// </summary>
        internal bool InitializeViewModel(ActionStore actionDb, ActionManager am)
        {
            this.actionDb = actionDb;
            this.actionManager = am;
            if (am == null)
            {
                return false;
            }
            this.Title = am.Name;
            this.destinationNameText.Text = am.Name;
            var formats = am.GetSupportedFileFormat();
            this.formatCombo.ItemsSource = formats != null && formats.Length > 0 ? formats : ProjectUtility.GetAvailableSaveFormats(0);
            this.formatCombo.SelectedItem = new SaveSetting().Format;
            BuildActionList();
            try
            {
                return BuildSettingUI();
            }
            catch (NotSupportedException)
            {
                return false;
            }
        }

        /// <summary>
        /// The setting in the setting control (the one chosen, or an unsaved one).
        /// </summary>
        public IAction DefaultAction
        {
            get { return this.settingUI3 != null ? this.settingUI3.CreateAction() : this.settingUI?.CreateAction(); }
        }

        /// <summary>
        /// Chooses the stored setting with this id again after the list is rebuilt.
        /// </summary>
        private void SelectAction(Guid id)
        {
            int index = this.actions.FindIndex(a => a.Id == id);
            if (index >= 0)
            {
                this.settingListCombo.SelectedIndex = index + 1;
            }
        }

        /// <summary>
        /// The stored settings as edited here, in their order.
        /// </summary>
        public IAction[] GetActions()
        {
            return this.actions.ToArray();
        }

        private void BuildActionList()
        {
            this.updating = true;
            this.actions = this.actionManager.Actions
                .Select(project => this.actionDb.CreateAction(this.actionManager.TypeId, project.Uid))
                .Where(action => action != null).ToList();
            var items = new List<string> { Properties.Resources.String_NoSelection };
            items.AddRange(this.actions.Select(action => action.Name));
            this.settingListCombo.ItemsSource = items;
            this.settingListCombo.SelectedIndex = 0;
            this.updating = false;
        }

        private bool BuildSettingUI()
        {
            if (this.actionManager.HasUIExtension3)
            {
                this.settingUI3 = this.actionManager.CreateSettingControl3();
                var control = this.settingUI3?.CreateControl() ?? throw new NotSupportedException();
                this.settingUI3.SettingValueChanged += SettingValueChanged;
                this.settingsUI3Parent.Child = control;
            }
            else
            {
                this.settingUI = this.actionManager.CreateSettingControl();
                var control = this.settingUI?.CreateControl() ?? throw new NotSupportedException();
                this.settingUI.SettingValueChanged += SettingValueChanged;
                this.windowsFormsControl.Child = control;
            }
            ValidateSettings();
            return true;
        }

        private void SetControlAction(IAction action)
        {
            try
            {
                if (this.settingUI3 != null)
                {
                    this.settingUI3.Action = action;
                }
                else if (this.settingUI != null)
                {
                    this.settingUI.Action = action;
                }
                ValidateSettings();
            }
            catch
            {
            }
        }

        private void SettingValueChanged(object sender, EventArgs e)
        {
            ValidateSettings();
        }

        /// <summary>
        /// OK needs a valid setting, and a stored one.
        /// </summary>
        private void ValidateSettings()
        {
            bool valid = this.settingUI3?.IsValidSetting ?? this.settingUI?.IsValidSetting ?? false;
            this.okButton.IsEnabled = valid && this.settingListCombo.SelectedIndex > 0;
        }

        private bool IsValidName(Guid actionId, string name)
        {
            return !this.actions.Any(action => action.Name == name && action.Id != actionId);
        }

        /// <summary>
        /// Asks a name until it is one no other setting has; null when cancelled.
        /// </summary>
        private string AskName(Guid actionId, string name)
        {
            while (true)
            {
                var dialog = new NameEditorWindow() { Owner = this, NameText = name };
                if (dialog.ShowDialog() != true)
                {
                    return null;
                }
                name = dialog.NameText.Trim();
                if (IsValidName(actionId, name))
                {
                    return name;
                }
                MessageBox.Show(this, Properties.Resources.Message_SameNameExist, Properties.Resources.String_AppName, MessageBoxButton.OK, MessageBoxImage.Stop, MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions());
            }
        }

        private void settingListCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.updating)
            {
                return;
            }
            int index = this.settingListCombo.SelectedIndex;
            if (index >= 1 && index - 1 < this.actions.Count)
            {
                SetControlAction(this.actions[index - 1]);
            }
            else
            {
                SetControlAction(this.actionDb.CreateAction(this.actionManager.TypeId, Guid.Empty));
            }
        }

        private void saveAsButton_Click(object sender, RoutedEventArgs e)
        {
            var name = AskName(Guid.Empty, string.Empty);
            var action = this.DefaultAction;
            if (name == null || action == null)
            {
                return;
            }
            action.Id = Guid.Empty;
            action.Name = name;
            this.actions.Add(action);
            this.actionDb.Update(this.actionManager.TypeId, this.actions.ToArray());
            BuildActionList();
            SelectAction(action.Id);
        }

        private void renameButton_Click(object sender, RoutedEventArgs e)
        {
            int index = this.settingListCombo.SelectedIndex - 1;
            if (index < 0 || index >= this.actions.Count)
            {
                return;
            }
            var name = AskName(this.actions[index].Id, this.actions[index].Name);
            if (name != null)
            {
                var id = this.actions[index].Id;
                this.actions[index].Name = name;
                this.actionDb.Update(this.actionManager.TypeId, this.actions.ToArray());
                BuildActionList();
                SelectAction(id);
            }
        }

        private void deleteButton_Click(object sender, RoutedEventArgs e)
        {
            int index = this.settingListCombo.SelectedIndex - 1;
            if (index < 0 || index >= this.actions.Count)
            {
                return;
            }
            this.actions.RemoveAt(index);
            this.actionDb.Update(this.actionManager.TypeId, this.actions.ToArray());
            BuildActionList();
            SetControlAction(this.actionDb.CreateAction(this.actionManager.TypeId, Guid.Empty));
        }

        /// <summary>
        /// The setting in the control replaces the stored one chosen, then the dialog closes.
        /// </summary>
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            int index = this.settingListCombo.SelectedIndex - 1;
            var action = this.DefaultAction;
            if (index >= 0 && index < this.actions.Count && action != null)
            {
                action.Id = this.actions[index].Id;
                action.Name = this.actions[index].Name;
                this.actions[index] = action;
            }
            this.DialogResult = true;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            this.settingUI?.Dispose();
            this.settingUI3?.Dispose();
        }
    }
}
