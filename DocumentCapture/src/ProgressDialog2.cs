/*
 * Progress dialog that runs the given action on a thread-pool thread once the window has loaded,
 * then closes itself with the outcome. The window is its own binding source. The action reports
 * progress by setting DownloadedSize, which raises change notifications for the computed
 * StatusString and ProgressPercent. The cancel button only sets IsCanceled, so the action has to
 * check that flag to stop.
 */
using DocumentCaptureCore;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using Localization = DocumentCapture.Properties.Resources;

namespace DocumentCapture
{
    public partial class ProgressDialog2 : Window, IProgressDialog2, System.ComponentModel.INotifyPropertyChanged
    {
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x00080000;

        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        public ProgressDialog2()
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
            this.DataContext = this;
        }

        private long downloaded;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public Action action { get; set; }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            IntPtr hWnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            // Removes the system menu, so the title bar shows no close button while the action
            // runs.
            SetWindowLong(hWnd, GWL_STYLE, GetWindowLong(hWnd, GWL_STYLE) & ~WS_SYSMENU);
            bool failed = false;
            try
            {
                await System.Threading.Tasks.Task.Run(() =>
                {
                    action?.Invoke();
                });
                // A normal finish still gives false when the user asked to cancel.
                this.DialogResult = !this.IsCanceled;
            }
            catch (AggregateException ag)
            {
                ag.Flatten();
                failed = true;
            }
            catch (Exception)
            {
                failed = true;
            }

            if (failed)
            {
                try
                {
                    this.DialogResult = false;
                }
                catch { /* ダイアログがすでに終了していた場合など */ }
            }
        }

        /// <summary>
        /// Setting this raises no notification, so set it before DownloadedSize changes if the
        /// bindings are to show it.
        /// </summary>
        public long TotalSize { get; set; }

        public long DownloadedSize
        {
            get { return downloaded; }
            set
            {
                downloaded = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("StatusString"));
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("ProgressPercent"));
            }
        }

        public double ProgressPercent
        {
            get
            {
                // Returns 0 when either size is zero, which avoids dividing by zero. For example,
                // 5 MiB of 20 MiB gives 25.
                if (DownloadedSize == 0 || TotalSize == 0) return 0;
                return ((double)DownloadedSize) / TotalSize * 100;
            }
        }

        public string StatusString
        {
            get
            {
                // Sizes are divided by 1024 twice and shown with two decimals, so 1572864 bytes is
                // displayed as 1.50.
                return string.Format("{0:F2} MB/ {1:F2} MB", DownloadedSize == 0 ? 0 : DownloadedSize / 1024.0 / 1024.0, TotalSize == 0 ? 0 : TotalSize / 1024.0 / 1024.0);
            }
        }

        public bool IsCanceled { get; set; }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.IsCanceled = true;
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("IsCanceled"));
            DownloadingLabel.Content = Localization.String_Canceling;
        }
    }
}
