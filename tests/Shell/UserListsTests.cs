/*
 * Checks that FavourtyHelp saves and reads back favourites, recent items, own sounds and shortcut
 * keys, each in its own file under the temp test folder. It also checks the overwrite flag of
 * PathUtils image copying, and how JudgeSameKeyWord detects a shortcut already used by another
 * item. The list tests run inside ShellTestEnv.WithContainer, so the helpers see App's container
 * rules through ContainerLocator. Fresh gives each case a path with no file behind it, so results
 * never depend on an earlier run.
 */
using System.IO;
using System.Linq;
using VoiceChanger.Core.Models;
using VoiceChanger.Shell.Tools;
using Xunit;

namespace VoiceChanger.Tests.Shell
{
    public class UserListsTests
    {
        /// <summary>
        /// A minimal item whose Title equals its Id, in a fixed group, is enough for the list
        /// helpers to store and compare.
        /// </summary>
        private static VoiceItem Item(string id) => new VoiceItem { Id = id, Title = id, Grouptitleid = "g" };

        /// <summary>
        /// Returns a path under the temp folder with its directory created and any earlier file
        /// removed. File.Delete does not throw when the file is missing.
        /// </summary>
        private static string Fresh(string name)
        {
            var path = ShellTestEnv.TempFile(name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Delete(path);
            return path;
        }

        [Fact]
        public void FavouritesRecentAndOwnSoundsAreSavedAndReadBack()
        {
            ShellTestEnv.WithContainer(() =>
            {
                var fav = Fresh("fav.bin");
                var a = Item("a");
                a.IsFavour = false;
                FavourtyHelp.SetRealVoiceFavourty(a, fav);
                Assert.False(File.Exists(fav)); // un-favouriting with no file writes nothing
                a.IsFavour = true;
                // Favouriting the item creates the file and stores "a".
                FavourtyHelp.SetRealVoiceFavourty(a, fav);
                var b = Item("b");
                b.IsFavour = true;
                // A sound favourite goes into the same file as a voice favourite, and the
                // read-back keeps the order of adding: a, then b.
                FavourtyHelp.SetSoundFavourty(b, fav);
                Assert.Equal(new[] { "a", "b" }, FavourtyHelp.GetFaviourtyData(fav).Select(i => i.Id));
                Assert.DoesNotContain("\"a\"", File.ReadAllText(fav)); // stored encrypted
                a.IsFavour = false;
                // Saving with IsFavour false removes "a" from an existing file and leaves "b".
                FavourtyHelp.SetRealVoiceFavourty(a, fav);
                Assert.Equal(new[] { "b" }, FavourtyHelp.GetFaviourtyData(fav).Select(i => i.Id));

                // Recent: newest first, an item used again moves to the front, at most six kept.
                var recent = Fresh("recent.bin");
                // Traced: after 1 to 7 the list is 7,6,5,4,3,2 because the cap drops "1". Using
                // "3" again moves it to the front, giving 3,7,6,5,4,2.
                foreach (var id in new[] { "1", "2", "3", "4", "5", "6", "7", "3" })
                    FavourtyHelp.SetSoundRecently(Item(id), recent);
                Assert.Equal(new[] { "3", "7", "6", "5", "4", "2" }, FavourtyHelp.GetRecentlyData(recent).Select(i => i.Id));

                var mine = Fresh("mine.bin");
                FavourtyHelp.SetSoundMineMusic(Item("m1"), mine);
                FavourtyHelp.SetSoundMineMusic(Item("m2"), mine);
                // Deletion is given a new instance with the same Id and Title, so removal does not
                // depend on object identity.
                FavourtyHelp.DeletVoiceItem(Item("m1"), mine);
                Assert.Equal(new[] { "m2" }, FavourtyHelp.GetMineData(mine).Select(i => i.Id));
                // A file that does not exist reads as an empty list rather than an error.
                Assert.Empty(FavourtyHelp.GetMineData(Fresh("none.bin")));
            });
        }

        [Fact]
        public void ListFileLeftEmptyByACutShortWriteIsWrittenAgain()
        {
            ShellTestEnv.WithContainer(() =>
            {
                // A zero-length file is what a write cut short leaves behind; every list must
                // treat it as empty and write over it.
                string Empty(string name) { var path = Fresh(name); File.WriteAllText(path, ""); return path; }
                var fav = Empty("fav-empty.bin");
                var a = Item("a");
                a.IsFavour = true;
                FavourtyHelp.SetRealVoiceFavourty(a, fav);
                Assert.Equal(new[] { "a" }, FavourtyHelp.GetFaviourtyData(fav).Select(i => i.Id));
                var recent = Empty("recent-empty.bin");
                FavourtyHelp.SetSoundRecently(Item("r"), recent);
                Assert.Equal(new[] { "r" }, FavourtyHelp.GetRecentlyData(recent).Select(i => i.Id));
                var mine = Empty("mine-empty.bin");
                FavourtyHelp.SetSoundMineMusic(Item("m"), mine);
                Assert.Equal(new[] { "m" }, FavourtyHelp.GetMineData(mine).Select(i => i.Id));
                var keys = Empty("addkey-empty.bin");
                // The shortcut-key file follows the same rule, and its stored key text comes back
                // unchanged.
                FavourtyHelp.SetAddKeyData(new VoiceAddKeyItem { Id = "k", AddKeyWord = "Control+F3" }, keys);
                Assert.Equal("Control+F3", FavourtyHelp.GetAddKeyData(keys).Single().AddKeyWord);
            });
        }

        [Fact]
        public void ImageCopiedWithOverwriteReplacesTheOldOne()
        {
            // Fresh leaves neither file in place, so each WriteAllText creates its file from
            // scratch.
            var (source, target) = (Fresh("new.png"), Fresh("old.png"));
            File.WriteAllText(source, "new");
            File.WriteAllText(target, "old");
            // Without the overwrite flag the copy still reports true, but the existing target
            // keeps its content.
            Assert.True(PathUtils.CopyImageToDirectory(source, target));
            Assert.Equal("old", File.ReadAllText(target));
            // With overwrite set to true, the source content replaces the target's.
            Assert.True(PathUtils.CopyImageToDirectory(source, target, true));
            Assert.Equal("new", File.ReadAllText(target));
        }

        [Fact]
        public void ShortcutTypedForAnotherItemIsADuplicate()
        {
            // JudgeSameKeyWord reads the shared static AddKeyPath, so it is redirected to a fresh
            // file and restored in finally.
            var old = FavourtyHelp.AddKeyPath;
            FavourtyHelp.AddKeyPath = Fresh("addkey.bin");
            try
            {
                FavourtyHelp.SetAddKeyData(new VoiceAddKeyItem { Id = "a", AddKeyWord = "Control+F1" }, FavourtyHelp.AddKeyPath);
                // Another item (Id "b") asking for a key stored under "a" is reported as a
                // duplicate.
                Assert.True(JudgeSameKeyWord.HasSameInputKeyWord("Control+F1", new VoiceItem { Id = "b" }));
                // An item is never a duplicate of its own stored key.
                Assert.False(JudgeSameKeyWord.HasSameInputKeyWord("Control+F1", new VoiceItem { Id = "a" }));
                // The comparison is case-sensitive: "control+F1" does not match the stored
                // "Control+F1".
                Assert.False(JudgeSameKeyWord.HasSameInputKeyWord("control+F1", new VoiceItem { Id = "b" }));
                // Saving the item again with another key replaces its entry.
                FavourtyHelp.SetAddKeyData(new VoiceAddKeyItem { Id = "a", AddKeyWord = "Control+F2" }, FavourtyHelp.AddKeyPath);
                // Once a's entry holds Control+F2, Control+F1 is free for other items.
                Assert.False(JudgeSameKeyWord.HasSameInputKeyWord("Control+F1", new VoiceItem { Id = "b" }));
            }
            finally
            {
                FavourtyHelp.AddKeyPath = old;
            }
        }
    }
}
