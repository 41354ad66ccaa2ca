/*
 * Button that opens an attached ContextMenu directly below itself when clicked, as a drop-down.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


namespace DocumentCapture
{
    /// <summary>
    /// プルダウンメニュー付ボタン
    /// </summary>
    public sealed class DropDownMenuButton : Button
    {
        public ContextMenu DropDownContextMenu
        {
            get { return this.GetValue(DropDownContextMenuProperty) as ContextMenu; }
            set { this.SetValue(DropDownContextMenuProperty, value); }
        }

        /// <summary>
        /// Dependency property, so the menu can be set or bound from XAML; it defaults to null.
        /// </summary>
        public static readonly DependencyProperty DropDownContextMenuProperty =
            DependencyProperty.Register("DropDownContextMenu", typeof(ContextMenu), typeof(DropDownMenuButton),
                                                                new UIPropertyMetadata(null));

        /// <summary>
        /// The override does not call base.OnClick, so this button does not raise its Click event
        /// or run a bound Command. With no menu set, a click does nothing.
        /// </summary>
        protected override void OnClick()
        {
            if (DropDownContextMenu != null)
            {
                this.DropDownContextMenu.PlacementTarget = this;
                this.DropDownContextMenu.Placement = PlacementMode.Bottom;
                // Flipping IsOpen makes a second click close a menu that is already open.
                this.DropDownContextMenu.IsOpen = !this.DropDownContextMenu.IsOpen;
            }
        }
    }
}
