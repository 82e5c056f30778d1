/*
 * Builds a container-resolved VoiceItem from a deserialized one, copying its fields and replacing
 * the title and group title with localized text. Sound effects are looked up in Sound_langItems
 * and all other types in Real_langItems, first by Grouptitleid and then by matching Id; when the
 * language code is "zh", the _zh fields are used. The "Original_00" preset, sound effects and mine
 * effects are marked free-active.
 */
using Prism.Ioc;
using System;
using System.Linq;
using VoiceChanger.Common.Help;
using VoiceChanger.Core.Enums;
using VoiceChanger.Core.Models;
using VoiceChanger.Core.Primitives;
using VoiceChanger.Shell.Models;

namespace VoiceChanger.Core.Models;

public class VoiceItemResolveHelp
{
    public static VoiceItem CreatVoiceItemResolve(VoiceItem dto)
    {
        // The dto is only read; the returned item is a separate instance obtained from Prism's
        // container.
        var item = ContainerLocator.Container.Resolve<VoiceItem>();

        item.Id=dto.Id;
        item.Title = dto.Title;

        item.Grouptitle = dto.Grouptitle;

        // dto.Id must not be null here, because calling Equals on a null Id throws.
        if (dto.Id.Equals("Original_00"))
        {
            item.IsFreeActive = true;
            item.Risk = "0";
        }

        if (dto.VoiceType == VoiceType.SoundEffect)
        {
            if (LanguageHelper.Sound_langItems != null)
            {
                if (LanguageHelper.LangCode.Equals("zh"))
                {
                    // When no group or Id matches, the title and group title copied from the dto
                    // are kept.
                    if (LanguageHelper.Sound_langItems.ContainsKey(dto.Grouptitleid))
                    {
                        foreach (var sound in LanguageHelper.Sound_langItems[dto.Grouptitleid])
                        {
                            if (sound.Id.Equals(dto.Id))
                            {
                                item.Title = sound.Title_zh;
                                item.Grouptitle = sound.Grouptitle_zh;
                                break;
                            }
                        }
                    }
                }
                else
                {

                    if (LanguageHelper.Sound_langItems.ContainsKey(dto.Grouptitleid))
                    {
                        foreach (var sound in LanguageHelper.Sound_langItems[dto.Grouptitleid])
                        {
                            if (sound.Id.Equals(dto.Id))
                            {
                                item.Title = sound.Title;
                                item.Grouptitle = sound.Grouptitle;
                                break;
                            }
                        }
                    }
                }
            }

            item.IsFreeActive = true;
        }
        //  声音明显的变声或音效（Real）
        else
        {
            if (LanguageHelper.Real_langItems != null)
            {
                if (LanguageHelper.LangCode.Equals("zh"))
                {
                    // Any group id containing "Original" takes its title from the "Orginal_sound"
                    // resource key instead of the table and keeps the dto's group title.
                    if (dto.Grouptitleid.Contains("Original"))
                    {
                        item.Title = LanguageHelper.GetValue("Orginal_sound");
                    }
                    else if (LanguageHelper.Real_langItems.ContainsKey(dto.Grouptitleid))
                    {
                        foreach (var real in LanguageHelper.Real_langItems[dto.Grouptitleid])
                        {
                            if (real.Id.Equals(dto.Id))
                            {
                                item.Title = real.Title_zh;
                                item.Grouptitle = real.Grouptitle_zh;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    if (dto.Grouptitleid.Contains("Original"))
                    {
                        item.Title = LanguageHelper.GetValue("Orginal_sound");
                    }
                    else if (LanguageHelper.Real_langItems.ContainsKey(dto.Grouptitleid))
                    {
                        foreach (var real in LanguageHelper.Real_langItems[dto.Grouptitleid])
                        {
                            if (real.Id.Equals(dto.Id))
                            {
                                item.Title = real.Title;
                                item.Grouptitle = real.Grouptitle;
                                break;
                            }
                        }
                    }
                }
            }

            // Among non-sound-effect types, only MineEffect is marked free-active.
            if (dto.VoiceType == VoiceType.MineEffect)
            {
                item.IsFreeActive = true;

            }
        }

        // Only the fields listed below are copied; FModSettings, DownStatue and the other unlisted
        // members keep the resolved item's defaults.
        item.Cover = dto.Cover;

        item.VoiceType = dto.VoiceType;

        item.Sort = dto.Sort;

        item.SoundTouchSettings = dto.SoundTouchSettings;

        item.AiInferSettings = dto.AiInferSettings;
        item.Categories = dto.Categories;

        item.Grouptitleid = dto.Grouptitleid;

        item.IsFree = dto.IsFree;
        item.IsSelected = dto.IsSelected;
        // Assigning AddKeyWord runs OnAddKeyWordChanged, which registers the hotkey under item.Id;
        // this is why Id is copied first, at the top.
        item.AddKeyWord = dto.AddKeyWord;
        item.VideoPath = dto.VideoPath;
        item.IsFavour = dto.IsFavour;
        item.IsDownloading = dto.IsDownloading;
        item.DownloadProgress = dto.DownloadProgress;
        // Original_00 keeps the "0" set above, so hiding risky items never hides the original voice.
        item.Risk ??= dto.Risk;
        item.FileName = dto.FileName;
        // An empty or null RealFileName is derived from FileName through the helper call, while
        // RecordFileName always keeps the dto's FileName.
        if (string.IsNullOrEmpty(dto.RealFileName))
        {
            item.RealFileName = AlphaNumericObfuscator.subObfuscate(dto.FileName);
        }
        else
        {
            item.RealFileName = dto.RealFileName;
        }

        item.RecordFileName = dto.FileName;

        return item;
    }
}
