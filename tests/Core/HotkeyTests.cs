/*
 * Checks how a voice item's shortcut text registers a global hotkey in the shared hook service.
 * Equal combinations written differently clash, the first holder keeps a hotkey, a changed or
 * cleared text frees the old one, and rejected text registers nothing. In click-to-delete mode,
 * assigning text clears it instead. Clashes are seen only through the service's duplicate event.
 */
using System.Collections.Generic;
using System.Windows.Input;
using VoiceChanger.Common.Help;
using VoiceChanger.Core.Models;
using VoiceChanger.Core.Shortcut;
using Xunit;

namespace VoiceChanger.Tests.Core
{
    public class HotkeyTests
    {
        /// <summary>
        /// The prefix keeps these ids apart from the ids of real items in the shared service.
        /// </summary>
        private static VoiceItem Item(string id) => new VoiceItem { Id = "core-test-" + id };

        // Runs the body while collecting duplicate reports; every id used here is unregistered after.
        private static List<HotkeyDuplicateEventArgs> Duplicates(System.Action<List<HotkeyDuplicateEventArgs>> body, params VoiceItem[] items)
        {
            var seen = new List<HotkeyDuplicateEventArgs>();
            System.EventHandler<HotkeyDuplicateEventArgs> handler = (s, e) => seen.Add(e);
            GlobalKeyboardHookService.Instance.HotkeyDuplicateDetected += handler;
            try { body(seen); }
            finally
            {
                GlobalKeyboardHookService.Instance.HotkeyDuplicateDetected -= handler;
                foreach (var item in items) GlobalKeyboardHookService.Instance.UnregisterHotkey(item.Id);
            }
            return seen;
        }

        [Fact]
        public void ShortcutTextRegistersAndUnregistersItsHotkeyAndADuplicateIsReported()
        {
            VoiceItem a = Item("a"), b = Item("b");
            Duplicates(seen =>
            {
                a.AddKeyWord = "Ctrl+Alt+F13";
                b.AddKeyWord = "Ctrl+Alt+F13";
                var dup = Assert.Single(seen);
                // HotkeyInfo lists the modifiers in ModifierKeys flag form, then a + and the key
                // name.
                Assert.Equal((a.Id, b.Id, "Alt, Control+F13"), (dup.ExistingVoiceItemId, dup.NewVoiceItemId, dup.HotkeyInfo));

                // Once a's text is cleared, b naming the same combination, even with a trailing
                // space, brings no second report.
                a.AddKeyWord = "";
                b.AddKeyWord = "Ctrl+Alt+F13 ";
                Assert.Single(seen);
            }, a, b);
        }

        [Fact]
        public void ChangedTextReplacesTheOldHotkeyAndOwnerKeepsIt()
        {
            VoiceItem a = Item("c"), b = Item("d"), c = Item("e");
            Duplicates(seen =>
            {
                a.AddKeyWord = "F14";
                // Changing the text frees F14, so b can take it without a report.
                a.AddKeyWord = "F15";
                b.AddKeyWord = "F14";
                Assert.Empty(seen);
                c.AddKeyWord = "F15";
                // c was refused F15 and then moves to F16. b's F15 then clashes with a again, so
                // the first holder keeps the hotkey.
                c.AddKeyWord = "F16";
                b.AddKeyWord = "F15";
                Assert.Equal(new[] { a.Id, a.Id }, seen.ConvertAll(d => d.ExistingVoiceItemId));
            }, a, b, c);
        }

        /// <summary>
        /// Each pair differs in case, modifier order or spelling (ctrl, win, a bare digit against
        /// D1). The third value is the text of the clash, where a lone Alt reads as Alt plus
        /// LeftAlt.
        /// </summary>
        [Theory]
        [InlineData("1", "D1", "D1")]
        [InlineData("ctrl+shift+f17", "Shift+Ctrl+F17", "Control, Shift+F17")]
        [InlineData("Alt", "alt", "Alt+LeftAlt")]
        [InlineData("Win+0", "win+D0", "Windows+D0")]
        public void EquivalentTextsNameTheSameCombination(string first, string second, string text)
        {
            VoiceItem a = Item("f"), b = Item("g");
            var seen = Duplicates(_ => { a.AddKeyWord = first; b.AddKeyWord = second; }, a, b);
            Assert.Equal(text, Assert.Single(seen).HotkeyInfo);
        }

        /// <summary>
        /// Each second text is what the rejected one could be misread as: a number taken as a key
        /// value, an empty part between two pluses skipped, or an unknown modifier dropped. No
        /// report means the rejected text registered nothing.
        /// </summary>
        [Theory]
        [InlineData("Ctrl+12", "Ctrl+HanjaMode")]
        [InlineData("Ctrl++1", "Ctrl+D1")]
        [InlineData("Hyper+F18", "F18")]
        public void RejectedTextRegistersNothing(string rejected, string other)
        {
            VoiceItem a = Item("h"), b = Item("i");
            var seen = Duplicates(_ => { a.AddKeyWord = rejected; b.AddKeyWord = other; }, a, b);
            Assert.Empty(seen);
        }

        [Fact]
        public void ClickToDeleteClearsTheTextAndItsHotkey()
        {
            VoiceItem a = Item("j"), b = Item("k");
            var seen = Duplicates(_ =>
            {
                a.AddKeyWord = "F20";
                // The static flag is reset in finally so later code sees it off. While it is set,
                // a's text ends up empty and its hotkey is freed, so b takes F20 and F21 without a
                // report.
                ConstainHelp.IsClickDeletToInput = true;
                try { a.AddKeyWord = "F21"; }
                finally { ConstainHelp.IsClickDeletToInput = false; }
                Assert.Equal("", a.AddKeyWord);
                b.AddKeyWord = "F20";
                b.AddKeyWord = "F21";
            }, a, b);
            Assert.Empty(seen);
        }
    }
}
