/*
 * User control for date/time naming options. Its DataContext is a DateTimeNameControlViewModel
 * over a default DateTimeCharacterNamingItem, and assigning ViewModel replaces both. NameTypeId
 * comes from DateTimeCharacterNamingItem.
 */
using System;
using System.Windows;
using System.Windows.Controls;



namespace DocumentCapture
{
    /// <summary>
    /// DateTimeNameControl.xaml の相互作用ロジック
    /// </summary>
    public partial class DateTimeNameControl : UserControl
    {
        public Guid NameTypeId
        {
            get
            {
                return DateTimeCharacterNamingItem.GetTypeId();
            }
        }

        private DateTimeNameControlViewModel viewModel = new DateTimeNameControlViewModel(new DateTimeCharacterNamingItem());


        public DateTimeNameControl()
        {
            InitializeComponent();
            // Assigning through the property makes the constructor's view model the DataContext as
            // well, replacing the one from the field initializer.
            ViewModel = new DateTimeNameControlViewModel(new DateTimeCharacterNamingItem());
        }

        public DateTimeNameControlViewModel ViewModel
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
