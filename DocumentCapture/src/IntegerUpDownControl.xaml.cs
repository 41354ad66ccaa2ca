using System;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace DocumentCapture
{
    /// <summary>
    /// IntegerUpDownControl.xaml 
    /// </summary>
    public partial class IntegerUpDownControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// 最少回数.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue", typeof(int), typeof(IntegerUpDownControl),
               new PropertyMetadata(0, OnBoundChanged));

        /// <summary>
        /// 最大回数.
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(int), typeof(IntegerUpDownControl),
               new PropertyMetadata(0, OnBoundChanged));

        /// <summary>
        /// 変更値.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(int), typeof(IntegerUpDownControl),
               new FrameworkPropertyMetadata() { CoerceValueCallback = CoerceCurrentValue, BindsTwoWayByDefault = true, DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

        /// <summary>
        /// 入れ子された回数でエラーを防ぐ.
        /// </summary>
        private int nestLevel = 0;

        /// <summary>
        /// 正規表現
        /// </summary>
        private readonly Regex digitRegex = new Regex(@"^\d$");

        /// <summary>
        /// boolean flag to prevent changes loop.
        /// </summary>
        private bool changinText = false;

        /// <summary>
        ///  Initializes a new instance of the <see cref="IntegerUpDownControl"/> class
        /// </summary>
        public IntegerUpDownControl()
        {
            // InitializeComponent must run first so that textBox exists before input method
            // editing is turned off on it below.
            this.InitializeComponent();
            // The bounds are set before Value because both start at the int default 0. Setting
            // Value first would clamp 200 to 0.
            this.MinValue = 50;
            this.MaxValue = 1200;
            this.Value = 200;

            // シェアード操作ができないように〝InputMethod〟を無効にする
            InputMethod.SetIsInputMethodEnabled(textBox, false);

        }

        /// <summary>
        /// 新しいメンバー.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 減るボタン
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">RoutedEventArgs.</param>
        private void OnDownButton_Click(object sender, RoutedEventArgs e)
        {
            // RepeatButton keeps firing while it is held. This guard stops the steps at MinValue
            // instead of relying on coercion.
            if (Value > MinValue)
            {
                Value--;
                // Only button steps raise PropertyChanged. Typed text and bound updates reach
                // Value without it.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
            }
        }

        /// <summary>
        /// 増えるボタン
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">RoutedEventArgs.</param>
        private void OnUpButton_Click(object sender, RoutedEventArgs e)
        {
            if (Value < MaxValue)
            {
                Value++;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
            }
        }

        /// <summary>
        ///　最少の回数を取得設定
        /// [Get, Set] the MinValue.
        /// </summary>
        public int MinValue
        {
            get { return (int)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        /// <summary>
        /// [Get, Set] the MaxValue.
        /// 最大の回数を取得設定
        /// </summary>
        public int MaxValue
        {
            get { return (int)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        /// <summary>
        /// 現在値の回数を取得設定
        /// [Get, Set] the Value.
        /// </summary>
        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Coerces Value again when a bound changes.
        /// </summary>
        /// <param name="d">d.</param>
        /// <param name="e">e.</param>
        private static void OnBoundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        /// <summary>
        /// 現在値の回数を取得設定.
        /// [Get, Set] the Value.
        /// </summary>
        /// <param name="d">d.</param>
        /// <param name="value">value.</param>
        private static object CoerceCurrentValue(DependencyObject d, object value)
        {
            // Every Value set is clamped here, whether it comes from code, a button or the text
            // binding. With 50..1200, 30 becomes 50 and 5000 becomes 1200. Changing MinValue or
            // MaxValue coerces Value again through OnBoundChanged.
            IntegerUpDownControl iud = (IntegerUpDownControl)d;
            int current = (int)value;

            if (current < iud.MinValue)
            {
                current = iud.MinValue;
                iud.UpdateCurrent(current);
            }

            // Min is checked before max, so if MinValue is greater than MaxValue the result is
            // MaxValue.
            if (current > iud.MaxValue)
            {
                current = iud.MaxValue;
                iud.UpdateCurrent(current);
            }

            return current;
        }

        /// <summary>
        /// [Get, Set] the Value.
        /// </summary>
        /// <param name="current">current value.</param>
        private void UpdateCurrent(int current)
        {
            try
            {
                // SetCurrentValue re-enters coercion. When MinValue is greater than MaxValue, each
                // pass clamps to the other bound and calls back here. Past 10 levels the call is
                // skipped, which ends that loop.
                this.nestLevel++;
                if (this.nestLevel > 10)
                { // prevents crash if mix and match Leve & Value and because there is no rx number min, max
                    return;
                }

                this.SetCurrentValue(ValueProperty, current);
            }
            catch
            {
            }
            finally
            {
                // This also runs on the early return, so every increment is undone.
                this.nestLevel--;
            }
        }

        /// <summary>
        /// Textboxesのコントロールロック
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">e and events.</param>
        private void textBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Anything other than a single digit character is rejected, including minus and sign
            // characters, so typed values stay non-negative.
            if (!digitRegex.IsMatch(e.Text))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Textboxesのコントロールロック
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">e of Values.</param>
        private void textBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space is blocked at key-down as well as by the digit check.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Textboxesのテキストの変更
        /// handle the text change on textbox.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">e.</param>
        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Assigning textBox.Text below raises TextChanged again. The flag makes that nested
            // call return at once.
            if (changinText)
            {
                return;
            }

            changinText = true;
            // Parsing uses the current culture. Text that does not parse, such as an emptied box,
            // is replaced with MinValue, so with the defaults it becomes "50".
            if (int.TryParse(textBox.Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out int intValue))
            { // remove useless zeros ahead 
                if (textBox.Text.StartsWith("0", StringComparison.CurrentCulture))
                {
                    // For example, "0075" becomes "75". The binding then pushes the text to Value,
                    // where coercion clamps it.
                    textBox.Text = textBox.Text.TrimStart(new char[] { '0' });
                }
            }
            else
            {
                // we must have a value so default to minValue if no value existing
                textBox.Text = MinValue.ToString(CultureInfo.CurrentCulture);
            }

            changinText = false;
        }
    }
}
