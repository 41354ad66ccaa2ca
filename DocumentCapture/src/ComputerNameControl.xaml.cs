/*
 * A user control whose DataContext is itself, so its XAML binds to ComputerName, the local machine
 * name read on every access, and to NameTypeId, taken from MachineNameNamingItem.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DocumentCapture
{
    /// <summary>
    /// ComputerNameControl.xaml の相互作用ロジック
    /// </summary>
    public partial class ComputerNameControl : UserControl
    {
        public Guid NameTypeId
        {
            get
            {
                return MachineNameNamingItem.GetTypeId();
            }
        }

        public ComputerNameControl()
        {
            InitializeComponent();
            DataContext = this;
        }

        public string ComputerName
        {
            get
            {
                return System.Environment.MachineName;
            }
        }
    }
}
