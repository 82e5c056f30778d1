using System.Collections.Generic;
using System.IO;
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
            var old = (ConfigDownHelp.VoiceItems, ConfigDownHelp.VoiceAIItems, ConfigDownHelp.SoundItems, FavourtyHelp.SoundMineUsedPath);
            var voice = new VoiceItem { Id = "x" };
            var sound = new VoiceItem { Id = "x" };
            var other = new VoiceItem { Id = "y" };
            try
            {
                FavourtyHelp.SoundMineUsedPath = ShellTestEnv.TempFile("no-mine.bin");
                (ConfigDownHelp.VoiceItems, ConfigDownHelp.VoiceAIItems, ConfigDownHelp.SoundItems) = (new List<VoiceItem> { voice }, null, new List<VoiceItem> { sound, other });
                Assert.Same(voice, ShortServerHelp.GetShortToVoiceModelData(new HotkeyPressedEventArgs("x")));
                Assert.Same(other, ShortServerHelp.GetShortToVoiceModelData(new HotkeyPressedEventArgs("y")));
                Assert.Null(ShortServerHelp.GetShortToVoiceModelData(new HotkeyPressedEventArgs("z")));
            }
            finally
            {
                (ConfigDownHelp.VoiceItems, ConfigDownHelp.VoiceAIItems, ConfigDownHelp.SoundItems, FavourtyHelp.SoundMineUsedPath) = old;
            }
        }

        [Fact]
        public void NewOwnGroupTakesTheSmallestFreeNumber()
        {
            VoiceItem G(string id) => new VoiceItem { Id = id };
            Assert.Equal("OtherGroupId_01", VoiceItemHelper.GetNextVoiceItemId(new List<VoiceItem>()));
            Assert.Equal("OtherGroupId_03", VoiceItemHelper.GetNextVoiceItemId(new List<VoiceItem> { G("OtherGroupId_01"), G("OtherGroupId_02"), G("OtherGroupId_04"), G("OtherGroupId_3") }));
        }
    }
}
