/*
 * Checks how VoiceItemResolveHelp.CreatVoiceItemResolve turns a raw VoiceItem into a new,
 * localised one. Each test runs inside With, which swaps in a DryIoc container that can build
 * VoiceItem, a language code and two one-entry language tables (a sound table and a real table),
 * then restores all of them. Matched ids take their titles from the table for the chosen language,
 * unmatched ids keep their raw titles, and the free flag and Risk follow the voice type and the
 * Original group.
 */
using System;
using System.Collections.Generic;
using Prism.DryIoc;
using Prism.Ioc;
using VoiceChanger.Common.Help;
using VoiceChanger.Core.Enums;
using VoiceChanger.Core.Models;
using VoiceChanger.Shell.Models;
using Xunit;

namespace VoiceChanger.Tests.Core
{
    public class VoiceItemResolveHelpTests
    {
        /// <summary>
        /// Builds a table with one group holding one entry; the Chinese title is the English one
        /// plus _zh and the group titles end in -en and -zh, so each assertion shows which field
        /// was chosen.
        /// </summary>
        private static DynamicVoiceGroups Table(string group, string id, string title) => new DynamicVoiceGroups
        {
            [group] = new List<VoiceItemLang> { new VoiceItemLang { Id = id, Title = title, Title_zh = title + "_zh", Grouptitle = group + "-en", Grouptitle_zh = group + "-zh" } }
        };

        // Runs the body with a container, the given language and tables; every global is put back.
        private static void With(string lang, Action body)
        {
            // Captures the language globals and the current container first, because
            // LanguageHelper and ContainerLocator are static and shared by every test.
            var (oldLang, oldReal, oldSound, oldContainer) = (LanguageHelper.LangCode, LanguageHelper.Real_langItems, LanguageHelper.Sound_langItems, ContainerLocator.Current);
            // Clears the current container so the extension set below takes its place.
            ContainerLocator.ResetContainer();
            var container = new DryIocContainerExtension();
            // Registered so the container can build VoiceItem instances while the body runs.
            container.Register<VoiceItem>();
            ContainerLocator.SetContainerExtension(() => container);
            LanguageHelper.LangCode = lang;
            LanguageHelper.Sound_langItems = Table("animals", "bark", "Bark");
            LanguageHelper.Real_langItems = Table("robots", "robot1", "Robot");
            try { body(); }
            finally
            {
                (LanguageHelper.LangCode, LanguageHelper.Real_langItems, LanguageHelper.Sound_langItems) = (oldLang, oldReal, oldSound);
                ContainerLocator.ResetContainer();
                // The old container is put back only if there was one; otherwise the locator stays
                // reset.
                if (oldContainer != null) ContainerLocator.SetContainerExtension(() => oldContainer);
            }
        }

        /// <summary>
        /// Raw item whose Title, Grouptitle and file names match nothing in the tables, so copied
        /// fields and untouched fields can be told apart.
        /// </summary>
        private static VoiceItem Dto(string id, VoiceType type, string group) => new VoiceItem
        {
            Id = id, VoiceType = type, Grouptitleid = group, Title = "raw", Grouptitle = "raw-group", FileName = "f.bin", RealFileName = "f.wav", Sort = 7
        };

        [Fact]
        public void PresetIsLocalisedFromTheLanguageTable()
        {
            With("en", () =>
            {
                var dto = Dto("bark", VoiceType.SoundEffect, "animals");
                var item = VoiceItemResolveHelp.CreatVoiceItemResolve(dto);
                Assert.NotSame(dto, item);
                // In English a matched sound effect takes the entry's Title and Grouptitle and
                // comes out free.
                Assert.Equal(("Bark", "animals-en", true), (item.Title, item.Grouptitle, item.IsFreeActive));
                // FileName comes out as RecordFileName, and the input's own Title is left as raw.
                Assert.Equal(("f.wav", "f.bin", 7, "raw"), (item.RealFileName, item.RecordFileName, item.Sort, dto.Title));
            });
        }

        [Fact]
        public void ChineseUsesTheZhTitlesAndRealTypesUseTheirOwnTable()
        {
            With("zh", () =>
            {
                var item = VoiceItemResolveHelp.CreatVoiceItemResolve(Dto("robot1", VoiceType.ModelChange, "robots"));
                // Under zh the _zh fields are chosen, and a model change is not free.
                Assert.Equal(("Robot_zh", "robots-zh", false), (item.Title, item.Grouptitle, item.IsFreeActive));
                // A sound effect id is not looked up in the table of other types.
                item = VoiceItemResolveHelp.CreatVoiceItemResolve(Dto("bark", VoiceType.AudioEffect, "animals"));
                Assert.Equal(("raw", "raw-group"), (item.Title, item.Grouptitle));
            });
        }

        [Fact]
        public void UnmatchedOriginalAndFreeRules()
        {
            With("en", () =>
            {
                var item = VoiceItemResolveHelp.CreatVoiceItemResolve(Dto("other", VoiceType.SoundEffect, "animals"));
                Assert.Equal(("raw", true), (item.Title, item.IsFreeActive));

                // An item in the Original group gets its title from the language resource, keeps
                // its raw group, and its Risk of 1 comes back as 0.
                var original = Dto("Original_00", VoiceType.AudioEffect, "Original");
                original.Risk = "1";
                item = VoiceItemResolveHelp.CreatVoiceItemResolve(original);
                Assert.Equal((LanguageHelper.GetValue("Orginal_sound"), "raw-group", true, "0"), (item.Title, item.Grouptitle, item.IsFreeActive, item.Risk));

                // A mine effect is free even though its id and group match no table.
                Assert.True(VoiceItemResolveHelp.CreatVoiceItemResolve(Dto("mine", VoiceType.MineEffect, "x")).IsFreeActive);
            });
        }
    }
}
