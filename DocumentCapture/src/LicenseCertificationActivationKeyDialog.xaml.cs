/*
 * Collects an offline activation key as eight four-character blocks and submits it, together with
 * SerialNumber, to LicenseManager.Instance.DoActivateOffline. Each block's TextChanged handler
 * runs TextBoxStringCheck, which strips the box to upper-case letters and digits capped at four
 * characters. The handler then moves focus to the next box once the block is full and raises
 * IsActivateButtonEnabled. The first box also accepts a whole pasted key, bare or hyphenated, and
 * spreads it over the eight ...BlockText properties. ActivateButton_Click joins those properties
 * in order and starts the async activation. The window closes with DialogResult true only when the
 * activation result is 0; otherwise it shows a warning and stays open for another attempt.
 */
using DocumentCaptureCore;
using LicenseManager = DocumentCaptureCore.LicenseManager;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace DocumentCapture
{
    /// <summary>
    /// LicenseCertificationActivationKey.xaml の相互作用ロジック
    /// </summary>
    public partial class LicenseCertificationActivationKey : Window, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Backing fields for the eight ...BlockText properties; they start as null, and string
        /// concatenation in ActivateButton_Click treats a null block as empty.
        /// </summary>
        private string _firstblocktext;

        private string _secondblocktext;

        private string _thirdblocktext;

        private string _fourthblocktext;

        private string _fifthblocktext;

        private string _sixthblocktext;

        private string _seventhblocktext;

        private string _eighthblocktext;

        #endregion

        #region Properties

        /// <summary>
        /// シリアルナンバー
        /// </summary>
        public string SerialNumber { get; set; } = string.Empty;

        /// <summary>
        /// アクティベーションキー
        /// </summary>
        public string ActivationKey { get; private set; } = string.Empty;

        /// <summary>
        /// Activate結果
        /// </summary>
        public int Result { get; set; } = 100;

        /// <summary>
        /// Activateボタンのenable
        /// </summary>
        public bool IsActivateButtonEnabled
        {
            get
            {
                // Reads the TextBox controls directly rather than the ...BlockText properties, so
                // it reflects what is on screen; seven full boxes and one holding three characters
                // gives false.
                if (FirstLicenseKeyBlock.Text.Length == 4 &&
                    SecondLicenseKeyBlock.Text.Length == 4 &&
                    ThirdLicenseKeyBlock.Text.Length == 4 &&
                    FourthLicenseKeyBlock.Text.Length == 4 &&
                    FifthLicenseKeyBlock.Text.Length == 4 &&
                    SixthLicenseKeyBlock.Text.Length == 4 &&
                    SeventhLicenseKeyBlock.Text.Length == 4 &&
                    EighthLicenseKeyBlock.Text.Length == 4)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// 1つめのキーブロック(4文字)
        /// </summary>
        public string FirstBlockText
        {
            get { return _firstblocktext; }
            set
            {
                // The equality guard means a setter with an unchanged value raises no
                // notifications at all.
                if (_firstblocktext != value)
                {
                    _firstblocktext = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FirstBlockText"));
                    // IsActivateButtonEnabled has no backing store, so every block setter must
                    // announce it too for bindings to re-query the getter.
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsActivateButtonEnabled"));
                }
            }
        }

        /// <summary>
        /// 2つめのキーブロック(4文字)
        /// </summary>
        public string SecondBlockText
        {
            get { return _secondblocktext; }
            set
            {
                if (_secondblocktext != value)
                {
                    _secondblocktext = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SecondBlockText"));
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsActivateButtonEnabled"));
                }
            }
        }

        /// <summary>
        /// 3つめのキーブロック(4文字)
        /// </summary>
        public string ThirdBlockText
        {
            get { return _thirdblocktext; }
            set
            {
                if (_thirdblocktext != value)
                {
                    _thirdblocktext = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ThirdBlockText"));
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsActivateButtonEnabled"));
                }
            }
        }

        /// <summary>
        /// 4つめのキーブロック(4文字)
        /// </summary>
        public string FourthBlockText
        {
            get { return _fourthblocktext; }
            set
            {
                if (_fourthblocktext != value)
                {
                    _fourthblocktext = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FourthBlockText"));
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsActivateButtonEnabled"));
                }
            }
        }

        /// <summary>
        /// 5つめのキーブロック(4文字)
        /// </summary>
        public string FifthBlockText
        {
            get { return _fifthblocktext; }
            set
            {
                if (_fifthblocktext != value)
                {
                    _fifthblocktext = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FifthBlockText"));
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsActivateButtonEnabled"));
                }
            }
        }

        /// <summary>
        /// 6つめのキーブロック(4文字)
        /// </summary>
        public string SixthBlockText
        {
            get { return _sixthblocktext; }
            set
            {
                if (_sixthblocktext != value)
                {
                    _sixthblocktext = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SixthBlockText"));
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsActivateButtonEnabled"));
                }
            }
        }

        /// <summary>
        /// 7つめのキーブロック(4文字)
        /// </summary>
        public string SeventhBlockText
        {
            get { return _seventhblocktext; }
            set
            {
                if (_seventhblocktext != value)
                {
                    _seventhblocktext = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SeventhBlockText"));
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsActivateButtonEnabled"));
                }
            }
        }

        /// <summary>
        /// 8つめのキーブロック(4文字)
        /// </summary>
        public string EighthBlockText
        {
            get { return _eighthblocktext; }
            set
            {
                if (_eighthblocktext != value)
                {
                    _eighthblocktext = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("EighthBlockText"));
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsActivateButtonEnabled"));
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised by the block setters and by every TextChanged handler, mostly to refresh
        /// IsActivateButtonEnabled.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Methods

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LicenseCertificationActivationKey()
        {
            InitializeComponent();
            // Bindings in the window's markup resolve against this instance's properties.
            DataContext = this;
        }

        /// <summary>
        /// Activateボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ActivateButton_Click(object sender, RoutedEventArgs e)
        {
            // Block order here defines key order: First through Eighth, with no separators, 32
            // characters when all blocks are full.
            string activation_key = ((FirstBlockText + SecondBlockText) + ThirdBlockText) + FourthBlockText + FifthBlockText + SixthBlockText + SeventhBlockText + EighthBlockText;
            ActivateOffline(SerialNumber, activation_key);
        }

        /// <summary>
        /// オフラインでアクティョベートを行う
        /// </summary>
        private async void ActivateOffline(string serialNumber, string activationKey)
        {
            // The method is async void, so the click handler returns before this completes and any
            // exception is not observed by a caller.
            int result = await LicenseManager.Instance.DoActivateOffline(serialNumber, activationKey);
            // Only 0 counts as success; every other value takes the warning branch and leaves the
            // dialog open.
            if (result == 0)
            {
                var dialogTitle = Properties.Resources.String_AppName;
                MessageBox.Show(this, Properties.Resources.MESSAGE_LICENSE_ACTIVATE_SUCCESS, dialogTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                Result = result;
                // Result is assigned before DialogResult so the caller, which reads Result after
                // ShowDialog returns true, sees the activation value.
                DialogResult = true;
                Close();
            }
            else
            {
                var dialogTitle = Properties.Resources.String_AppName;
                // The resource text holds literal backslash-n sequences, which are turned into
                // real line breaks for the message box.
                MessageBox.Show(this, Properties.Resources.MESSAGE_LICENSE_ACTIVATE_FAILED.Replace("\\n", Environment.NewLine), dialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            // Also records a failing result, although the caller only reads Result when the dialog
            // ended with DialogResult true.
            Result = result;
        }

        /// <summary>
        /// キャンセルボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// 8つめの文字列が作成された
        /// </summary>
        private void EighthLicenseKeyBlock_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The last block has no next box, so unlike the other handlers it only filters and
            // refreshes the button state.
            EighthLicenseKeyBlock = TextBoxStringCheck(EighthLicenseKeyBlock, 4);
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsActivateButtonEnabled"));
        }

        /// <summary>
        /// 7つめの文字列が作成された
        /// </summary>
        private void SeventhLicenseKeyBlock_TextChanged(object sender, TextChangedEventArgs e)
        {
            SeventhLicenseKeyBlock = TextBoxStringCheck(SeventhLicenseKeyBlock, 4);

            // Focus advances only when the block is full and the caret sits at its end, so editing
            // inside a full block does not jump away.
            if ((SeventhLicenseKeyBlock.Text.Length == 4) && (SeventhLicenseKeyBlock.CaretIndex == 4))
            {
                EighthLicenseKeyBlock.Focus();
            }
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsActivateButtonEnabled"));
        }

        /// <summary>
        /// 6つめの文字列が作成された
        /// </summary>
        private void SixthLicenseKeyBlock_TextChanged(object sender, TextChangedEventArgs e)
        {
            SixthLicenseKeyBlock = TextBoxStringCheck(SixthLicenseKeyBlock, 4);
            if ((SixthLicenseKeyBlock.Text.Length == 4) && (SixthLicenseKeyBlock.CaretIndex == 4))
            {
                SeventhLicenseKeyBlock.Focus();
            }
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsActivateButtonEnabled"));
        }

        /// <summary>
        /// 5つめの文字列が作成された
        /// </summary>
        private void FifthLicenseKeyBlock_TextChanged(object sender, TextChangedEventArgs e)
        {
            FifthLicenseKeyBlock = TextBoxStringCheck(FifthLicenseKeyBlock, 4);
            if ((FifthLicenseKeyBlock.Text.Length == 4) && (FifthLicenseKeyBlock.CaretIndex == 4))
            {
                SixthLicenseKeyBlock.Focus();
            }
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsActivateButtonEnabled"));
        }

        /// <summary>
        /// 4つめの文字列が作成された
        /// </summary>
        private void FourthLicenseKeyBlock_TextChanged(object sender, TextChangedEventArgs e)
        {
            FourthLicenseKeyBlock = TextBoxStringCheck(FourthLicenseKeyBlock, 4);
            if ((FourthLicenseKeyBlock.Text.Length == 4) && (FourthLicenseKeyBlock.CaretIndex == 4))
            {
                FifthLicenseKeyBlock.Focus();
            }
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsActivateButtonEnabled"));
        }

        /// <summary>
        /// 3つめの文字列が作成された
        /// </summary>
        private void ThirdLicenseKeyBlock_TextChanged(object sender, TextChangedEventArgs e)
        {
            ThirdLicenseKeyBlock = TextBoxStringCheck(ThirdLicenseKeyBlock, 4);
            if ((ThirdLicenseKeyBlock.Text.Length == 4) && (ThirdLicenseKeyBlock.CaretIndex == 4))
            {
                FourthLicenseKeyBlock.Focus();
            }
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsActivateButtonEnabled"));
        }

        /// <summary>
        /// 2つめの文字列が作成された
        /// </summary>
        private void SecondLicenseKeyBlock_TextChanged(object sender, TextChangedEventArgs e)
        {
            SecondLicenseKeyBlock = TextBoxStringCheck(SecondLicenseKeyBlock, 4);

            if ((SecondLicenseKeyBlock.Text.Length == 4) && (SecondLicenseKeyBlock.CaretIndex == 4))
            {
                ThirdLicenseKeyBlock.Focus();
            }
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsActivateButtonEnabled"));
        }

        /// <summary>
        /// 1つめの文字列が作成された
        /// </summary>
        private void FirstLicenseKeyBlock_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Unlike TextBoxStringCheck, this filter keeps hyphens so a pasted hyphenated key can
            // still be recognised by its length.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"([^\-a-zA-Z0-9])");

            string text = regex.Replace(FirstLicenseKeyBlock.Text, "");

            // アクティベーションキーがコピペされた場合
            if (text.Length == 32)
            {
                FirstBlockText = text.Substring(0, 4);
                SecondBlockText = text.Substring(4, 4);
                ThirdBlockText = text.Substring(8, 4);
                FourthBlockText = text.Substring(12, 4);
                FifthBlockText = text.Substring(16, 4);
                SixthBlockText = text.Substring(20, 4);
                SeventhBlockText = text.Substring(24, 4);
                EighthBlockText = text.Substring(28, 4);

                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsActivateButtonEnabled"));
            }

            // アクティベーションキー(ハイフン付き)がコピペされた場合
            if (text.Length == 39)
            {
                // The pattern also spans 39 characters, so with the length fixed it must match the
                // whole text, hyphens at positions 4, 9, 14 and so on.
                if (System.Text.RegularExpressions.Regex.IsMatch(text, @"\S{4}\-\S{4}\-\S{4}\-\S{4}-\S{4}-\S{4}\-\S{4}-\S{4}"))
                {
                    // Each block starts five characters after the previous one to skip its hyphen:
                    // 0, 5, 10, … 35.
                    FirstBlockText = text.Substring(0, 4);
                    SecondBlockText = text.Substring(5, 4);
                    ThirdBlockText = text.Substring(10, 4);
                    FourthBlockText = text.Substring(15, 4);
                    FifthBlockText = text.Substring(20, 4);
                    SixthBlockText = text.Substring(25, 4);
                    SeventhBlockText = text.Substring(30, 4);
                    EighthBlockText = text.Substring(35, 4);

                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsActivateButtonEnabled"));
                }
            }

            // Must run after the paste handling: it cuts the first box down to four characters,
            // and doing it earlier would lose the rest of a pasted key.
            FirstLicenseKeyBlock = TextBoxStringCheck(FirstLicenseKeyBlock, 4);

            if ((FirstLicenseKeyBlock.Text.Length == 4) && (FirstLicenseKeyBlock.CaretIndex == 4))
            {
                SecondLicenseKeyBlock.Focus();
            }

            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsActivateButtonEnabled"));
        }

        /// <summary>
        /// 文字列チェック
        /// </summary>
        /// <param name="textbox"></param>
        /// <param name="maxlength"></param>
        public TextBox TextBoxStringCheck(TextBox textbox, int maxlength)
        {
            // Anything outside ASCII letters and digits is removed, including hyphens and
            // whitespace.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"([^a-zA-Z0-9])");

            // The caret position is saved because replacing Text resets it; it is restored after
            // the filtered text is written back.
            int start = textbox.SelectionStart;
            string text = regex.Replace(textbox.Text, "");

            // Truncation keeps the first maxlength characters, so "a1b2c" with maxlength 4 becomes
            // "A1B2" after upper-casing.
            if (text.Length >= maxlength)
            {
                text = text.Substring(0, maxlength);
            }
            text = text.ToUpperInvariant();

            // Writing Text can raise this box's TextChanged again; filtering the already-filtered
            // string gives the same result, so a second pass changes nothing further.
            textbox.Text = text;
            textbox.SelectionStart = start;

            // Returns the same TextBox it was given, so the handlers' reassignment keeps the
            // control field pointing to the same box.
            return textbox;
        }
        #endregion
    }
}
