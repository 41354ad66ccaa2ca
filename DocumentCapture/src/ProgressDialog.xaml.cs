/*
 * Shows a dialog while a supplied action runs on a thread-pool thread. The dialog then closes
 * through DialogResult: true when the action finishes, false when it throws.
 */
using System;
using System.Threading.Tasks;
using System.Windows;

namespace DocumentCapture {
    /// <summary>
    /// ProgressDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class ProgressDialog : Window {
        private Action action;
        public ProgressDialog(Action action) {
            this.action = action;
            InitializeComponent();
        }
        private async void Window_Loaded(object sender, RoutedEventArgs e) {
            try {
                await Task.Run(() => {
                    action?.Invoke();
                });
                this.DialogResult = true;
                return;
            } catch (AggregateException aex) {
                aex.Flatten();
            }
            catch (Exception) {

            }
            // Setting DialogResult can itself throw, for example when the window was not opened
            // with ShowDialog, so that failure is ignored.
            try {
                this.DialogResult = false;
            } catch {
            }
        }
    }
}
