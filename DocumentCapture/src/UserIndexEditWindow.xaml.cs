using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DocumentCapture.Utility;
using DocumentCaptureCore;

namespace DocumentCapture
{
    /// <summary>
    /// Interaction logic for UserIndexEditWindow.xaml.
    /// </summary>
    public partial class UserIndexEditWindow : Window
    {
        private UserIndexEditWindowViewModel viewModel;

        /// <summary>
        /// Public fields that nothing in this file reads or writes.
        /// </summary>
        public bool CanCreateBarcode = true;
        public bool CanCreateOcr = true;

        /// <summary>
        /// Initializes a new instance of the UserIndexEditWindow class.
        /// </summary>
        /// <param name="indexName">index name to edit</param>
        /// <param name="indexNames">index name collection</param>
        public UserIndexEditWindow(string indexName, List<string> indexNames)
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
            this.viewModel = new UserIndexEditWindowViewModel(indexNames);
            this.viewModel.IndexName = indexName;
            this.DataContext = this.viewModel;

            ContentRendered += (s, e) => {
                // The type combo is set to its first entry only after rendering, once
                // InitializeIndexTypes has filled the list.
                type.SelectedIndex = 0;
            };
        }

        /// <summary>
        /// add item with barcode to combobox
        /// </summary>
        public void InitializeIndexTypes(bool hasBarcode, bool hasOcr, bool hasPassport, bool hasTD1Doc)
        {
            this.viewModel.InitializeIndexTypes(hasBarcode, hasOcr, hasPassport, hasTD1Doc);
        }

        /// <summary>
        /// initialize index element
        /// </summary>
        /// <param name="element">element name to add</param>
        public void InitializeIndexElement(string element)
        {
            this.viewModel.InitializeIndexElement(element);
        }

        #region event handler

        /// <summary>
        /// cancel clicked
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">event args.</param>
        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// ok clicked
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">event args.</param>
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // The "All" entry is matched by its display text, so a name the user types that equals
            // that resource string also counts as All.
            if (elementComboBox.Text == Properties.Resources.String_All)
            {
                // When All is chosen, callers should use IsAddAllElement; UserElement then holds
                // the literal All text.
                IsAddAllElement = true;
            }
            else
            {
                IsAddAllElement = false;
            }
            // Setting DialogResult closes the dialog; the name is not checked here against the
            // indexNames passed to the view model.
            this.DialogResult = true;
        }

        #endregion

        #region public property

        /// <summary>
        /// Gets index name
        /// </summary>
        public string UserIndexName
        {
            get { return this.viewModel.IndexName; }
        }

        /// <summary>
        /// Gets index type
        /// </summary>
        public GuidInfo UserIndexType
        {
            get { return this.viewModel.IndexType; }
        }

        /// <summary>
        /// Gets fixed element value
        /// </summary>
        public string UserElement
        {
            get { return this.viewModel.IndexElement; }
        }
        /// <summary>
        /// Gets fixed All Element
        /// </summary>
        public bool IsAddAllElement
        {
            get;
            set;
        }
        #endregion

    }
}
