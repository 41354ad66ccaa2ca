/*
 * Dialog whose caller sets and reads its overwrite, add-counter, cancel and show-overwrite flags,
 * bound through the window itself as DataContext.
 */
using System;
using System.Windows;

namespace DocumentCapture
{
    /// <summary>
    /// FilenameConfirmationWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class FileNameConfirmationWindow : Window
    {
        public bool OverwriteFile { get; set; } = false;
        public bool CancelSaving { get; set; } = false;
        public bool AddCounter { get; set; } = true;
        public bool ShowOverwriteFile { get; set; } = true;

        public FileNameConfirmationWindow()
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
            this.DataContext = this;
            try
            {
                // Turns each literal two-character sequence \n in the instruction text into a real
                // line break. Any failure is swallowed and the text is left as it is.
                this.instructionText.Text = this.instructionText.Text.Replace("\\n", Environment.NewLine);
            }
            catch
            {
            }
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
