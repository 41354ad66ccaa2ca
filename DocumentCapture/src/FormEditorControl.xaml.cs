/*
 * Lets the user scan a page, name it and register it as a new form in a form-recognition filter,
 * or update an existing one. Setting FormId loads that form's name and picture on a background
 * task. The preview button scans a fresh page into pageView. The register button checks the name
 * and the page against the filter, then either updates or adds a form. The pageView image and the
 * formNameText text are the shared state that CanRegisterForm, InstructionInfoText and
 * HasInstruction read, so each path that changes them raises PropertyChanged for those names.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Drawing;
using Size = System.Windows.Size;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Security;
using System.Runtime.InteropServices;
using System.Runtime;



namespace DocumentCapture
{
	public partial class FormEditorControl : UserControl, INotifyPropertyChanged
	{
		// Dependency properties
		public static readonly DependencyProperty ShowFormEditorProperty = DependencyProperty.Register("ShowFormEditor", typeof(bool), typeof(FormEditorControl), null);
		public static readonly DependencyProperty AutoRotationProperty = DependencyProperty.Register("AutoRotation", typeof(bool), typeof(FormEditorControl), null);
		public static readonly DependencyProperty ThresholdProperty = DependencyProperty.Register("Threshold", typeof(int), typeof(FormEditorControl), null);
		/// <summary>
		/// Only FormId has a change callback, which WPF calls when the value actually changes.
		/// Setting the same id again does not reload the form.
		/// </summary>
		public static readonly DependencyProperty FormIdProperty = DependencyProperty.Register(
			nameof(FormId),
			typeof(Guid),
			typeof(FormEditorControl),
			new PropertyMetadata(new PropertyChangedCallback(OnFormIdChanged)));

		// Constructor
		public FormEditorControl()
		{
			InitializeComponent();
			// PreviewTextInput only sees typed text, so pasted text is routed through OnPaste to
			// strip characters that are not valid in file names.
			DataObject.AddPastingHandler(formNameText, OnPaste);
		}

		// Get and set dependency properties values
		public bool ShowFormEditor { get { return this.GetValue(ShowFormEditorProperty) is bool && (bool)this.GetValue(ShowFormEditorProperty); } set { this.SetValue(ShowFormEditorProperty, value); } }
		public bool AutoRotation { get { return this.GetValue(AutoRotationProperty) is bool && (bool)this.GetValue(AutoRotationProperty); } set { this.SetValue(AutoRotationProperty, value); } }
		public int Threshold { get { return this.GetValue(ThresholdProperty) is int ? (int)this.GetValue(ThresholdProperty) : 0; } set { this.SetValue(ThresholdProperty, value); } }
		public Guid FormId
        {
			get
            {
				return this.GetValue(FormIdProperty) is Guid ? (Guid)this.GetValue(FormIdProperty) : Guid.Empty;
            }
			set
            {
				this.SetValue(FormIdProperty, value);
            }
        }


		// Update form information when change form ID
		private static async void OnFormIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Runs the load after each FormId change. Failures while reading the filter are caught
			// inside UpdateFormInfo.
			await (d as FormEditorControl)?.UpdateFormInfo();
		}
		

		// INotifyPropertyChanged implementation to emit PropertyChanged notification for the properties above
		public event PropertyChangedEventHandler PropertyChanged;

		public string InstructionInfoText
        {
			get
            {
				// The scan instruction shows only while no page image is loaded; once an image is
				// present it becomes empty and HasInstruction turns false.
				return pageView?.Source == null ? Properties.Resources.Message_ScanForDetectionArea : string.Empty;
			}
        }
		public bool HasInstruction
        {
			get { return !string.IsNullOrEmpty(InstructionInfoText); }
        }

		// Preview button click handling
		private async void previewButton_Click(object sender, RoutedEventArgs e)
		{
			Window window = Window.GetWindow(this);
			// The owning window is disabled for the whole scan and re-enabled below even when Scan
			// throws, because the catch swallows the error.
			window.IsEnabled = false;
			try
            {
				await Scan(window);
			}
			catch
            {
            }
			window.IsEnabled = true;
			ApplicationUtility.BringToFront(this);
			// Scan may have replaced pageView.Source, so the bindings that depend on the image are
			// refreshed.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanRegisterForm)));
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(InstructionInfoText)));
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasInstruction)));
		}
		
		// Get now page image from scanner for display
		private async Task Scan(Window window)
		{
			ScanController pc = new ScanController();
			// Uses the last selected scanner; if no device is found, nothing is scanned and
			// pageView stays unchanged.
			await pc.Initialize(null, window, DocumentCaptureCore.AppGlobalSettings.Instance.LastSelectedScanner);
			if(pc.ProjectManager?.Device != null)
            {
				ScanSettingsWindow win = new ScanSettingsWindow(pc.ProjectManager?.Device);
				win.Owner = window;
				// Limits the resolution choices in the settings dialog to 200–600.
				win.scanSettingsControl?.ViewModel?.SetMinMaxResolution(200, 600);
				if (win.ShowDialog() == true)
				{
					DocumentCaptureCore.GoogleAnalytics4.GA_LabelScanner = pc.ProjectManager.Device.DriverInfo.Name;
					DocumentCaptureCore.GoogleAnalytics4.GA_LabelConnection = pc.ProjectManager.Device.isConnectUSB ? DocumentCaptureCore.GALabel.CONNECTION_USB : DocumentCaptureCore.GALabel.CONNECTION_NETWORK;
					DocumentCaptureCore.GoogleAnalytics4.GA_CategoryScan = DocumentCaptureCore.GALabel.SCAN_JOB;
					DocumentCaptureCore.GoogleAnalytics4.GA_LabelMethod = DocumentCaptureCore.GALabel.METHOD_SETTING;

					var response = await pc.StartScan(window, win.scanSettingsControl.ViewModel.ScanSetting);
					// Only the first scanned file is shown. Every returned file is then deleted,
					// whether or not the display succeeded, and delete failures are ignored.
					if (response.FileNames.Count > 0)
					{
						try
						{
							pageView.Source = Mivolix.DocumentCaptureCore.ImagingCore.DcBitmapFactory.CreateBitmap(response.FileNames[0]).Bitmap;
						}
						catch
						{
						}
						foreach (var name in response.FileNames)
						{
							try
							{
								File.Delete(name);
							}
							catch
							{
							}
						}    
					}
				}
			}
		}

		// Cancel button click handling
		private void cancelButton_Click(object sender, RoutedEventArgs e)
		{
			CloseEditor();
		}

		// Close form edit panel an reset display value
		private void CloseEditor()
        {
			// Clearing FormId fires OnFormIdChanged when it held a real id, so a load for
			// Guid.Empty runs after this reset.
			ShowFormEditor = false;
			pageView.Source = null;
			formNameText.Text = string.Empty;
			FormId = Guid.Empty;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanRegisterForm)));
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(InstructionInfoText)));
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasInstruction)));
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowFormEditor)));
		}

		// Register
		private void registerButton_Click(object sender, RoutedEventArgs e)
		{
			// Builds a filter with the editor's current AutoRotation and Threshold; the int
			// Threshold is cast directly to FormRecognitionThreashold.
			var setting = new FormFilterSetting() { FormSettings = new FormSetting() };
			setting.FormSettings.AutoRotation = AutoRotation;
			setting.FormSettings.Threashold = (FormRecognitionThreashold)Threshold;

			using (var filter = (Mivolix.Imaging.Filter.FormFilter)setting.CreateFilter())
			{
				try
				{
					// First pass: if another form already uses this name, warn and stop. A match
					// on the form's own id is allowed, so editing form X while keeping its name
					// "Invoice" passes.
					for (var i = 0; i < filter.GetFormCount(); i++)
					{
						var existFormInfo = filter.GetDesignInfo(i);
						if (existFormInfo != null && existFormInfo.Name == formNameText.Text)
						{
							if (FormId != existFormInfo?.Id)
							{
								MessageBox.Show(Window.GetWindow(this), Properties.Resources.Message_SameNameExist, Properties.Resources.String_AppName,
									MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions());
								return;
							}
						}
					}

					// FindForm returns the id of a registered form that the displayed page
					// matches, or Guid.Empty if none matches.
					var bitmap = Mivolix.DocumentCaptureCore.ImagingCore.DcBitmapFactory.CreateFromWindowsBitmap(pageView.Source);
					Guid targetFormId = filter.FindForm(bitmap, true);
					for (var i = 0; i < filter.GetFormCount(); i++)
					{
						var formInfo = filter.GetDesignInfo(i);

						// Second pass: if FormId is already registered, this is an update. A page
						// that matches a different form is refused.
						if (FormId == formInfo?.Id)
						{
							if(targetFormId != Guid.Empty && targetFormId != FormId)
                            {
								ShowSameFormRegistrationError(filter, targetFormId, Properties.Resources.Message_SameFormError);
								return;
							}
							
							filter.UpdateForm(FormId, formNameText.Text, bitmap);

							// A nonzero validation result only triggers an informational message;
							// the update is kept and the editor still closes.
							if (filter.ValidateForm(FormId) != 0)
							{
								MessageBox.Show(Properties.Resources.Message_InvalidFormFormat.Replace("\\n", Environment.NewLine), Properties.Resources.String_AppName,
									MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions());
							}

							CloseEditor();
							return;
						}
					}

					// For a new form, a page that already matches any registered form is refused,
					// and the editor stays open.
					if(targetFormId != Guid.Empty)
                    {
						ShowSameFormRegistrationError(filter, targetFormId, Properties.Resources.Message_SameFormError);
						return;
					}

					// The returned id is ignored. Execution then reaches CloseEditor even if
					// AddFormData showed an error.
					AddFormData(filter, bitmap);
				}
				catch
				{
					// Any exception from the filter shows a generic error and leaves the editor
					// open with its current name and image.
					MessageBox.Show(Window.GetWindow(this), Properties.Resources.Message_UnknownError, Properties.Resources.String_AppName,
						MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions());
					return;
				}
			}
			
			// Reached after an add; the early returns above keep the
			// editor open so the user can rename or rescan.
			CloseEditor();
		}

		// Update form edit panel with form information from filter
		private async Task UpdateFormInfo()
        {
			// The dependency property values are read here on the UI thread, because the
			// background task below cannot read them from the control.
			var autoRotation = AutoRotation;
			var threshold = (FormRecognitionThreashold)Threshold;
			var formId = FormId;

			// Clears the display first, so a failed or missing load leaves the editor empty
			// instead of showing the previous form.
			pageView.Source = null;
			formNameText.Text = string.Empty;
			try
            {
				Mivolix.Imaging.Filter.FormDesignInfo fdi = null;
				Mivolix.DocumentCaptureCore.ImagingCore.IBitmapImage bitmap = null;
				// The filter is created and disposed inside the task; only the design info and
				// picture are handed back to the UI thread.
				await Task.Run(() =>
				{
					var setting = new FormFilterSetting() { FormSettings = new FormSetting() };
					setting.FormSettings.AutoRotation = autoRotation;
					setting.FormSettings.Threashold = threshold;

					using (var filter = (Mivolix.Imaging.Filter.FormFilter)setting.CreateFilter())
					{
						fdi = filter.GetDesignInfo(formId);
						bitmap = filter.GetPicture(formId);
					}
				});
				// The fields are filled only when both the design info and the picture were found.
				if (bitmap != null && fdi != null)
				{
					formNameText.Text = fdi.Name;
					pageView.Source = bitmap.Bitmap;
				}
			}   
			catch
            {
            }
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanRegisterForm)));
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(InstructionInfoText)));
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasInstruction)));
		}

		// Output message indicating that the form is already registered
		private void ShowSameFormRegistrationError(Mivolix.Imaging.Filter.FormFilter _filter, Guid formId, string message)
        {
			// If looking up the matched form's name fails, the message is shown without a name.
			var name = string.Empty;
			try
            {
				name= _filter.GetDesignInfo(formId).Name;
            }
			catch
            {
            }

			if(string.IsNullOrEmpty(name))
            {
				MessageBox.Show(message, Properties.Resources.String_AppName, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions());
			}
			else
            {
				// Example: the message, then a blank line, then String_MatchedForm, a space and
				// the matched form's name.
				MessageBox.Show(message + Environment.NewLine + Environment.NewLine + Properties.Resources.String_MatchedForm + " " + name, Properties.Resources.String_AppName, 
					MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions());
			}
		}

		// Add form data to filter
		private Guid AddFormData(Mivolix.Imaging.Filter.FormFilter filter, Mivolix.DocumentCaptureCore.ImagingCore.IBitmapImage bitmap)
        {
			int validationResults = 0;
			var formId = Guid.Empty;
			// A Guid.Empty result is treated below as a duplicate form; ValidateForm is still
			// called on that id before the check.
			formId  = filter.AddFormW(formNameText.Text, bitmap);
			validationResults = filter.ValidateForm(formId);
			// The duplicate error takes precedence, so the validation message appears only for a
			// successfully added form.
			if (formId == Guid.Empty)
			{
				MessageBox.Show(Properties.Resources.Message_SameFormError, Properties.Resources.String_AppName, 
					MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions());
			}
			else if (validationResults != 0)
			{
				MessageBox.Show(Properties.Resources.Message_InvalidFormFormat.Replace("\\n", Environment.NewLine), Properties.Resources.String_AppName,
					MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, ProjectUtility.GetMessageBoxOptions());
			}
			return formId;
		}

		// Form name text changed handling
		private void formNameText_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Keeps the register button's enabled state in step with the name box.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanRegisterForm)));
		}

		// Determines if the form is registrable
		public bool CanRegisterForm
		{
			// Registration needs both a page image and a non-empty name.
			get { return pageView.Source != null && !string.IsNullOrEmpty(formNameText.Text); }
		}

		// Preview text input not allowed for filenames 
		private void formNameText_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
			// Typed input containing any invalid file-name character is rejected as a whole, not
			// filtered.
			foreach (var ch in Path.GetInvalidFileNameChars())
			{
				if (e.Text.IndexOf(ch) >= 0)
				{
					e.Handled = true;
					break;
				}  
			}
		}

		// Contorl when paste text
		private void OnPaste(object sender, DataObjectPastingEventArgs e)
		{
			// Only string data is handled; other formats fall through to the default paste.
			// Handled pastes are cancelled after the text is written manually.
			if (e.DataObject.GetDataPresent(typeof(string)))
			{
				// Text to paste
				string paste = e.DataObject.GetData(typeof(string)) as string;

				// Removing the characters is not allowed in the file name
				foreach (char c in Path.GetInvalidFileNameChars())
				{
					// Invalid characters are removed before insertion. For example, pasting "a/b"
					// into "Report" with the caret at 6 gives "Reportab" with the caret at 8.
					paste = paste.Replace(c.ToString(), string.Empty);
				}

				// Pasted to contradict the existing character string
				string newText = formNameText.Text ?? string.Empty;
				// Any selection is removed before inserting, so the pasted text replaces it. The
				// result is then cut to MaxLength when MaxLength is positive.
				if (formNameText.SelectionStart != -1)
				{
					// Remove the selected character string by paste process
					newText = newText.Remove(formNameText.SelectionStart, formNameText.SelectionLength);
				}

				// After paste the caret position
				int pos = formNameText.CaretIndex + paste.Length;

				// Are previously combined with text to paste
				newText  = newText.Insert(formNameText.CaretIndex, paste);

				// When maximum characters specified, and if in excess of content after paste
				if (formNameText.MaxLength > 0)
				{
					// Shaved the amount that Value has been added from the previous paste content
					newText = newText.Substring(0, Math.Min(newText.Length, formNameText.MaxLength));
				}

				// Privided a new configuration content
				formNameText.Text = newText;

				// After paste the caret position
				formNameText.CaretIndex = pos;

				// Paste process ends
				e.CancelCommand();
			}
		}
	}
}
