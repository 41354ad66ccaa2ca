using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Input;

namespace DocumentCapture
{
    /// <summary>
    /// The fixed text (prefix) of a file name; it edits the PrefixString of the name settings
    /// it shows.
    /// </summary>
    public partial class PrefixNameControl : UserControl
    {
        public PrefixNameControl()
        {
            InitializeComponent();
        }

        public Guid NameTypeId
        {
            get { return FixedStringCharacterNamingItem.GetTypeId(); }
        }

        /// <summary>
        /// Characters a file name cannot hold are not taken.
        /// </summary>
        private void prefixText_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = e.Text.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0;
        }
    }
}
