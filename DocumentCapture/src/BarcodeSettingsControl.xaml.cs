/*
 * Hosts the barcode settings editor as a WPF user control. Assigning ViewModel also makes it the
 * DataContext, so the XAML bindings read and write through it. The BarcodeSettingsChanged handler
 * asks whichever known settings window holds the control to re-analyze. Two static properties
 * expose the type ids of the core library's naming-item and barcode-filter setting classes.
 */
using Mivolix.DocumentCaptureCore.ImagingCore;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace DocumentCapture
{
    /// <summary>
    /// Interaction logic for BarcodeSettingsControl.xaml
    /// </summary>
    public partial class BarcodeSettingsControl : UserControl
    {
        public BarcodeSettingsControl()
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
        }

        private BarcodeSettingsViewModel viewModel;

        /// <summary>
        /// ViewModel
        /// </summary>
        public BarcodeSettingsViewModel ViewModel
        {
            get { return this.viewModel; }
            set
            {
                this.viewModel = value;
                // The getter returns the stored field rather than DataContext, so a DataContext
                // replaced elsewhere is not seen through ViewModel.
                this.DataContext = this.viewModel;
            }
        }

        public static Guid NameTypeId => BarcodeCharacterNamingItem.GetTypeId();

        public static Guid SeparatorTypeId => BarcodeFilterSetting.GetTypeId();

        /// <summary>
        /// Function called on Click event
        /// </summary>
        private void BarcodeSettingsChanged(object sender, RoutedEventArgs e)
        {
            // Window.GetWindow gives null when the control is not yet in a window, and each
            // as-cast gives null for other window types, so a host matching none of the three gets
            // no ReAnalyze call.
            JobSeparationSettingWindow window = Window.GetWindow(this) as JobSeparationSettingWindow;
            if (window != null)
            {
                window.ReAnalyze();
            }

            NameItemSettingsWindow nameWindow = Window.GetWindow(this) as NameItemSettingsWindow;
            if (nameWindow != null)
            {
                nameWindow.ReAnalyze();
            }

            UserIndexSettingsWindow userWindow = Window.GetWindow(this) as UserIndexSettingsWindow;
            if (userWindow != null)
            {
                userWindow.ReAnalyze();
            }
        }
    }
}
