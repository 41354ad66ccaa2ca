using System.Windows;
using System.Windows.Controls;

namespace DocumentCapture
{
    /// <summary>
    /// A dialog to enter a name (a scan profile's or a monitored-folder job's).
    /// </summary>
    public partial class NameEditorWindow : Window
    {
        public NameEditorWindow()
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
        }

        /// <summary>
        /// Gets or sets the name in the text box. Callers trim it themselves.
        /// </summary>
        public string NameText
        {
            get { return this.nameTextBox.Text; }
            set
            {
                this.nameTextBox.Text = value;
                this.nameTextBox.SelectAll();
            }
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void nameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // OK stays enabled only while a name other than blanks is entered.
            this.okButton.IsEnabled = this.nameTextBox.Text.Trim().Length > 0;
        }
    }
}
