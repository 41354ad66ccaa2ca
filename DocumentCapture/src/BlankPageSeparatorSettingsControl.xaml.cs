/*
 * Hosts the blank-page separator settings as a WPF user control. Assigning ViewModel also makes it
 * the DataContext for the XAML bindings. SeparatorTypeId exposes the same BlankPageFilterSetting
 * type id that JobSeparationSettingsConverter matches to label the blank-page separator.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using Mivolix.DocumentCaptureCore.ImagingCore;

namespace DocumentCapture
{
    /// <summary>
    /// Interaction logic for BlankPageSeparatorSettingsControl.xaml
    /// </summary>
    public partial class BlankPageSeparatorSettingsControl : UserControl
    {
        public BlankPageSeparatorSettingsControl()
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
        }

        private BlankPageSettingsViewModel viewModel;

        /// <summary>
        /// ViewModel
        /// </summary>
        public BlankPageSettingsViewModel ViewModel
        {
            get { return this.viewModel; }
            set
            {
                this.viewModel = value;
                this.DataContext = value;
            }
        }

        public static Guid SeparatorTypeId => BlankPageFilterSetting.GetTypeId();
    }
}
