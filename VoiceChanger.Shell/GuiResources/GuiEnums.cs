/*
 * Categories and guide kinds the screens switch on: the guide pages, the soundboard tabs and the
 * voice catalogue tabs.
 */
namespace VoiceChanger.GuiResources.Enum
{
    public enum GuideTypeEnum
    {
        Select,
        Real,
        Discord,
        FNF,
        Google,
        Steamworks,
        TeamSpeak,
        Windows,
        pv,
        obs
    }

    public enum SoundItemCategory
    {
        Recommend,
        Favorite,
        Mine
    }

    public enum VoiceItemCategory
    {
        All,
        Faviourty,
        SteamWorkshop
    }
}
