/*
 * A user control for the front/back naming item that binds to a FrontBackNameControlViewModel and
 * limits its text box to letters and digits by filtering typed text and blocking paste.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace DocumentCapture
{
    /// <summary>
    /// FrontBackNameControl.xaml の相互作用ロジック
    /// </summary>
    public partial class FrontBackNameControl : UserControl
    {
        public FrontBackNameControl()
        {
            InitializeComponent();

            // The ViewModel setter also sets DataContext, so this assignment both replaces the
            // field-initialized model and binds the XAML to it.
            ViewModel = new FrontBackNameControlViewModel(new FrontBackCharacterNamingItem());
        }


        public Guid NameTypeId
        {
            get { return FrontBackCharacterNamingItem.GetTypeId(); }
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // IsMatch succeeds if any character matches, so input of several characters passes
            // when at least one is a letter or digit.
            e.Handled = !new Regex("[a-zA-Z0-9]").IsMatch(e.Text); // 指定した英数字以外なら入力を無効化

        }

        private void TextBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Ctrl+Vキー操作が行なわれた場合の処理
            if (e.Command == ApplicationCommands.Paste)
            {
                // Pasted text does not go through PreviewTextInput, so blocking paste keeps it
                // from bypassing the filter above.
                e.Handled = true; // 貼り付け処理をキャンセルして入力を無効  
            }
        }

        /// <summary>
        /// The model created here is replaced by the constructor's assignment, which also sets
        /// DataContext.
        /// </summary>
        FrontBackNameControlViewModel viewModel = new FrontBackNameControlViewModel(new FrontBackCharacterNamingItem());
        public FrontBackNameControlViewModel ViewModel
        {
            get { return viewModel; }
            set { DataContext = value; viewModel = value; }
        }




    }
}
