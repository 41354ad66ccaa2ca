using System.ComponentModel;

namespace DocumentCapture
{
    /// <summary>
    /// Exposes one FormSetting to the panel, and whether the form editor (registering form
    /// templates from the sample page) is shown.
    /// </summary>
    public class FormRecognitionSettingsViewModel : INotifyPropertyChanged
    {
        // Form settings
        private FormSetting formSettings = new FormSetting();

        private bool showFormEditor;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="FormRecognitionSettingsViewModel"/>
        /// </summary>
        /// <param name="formSettings">Instance of FormSetting class</param>
        public FormRecognitionSettingsViewModel(FormSetting formSettings)
        {
            // A null argument is replaced by a default setting; the instance is held by
            // reference, so every edit changes the caller's object too.
            this.formSettings = formSettings ?? new FormSetting();
        }

        public bool ShowFormEditor
        {
            get { return this.showFormEditor; }
            set
            {
                this.showFormEditor = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.ShowFormEditor)));
            }
        }

        public bool DetectAll
        {
            get { return this.formSettings.DetectAll; }
            set
            {
                this.formSettings.DetectAll = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.DetectAll)));
            }
        }

        public bool AutoRotation
        {
            get { return this.formSettings.AutoRotation; }
            set
            {
                this.formSettings.AutoRotation = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.AutoRotation)));
            }
        }

        public bool ShowConfirmation
        {
            get { return this.formSettings.ShowConfirmationDialog; }
            set
            {
                this.formSettings.ShowConfirmationDialog = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.ShowConfirmation)));
            }
        }

        public bool GenerateUnclassifiedForm
        {
            get { return this.formSettings.GenerateUnclassifiedForm; }
            set
            {
                this.formSettings.GenerateUnclassifiedForm = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.GenerateUnclassifiedForm)));
            }
        }
    }
}
