using System;
using System.Windows;
using System.Windows.Controls;

namespace DocumentCapture
{
	/// <summary>
	/// Setting window for importing password-protected PDF files 
	/// </summary>
	public partial class ImportJobSettingsWindow : Window
	{
		/// <summary>
		/// Constractor
		/// </summary>
		public ImportJobSettingsWindow()
		{
			InitializeComponent();
			ApplicationUtility.SetLayout(this);

			// The resource holds a literal backslash-n, which is turned into a real line break.
			passwordNotice.Text = Properties.Resources.PasswordProtectionNotice_Text.Replace("\\n", Environment.NewLine);
		}

		/// <summary>
		/// Password for import
		/// </summary>
		public string Password
        {
			// Returned as a plain string, read after the dialog closes.
			get { return passwordBox.Password; }
        }

		/// <summary>
		/// Process when OK button is clicked.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void okButton_Click(object sender, RoutedEventArgs e)
		{
			// Closes the dialog; ShowDialog returns true.
			DialogResult = true;

		}

		/// <summary>
		/// Process when Cancel button is clicked.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void cancelButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}
	}
}
