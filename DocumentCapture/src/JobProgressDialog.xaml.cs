/*
 * A progress window bound to a ProgressInfo created with it; DataContext is taken once in the
 * constructor, so assigning ViewModel later does not rebind.
 */
using DocumentCapture.ViewModels;
using System.Windows;

namespace DocumentCapture
{
    /// <summary>
    /// Interaction logic for JobProgressDialog.xaml
    /// </summary>
    public partial class JobProgressDialog : Window
    {

        public ProgressInfo ViewModel { get; set; } = new ProgressInfo();

        public JobProgressDialog()
        {
            InitializeComponent();
            this.DataContext = ViewModel;

        }




    }
}
