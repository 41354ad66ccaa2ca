/*
 * Picks the data template for each job list entry: items flagged as the new-job button get the
 * NewJobItemTemplate resource, and every other item gets JobItemTemplate, both found through the
 * container's resource lookup.
 */
using DocumentCapture.ViewModels;
using System.IO.Compression;
using System.Runtime.Remoting.Messaging;
using System.Windows;
using System.Windows.Controls;

namespace DocumentCapture
{
    public class JobItemTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;

            // Every item must be a JobData, because a null or other item makes this cast yield
            // null and the property read throw.
            if ((item as JobManagementControlViewModel.JobData).IsNewJobButton)
            {
                return element.FindResource("NewJobItemTemplate") as DataTemplate;
            }
            else
            {
                return element.FindResource("JobItemTemplate") as DataTemplate;
            }
        }


    }

}
