/*
 * A license activation window that collects a 23-character serial, typed or pasted, across five
 * boxes of 7, 4, 4, 4 and 4 characters, keeps each box uppercase alphanumeric and activates the
 * key online through LicenseManager. In setup mode with a full serial already supplied, the blocks
 * are prefilled and focus goes to the activate button. Each keystroke filters its box, moves focus
 * when a box fills and re-raises IsActivateButtonEnabled. The serial sent is built from the five
 * block-text properties, while the enabled check reads the text boxes directly. Success sends
 * license analytics and closes with DialogResult true; two network codes hand off to a result
 * dialog, and any other code shows an error message.
 */
using DocumentCaptureCore;
using LicenseManager = DocumentCaptureCore.LicenseManager;
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace DocumentCapture
{
    /// <summary>
    /// LicenseCertification.xaml 的互動邏輯
    /// </summary>
    public partial class LicenseCertification : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Serial length without separators: 7 + 4 + 4 + 4 + 4 = 23.
        /// </summary>
        private int LENGTH_SERIALNUMBER = 23;
        /// <summary>
        /// Set by the caller to prefill in setup mode, and overwritten with the attempted serial
        /// after success or a network-code failure.
        /// </summary>
        public string SerialNumber { get; set; } = string.Empty;

        private string _firstblocktext;
        private string _secondblocktext;
        private string _thirdblocktext;
        private string _fourthblocktext;
        private string _fifthblocktext;

        /// <summary>
        /// Read only when sending analytics after success, for the driver model name.
        /// </summary>
        public DeviceInfo Device { get; set; }

        /// <summary>
        /// Online Mode or Setup Mode
        /// 0:Online 1: Setup
        /// </summary>
        public int Mode { get; set; }

        /// <summary>
        /// Starts at 100, the same value ShowActivationResultDialog returns for an unconfirmed
        /// dialog, and becomes 0 after a successful activation.
        /// </summary>
        public int Result { get; set; } = 100;

        public bool IsOnline
        {
            get
            {
                return this.Mode == 0;
            }
        }

        public bool IsSetup
        {
            get
            {
                return this.Mode == 1;
            }
        }


        /// <summary>
        /// False only in setup mode with a serial of exactly 23 characters, for example Mode 1 and
        /// a full SerialNumber; then Window_Loaded splits that serial instead of letting the user
        /// type. Mode 0 always gives true.
        /// </summary>
        public bool CanInputNumber
        {
            get
            {
                return !this.IsSetup || string.IsNullOrEmpty(this.SerialNumber) || this.SerialNumber.Length != LENGTH_SERIALNUMBER;
            }
        }

        /// <summary>
        /// True only when the boxes hold exactly 7, 4, 4, 4 and 4 characters, so a box holding 3
        /// keeps the button off.
        /// </summary>
        public bool IsActivateButtonEnabled
        {
            get 
            {
                if(FirstLicenseKeyBlock.Text.Length == 7 &&
                    SecondLicenseKeyBlock.Text.Length == 4 &&
                    ThirdLicenseKeyBlock.Text.Length == 4 &&
                    FourthLicenseKeyBlock.Text.Length == 4 &&
                    FifthLicenseKeyBlock.Text.Length == 4)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public string FirstBlockText
        {
            get
            {
                return _firstblocktext;
            }
            set
            {
                // Notifies only on a real change and also raises IsActivateButtonEnabled so the
                // button state is re-read; the other four block setters follow the same pattern.
                if (_firstblocktext != value)
                {
                    _firstblocktext = value;

                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FirstBlockText"));
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsActivateButtonEnabled"));
                }
            }
        }

        public string SecondBlockText
        {
            get
            {
                return _secondblocktext;
            }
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

        public string ThirdBlockText
        {
            get
            {
                return _thirdblocktext;
            }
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

        public string FourthBlockText
        {
            get
            {
                return _fourthblocktext;
            }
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

        public string FifthBlockText
        {
            get
            {
                return _fifthblocktext;
            }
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

        public LicenseCertification()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        private void ActivateButton_Click(object sender, RoutedEventArgs e)
        {
            // Joins the blocks without separators into the 23-character form; a null block adds
            // nothing, so an unset block gives a shorter serial.
            string serialNumber = this.FirstBlockText + this.SecondBlockText + this.ThirdBlockText + this.FourthBlockText + this.FifthBlockText;
           
            ActivateOnline(serialNumber);
        }

        /// <summary>
        /// Runs as async void from the click handler, so nothing waits on it; every outcome is
        /// handled here by result code.
        /// </summary>
        private async void ActivateOnline(string serialNumber)
        {
            int result = await LicenseManager.Instance.DoActivateOnline(serialNumber);

            if (result == 0)
            {
                MessageBox.Show(this, Properties.Resources.MESSAGE_LICENSE_ACTIVATE_SUCCESS, Properties.Resources.License_Activate_Text, MessageBoxButton.OK, MessageBoxImage.Asterisk);           
                // Analytics are sent before DialogResult is set, while LicenseManager already
                // reflects the activation.
                this.SendActivateInformation();
                this.SerialNumber = serialNumber;
                this.Result = result;

                // WPF only allows DialogResult on a window opened with ShowDialog.
                this.DialogResult = true;
                this.Close();
            }
            else if (result == 68157442 || result == 256)
            {
                //網路問題
                this.SerialNumber = serialNumber;
                // These two codes are handled as network problems according to the existing
                // comment. GetWindow(this) is this window, so it owns the result dialog, and this
                // window closes only if that dialog reports 0. Otherwise it stays open with Result
                // updated, which is 100 when the dialog is cancelled.
                result = ShowActivationResultDialog(GetWindow(this), serialNumber);
                this.Result = result;
                if (result == 0)
                {
                    this.DialogResult = true;
                    this.Close();
                }
            }
            else
            {
                // Any other code goes to LicenseManager for an error message, and the window stays
                // open so the key can be corrected.
                LicenseManager.Instance.ShowActivateErrorMessage(this, result);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void FifthLicenseKeyBlock_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The fifth box is the last, so it only filters to 4 characters and moves no focus.
            this.FifthLicenseKeyBlock = TextBoxStringCheck(FifthLicenseKeyBlock, 4);
          
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsActivateButtonEnabled"));
        }

        private void FourthLicenseKeyBlock_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.FourthLicenseKeyBlock = TextBoxStringCheck(FourthLicenseKeyBlock, 4);

            // Focus jumps to the next box only when this box is full and the caret sits at its
            // end, so editing inside a full box does not move focus; the other box handlers use
            // the same rule.
            if (this.FourthLicenseKeyBlock.Text.Length == 4)//如果字數有四個
            {
                if (FourthLicenseKeyBlock.CaretIndex == 4)
                {
                    FifthLicenseKeyBlock.Focus();
                }
            }

            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsActivateButtonEnabled"));
        }

        private void ThirdLicenseKeyBlock_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.ThirdLicenseKeyBlock = TextBoxStringCheck(ThirdLicenseKeyBlock, 4);

            if (this.ThirdLicenseKeyBlock.Text.Length == 4)//如果字數有四個
            {
                if (ThirdLicenseKeyBlock.CaretIndex == 4)
                {
                    FourthLicenseKeyBlock.Focus();
                }
            }

            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsActivateButtonEnabled"));
        }

        private void SecondLicenseKeyBlock_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.SecondLicenseKeyBlock = TextBoxStringCheck(SecondLicenseKeyBlock, 4);

            if (this.SecondLicenseKeyBlock.Text.Length == 4)//如果字數有四個
            {
                if (this.SecondLicenseKeyBlock.CaretIndex == 4)
                {
                    this.ThirdLicenseKeyBlock.Focus();
                }
            }

            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsActivateButtonEnabled"));
        }

        private void FirstLicenseKeyBlock_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Unlike TextBoxStringCheck, this pattern keeps hyphens, so a pasted key with
            // separators can be recognised before the box is trimmed to 7 characters.
            Regex r = new Regex(@"([^" + @"\-" + @"a-zA-Z" + @"0-9])");//開頭為^代表要保留的
            string tempFirstLicenseKeyBlockText = r.Replace(this.FirstLicenseKeyBlock.Text, "");

            // A pasted 23-character key is split 7/4/4/4/4: characters 0–6 go to the first block,
            // 7–10 to the second and 19–22 to the fifth.
            if(tempFirstLicenseKeyBlockText.Length == 23)
            {
                this.FirstBlockText = tempFirstLicenseKeyBlockText.Substring(0, 7);
                this.SecondBlockText = tempFirstLicenseKeyBlockText.Substring(7, 4);
                this.ThirdBlockText = tempFirstLicenseKeyBlockText.Substring(11, 4);
                this.FourthBlockText = tempFirstLicenseKeyBlockText.Substring(15, 4);
                this.FifthBlockText = tempFirstLicenseKeyBlockText.Substring(19, 4);

                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsActivateButtonEnabled"));
            }

            //若有貼上-符號的五個區塊文字 則去掉-符號
            if (tempFirstLicenseKeyBlockText.Length == 27 && Regex.IsMatch(tempFirstLicenseKeyBlockText, @"\S{7}\-\S{4}\-\S{4}\-\S{4}-\S{4}"))
            {
                // A 27-character paste is 23 characters plus 4 hyphens, so blocks start at 0, 8,
                // 13, 18 and 23, skipping each hyphen.
                this.FirstBlockText = tempFirstLicenseKeyBlockText.Substring(0, 7);
                this.SecondBlockText = tempFirstLicenseKeyBlockText.Substring(8, 4);
                this.ThirdBlockText = tempFirstLicenseKeyBlockText.Substring(13, 4);
                this.FourthBlockText = tempFirstLicenseKeyBlockText.Substring(18, 4);
                this.FifthBlockText = tempFirstLicenseKeyBlockText.Substring(23, 4);

                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsActivateButtonEnabled"));
            }

            // Whether or not a full key was split above, the box itself is then cut to its first 7
            // alphanumerics, uppercased, which for a pasted key equals its first block.
            this.FirstLicenseKeyBlock = TextBoxStringCheck(FirstLicenseKeyBlock, 7);

            if(this.FirstLicenseKeyBlock.Text.Length == 7)//如果字數有七個
            {
                if(FirstLicenseKeyBlock.CaretIndex == 7)
                {
                    this.SecondLicenseKeyBlock.Focus();
                }              
            }

            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsActivateButtonEnabled"));
        }

        //TextBox強制英文
        public TextBox TextBoxStringCheck(TextBox textbox, int maxlength)
        {
            //自訂要比對的正規表達式
            Regex r = new Regex(@"([^" + @"a-zA-Z" + @"0-9])");//開頭為^代表要保留的

            // The caret position is saved first because assigning Text moves the caret, and it is
            // restored after the write.
            int tempTextSelectionstart = textbox.SelectionStart;
            string tempTextboxText = r.Replace(textbox.Text, "");//根據正規表達式去用replace換掉textbox裡有的字

            // Example: "ab-12cd9x" with maxlength 7 becomes "ab12cd9x" (8 characters), is cut to
            // "ab12cd9" and then uppercased to "AB12CD9".
            if (tempTextboxText.Length >= maxlength)
            {
                tempTextboxText = tempTextboxText.Substring(0, maxlength);
            }

            //將所有小寫字母強制轉成大寫
            tempTextboxText = tempTextboxText.ToUpperInvariant();

            // Writing Text here re-enters the box's TextChanged handler; on that pass the text is
            // already filtered, so the filter yields the same string.
            textbox.Text = tempTextboxText;

            textbox.SelectionStart = tempTextSelectionstart;

            // Returns the same TextBox it was given, which callers assign back to their field.
            return textbox;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The Substring offsets are safe here because CanInputNumber is false only for a
            // serial of exactly 23 characters.
            if (!this.CanInputNumber)
            {
                string text = this.SerialNumber;

                this.FirstBlockText = text.Substring(0, 7);
                this.SecondBlockText = text.Substring(7, 4);
                this.ThirdBlockText = text.Substring(11, 4);
                this.FourthBlockText = text.Substring(15, 4);
                this.FifthBlockText = text.Substring(19, 4);


                this.ActivateButton.Focus();
            }
            else
            {
                this.FirstLicenseKeyBlock.Focus();
            }
        }

        private void SendActivateInformation()
        {
            // Used as the full trial length when turning remaining trial days into days used.
            int trialLimitDays = 30;

            try
            {
                // Nothing is reported when LicenseManager already shows zero or more license days
                // remaining.
                if (LicenseManager.Instance.LicenseRemainDays is int days && days >= 0)
                {
                    return;
                }

                int trialDays = 0;

                if (LicenseManager.Instance.IsInTrial)
                {
                    if (LicenseManager.Instance.TrialRemainDays is int)
                    {
                        // Days used, counting today: with 26 days left, 30 − 26 + 1 = 5.
                        trialDays = trialLimitDays - LicenseManager.Instance.TrialRemainDays.Value + 1;
                    }
                }
                else
                {
                    if (LicenseManager.Instance.IsTrialLimited != null)
                    {
                        if (LicenseManager.Instance.IsTrialLimited.Value == true)
                        {
                            // An expired trial reports the full 30; a null or false IsTrialLimited
                            // leaves trialDays at 0.
                            trialDays = trialLimitDays; //trial過期，試用期日數 顯示30天
                        }
                    }
                }

                AnalyticsLicenseInfo info = new AnalyticsLicenseInfo
                {
                    Model = this.Device.DriverInfo.Name,
                    LicenseType = GALabel.LICENSE_ACTIVATE,
                    TrialDates = trialDays,
                };


                // Any exception while gathering or sending, such as from a null Device, is
                // swallowed by the empty catch, so activation still completes.
                GoogleAnalytics4Manager.GetInstance().SendLicense(info,true);
            }
            catch 
            { 
            }
        }

        private static int ShowActivationResultDialog(Window owner, string serialNumer)
        {
            // Only a confirmed dialog passes its Result back; closing or cancelling it gives 100.
            var dialog = new LicenseCertificationResult
            {
                Owner = owner,
                SerialNumber = serialNumer
            };

            if (dialog.ShowDialog() == true)
            {
                return dialog.Result;
            }
            else
            {
                return 100;
            }
        }
    }
}
