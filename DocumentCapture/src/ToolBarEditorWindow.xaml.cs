/*
 * Lets the user reorder toolbar actions in a dialog and saves the new order only when OK is
 * pressed. SetActions must be called first: it makes the window its own binding source, copies the
 * supplied items into ToolbarItems and listens to each item's selection changes. Selection changes
 * make CanMoveUp and CanMoveDown be read again. The move buttons swap the first selected item with
 * its neighbour in ToolbarItems. OK then writes each item's position into its OrderHint, and the
 * dialog result tells the caller whether to keep it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace DocumentCapture
{
    /// <summary>
    /// Interaction logic for ToolBarEditorWindow.xaml
    /// </summary>
    public partial class ToolBarEditorWindow : Window, INotifyPropertyChanged
    {
        public ObservableCollection<DcpActionToolBarItem> ToolbarItems { get; set; } = new ObservableCollection<DcpActionToolBarItem>();

        /// <summary>
        /// Default constructor
        /// </summary>
        public ToolBarEditorWindow()
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Call when the OK button is clicked.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event data.</param>
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // Each item gets its list position as OrderHint. For example, A, B, C with C moved up
            // once become A, C, B with hints 0, 1, 2.
            int orderHint = 0;
            foreach (DcpActionToolBarItem toolbarItem in ToolbarItems)
            {
                toolbarItem.OrderHint = orderHint;
                orderHint++;
            }

            base.DialogResult = true;
        }

        /// <summary>
        /// Call when the Cancel button is clicked.
        /// </summary>
        /// <param name="sender">Event source.</param>
        /// <param name="e">Event data.</param>
        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            base.DialogResult = false;
        }

        /// <summary>
        /// Bindings in the window resolve against its own properties, so the DataContext is set
        /// here.
        /// </summary>
        internal void SetActions(List<DcpActionToolBarItem> actionItems)
        {
            base.DataContext = this;
            ToolbarItems = new ObservableCollection<DcpActionToolBarItem>(actionItems);
            // ToolbarItems now points to a new collection, so bindings are told to read the
            // property again.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ToolbarItems"));
            foreach (DcpActionToolBarItem actionItem in actionItems)
            {
                // The handler is added to the passed items, which are the same objects held in the
                // new collection.
                actionItem.PropertyChanged += Item_PropertyChanged;
            }
        }

        private void Item_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only selection changes can alter whether the move buttons apply, so other property
            // changes are ignored.
            if (e.PropertyName == "IsSelected")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanMoveUp"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanMoveDown"));
            }
        }

        public bool CanMoveUp
        {
            get
            {
                IEnumerable<DcpActionToolBarItem> enumerable = from a in ToolbarItems
                                                               where a.IsSelected
                                                               select a;
                // If no item is selected, both move buttons stay disabled.
                if (enumerable == null || enumerable.Count() == 0)
                {
                    return false;
                }

                // Only the first selected item counts. Index 0 cannot move up; with three items,
                // index 2 gives true.
                return ToolbarItems.IndexOf(enumerable.First()) > 0;
            }
        }

        public bool CanMoveDown
        {
            get
            {
                IEnumerable<DcpActionToolBarItem> enumerable = from a in ToolbarItems
                                                               where a.IsSelected
                                                               select a;
                if (enumerable == null || enumerable.Count() == 0)
                {
                    return false;
                }

                // The last index cannot move down. With three items, index 1 gives true and index
                // 2 gives false.
                return ToolbarItems.IndexOf(enumerable.First()) < ToolbarItems.Count - 1;
            }
        }

        private void moveUpButton_Click(object sender, RoutedEventArgs e)
        {
            int @selected = GetSelected();
            // A selection at index 0 is left where it is.
            if (@selected > 0)
            {
                DcpActionToolBarItem value = ToolbarItems[@selected];
                ToolbarItems[@selected] = ToolbarItems[@selected - 1];
                ToolbarItems[@selected - 1] = value;
                // The moved item keeps its selection at its new place, so it can be moved again.
                ToolbarItems[@selected - 1].IsSelected = true;
            }
        }

        private int GetSelected()
        {
            IEnumerable<DcpActionToolBarItem> enumerable = from a in ToolbarItems
                                                           where a.IsSelected
                                                           select a;
            // The result is the index of the first item whose IsSelected is set.
            return ToolbarItems.IndexOf(enumerable.First());
        }

        private void moveDownButton_Click(object sender, RoutedEventArgs e)
        {
            int @selected = GetSelected();
            // A selection at the last index is left where it is.
            if (@selected < ToolbarItems.Count - 1)
            {
                DcpActionToolBarItem value = ToolbarItems[@selected + 1];
                ToolbarItems[@selected + 1] = ToolbarItems[@selected];
                ToolbarItems[@selected] = value;
                // The selection follows the item down to its new index.
                ToolbarItems[@selected + 1].IsSelected = true;
            }
        }
    }
}
