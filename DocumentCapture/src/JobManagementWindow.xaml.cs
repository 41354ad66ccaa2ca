/*
 * Dialog for managing a device's jobs. Each button and list event forwards to
 * JobManagementWindowViewModel, which the window creates for the device and uses as its
 * DataContext. OK saves the display order and event settings before closing with a true
 * DialogResult, and Cancel closes with false. SelectedJobId and JobImported let the caller read
 * the outcome afterwards.
 */
using DocumentCaptureCore;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DocumentCapture
{
	/// <summary>
	/// JobManagementWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class JobManagementWindow
	{
		JobManagementWindowViewModel viewModel;
		DeviceInfo device;

		internal ProjectManager ProjectManager { get { return viewModel.ProjectManager; } }

		public Guid SelectedJobId
		{
			// No selection, a missing project, or any failure while looking up the selected job
			// yields Guid.Empty.
			get
			{
				try
				{
					if (viewModel?.GetSelectedIndex() >= 0)
						return viewModel?.Jobs[viewModel.GetSelectedIndex()]?.Project?.Uid ?? Guid.Empty;
				}
				catch { }
				return Guid.Empty;
			}
		}
		public bool JobImported { get { return viewModel?.JobImported ?? false; } }

		public JobManagementWindow(DeviceInfo device)
		{
			InitializeComponent();

			ApplicationUtility.SetLayout(this);
			viewModel = new JobManagementWindowViewModel(device, this);
			this.device = device;
			// The title is the driver name, a dash, and the app name resource.
			this.Title = device.DriverInfo.Name + " - " + Properties.Resources.String_AppName;
			this.DataContext = viewModel;
		}
		private void editButton_Click(object sender, RoutedEventArgs e)
		{
			viewModel.EditProject();
		}
		private void newButton_Click(object sender, RoutedEventArgs e)
		{
			viewModel.AddProject();
		}

		private void ToolBar_Loaded(object sender, RoutedEventArgs e)
		{
			ApplicationUtility.HideToolBarOverflowGrip(sender);
		}

		private void cancelButton_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		/// <summary>
		/// The display order is written first, then the event settings. Setting DialogResult closes
		/// the dialog, so both saves must come before it.
		/// </summary>
		private void okButton_Click(object sender, RoutedEventArgs e)
		{
			UpdateDisplayOrder();
			viewModel.SaveEventSettings();
			this.DialogResult = true;
		}

		private void UpdateDisplayOrder()
		{
			viewModel?.UpdateDisplayOrder();
		}

		private void deleteButton_Click(object sender, RoutedEventArgs e)
		{
			viewModel.DeleteProject();
		}

		private void duplicateButton_Click(object sender, RoutedEventArgs e)
		{
			viewModel.DuplicateProject();
		}

		private void upButton_Click(object sender, RoutedEventArgs e)
		{
			viewModel.MoveUpProject();
		}
		private void downButton_Click(object sender, RoutedEventArgs e)
		{
			viewModel.MoveDownProject();
		}

		private void jobListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			viewModel.UpdateSelection(e);
		}

		private void exportButton_Click(object sender, RoutedEventArgs e)
		{
			viewModel.ExportJobSettings();
		}

		private void inputButton_Click(object sender, RoutedEventArgs e)
		{
			viewModel.ImportJobSettings();
		}

		private void eventSettingsButton_Click(object sender, RoutedEventArgs e)
		{
			viewModel.ShowEventSettings(this);
		}

		/// <summary>
		/// Double-clicking a row does the same as the edit button.
		/// </summary>
		private void jobListView_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			viewModel.EditProject();
		}
		private void helpButton_Click(object sender, RoutedEventArgs e)
		{
			HelpUtility.ShowHelp(this, HelpAnchor.JobList);
		}
	}
}
