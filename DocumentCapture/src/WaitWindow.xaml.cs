using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Threading;

namespace DocumentCapture
{
    /// <summary>
    /// The lockout after wrong passwords: a modal window that counts the wait down and closes
    /// itself when it is over; the user cannot close it before.
    /// </summary>
    public partial class WaitWindow : Window
    {
        private readonly DateTime endTime;
        private readonly DispatcherTimer timer;
        private bool waitOver;

        /// <param name="waitMilliseconds">The wait in milliseconds, as AuthFailManager gives it.</param>
        public WaitWindow(int waitMilliseconds)
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);

            endTime = DateTime.Now.AddMilliseconds(waitMilliseconds);
            waitProgress.Maximum = Math.Max(waitMilliseconds, 1);
            timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
            timer.Tick += (s, e) => UpdateRemaining();
            Loaded += (s, e) => { UpdateRemaining(); timer.Start(); };
        }

        private void UpdateRemaining()
        {
            var remaining = endTime - DateTime.Now;
            if (remaining <= TimeSpan.Zero)
            {
                timer.Stop();
                waitOver = true;
                Close();
                return;
            }
            remainingText.Text = Math.Ceiling(remaining.TotalSeconds).ToString(CultureInfo.CurrentCulture);
            waitProgress.Value = waitProgress.Maximum - remaining.TotalMilliseconds;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = !waitOver;
        }
    }
}
