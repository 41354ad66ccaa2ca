/*
 * Lets a binding move input focus. When the attached IsFocused property changes to true, the
 * element gets logical and keyboard focus at once, and again later through the dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace DocumentCapture.V3.ViewModel
{
    // IsFocusedプロパティ拡張
    public static class FocusExtension
    {
        /// <summary>
        /// Change callbacks fire only on an actual value change. Setting true twice without false
        /// in between focuses only once, and setting false never removes focus.
        /// </summary>
        public static readonly DependencyProperty IsFocusedProperty =
            DependencyProperty.RegisterAttached("IsFocused", typeof(bool), typeof(FocusExtension),
                                                new UIPropertyMetadata(false, OnIsFocusedPropertyChanged));


        // DependencyPropertyの登録
        public static bool GetIsFocused(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsFocusedProperty);
        }

        public static void SetIsFocused(DependencyObject obj, bool value)
        {
            obj.SetValue(IsFocusedProperty, value);
        }

        // プロパティが変更された時に呼ばれる
        private static void OnIsFocusedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Targets that are not a UIElement are ignored.
            var uie = d as UIElement;

            if (uie != null && (bool)e.NewValue)
            {
                SetInputFocus(uie);
            }
        }

        // FocusプロパティをあるUIElementにセットする
        private static void SetInputFocus(UIElement uie)
        {
            // Exceptions from the immediate focus calls are swallowed. The queued action runs
            // later, outside this try.
            try
            {
                uie.Focus(); // Set Logical Focus

#pragma warning disable CS0618
                Keyboard.Focus(uie); // Set Keyboard Focus
                // Queued at Input priority, the repeated calls run after any pending Send, Normal,
                // DataBind, Render and Loaded work on the dispatcher.
                uie?.Dispatcher?.BeginInvoke(
                DispatcherPriority.Input,
                new Action(() => {
                    uie.Focus(); // Set Logical Focus
                    Keyboard.Focus(uie); // Set Keyboard Focus
                }));
#pragma warning restore CS0618
            }
            catch
            {
            }
        }
    }
}
