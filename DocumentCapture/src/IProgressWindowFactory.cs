using System.Windows;

namespace DocumentCapture
{
    /// <summary>
    /// Progress indicator used while performing a potentially 
    /// long-running operation.
    /// </summary>
    public interface IProgressWindowFactory
    {
        /// <summary>
        /// Callers get a progress window without depending on its concrete type.
        /// </summary>
        IProgressWindow CreateProgressWindow();
    }
}
