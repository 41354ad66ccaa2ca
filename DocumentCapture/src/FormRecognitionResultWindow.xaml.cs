/*
 * Shows a modal review of form recognition results, opened through ShowConfirmation with a filter
 * setting and an image database. It fills the form combo from the filter's form designs, loads the
 * current image, and recognizes it to preselect a matching form. Next and Apply write the chosen
 * form name into the database under ImageDatabaseKey; Next then moves to the next image or closes
 * on the last one. Each filter use creates a fresh filter from a clone of the settings and
 * disposes it. When IsSeparator is set, writing a choice also adjusts separator key references and
 * the index key.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Collections.ObjectModel;

using Mivolix.DocumentCaptureCore.ImagingCore;
using Mivolix.Imaging.Filter;
using DocumentCaptureCore;
using Mivolix.DocumentCaptureCore;
using System.ComponentModel;
using System.Globalization;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DocumentCapture
{
	/// <summary>
	/// FormRecognizationResultWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class FormRecognitionResultWindow : Window, INotifyPropertyChanged, IRecognitionResultWindow
	{
        //
        // Constructor
        //
        #region Constructor
		public FormRecognitionResultWindow()
		{
			InitializeComponent();

            // Set default language
            ApplicationUtility.SetLayout(this);

            //バインドが無いのでここで設定
            this.DataContext = this;
        }
        #endregion // Constructor

        //
        // Event handling
        //
        #region Event Handling
		private void gotoNextButton_Click(object sender, RoutedEventArgs e)
		{
			if (database == null)
			{
				return;
			}

			this.ApplyCurrentProperty();

			// The last image closes the dialog with true after applying; for example, with 3 items
			// and currentIndex 2 the dialog closes instead of loading index 3.
			if (currentIndex == database.ItemCount - 1)
			{
				this.DialogResult = true;
				return;
			}

			currentIndex++;
			try
			{
				this.LoadImage();
			}
			catch (Exception ex)
			{
			}
		}

		/// <summary>
		/// Applies the choice only to the current image and then closes with true.
		/// </summary>
		private void applyAllButton_Click(object sender, RoutedEventArgs e)
		{
			if (database != null)
			{
				ApplyCurrentProperty();
			}

			DialogResult = true;
		}

		private void cancelButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

        #endregion // Event Handling
        
        //
        // Properties
        //
        #region Properties
        /// <summary>
        /// Form list for user selection.
        /// </summary>
		public ObservableCollection<GuidInfo> Forms
		{
			get;
			set;
		} = new ObservableCollection<GuidInfo>();


		// List of form information defined in form filter.
		private List<FormDesignInfo> designList = new List<FormDesignInfo>();

		private FormFilterSetting formFilterSettings = new FormFilterSetting();

        #region PageInfo, HasMatchedForm
        private bool hasMatchedForm = false;
		/// <summary>
		/// Whether or not the current image is processed using form filter and 
		/// has a matched form
		/// </summary>
		public bool HasMatchedForm
		{
			get
			{
				return this.hasMatchedForm;
			}
			set
			{
				this.hasMatchedForm = value;

				this.PropertyChanged?.Invoke(this,
					new PropertyChangedEventArgs(nameof(HasMatchedForm)));
			}
		}

		/// <summary>
		/// Zero-based position in the database; PageInfo shows it plus one.
		/// </summary>
		private int currentIndex = 0;

		private IImageDatabase database;

		public string PageInfo
		{
			get
			{
				try
				{
					// For currentIndex 0 in a database of 5 items, the format receives 1 and 5.
					return string.Format(CultureInfo.CurrentUICulture, Properties.Resources.String_PageIndicator, currentIndex + 1, this.database?.ItemCount);
				}
				catch (Exception ex)
				{
				}
				return string.Empty;
			}
		}
        #endregion PageInfo, HasMatchedForm

		public bool IsSeparator
		{
			get;
			set;
		}

		public string ImageDatabaseKey
		{
			get;
			set;
		}

		public event PropertyChangedEventHandler PropertyChanged;

        #endregion // Properties

        //
        // Methods
        //
        #region Methods

        #region InitializeForms
        private void InitializeForms()
		{
			try
			{
				using (FormFilter formFilter = (FormFilter)CreateFilter())
				{
					// The first entry has Guid.Empty, which no design matches, so selecting it
					// makes GetSelectedForm return null and ApplyCurrentProperty treat the image
					// as unsorted.
					GuidInfo item = new GuidInfo(Guid.Empty, Properties.Resources.String_Unclassified);
					this.Forms.Add(item);

					for (int i = 0; i < formFilter.GetFormCount(); ++i)
					{
						var info = formFilter.GetDesignInfo(i);
						this.designList.Add(info);
						this.Forms.Add(new GuidInfo(info.Id, info.Name));
					}
				}
			}
			catch (Exception ex)
			{
			}
		}
        #endregion InitializeForms

        #region ApplyCurrentProperty

        private void ApplyCurrentProperty()
		{
			FormDesignInfo fdi = this.GetSelectedForm();
			string name = fdi?.Name ?? string.Empty;
			// A null selection or an empty id replaces the name with the bracketed unsorted text.
			if ((fdi?.Id ?? Guid.Empty) == Guid.Empty)
			{
				name = "[" + Properties.Resources.String_Unsorted + "]";
			}

            // When there are no settings, unclassified forms count as generated.
            bool generateUnclassifiedForm = formFilterSettings?.FormSettings.GenerateUnclassifiedForm ?? true;

            if (database != null && !string.IsNullOrEmpty(this.ImageDatabaseKey))
			{
				// The first combo entry with unclassified generation off clears the property to
				// null and drops the separator reference instead of storing a name.
				if (formListCombo.SelectedIndex == 0 && !generateUnclassifiedForm)
				{
					if (IsSeparator)
					{
						JobSeparationFilterManager.DecreaseSeparatorkeyReference(database, currentIndex, ImageDatabaseKey);
					}

					database.SetImageProperty(currentIndex, this.ImageDatabaseKey, null);
				}
				else
				{
					if (IsSeparator)
					{
						if (!string.IsNullOrEmpty(name))
						{
							JobSeparationFilterManager.AddSeparatorKeyReference(database, currentIndex, ImageDatabaseKey);
						}
						else
						{
							JobSeparationFilterManager.DecreaseSeparatorkeyReference(database, currentIndex, ImageDatabaseKey);
						}
					}

					database.SetImageProperty(currentIndex, this.ImageDatabaseKey, name);
				}
				try
				{
					if (IsSeparator)
					{
						// Copies the image's "IsSeparator" property into the index key column as
						// true or an empty string, but only when an index key is set.
						var isSeparator = (bool)database.GetImageProperty(currentIndex, "IsSeparator");
						if (this.formFilterSettings.IndexKey != Guid.Empty)
						{
							if (isSeparator)
							{
								database.SetImageProperty(currentIndex, this.formFilterSettings.IndexKey.ToString(), true);
							}
							else
							{
								database.SetImageProperty(currentIndex, this.formFilterSettings.IndexKey.ToString(), string.Empty);
							}
						}
					}
				}
				catch (Exception ex)
				{
				}
			}
		}

		private FormDesignInfo GetSelectedForm()
		{
			// When nothing is selected, value is null, no design matches, and null is returned.
			Guid? value = ((GuidInfo)this.formListCombo.SelectedItem)?.Value;

			return this.designList.Find(a => (value == a.Id));
		}

        #endregion ApplyCurrentProperty

        #region redetectButton_Click
        private void redetectButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				var image = this.database.GetImage(currentIndex);
				this.RecognizeForm(image);
			}
			catch
			{
			}
		}

		private async void formListCombo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			FormDesignInfo fdi = this.GetSelectedForm();
			ImageSource img = null;

			// The form picture is loaded off the UI thread, and the image control is set after the
			// await.
			await Task.Run(() =>
			{
				img = LoadFormImage(fdi);
			});

			this.matchedFormImage.Source = img;
		}

		private ImageSource LoadFormImage(FormDesignInfo fdi)
		{
			try
			{
				if (fdi == null)
				{
					return null;
				}

				using (var ff = (FormFilter)CreateFilter())
				{
					return ff.GetPicture(fdi.Id).Bitmap;
				}
			}
			catch (Exception ex)
			{
			}

			return null;
		}
        #endregion redetectButton_Click

        #region LoadImage

        /// <summary>
        /// Load an image from DB.
        /// </summary>
        private void LoadImage()
		{
			// Recognition runs before the image is shown so that the combo selection is set first;
			// PageInfo is then raised so the indicator follows currentIndex.
			IBitmapImage bitmapImage = this.database.GetImage(this.currentIndex);

			this.RecognizeForm(bitmapImage);

			this.pageView.Source = bitmapImage.Bitmap;

			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PageInfo)));
		}

        /// <summary>
        /// Recognize the form from the bitmap image.
        /// </summary>
        /// <param name="img"></param>
        private void RecognizeForm(IBitmapImage img)
		{
			try
			{
				using (FormFilter formFilter = (FormFilter)CreateFilter())
				{
					formFilter.ProcessImage(img);
					// The first property's "Text" is matched against form names; the first match
					// is selected and sets HasMatchedForm, otherwise the code below selects the
					// unclassified entry.
					IImageProperty prop = formFilter.GetProperty(0);
					if (prop != null)
					{
						string name = (String)prop.GetData("Text");
						for (int i = 0; i < this.Forms.Count; ++i)
						{
							if (this.Forms[i].Name == name)
							{
								this.HasMatchedForm = true;
								this.formListCombo.SelectedItem = this.Forms[i];
								return;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
			}

			this.formListCombo.SelectedIndex = 0;
			this.HasMatchedForm = false;
		}
        #endregion LoadImage

        /// <summary>
        /// Create a form filter from a copy of the current settings.
        /// </summary>
        private IImageFilter CreateFilter()
		{
			// Each call builds from a clone of the settings instead of the settings object itself.
			return (FormFilter)((IImageFilterSetting)this.formFilterSettings.Clone()).CreateFilter();
		}

        #endregion // Methods

        /// <summary>
        /// Show the UI for verification.
        /// </summary>
        /// <returns>Verification result.</returns>
        public ProcessResult ShowConfirmation(IImageFilterSetting setting, IImageDatabase database, DcImageFilterType imageFilterType)
		{
			// A setting that is not a FormFilterSetting leaves formFilterSettings null.
			this.formFilterSettings = setting as FormFilterSetting;
			if(imageFilterType == DcImageFilterType.FolderDepth0)
			{
				// For example, FolderDepth0 produces "Folder.<type id>.Text", and other types
				// produce "File.<type id>.Text".
				ImageDatabaseKey = "Folder." + FormCharacterNamingItem.GetTypeId().ToString() + ".Text";
			}
			else
			{
				ImageDatabaseKey = "File." + FormCharacterNamingItem.GetTypeId().ToString() + ".Text";
			}

			this.database = database;

			this.InitializeForms();
			this.LoadImage();

			this.Owner = Application.Current.MainWindow;

			// Set after the first LoadImage but before ShowDialog; it is read only in
			// ApplyCurrentProperty, which runs from the buttons while the dialog is open.
			this.IsSeparator = (imageFilterType == DcImageFilterType.FolderDepth0);

			// Only a true dialog result maps to OK, and a closed or cancelled window maps to
			// Cancel.
			var dialogResult = this.ShowDialog();
			if (dialogResult == true)
			{
				return ProcessResult.OK;
			}
			else
			{
				return ProcessResult.Cancel;
			}
		}

		private void helpButton_Click(object sender, RoutedEventArgs e)
		{
			HelpUtility.ShowHelp(this, 28944);
		}
	}
}
