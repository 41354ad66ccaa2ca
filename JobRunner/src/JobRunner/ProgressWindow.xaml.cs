using System.Windows;

namespace JobRunner
{
    /// <summary>
    /// The job's progress window; it shows the ProgressInfo it is given as DataContext.
    /// </summary>
    public partial class ProgressWindow : Window
    {
        public ProgressWindow()
        {
            InitializeComponent();
        }
    }
}
