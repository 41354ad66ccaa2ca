/*
 * Progress window whose StartAction takes no arguments, so the work is supplied through the Action
 * property, and whose Task yields an int.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
namespace DocumentCapture
{
    public interface IProgressWindow
    {
        Action Action { get; set; }
        Task<int> StartAction();
        string ProgressTitle { get; set; }
        string ProgressText { get; set; }
        ProgressChangedEventHandler ProgressChanged { get; }
    }
}
