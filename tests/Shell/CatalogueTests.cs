/*
 * Exercises the shell's catalogue path end to end. It covers downloading the language, voice and
 * sound configuration, caching it to user files, and parsing it into the static lists
 * ConfigDownHelp exposes. It then fetches covers and control sounds and groups the voices. The
 * tests work on process-wide static state, so each saves the helpers' fields first and restores
 * them in finally, and they delete the cache files before and after. Search filtering is checked
 * separately on small in-memory lists.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using VoiceChanger.Common.Help;
using VoiceChanger.Core.Models;
using VoiceChanger.Shell.Enums;
using VoiceChanger.Shell.Help;
using VoiceChanger.Shell.Tools;
using VoiceChanger.Shell.ViewModels;
using Xunit;

namespace VoiceChanger.Tests.Shell
{
    public class CatalogueTests
    {
        /// <summary>
        /// The local cache files the catalogue download writes. Deleting them forces a real
        /// download, and their existence afterwards proves the download was cached.
        /// </summary>
        private static readonly string[] CacheFiles =
        {
            PathUtils.CreatUserFilePath(ConsTrans.Free_ActiveName, ConsTrans.VoiceDirctName),
            PathUtils.CreatUserFilePath(ConsTrans.VoiceFileName, ConsTrans.VoiceDirctName),
            PathUtils.CreatUserFilePath(ConsTrans.SoundAIFileName, ConsTrans.VoiceDirctName),
            PathUtils.CreatUserFilePath(ConsTrans.Real_langName, ConsTrans.VoiceDirctName),
            PathUtils.CreatUserFilePath(ConsTrans.Sound_langName, ConsTrans.VoiceDirctName),
            PathUtils.CreatUserFilePath(ConsTrans.Version_Name, ConsTrans.VersionDirctName),
        };

        [Fact]
        public void CataloguesAreDownloadedCachedAndParsedIntoItems()
        {
            ShellTestEnv.UseOss();
            // LanguageHelper, ConfigDownHelp and FavourtyHelp keep their state in statics shared
            // with other tests, so the values are captured here and put back in finally.
            var old = (LanguageHelper.LangCode, LanguageHelper.IsNeedUpLoad, LanguageHelper.Real_langItems, LanguageHelper.Sound_langItems);
            var oldLists = (ConfigDownHelp.VoiceItems, ConfigDownHelp.SoundItems, ConfigDownHelp.LimitActiveList, ConfigDownHelp.FreeActiveItems);
            var favourites = FavourtyHelp.VoiceLocalDownloadPath;
            ShellTestEnv.WithContainer(() =>
            {
                try
                {
                    // Covers and control sounds are removed too, so the File.Exists checks below
                    // can only pass through the download calls.
                    foreach (var f in CacheFiles) File.Delete(f);
                    foreach (var cover in new[] { "original", "robot", "deep", "girl", "boy", "cat", "applause", "rain" })
                        File.Delete(Path.Combine(VoiceOssHelp.LocalDownloadPath, cover + ".png"));
                    foreach (ControlMusicType type in System.Enum.GetValues(typeof(ControlMusicType)))
                        File.Delete(VoiceOssHelp.ControlMusicPath(type));
                    LanguageHelper.LangCode = "zh";
                    // Favourites point at a file that does not exist, so no saved favourites
                    // affect the parsed items.
                    FavourtyHelp.VoiceLocalDownloadPath = ShellTestEnv.TempFile("fav-none.bin");
                    DownLaodHelp.DownLangConfig().GetAwaiter().GetResult();
                    // With an empty cache the language config counts as newly fetched. At 391,
                    // after the cache is written, a second call reports it is not.
                    Assert.True(LanguageHelper.IsNeedUpLoad);
                    ConfigDownHelp.DownConfigInit().GetAwaiter().GetResult();

                    var voices = ConfigDownHelp.VoiceItems;
                    // Items keep the catalogue's order, beginning with the Original_00 entry and
                    // ending with the recording and file voices.
                    Assert.Equal(new[] { "Original_00", "Normal_17", "Normal_20", "ai_girl", "rec_boy", "file_cat" }, voices.Select(v => v.Id));
                    Assert.Equal(("机器人", "搞怪"), (voices[1].Title, voices[1].Grouptitle));
                    // Only the free-trial entry is free; the list holds the catalogue's own object.
                    Assert.Same(voices[1], Assert.Single(ConfigDownHelp.LimitActiveList));
                    // Only the first two voices are flagged free, yet LimitActiveList holds only
                    // Normal_17. The original voice is free without being a limited free-trial
                    // item.
                    Assert.Equal(new[] { true, true, false, false, false, false }, voices.Select(v => v.IsFreeActive));
                    Assert.Equal(new[] { "鼓掌", "雨声" }, ConfigDownHelp.SoundItems.Select(s => s.Title));
                    Assert.All(ConfigDownHelp.SoundItems, s => Assert.True(s.IsFreeActive));
                    // App then fetches the covers and the control sounds.
                    VoiceOssHelp.DownloadPicToCacheAsync(ConfigDownHelp.ConverItem).GetAwaiter().GetResult();
                    // Cover now names a local file for every voice and sound, so the covers were
                    // resolved to the download folder.
                    Assert.All(voices.Concat(ConfigDownHelp.SoundItems), v => Assert.True(File.Exists(v.Cover), v.Cover));
                    VoiceOssHelp.DownLoadControlMusic().GetAwaiter().GetResult();
                    foreach (ControlMusicType type in System.Enum.GetValues(typeof(ControlMusicType)))
                        Assert.NotEqual("", UserAccountHelper.FeedBackMusicPath(type));

                    // The downloads were cached; the next start reads the cache.
                    Assert.All(CacheFiles, f => Assert.True(File.Exists(f), f));
                    // Parsing the cached voice file on its own gives the same six items, so the
                    // cache alone is enough for the next start.
                    Assert.Equal(6, DownLaodHelp.FileExcelParseData<System.Collections.Generic.List<VoiceItem>>(CacheFiles[1]).Count);
                    DownLaodHelp.DownLangConfig().GetAwaiter().GetResult();
                    Assert.False(LanguageHelper.IsNeedUpLoad);

                    var groups = RealsTimesHelp.GetTotleList(voices).Classic;
                    // Grouping yields the default group and then the catalogue's categories in
                    // order.
                    Assert.Equal(new[] { "group_default", "Funny", "AI" }, groups.Select(g => g.Id));

                    // GetClassicData fills an empty cache with resolved items whose covers are the fetched files.
                    ConfigDownHelp.VoiceItems = null;
                    // A null VoiceItems makes GetClassicData reload the list before returning it,
                    // which is why VoiceItems is non-null on the next line.
                    Assert.Equal(6, RealsTimesHelp.GetClassicData().GetAwaiter().GetResult().Count);
                    Assert.All(ConfigDownHelp.VoiceItems, v => Assert.True(File.Exists(v.Cover), v.Cover));
                }
                finally
                {
                    // Cleanup removes the cache again so later tests that expect to download do
                    // not read this test's files.
                    foreach (var f in CacheFiles) File.Delete(f);
                    FavourtyHelp.VoiceLocalDownloadPath = favourites;
                    (LanguageHelper.LangCode, LanguageHelper.IsNeedUpLoad, LanguageHelper.Real_langItems, LanguageHelper.Sound_langItems) = old;
                    (ConfigDownHelp.VoiceItems, ConfigDownHelp.SoundItems, ConfigDownHelp.LimitActiveList, ConfigDownHelp.FreeActiveItems) = oldLists;
                }
            });
        }

        [Fact]
        public void MissingCatalogueLeavesTheListsAsTheyWere()
        {
            ShellTestEnv.UseOss();
            // Both catalogue URLs are pointed at the same absent object, and IsNeedUpLoad is
            // forced on so DownConfigInit tries to download.
            var old = (ConfigDownHelp.VoiceDownURL, ConfigDownHelp.SoundDownURL, LanguageHelper.IsNeedUpLoad);
            var oldLists = (ConfigDownHelp.VoiceItems, ConfigDownHelp.SoundItems, ConfigDownHelp.LimitActiveList, ConfigDownHelp.FreeActiveItems);
            // Fresh lists are installed so Assert.Same can prove DownConfigInit kept these exact
            // instances, not just equal contents.
            var (voices, sounds) = (new System.Collections.Generic.List<VoiceItem>(), new System.Collections.Generic.List<VoiceItem>());
            ShellTestEnv.WithContainer(() =>
            {
                try
                {
                    foreach (var f in CacheFiles) File.Delete(f);
                    (ConfigDownHelp.VoiceDownURL, ConfigDownHelp.SoundDownURL, LanguageHelper.IsNeedUpLoad) = ("Config/none.bin", "Config/none.bin", true);
                    (ConfigDownHelp.VoiceItems, ConfigDownHelp.SoundItems) = (voices, sounds);
                    ConfigDownHelp.DownConfigInit().GetAwaiter().GetResult();
                    Assert.Same(voices, ConfigDownHelp.VoiceItems);
                    Assert.Same(sounds, ConfigDownHelp.SoundItems);
                    // nothing is cached for a catalogue that was not there
                    Assert.False(File.Exists(CacheFiles[1]) || File.Exists(CacheFiles[1] + ".tmp") || File.Exists(CacheFiles[2]));
                }
                finally
                {
                    foreach (var f in CacheFiles) File.Delete(f);
                    (ConfigDownHelp.VoiceDownURL, ConfigDownHelp.SoundDownURL, LanguageHelper.IsNeedUpLoad) = old;
                    (ConfigDownHelp.VoiceItems, ConfigDownHelp.SoundItems, ConfigDownHelp.LimitActiveList, ConfigDownHelp.FreeActiveItems) = oldLists;
                }
            });
        }

        /// <summary>
        /// Builds a bare item with only the fields the search helpers read; Grouptitleid may hold
        /// several category ids separated by commas.
        /// </summary>
        private static VoiceItem Item(string id, string title, string group) => new VoiceItem { Id = id, Title = title, Grouptitleid = group };

        [Fact]
        public void SearchNarrowsByTitleAndCategory()
        {
            // Item b sits in two categories through Grouptitleid "Funny,AI", so it should match a
            // filter on either id.
            var all = new ObservableCollection<VoiceItem> { Item("a", "Deep voice Male", "Funny"), Item("b", "Robot", "Funny,AI"), Item("c", "Sweet Girl", "AI") };

            // Title matching ignores case: "Deep Voice" finds "Deep voice Male".
            Assert.Equal(new[] { "a" }, SearcHelp.FillterText(all, "Deep Voice").Select(i => i.Id));
            // A query of only whitespace returns the same collection object, unfiltered.
            Assert.Same(all, SearcHelp.FillterText(all, " "));
            Assert.Equal(new[] { "b", "c" }, SearcHelp.FillterCategrayText(all, new SortGroup { Id = "AI" }).Select(i => i.Id));
            // The default sound group returns the input unfiltered, as the same instance.
            Assert.Same(all, SearcHelp.FillterCategrayText(all, new SortGroup { Id = "group_Sound_default" }));
            // The async variants filter the same way over a list copy: "girl" matches "Sweet
            // Girl", and Funny picks a and b in their order.
            Assert.Equal(new[] { "c" }, SearcHelp.NewFilterText(all.ToList(), "girl").GetAwaiter().GetResult().Select(i => i.Id));
            Assert.Equal(new[] { "a", "b" }, SearcHelp.NewFillterCategrayID(all.ToList(), new SortGroup { Id = "Funny" }).GetAwaiter().GetResult().Select(i => i.Id));
        }
    }
}
