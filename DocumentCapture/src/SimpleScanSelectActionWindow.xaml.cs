using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Shell;
using System.Windows.Threading;
using DocumentCapture.Utility;
using Mivolix.Action;
using DocumentCaptureCore;

namespace DocumentCapture
{
    /// <summary>
    /// Interaction logic for SimpleScanSelectActionWindow.xaml.
    /// </summary>
    public partial class SimpleScanSelectActionWindow : Window
    {
        /// <summary>
        /// Type id of the folder destination; ShowActionView opens the folder settings window for
        /// it instead of a plugin setting control.
        /// </summary>
        static readonly Guid FolderTypeId = new Guid("10EF8CE2-EF9C-479e-8A2E-83EA3265CDFA");
        /// <summary>
        /// Type id of the mail destination; like the folder one, it gets a dedicated settings
        /// window, and its copy-local choice is written back to the action options.
        /// </summary>
        static readonly Guid MaiTypeId = new Guid("FA68145A-E8A6-42B9-BEC1-3F157D013667");

        #region member variable

        /// <summary>
        /// action manager
        /// </summary>
        private ActionStore actionStore;

        /// <summary>
        /// save settings
        /// </summary>
        private SaveSetting currentSaveSetting;

        /// <summary>
        /// scan source
        /// </summary>
        private DeviceInfo currentDevice;

        #endregion

        #region property

        /// <summary>
        /// status
        /// </summary>
        internal SimpleScanController.Result Status { get; set; }

        #endregion

        #region constructor

        /// <summary>
        /// Initializes a new instance of the SimpleScanSelectActionWindow class.
        /// </summary>
        /// <param name="saveSetting">save setting window</param>
        /// <param name="actionStore">action manager</param>
        /// <param name="device">scan source device</param>
        public SimpleScanSelectActionWindow(SaveSetting saveSetting, ActionStore actionStore, DeviceInfo device)
        {
            this.currentSaveSetting = saveSetting;
            this.actionStore = actionStore;
            this.currentDevice = device;

            // First pass picks actions with a type id that support one-time runs, in their
            // built-in order, before user options are applied.
            var availableActions = from action in actionStore.Item
                where action.TypeId != Guid.Empty && action.IsOnetimeActionSupported
                orderby action.OrderHint ascending
                select action;

            List<ActionManager> availableActions2 = new List<ActionManager>();
            foreach (var action in availableActions)
            {
                if (action.TypeId != Guid.Empty)
                {
                    string keyActionId = action.TypeId.ToString();
                    bool bVisible = true;
                    // Actions without a stored option stay visible and keep their own OrderHint.
                    if (AppGlobalSettings.Instance.ActionOptions.ContainsKey(keyActionId))
                    {
                        ActionOption option = AppGlobalSettings.Instance.ActionOptions[keyActionId];
                        bVisible = option.Visible;
                        // This overwrites the OrderHint on the shared ActionManager from the
                        // store, so the new order also applies wherever else that object is used.
                        action.OrderHint = option.OrderHint; //Change the OrderHint of ActionManager
                    }

                    if (bVisible) availableActions2.Add(action);
                }
            }
            // Sorting again is needed because OrderHint may have changed during the loop above, so
            // the first ordering can be stale.
            var OverwriteActions = new ObservableCollection<ActionManager>(from action in availableActions2
                where action.TypeId != Guid.Empty && action.IsOnetimeActionSupported
                orderby action.OrderHint ascending
                select action);
            // An anonymous object serves as the binding source; the list binds to AvailableActions
            // by name, so the property name must match the XAML.
            DataContext = new
            {
                AvailableActions = OverwriteActions
            };
            InitializeComponent();
        }

        #endregion

        #region event handler

        /// <summary>
        /// Close window button clicked handler.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event arguments.</param>
        private void closeWindowButton_Click(object sender, RoutedEventArgs e)
        {
            // Close window.
            SystemCommands.CloseWindow(this);
            // Status is set after CloseWindow returns; callers that read Status only after
            // ShowDialog returns still see Back.
            this.Status = SimpleScanController.Result.Back;
        }

        /// <summary>
        /// Minimize window button clicked handler.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event arguments.</param>
        private void minimizeButton_Click(object sender, RoutedEventArgs e)
        {
            // Minimize window.
            SystemCommands.MinimizeWindow(this);
        }
        /// <summary>
        /// Maximize window button clicked handler.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event arguments.</param>
        private void maximizeButton_Click(object sender, RoutedEventArgs e)
        {
            // Maximize window.
            SystemCommands.MaximizeWindow(this);
        }

        /// <summary>
        /// Restore window button clicked handler.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event arguments.</param>
        private void restoreWindowButton_Click(object sender, RoutedEventArgs e)
        {
            // Restore window.
            SystemCommands.RestoreWindow(this);
        }

        /// <summary>
        /// Open help file.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">Event arguments.</param>
        private void helpButton_Click(object sender, RoutedEventArgs e)
        {
            DocumentCaptureCore.HelpUtility.ShowHelpOnBrowser(1520);
        }

        /// <summary>
        /// return to wizard.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">Event arguments.</param>
        private void backButton_Click(object sender, RoutedEventArgs e)
        {
            // Close window.
            SystemCommands.CloseWindow(this);
            this.Status = SimpleScanController.Result.Back;
        }

        /// <summary>
        /// Show action setting view.
        /// </summary>
        /// <param name="typeId">action type id.</param>
        private void ShowActionView(Guid typeId)
        {
            // The save setting is reloaded from file on every selection, so edits from an earlier,
            // cancelled settings window are dropped.
            this.currentSaveSetting = UpdateTransferSaveSetting();
            if (this.actionStore != null)
            {
                ActionManager action = this.actionStore.GetActionManager(typeId);
                // The chosen type id is remembered before the dialog opens, so FocusToAction
                // preselects it next time even if the user backs out.
                AppGlobalSettings.Instance.DefaultSimpleScanActionId = typeId.ToString();

                // Folder or MAI action.
                if (typeId == FolderTypeId || typeId == MaiTypeId)
                {
                    SimpleScanFolderSettingBase settings = null;

                    if (typeId == FolderTypeId)
                    {
                        settings = new SimpleScanFolderActionSettingWindow(action, this.currentSaveSetting, this.currentDevice);
                    }
                    else if (typeId == MaiTypeId)
                    {
                        var shouldDeleteFile = false;

                        // The stored flag is inverted; the settings window takes the opposite
                        // sense (copy local), and a missing option means false.
                        if (AppGlobalSettings.Instance.ActionOptions.ContainsKey(typeId.ToString()))
                        {
                            shouldDeleteFile = !AppGlobalSettings.Instance.ActionOptions[typeId.ToString()].ShouldDeleteFile;
                        }

                        settings = new SimpleScanMailActionSettingWindow(action, this.currentSaveSetting, shouldDeleteFile, this.currentDevice);
                    }

                    // settings is null only if the type id matched neither branch, which the outer
                    // condition rules out.
                    settings.Owner = this;
                    settings.ShowDialog();
                    if (typeId == MaiTypeId)
                    {
                        if (AppGlobalSettings.Instance.ActionOptions.ContainsKey(typeId.ToString()))
                        {
                            // The user's copy-local choice is stored inverted as ShouldDeleteFile,
                            // but only if an option entry already exists for this type.
                            AppGlobalSettings.Instance.ActionOptions[typeId.ToString()].ShouldDeleteFile = !settings.IsCopyLocal;
                        }
                    }

                    switch (settings.Status)
                    {
                        case SimpleScanController.Result.Complete:
                            this.currentSaveSetting = settings.GetCurrentSaveSetting();
                            // For folder and mail, the action comes from a new runner form, not
                            // from the settings window.
                            this.currentAction = action.CreateRunnerForm().SelectedAction;
                            this.currentTypeId = typeId;
                            this.isSaveLocal = settings.IsCopyLocal;
                            this.Status = SimpleScanController.Result.Complete;
                            SystemCommands.CloseWindow(this);
                            break;
                        case SimpleScanController.Result.Dispose:
                            this.Status = SimpleScanController.Result.Dispose;
                            SystemCommands.CloseWindow(this);
                            break;
                        case SimpleScanController.Result.Error:
                        // Error and Back leave this window open so the user can pick another
                        // destination.
                        case SimpleScanController.Result.Back:
                            break;
                    }
                }
                else
                {
                    // NotSupportedException from creating the plugin setting control is swallowed,
                    // so the click just does nothing.
                    try
                    {
                        object control = null;
                        object settingControl2 = null;

                        // Plugins with the third UI extension get the newer setting interface; the
                        // others fall back to IActionSettingUI2, and those with no setting control
                        // to their runner form, which picks the action before the window opens.
                        if (action.HasUIExtension3)
                        {
                            settingControl2 = action.CreateSettingControl3();
                            control = ((IActionSettingUI3)settingControl2).CreateControl();
                        }
                        else if (action.HasUIExtension2)
                        {
                            settingControl2 = action.CreateSettingControl();
                            control = ((IActionSettingUI2)settingControl2).CreateControl();
                        }
                        else
                        {
                            settingControl2 = action.CreateRunnerForm();
                            if (((IActionRunnerUI)settingControl2).ShowSetting(null) != System.Windows.Forms.DialogResult.OK)
                            {
                                return;
                            }
                        }
                        var shouldDeleteFile = false;
                        if (AppGlobalSettings.Instance.ActionOptions.ContainsKey(typeId.ToString()))
                        {
                            shouldDeleteFile = !AppGlobalSettings.Instance.ActionOptions[typeId.ToString()].ShouldDeleteFile;
                        }
                        var actionSettings = new SimpleScanActionSettingWindow(action, settingControl2, control, this.currentSaveSetting, shouldDeleteFile, this.currentDevice)
                        {
                            Owner = this
                        };

                        actionSettings.ShowDialog();
                        if (AppGlobalSettings.Instance.ActionOptions.ContainsKey(typeId.ToString()))
                        {
                            AppGlobalSettings.Instance.ActionOptions[typeId.ToString()].ShouldDeleteFile = !actionSettings.IsCopyLocal;
                        }

                        switch (actionSettings.Status)
                        {
                            case SimpleScanController.Result.Complete:
                                this.currentSaveSetting = actionSettings.GetCurrentSaveSetting();
                                this.currentAction = actionSettings.GetCurentAction();
                                this.currentTypeId = typeId;
                                this.isSaveLocal = actionSettings.IsCopyLocal;
                                this.Status = SimpleScanController.Result.Complete;
                                SystemCommands.CloseWindow(this);
                                break;
                            case SimpleScanController.Result.Dispose:
                                this.Status = SimpleScanController.Result.Dispose;
                                SystemCommands.CloseWindow(this);
                                break;
                            case SimpleScanController.Result.Error:
                            case SimpleScanController.Result.Back:
                                break;
                        }
                    }
                    catch (NotSupportedException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// action item clicked.
        /// If the setting view doesn't exist, start the action process.
        /// </summary>
        /// <param name="sender">button sender</param>
        /// <param name="e">event argument</param>
        private void actionItem_Click(object sender, RoutedEventArgs e)
        {
            // The button Tag is bound to the action's TypeId in the item template, so it is always
            // a boxed Guid.
            var record = (Guid)((Button)sender).Tag;
            this.ShowActionView(record);
        }

        /// <summary>
        /// confirmed if it is implementation action having UIextendtion 3.
        /// </summary>
        /// <param name="guid">action type id</param>
        /// <returns>are you having UIextendtion 3</returns>
        private bool IsSettingUI3(Guid guid)
        {
            ActionStore actionStore = this.actionStore;
            return actionStore != null && actionStore.GetActionManager(guid)?.HasUIExtension3 == true;
        }

        #endregion


        #region public method

        /// <summary>
        /// Get transfer setting.
        /// </summary>
        /// <returns>save setting.</returns>
        /// <remarks>
        /// index setting are destination dependent. but ignore that because we use defaults one
        /// </remarks>
        public SaveSetting GetCurrentSaveSetting()
        {
            return this.currentSaveSetting;
        }

        /// <summary>
        /// Get selected action.
        /// </summary>
        /// <returns>Action that you selected</returns>
        public IAction GetCurrentAction()
        {
            return this.currentAction;
        }

        /// <summary>
        /// Get selected typeId.
        /// </summary>
        /// <returns>typeId that you selected</returns>
        public Guid GetCurrentTypeId()
        {
            return this.currentTypeId;
        }

        /// <summary>
        /// Gets a value indicating whether save local.
        /// </summary>
        /// <returns>a value indicating whether save local</returns>
        public bool IsSaveLocal()
        {
            return this.isSaveLocal;
        }

        /// <summary>
        /// Window loaded.
        /// </summary>
        /// <param name="sender">event sender.</param>
        /// <param name="e">event argument.</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.FocusToAction();
        }

        /// <summary>
        /// Set focus to current action list.
        /// </summary>
        public void FocusToAction()
        {
            if (this.SimpleActionList.HasItems)
            {
                // Falls back to the first item when no item matches the remembered default action
                // id.
                ActionManager action = this.SimpleActionList.Items.GetItemAt(0) as ActionManager;
                var globalActionId = AppGlobalSettings.Instance.DefaultSimpleScanActionId;
                foreach (var item in this.SimpleActionList.Items)
                {
                    var candidate = item as ActionManager;
                    // A null DefaultSimpleScanActionId (a fresh profile) matches no item.
                    if (string.Equals(globalActionId, candidate.TypeId.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        action = candidate;
                        break;
                    }
                }
                // The container can be null if the list item has not been generated yet, for
                // example while virtualized; then nothing gets focus.
                ListBoxItem lbItem = (ListBoxItem)this.SimpleActionList.ItemContainerGenerator.ContainerFromItem(action);
                if (lbItem != null)
                {
                    lbItem.IsSelected = true;
                    lbItem.Focus();
                }
            }
        }

        /// <summary>
        /// Action list key down.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">Event argument.</param>
        private void SimpleActionList_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                ActionManager action = this.SimpleActionList.SelectedItem as ActionManager;
                if (action != null)
                {
                    this.ShowActionView(action.TypeId);
                }
            }
        }

        /// <summary>
        /// open environment setting.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">Event arguments.</param>
        private async void SimpleScanSettingButton_Click(object sender, RoutedEventArgs e)
        {
            ScanController scanController = new ScanController();
            // A fresh scan controller is built just to give the settings window a project manager
            // for the last selected scanner.
            await scanController.Initialize(null, this, AppGlobalSettings.Instance.LastSelectedScanner);
            var settingWindow = new EnvironmentSettings(scanController.ProjectManager, scanController, true)
            {
                // Open simple scan setting tab.
                SimpleScanSettingTab = { IsSelected = true },

                GeneralSettingTab = { Visibility = System.Windows.Visibility.Collapsed },
                NetworkSettingTab = { Visibility = System.Windows.Visibility.Collapsed },
                SupportSettingTab = { Visibility = System.Windows.Visibility.Collapsed },
                FolderSettingTab = { Visibility = System.Windows.Visibility.Collapsed },
                LicenseSettingTab = { Visibility = System.Windows.Visibility.Collapsed },

                Owner = this
            };

            settingWindow.ShowDialog();
            // The list is rebuilt after the settings window closes, so any actions enabled or
            // disabled there appear right away.
            this.RefreshAvailableActions(scanController);
        }

        private void RefreshAvailableActions(ScanController scanController)
        {
            // GetAvailableActionsForSimpleScan copies each action's stored Visible option into Enabled
            // and its stored order into OrderHint, and keeps only actions with a type id that support
            // one-time runs; this refresh then keeps the enabled ones in OrderHint order.
            var availableActions = from action in SimpleScanUtility.GetAvailableActionsForSimpleScan(scanController.ProjectManager)
                where action.Enabled
                orderby action.OrderHint ascending
                select action;

            DataContext = new
            {
                AvailableActions = availableActions
            };
        }

        /// <summary>
        /// Read and return SaveSetting from the save setting file.
        /// If the file does not exist, a default SaveSetting is created.
        /// </summary>
        /// <returns>SaveSetting implementation object.</returns>
        public static SaveSetting UpdateTransferSaveSetting()
        {
            // A missing settings file gives a default SaveSetting instead of an error.
            string iniPath = ApplicationUtility.GetSaveSettingPath();
            SaveSetting setting = null;
            if (File.Exists(iniPath))
            {
                setting = new SaveSetting(iniPath);
            }
            else
            {
                setting = new SaveSetting();
            }
            return setting;
        }
        #endregion
        #region private member

        /// <summary>
        /// action
        /// </summary>
        private Mivolix.Action.IAction currentAction;

        /// <summary>
        /// type id
        /// </summary>
        private Guid currentTypeId;

        /// <summary>
        /// Flag of local save
        /// </summary>
        private bool isSaveLocal;
        #endregion
    }
}
