/*
 * A user control for the plain file-name item that binds to itself, raises PropertyChanged
 * whenever FileName is set, and reports the FileNameNamingItem type id.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;


namespace DocumentCapture
{
    /// <summary>
    /// FileNameControl.xaml の相互作用ロジック
    /// </summary>
    public partial class FileNameControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// A new control starts with "file" until a value is assigned.
        /// </summary>
        private String fileName = "file";

        public FileNameControl()
        {
            this.InitializeComponent();
            DataContext = this;
        }

        public String FileName
        {
            get
            {

                // A null or empty value reads back as the placeholder "[FileName]", while the
                // field itself keeps the empty value.
                if (string.IsNullOrEmpty(fileName))
                    return "[FileName]";

                return fileName;
            }
            set
            {
                fileName = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FileName"));
            }
        }

        public Guid NameTypeId
        {
            get { return FileNameNamingItem.GetTypeId(); }

        }

        #region INotifyPropertyChanged 実装

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
