/*
 * A TextBox with a bindable bool Highlight property that defaults to false and binds two-way by
 * default.
 */
using System.Windows;
using System.Windows.Controls;
namespace DocumentCapture
{
    class HighlightTextBox : TextBox
    {
        /// <summary>
        /// BindsTwoWayByDefault makes a binding with no Mode write changes back to its source.
        /// </summary>
        public static readonly DependencyProperty HighlightProperty =
    DependencyProperty.Register(
        "Highlight",
        typeof(bool),
        typeof(HighlightTextBox),
        new FrameworkPropertyMetadata(
            false,
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            new PropertyChangedCallback(HightlightPropertyChanged)));

        public HighlightTextBox() : base() { }

        private static void HightlightPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HighlightTextBox textBox = (HighlightTextBox)d;

            textBox.Highlight = (bool)e.NewValue;
        }

        public bool Highlight
        {
            get
            {
                // The CLR wrapper only forwards to the dependency property, so styles, triggers
                // and bindings see the same value.
                return (bool)GetValue(HighlightProperty);
            }
            set
            {
                SetValue(HighlightProperty, value);
            }
        }
    }
}
