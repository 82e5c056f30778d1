/*
 * A Blend behavior on a HandyControl SearchBar turns its inner text box into a shortcut recorder.
 * Once the bar has loaded, the behavior finds the text box, blocks all typed text, and on each key
 * press passes the key event and the bound CurrentVoiceItem to CaptureShortcutCommand inside a
 * ShortcutParameter. ShortcutParser turns a string such as "Control+Shift+F5" back into a WPF
 * KeyGesture. ShortcutParams holds the same data as ShortcutParameter plus the SearchBar.
 */
using HandyControl.Controls;
using Microsoft.Xaml.Behaviors;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using VoiceChanger.Core.Models;
using TextBox = HandyControl.Controls.TextBox;

namespace VoiceChanger.Shell.Tools
{
    public class ShortcutCaptureBehavior : Behavior<SearchBar>
    {


        /// <summary>
        /// Registered as dependency properties so XAML can bind the command and the item being
        /// edited.
        /// </summary>
        public static readonly DependencyProperty CaptureShortcutCommandProperty =
            DependencyProperty.Register(nameof(CaptureShortcutCommand), typeof(ICommand), typeof(ShortcutCaptureBehavior));

        public static readonly DependencyProperty CurrentVoiceItemProperty =
            DependencyProperty.Register(nameof(CurrentVoiceItem), typeof(VoiceItem), typeof(ShortcutCaptureBehavior));
        public ICommand CaptureShortcutCommand
        {
            get => (ICommand)base.GetValue(CaptureShortcutCommandProperty);
            set => base.SetValue(CaptureShortcutCommandProperty, value);
        }
        public VoiceItem CurrentVoiceItem
        {
            get => (VoiceItem)base.GetValue(CurrentVoiceItemProperty);
            set => base.SetValue(CurrentVoiceItemProperty, value);
        }
        /// <summary>
        /// Binding waits for Loaded because the SearchBar's template parts do not exist until its
        /// template has been applied.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.Loaded += OnAssociatedObjectLoaded;
        }
        private void OnAssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            this.FindAndBindTextBox();
        }
        private void FindAndBindTextBox()
        {
            var textbox = this.FindInnerTextBox(this.AssociatedObject);
            if (textbox != null)
            {
                // Removing the handlers before adding them keeps a repeated Loaded event, for
                // example after the bar re-enters the visual tree, from sending each key twice.
                textbox.KeyDown -= InnerTextBox_KeyDown;
                textbox.KeyDown += InnerTextBox_KeyDown;
                // Marking text input as handled stops typed characters from appearing, so the box
                // only shows what the command writes into it.
                textbox.PreviewTextInput -= InnerTextBox_PreviewTextInput;
                textbox.PreviewTextInput += InnerTextBox_PreviewTextInput;
            }
        }

        private void InnerTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Tries the named template part "PART_TextBox_temp" first. Otherwise it searches the
        /// visual tree depth-first and returns the first HandyControl TextBox it meets; a plain WPF
        /// TextBox does not match because of the alias.
        /// </summary>
        private TextBox FindInnerTextBox(DependencyObject parent)
        {
            if (parent is SearchBar searchBar)
            {
                if (searchBar.Template != null)
                {
                    var inner = searchBar.Template.FindName("PART_TextBox_temp", searchBar) as TextBox;
                    if (inner != null)
                    {
                        return inner;
                    }
                }
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is TextBox textBox)
                {
                    return textBox;
                }
                var result = FindInnerTextBox(child);
                if (result != null) return result;
            }
            return null;
        }


        /// <summary>
        /// The key is marked handled before the command runs, so later handlers on the event route
        /// skip it. Exceptions from the command are swallowed so that a failing command does not
        /// break key handling.
        /// </summary>
        private void InnerTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            var parameter = new ShortcutParameter()
            {
                VoiceItem = this.CurrentVoiceItem,
                KeyArgs = e
            };
            try
            {
                CaptureShortcutCommand?.Execute(parameter);
            }
            catch (Exception)
            {
            }

        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.Loaded -= OnAssociatedObjectLoaded;
            // Searches for the text box again instead of keeping a reference, so the handler is
            // only removed if the same box can still be found.
            var textbox = this.FindInnerTextBox(this.AssociatedObject);
            if (textbox != null)
            {
                textbox.KeyDown -= InnerTextBox_KeyDown;
                textbox.PreviewTextInput -= InnerTextBox_PreviewTextInput;
            }
        }
    }
    public static class ShortcutParser
    {
        /// <summary>
        /// The last '+'-separated piece is parsed as a Key, ignoring case, and every earlier piece
        /// must be a ModifierKeys name. For example, "control+shift+F5" gives F5 with
        /// Control|Shift, while "Ctrl+A" fails because "Ctrl" is not a ModifierKeys name. If
        /// KeyGesture rejects the combination, the catch returns false.
        /// </summary>
        public static bool TryParse(string input, out KeyGesture gesture)
        {
            gesture = null;

            if (string.IsNullOrWhiteSpace(input))
                return false;

            try
            {
                // Empty pieces are dropped, so doubled or trailing separators do not produce blank
                // names.
                var parts = input.Split(new[] { '+' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0) return false;

                var keyString = parts.Last();
                if (!Enum.TryParse<Key>(keyString, true, out var key) || key == Key.None)
                    return false;

                ModifierKeys modifiers = ModifierKeys.None;
                for (int i = 0; i < parts.Length - 1; i++)
                {
                    if (Enum.TryParse<ModifierKeys>(parts[i], true, out var mod))
                        modifiers |= mod;
                    else
                        return false;
                }

                gesture = new KeyGesture(key, modifiers);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
    /// <summary>
    /// The object CaptureShortcutCommand receives. It pairs the item being assigned a shortcut with
    /// the raw key event, which still carries the key and modifiers.
    /// </summary>
    public class ShortcutParameter
    {
        public VoiceItem VoiceItem { get; set; }
        public KeyEventArgs KeyArgs { get; set; }
    }
    public class ShortcutParams
    {
        public VoiceItem VoiceItem { get; set; }
        public SearchBar SearchBar { get; set; }
        public KeyEventArgs KeyArgs { get; set; }
    }
}
