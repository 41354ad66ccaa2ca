/*
 * Hosts the fixed-page separation settings. Assigning ViewModel also makes it the DataContext for
 * the XAML bindings. SeparatorTypeId reports FixedPageFilterSetting's type id.
 */
using System;
using System.Windows.Controls;

namespace DocumentCapture
{
    /// <summary>
    /// FixedPageSeparatorSettingsControl.xaml の相互作用ロジック
    /// </summary>
    public partial class FixedPageSeparatorSettingsControl : UserControl
    {
        private FixedPageSeparatorSettingsViewModel viewModel;
        public Guid SeparatorTypeId { get { return FixedPageFilterSetting.GetTypeId(); } }

        public FixedPageSeparatorSettingsViewModel ViewModel
        {
            get { return this.viewModel; }

            set
            {
                this.viewModel = value;
                this.DataContext = value;
            }
        }

        #region Constractor

        public FixedPageSeparatorSettingsControl()
        {
            InitializeComponent();
        }

        #endregion
    }
}
