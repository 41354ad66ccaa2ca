using System;
using System.Windows;
using DocumentCaptureCore;

namespace DocumentCapture
{
    /// <summary>
    /// Asked between the batches of a continued scan (a scan setting with confirmation): scan
    /// more pages (Yes), finish the scan (No) or cancel it (Abort), as the core's DeviceRunner
    /// reads ProcessResult.
    /// </summary>
    public sealed partial class ScanCompletionWindow : Window, IConfirmationDialog
    {
        private bool isClosed;

        public ScanCompletionWindow()
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
            ProcessResult = ProcessResult.No;
        }

        public ProcessResult ProcessResult { get; set; }

        public bool IsClosed => isClosed;

        public bool Visible => IsVisible;

        public void ShowConfirmation()
        {
            if (Owner == null && Application.Current.MainWindow?.IsLoaded == true)
            {
                Owner = Application.Current.MainWindow;
            }
            ShowDialog();
        }

        public void CloseConfirmation()
        {
            Dispatcher.Invoke(new Action(Close));
        }

        protected override void OnClosed(EventArgs e)
        {
            isClosed = true;
            base.OnClosed(e);
        }

        private void ScanMoreButton_Click(object sender, RoutedEventArgs e)
        {
            ProcessResult = ProcessResult.Yes;
            DialogResult = true;
        }

        private void FinishButton_Click(object sender, RoutedEventArgs e)
        {
            ProcessResult = ProcessResult.No;
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            ProcessResult = ProcessResult.Abort;
            DialogResult = false;
        }

        public void Dispose()
        {
        }
    }
}
