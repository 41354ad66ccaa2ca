/*
 * Hosts the file-size separation settings. Assigning ViewModel also makes it the DataContext, so
 * the XAML bindings read and write through it. SeparatorTypeId reports SizeFilterSetting's type
 * id.
 */
using System;
using System.Windows.Controls;

namespace DocumentCapture
{
    /// <summary>
    /// FileSizeSeparationSettingsControl.xaml の相互作用ロジック
    /// </summary>
    public partial class FileSizeSeparationSettingsControl : UserControl
    {
        private FileSizeSeparationSettingsViewModel viewModel;

        public Guid SeparatorTypeId { get { return SizeFilterSetting.GetTypeId(); } }

        public FileSizeSeparationSettingsViewModel ViewModel
        {
            get { return this.viewModel; }

            set
            {
                this.viewModel = value;
                this.DataContext = value;
            }
        }

        #region Constractor

        public FileSizeSeparationSettingsControl()
        {
            InitializeComponent();
        }

        #endregion
    }
}
