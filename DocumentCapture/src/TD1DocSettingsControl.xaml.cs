/*
 * Code-behind for a settings control whose ViewModel setter also sets the DataContext, and whose
 * event handlers forward changes to the hosting UserIndexSettingsWindow when the control sits in
 * one.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Mivolix.DocumentCaptureCore.ImagingCore;

namespace DocumentCapture
{
	public partial class TD1DocSettingsControl : UserControl
	{
		// ViewModel
		private TD1DocSettingsViewModel viewModel;
		
		/// <summary>
		///  TD1書類の設定 UI
		/// </summary>
		public TD1DocSettingsControl()
		{
			InitializeComponent();
		}

		/// <summary>
		///  TD1書類の設定 UIと紐づけられた ViewModel
		/// </summary>
		public TD1DocSettingsViewModel ViewModel
		{
			get
			{
				return viewModel;
			}
			set
			{
				viewModel = value;
				DataContext = viewModel;
			}
		}

		public Guid NameTypeId
		{
			get
			{
				return TD1DocCharacterNamingItem.GetTypeId();
			}
		}
		public Guid SeparatorTypeId
		{
			get
			{
				return TD1DocFilterSetting.GetTypeId();
			}
		}

		private void TD1DocSettingsChanged(object sender, RoutedEventArgs e)
		{
			var index = Window.GetWindow(this) as UserIndexSettingsWindow;
			// Outside a UserIndexSettingsWindow the cast gives null, and the change triggers
			// nothing.
			index?.ReAnalyze();
		}

		private void CheckBox_Checked( object sender, RoutedEventArgs e )
		{
			var index = Window.GetWindow( this ) as UserIndexSettingsWindow;
			// Passes the current ShowConfirmation value, with this control as the source, for the
			// window's view model to apply to all settings.
			index?.ViewModel.ApplyAllSettings_ShowConfirmation( viewModel.ShowConfirmation, this );
		}
	}
}
