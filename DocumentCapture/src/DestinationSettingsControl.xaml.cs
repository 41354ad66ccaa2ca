/*
 * Hosts the settings editor for the view model's selected action inside a WPF host
 * (settingsUI3Parent) or a Windows Forms host (windowsFormsControl), picked by HasSettingUI3.
 * Assigning ViewModel subscribes to its CreateControlWithoutCatch event, sets the DataContext and
 * builds the editor at once. Every rebuild runs on the dispatcher thread, either directly or
 * through Invoke. Resizing keeps the WPF editor's width matched to dummyArea. The menu and button
 * handlers forward to the view model.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using WF = System.Windows.Forms;

namespace DocumentCapture
{
    /// <summary>
    /// DestinationSettingsControl.xaml の相互作用ロジック
    /// </summary>
    public partial class DestinationSettingsControl : System.Windows.Controls.UserControl
    {
        DestinationSettingsControlViewModel viewModel;
        public DestinationSettingsControl()
        {
            InitializeComponent();
            // Each resize recomputes the hosted WPF editor's width.
            SizeChanged += (s, e) => UpdateControlSize();
        }

        private void UpdateControlSize()
        {
            try
            {
                if (settingsUI3Parent.Child != null)
                {
                    // The width is dummyArea's width minus 8, the scroll bar width and 1, applied
                    // only above 100: with ActualWidth 400 and a 17 scroll bar it is 374, while
                    // with ActualWidth 120 it is 94 and the old width stays. A child that is not a
                    // UserControl gives null from the cast, and the resulting exception is
                    // swallowed.
                    if (dummyArea.ActualWidth - 8 - SystemParameters.VerticalScrollBarWidth - 1 > 100)
                    (settingsUI3Parent.Child as System.Windows.Controls.UserControl).Width = dummyArea.ActualWidth - 8 - SystemParameters.VerticalScrollBarWidth - 1;
                }
            }
            catch
            { }
        }

        public DestinationSettingsControlViewModel ViewModel
        {
            get { return viewModel; }

            set
            {
                // Unsubscribing first means the previous view model no longer triggers rebuilds of
                // this control.
                if (viewModel != null)
                {
                    ViewModel.CreateControlWithoutCatch -= CreateControlAsThreadSafeWithoutCatch;
                }

                this.viewModel = value;
                ViewModel.CreateControlWithoutCatch += CreateControlAsThreadSafeWithoutCatch;
                this.DataContext = viewModel;
                CreateControlAsThreadSafe();
            }

        }

        private void CreateControlAsThreadSafe()
        {
            try
            {
                if (this.Dispatcher.CheckAccess())
                {
                    CreateControl();
                }
                else
                {
                    // Invoke blocks the calling thread until CreateControl finishes on the UI
                    // thread.
                    this.Dispatcher.Invoke(() =>
                    {
                        CreateControl();
                    }
                    );
                }
            }
            catch
            {
                // After any build failure, SelectActionType(Guid.Empty) is called, and its own
                // exceptions are ignored as well.
                try
                {
                    ViewModel.SelectActionType(Guid.Empty);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Handler for the view model's event; unlike CreateControlAsThreadSafe, exceptions reach
        /// whoever raised the event.
        /// </summary>
        private void CreateControlAsThreadSafeWithoutCatch()
        {
            if (this.Dispatcher.CheckAccess())
            {
                CreateControl();
            }
            else
            {
                this.Dispatcher.Invoke(() =>
                {
                    CreateControl();
                }
                );
            }
        }

        public bool DisableAutoDelete { get { return ViewModel.DisableAutoDelete; } internal set { ViewModel.DisableAutoDelete = value; } }

        private void CreateControl()
        {
            if (windowsFormsControl.Child != null)
            {
                // The child is detached from the host before being disposed.
                var control = windowsFormsControl.Child;
                windowsFormsControl.Child = null;
                control.Dispose();
            }
            // Both hosts are emptied, so only the branch below supplies new content.
            settingsUI3Parent.Child = null;
            if (viewModel.HasSettingUI3)
            {
                var ui3Control = viewModel.CreateControl();
                // Uses the same width rule as UpdateControlSize, so if dummyArea has not been laid
                // out yet (ActualWidth 0) no width is set.
                if (ui3Control != null && dummyArea.ActualWidth - 8 - SystemParameters.VerticalScrollBarWidth - 1 > 100)
                    ui3Control.Width = dummyArea.ActualWidth - 8 - SystemParameters.VerticalScrollBarWidth - 1;
                settingsUI3Parent.Child = ui3Control;
            }
            else
            {
                var control = viewModel.CreateWinFormUI();
                windowsFormsControl.Child = control;
            }
            // Runs only after the new editor is in place.
            viewModel?.UpdateSettingArea();
        }

        private void editButton_Click(object sender, RoutedEventArgs e)
        {
            // The context menu is anchored to the button and opened on a normal click.
            editButton.ContextMenu.PlacementTarget = editButton;
            editButton.ContextMenu.IsOpen = true;
        }

        private void settingsList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Another stored setting of the type is shown in the setting control.
            if (settingsList.SelectedValue is Guid id && id != viewModel.ActionId)
            {
                // ActionId is changed before the rebuild, and re-selecting the current id skips
                // both steps.
                viewModel.ActionId = id;
                CreateControlAsThreadSafe();
            }
        }

        private void editSettingMenu_Click(object sender, RoutedEventArgs e)
        {
            viewModel.IsEditMode = true;
        }

     
        private void newActionSettingsMenu_Click(object sender, RoutedEventArgs e)
        {
            viewModel.CreateNewSetting();
        }

        private void deleteMenu_Click(object sender, RoutedEventArgs e)
        {
            viewModel.DeleteSetting();
        }

        private void renameMenu_Click(object sender, RoutedEventArgs e)
        {
            viewModel.RenameSetting(Window.GetWindow(this));
        }

        private void AddConnectorButton_Click(object sender, RoutedEventArgs e)
        {
            AddConnectorWindow connectorWindow = new AddConnectorWindow();
            // Setting Owner ties the new window to the window containing this control.
            connectorWindow.Owner = Window.GetWindow(this);

            viewModel.AddConnector(connectorWindow);
        }
    }
}
