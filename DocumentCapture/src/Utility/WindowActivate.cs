using System.Windows;

namespace DocumentCapture.Utility
{
    /// <summary>
    /// Brings a window that opens behind others (a job started from the scanner's button, or
    /// from the tray) to the front and gives it the focus.
    /// </summary>
    internal static class WindowActivate
    {
        public static void Activate(Window window)
        {
            if (window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }
            ApplicationUtility.BringToFront(window);
            window.Focus();
        }
    }
}
