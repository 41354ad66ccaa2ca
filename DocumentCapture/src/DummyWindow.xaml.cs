/*
 * Window that hides itself once loaded and exposes its Win32 handle for use by native code.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace DocumentCapture
{
    /// <summary>
    /// DummyWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class DummyWindow : Window
    {
        public DummyWindow()
        {
            InitializeComponent();
        }

        public IntPtr HWND
        {
            // WindowInteropHelper.Handle is IntPtr.Zero until the window's native window exists,
            // so read this after the window has been shown.
            get { return new WindowInteropHelper(this).Handle; }
        }

        // Loaded event handler
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Hiding on Loaded lets the native window be created while the window stays invisible.
            this.Visibility = Visibility.Hidden;
        }
    }
}
