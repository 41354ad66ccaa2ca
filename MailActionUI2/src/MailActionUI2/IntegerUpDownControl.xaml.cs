/*
 * Provides an integer spin box whose Value dependency property is always coerced into the
 * MinValue..MaxValue range, and whose bounds re-coerce Value whenever either of them changes. The
 * up and down buttons step Value by one, stop at the bounds, and also raise the control's own
 * PropertyChanged event. The text box handlers filter typing to single digits and strip leading
 * zeros while typing. They replace unparsable text with 300, and when focus is lost they rewrite a
 * number outside the bounds to the nearest bound.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Globalization;

namespace MailActionUI2
{
    public partial class IntegerUpDownControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Both bounds default to 0 until the constructor sets them, and any change to them runs
        /// OnBoundChanged.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue", typeof(Int32), typeof(IntegerUpDownControl),
            new PropertyMetadata(0, OnBoundChanged));

        public static readonly DependencyProperty MaxValueProperty =
           DependencyProperty.Register("MaxValue", typeof(Int32), typeof(IntegerUpDownControl),
           new PropertyMetadata(0, OnBoundChanged));

        /// <summary>
        /// Re-runs CoerceCurrentValue against the new bounds so Value moves back into range; for
        /// example, with Value 200 and MaxValue lowered to 100, Value becomes 100.
        /// </summary>
        private static void OnBoundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        /// <summary>
        /// Two-way by default with a PropertyChanged trigger, so a bound source is updated on every
        /// change rather than on focus loss; every assignment passes through CoerceCurrentValue
        /// first.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(Int32), typeof(IntegerUpDownControl),
            new FrameworkPropertyMetadata
            {
                BindsTwoWayByDefault = true,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                CoerceValueCallback = CoerceCurrentValue
            });

        public IntegerUpDownControl()
        {
            InitializeComponent();
            // Default range is 50 to 1200 with a starting value of 200.
            this.MinValue = 50;
            this.MaxValue = 1200;
            this.Value = 200;
            // Turns off the input method editor for the text box, so characters arrive as ordinary
            // text input that the digit filter checks.
            InputMethod.SetIsInputMethodEnabled(this.textBox, false);
        }

        void OnDownButton_Click(object sender, RoutedEventArgs e)
        {
            // The guard stops at the lower bound and also skips raising PropertyChanged when the
            // value could not change.
            if (this.Value > this.MinValue)
            {
                this.Value--;
                // Raised in addition to the dependency property's own change notification, for
                // listeners that use INotifyPropertyChanged.
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
            }
        }

        void OnUpButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.Value < this.MaxValue)
            {
                this.Value++;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
            }
        }


        public Int32 MinValue
        {
            get { return (Int32)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }


        public Int32 MaxValue
        {
            get { return (Int32)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public Int32 Value
        {
            get { return (Int32)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Clamps to MinValue first and then to MaxValue, so MaxValue wins if the bounds cross; for
        /// example, with Min 50, Max 0 and input 10, the value goes to 50 and then to 0.
        /// </summary>
        static object CoerceCurrentValue(DependencyObject d, object value)
        {
            IntegerUpDownControl control = (IntegerUpDownControl)d;
            Int32 current = (Int32)value;

            if (current < control.MinValue)
                current = control.MinValue;

            if (current > control.MaxValue)
                current = control.MaxValue;

            return current;
        }

        /// <summary>
        /// Each PreviewTextInput chunk must be exactly one digit character; anything else,
        /// including multi-character input, is marked handled and never reaches the text box.
        /// </summary>
        Regex digitRegex = new Regex("^\\d$");
        private void textBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!digitRegex.IsMatch(e.Text))
                e.Handled = true;
        }

        private void textBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space is blocked here because text boxes handle it as a key rather than through
            // PreviewTextInput.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Re-entry guard: the handler's own assignments to Text raise TextChanged again, and this
        /// flag makes that nested call return at once.
        /// </summary>
        bool changinText = false;
        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
             if (this.changinText)
                return;

            this.changinText = true;

            int value;
            // Parsable text only has leading zeros removed, for example "007" becomes "7"; text
            // that does not parse, such as an emptied box, is replaced with "300".
            if (int.TryParse(this.textBox.Text, out value))
            {
                if (this.textBox.Text.StartsWith("0", StringComparison.CurrentCulture))
                {
                    this.textBox.Text = this.textBox.Text.TrimStart('0');
                }
            }
            else
            {
                this.textBox.Text = 300.ToString(CultureInfo.CurrentCulture);
            }
            this.changinText = false;
        }

        /// <summary>
        /// Only text that parses is checked, and out-of-range numbers are corrected through the
        /// text box rather than through Value; for example, "5000" with MaxValue 1200 becomes
        /// "1200".
        /// </summary>
        private void textBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            int value = this.Value;
            if (int.TryParse(this.textBox.Text, out value))
            {
                if (value > this.MaxValue)
                {
                    this.textBox.Text = this.MaxValue.ToString(CultureInfo.CurrentCulture);
                }
                if (value < this.MinValue)
                {
                    this.textBox.Text = this.MinValue.ToString(CultureInfo.CurrentCulture);
                }
            }
        }
    }
}
