/*
 * Exercises three shell rules: which static list a pressed hotkey resolves into, the tick sequence
 * a late countdown subscriber receives, and how the next own-group id is numbered. The hotkey test
 * replaces process-wide static lists and restores them in a finally block, so later tests see the
 * originals even if an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using VoiceChanger.Core.Models;
using VoiceChanger.Core.Shortcut;
using VoiceChanger.Shell.Tools;
using Xunit;

namespace VoiceChanger.Tests.Shell
{
    public class RulesTests
    {
        [Fact]
        public void HotkeyResolvesToTheFirstListHoldingItsItem()
        {
            // The lists and path are static and shared by the whole test process, so they are
            // captured as one tuple and assigned back together in finally.
            var old = (ConfigDownHelp.VoiceItems, ConfigDownHelp.VoiceAIItems, ConfigDownHelp.SoundItems, FavourtyHelp.SoundMineUsedPath);
            var voice = new VoiceItem { Id = "x" };
            // voice and sound share the Id "x", so the first assertion shows which list wins
            // rather than merely that "x" is found.
            var sound = new VoiceItem { Id = "x" };
            var other = new VoiceItem { Id = "y" };
            try
            {
                // The own-sounds path is pointed into the temp folder, so the lookup cannot read
                // the user's own list.
                FavourtyHelp.SoundMineUsedPath = ShellTestEnv.TempFile("no-mine.bin");
                (ConfigDownHelp.VoiceItems, ConfigDownHelp.VoiceAIItems, ConfigDownHelp.SoundItems) = (new List<VoiceItem> { voice }, null, new List<VoiceItem> { sound, other });
                // "x" resolves to the VoiceItems entry although SoundItems also holds one, and the
                // null VoiceAIItems list is passed over without throwing.
                Assert.Same(voice, ShortServerHelp.GetShortToVoiceModelData(new HotkeyPressedEventArgs("x")));
                // "y" exists only as the second SoundItems entry, so the search goes past the
                // earlier lists and into that list.
                Assert.Same(other, ShortServerHelp.GetShortToVoiceModelData(new HotkeyPressedEventArgs("y")));
                // An id held by no list yields null instead of an exception.
                Assert.Null(ShortServerHelp.GetShortToVoiceModelData(new HotkeyPressedEventArgs("z")));
            }
            finally
            {
                (ConfigDownHelp.VoiceItems, ConfigDownHelp.VoiceAIItems, ConfigDownHelp.SoundItems, FavourtyHelp.SoundMineUsedPath) = old;
            }
        }

        [Fact]
        public void CountdownListenersSubscribedAfterTheStartGetTheFullTimeFirst()
        {
            // As ItemChangeAnimation does: start, then subscribe; the countdown ticks on the caller's dispatcher.
            var updates = new List<TimeSpan>();
            // A dedicated thread gets its own dispatcher for the countdown to tick on;
            // IsBackground keeps a countdown that never completes from holding the process open.
            var thread = new Thread(() =>
            {
                var frame = new DispatcherFrame();
                CountdownHelper.StartCountdown(0.3, "item");
                CountdownHelper.CountdownUpdated += updates.Add;
                CountdownHelper.CountdownCompleted += () => frame.Continue = false;
                // PushFrame pumps the dispatcher until the completion handler sets Continue to
                // false, which ends the thread.
                Dispatcher.PushFrame(frame);
            }) { IsBackground = true };
            thread.Start();
            // The ten-second bound makes a countdown that never completes fail the test instead of
            // hanging it.
            Assert.True(thread.Join(10000));
            // 0.3 seconds gives steps of 100 ms: 300, 200, 100, 0. The full 300 arrives first even
            // though the handler was added after StartCountdown.
            Assert.Equal(new[] { 300, 200, 100, 0 }, updates.Select(t => (int)t.TotalMilliseconds));
        }

        [Fact]
        public void NewOwnGroupTakesTheSmallestFreeNumber()
        {
            VoiceItem G(string id) => new VoiceItem { Id = id };
            // With no items the numbering starts at 01, written with two digits.
            Assert.Equal("OtherGroupId_01", VoiceItemHelper.GetNextVoiceItemId(new List<VoiceItem>()));
            // 01, 02 and 04 are taken, so 03 is the smallest free number; "OtherGroupId_3" lacks
            // the two-digit form and does not claim 03.
            Assert.Equal("OtherGroupId_03", VoiceItemHelper.GetNextVoiceItemId(new List<VoiceItem> { G("OtherGroupId_01"), G("OtherGroupId_02"), G("OtherGroupId_04"), G("OtherGroupId_3") }));
        }
    }
}
