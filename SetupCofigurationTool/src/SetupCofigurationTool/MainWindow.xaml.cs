/*
 * Code-behind for the setup configuration window. It builds the folder and job-file dialogs and
 * hands them to the view model, keeps the masked and plain password controls in step with it, and
 * filters the five license-key boxes as the user types. Each license box handler cleans its own
 * text through TextBoxStringCheck, moves focus on when the block is full, copies the text into the
 * matching block property, and then asks the view model to re-raise the key and output-button
 * notifications. The view model is created with the window and set as its DataContext, so bindings
 * and handlers share one state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.ComponentModel;
using DocumentCapture;
using SetupCofigurationTool.Properties;

namespace SetupCofigurationTool
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Single view model shared by the XAML bindings and every handler below; it holds all the
        /// state that ends up in the written files.
        /// </summary>
        MainWindowViewModel viewModel = new MainWindowViewModel();

        public MainWindow()
        {
            InitializeComponent();
            DataContext = viewModel;
        }
        private void FolderBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog()
            {
                Description = SetupCofigurationTool.Properties.Resources.String_JobSetting_Index_OutputSettings,
                RootFolder = Environment.SpecialFolder.Desktop
            };

            // BrowseFolder shows the dialog itself and changes the output path only when the user
            // confirms.
            viewModel.BrowseFolder(dialog);
        }
        private void JobBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog()
            {
                Title = SetupCofigurationTool.Properties.Resources.String_JobSettings,
                Filter = SetupCofigurationTool.Properties.Resources.String_Job + "(*.jxz)|*.jxz",
                Multiselect = true
            };
            viewModel.BrowseJobfile(dialog);
        }
        private void JobRemoveButton_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected; RemoveJob ignores out-of-range
            // indexes, so no check is needed here.
            int selectedIndex = JobList.SelectedIndex;
            viewModel.RemoveJob(selectedIndex);
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // PasswordBox.Password is not a dependency property and cannot be bound, so each edit
            // is pushed to the view model by hand.
            viewModel.SynchronizePassword(PasswordBox.Password);
        }

        private void PassTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            viewModel.SynchronizePassword(PassTextBox.Text);
        }

        private void Password_ToDisplay_button_Click(object sender, RoutedEventArgs e)
        {
            // Copies the masked text into the visible box before switching, so the user sees the
            // password that was typed while it was hidden.
            PassTextBox.Text = PasswordBox.Password;
            viewModel.SynchronizePassword(PassTextBox.Text);
            viewModel.DisplayPassword();
        }

        private void Password_ToHide_button_Click(object sender, RoutedEventArgs e)
        {
            // Reverse of the display step: the visible text goes back into the masked box before
            // it is shown again.
            PasswordBox.Password = PassTextBox.Text;

            viewModel.SynchronizePassword(PasswordBox.Password);
            viewModel.HidePassword();
            
        }
        private void TextBox0_TextChanged(object sender, TextChangedEventArgs e)
        {
            //テキストボックスに入力された7文字が英数字か確認
            var regex = new Regex(@"([^-a-zA-Z0-9])");
            // Unlike the per-block filter, this keeps hyphens so a pasted full key is recognised
            // in either form: 23 characters without separators, or 27 with four hyphens, such as
            // ABCDEFG-HIJK-LMNO-PQRS-TUVW.
            var str = regex.Replace(TextBox0.Text, "");
            if (str.Length == 23)
            {
                viewModel.AutoCompleteLicenseKey(str, 23);
            }
            // At exactly 27 characters the unanchored pattern can only match the whole string, so
            // it checks that hyphens sit at positions 7, 12, 17 and 22.
            if (str.Length == 27 && Regex.IsMatch(str, @".{7}\-.{4}\-.{4}\-.{4}\-.{4}"))
            {
                viewModel.AutoCompleteLicenseKey(str, 27);
            }
            // Runs after any auto-complete. It strips hyphens and symbols, cuts the text to 7
            // characters and upper-cases it, so a pasted full key leaves only its first block in
            // this box.
            TextBox0 = viewModel.TextBoxStringCheck(TextBox0, 7);
            // Focus jumps only when the block is full and the caret is at its end, so editing
            // inside a full block does not move away.
            if(TextBox0.Text.Length == 7 && TextBox0.CaretIndex==7)
            {
                TextBox1.Focus();
            }
            viewModel.FirstBlockText = TextBox0.Text;
            // Block setters notify only their own property, so key validity and the output button
            // are re-evaluated here.
            viewModel.UpdateLicenseKey();
        }
        private void TextBox1_TextChanged(object sender, TextChangedEventArgs e)
        {
            //テキストボックスに入力された4文字が英数字か確認
            TextBox1 = viewModel.TextBoxStringCheck(TextBox1, 4);
            //4文字入力したらボックスを切り替える
            if (TextBox1.Text.Length == 4 && TextBox1.CaretIndex == 4)
            {
                TextBox2.Focus();
            }
            viewModel.SecondBlockText = TextBox1.Text;
            viewModel.UpdateLicenseKey();
        }

        private void TextBox2_TextChanged(object sender, TextChangedEventArgs e)
        {
            //テキストボックスに入力された4文字が英数字か確認
            TextBox2 = viewModel.TextBoxStringCheck(TextBox2, 4);

            if (TextBox2.Text.Length == 4 && TextBox2.CaretIndex == 4)
            {
                TextBox3.Focus();
            }
            viewModel.ThirdBlockText = TextBox2.Text;
            viewModel.UpdateLicenseKey();
        }

        private void TextBox3_TextChanged(object sender, TextChangedEventArgs e)
        {
            //テキストボックスに入力された4文字が英数字か確認
            TextBox3 = viewModel.TextBoxStringCheck(TextBox3, 4);

            if (TextBox3.Text.Length == 4 && TextBox3.CaretIndex == 4)
            {
                TextBox4.Focus();
            }
            viewModel.FourthBlockText = TextBox3.Text;
            viewModel.UpdateLicenseKey();
        }

        private void TextBox4_TextChanged(object sender, TextChangedEventArgs e)
        {
            //テキストボックスに入力された4文字が英数字か確認
            TextBox4 = viewModel.TextBoxStringCheck(TextBox4, 4);
            // The last block has no next box, so there is no focus jump.
            viewModel.FifthBlockText = TextBox4.Text;
            viewModel.UpdateLicenseKey();
        }

        private void OutputButton_Click(object sender, RoutedEventArgs e)
        {
            viewModel.OutputSettingFile();
        }
    }
}
