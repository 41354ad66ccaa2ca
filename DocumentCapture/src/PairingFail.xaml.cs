/*
 * Dialog shown after a failed pairing. The ChangeDev button ends it with DialogResult true, and
 * the OK button ends it with false.
 */
using System.Windows;
using System.Windows.Controls;

namespace DocumentCapture
{
    /// <summary>
    /// PairingFail.xaml の相互作用ロジック
    /// </summary>
    public partial class PairingFail : Window
    {
        public PairingFail()
        {
            InitializeComponent();
        }

        private void ChangeDev_Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void OK_Button_Clic1(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
