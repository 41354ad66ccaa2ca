/*
 * A user control that is its own data context and exposes an editable job name with change
 * notification, plus the type id of the job-name naming item.
 */
using DocumentCaptureCore;
using System.ComponentModel;
using System.Windows.Controls;

namespace DocumentCapture
{
    /// <summary>
    /// JobNameControl.xaml 的互動邏輯
    /// </summary>
    public partial class JobNameControl : UserControl, INotifyPropertyChanged
    {
        private string jobName = "Job";

        public JobNameControl()
        {
            InitializeComponent();
            this.DataContext = this;

        }

        public string JobName
        {
            get
            {
                // Reading falls back to "[JobName]" when the stored name is null or empty, so
                // bindings never show a blank; the field itself keeps the empty value.
                return string.IsNullOrEmpty(jobName) ? "[JobName]" : this.jobName;

            }
            set
            {
                // The setter notifies on every assignment, even when the value is unchanged.
                this.jobName = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("JobName"));
            }
        }

        public System.Guid NameTypeId
        {
            get
            {
                // Asks JobNameNamingItem on each read; nothing is cached here.
                return JobNameNamingItem.GetTypeId();
            }
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion


    }

}
