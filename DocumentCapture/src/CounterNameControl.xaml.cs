/*
 * User control that hosts a CounterNameControlViewModel; it starts with a default one, which is
 * not the DataContext until ViewModel is assigned. Assigning ViewModel sets both, and NameTypeId
 * comes from CounterCharacterNamingItem.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DocumentCapture
{
    /// <summary>
    /// CounterNameControl.xaml の相互作用ロジック
    /// </summary>
    public partial class CounterNameControl : UserControl
    {
        public Guid NameTypeId
        {
            get
            {
                return CounterCharacterNamingItem.GetTypeId();
            }
        }

        private CounterNameControlViewModel viewModel = new CounterNameControlViewModel();

        public CounterNameControl()
        {
            InitializeComponent();
        }

        public CounterNameControlViewModel ViewModel
        {
            get
            {
                return viewModel;
            }
            set
            {
                DataContext = value;
                viewModel = value;
            }
        }

    }
}
