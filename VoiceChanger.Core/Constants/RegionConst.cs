/*
 * Prism region names and a list of view names, kept in one place so that registration and
 * navigation refer to the same strings.
 */
using System.Collections.Generic;

namespace VoiceChanger.Core.Constants;

public class RegionConst
{
    public const string MainContentRegion = "MainContentRegion";

    public const string VoiceChangerContentRegion = "VoiceChangerContentRegion";

    public const string MainRealTimeContentRegion = "MainRealTimeContentRegion";
        
    /// <summary>
    /// nameof yields the identifier itself, so this value is the text classicContentRegion,
    /// following the others' pattern of value equal to name.
    /// </summary>
    public const string classicContentRegion = nameof(classicContentRegion);


    public const string AIContentRegion = "AIContentRegion";
    public const string FaviousContentRegion = "FaviousContentRegion";

    public const string GuideContentRegion = "GuideContentRegion";

    public const string GuideMainRegion = "GuideMainRegion";

    /// <summary>
    /// Holds two view names. It is a static field rather than a constant, so one list instance is
    /// shared by all code in the process.
    /// </summary>
    public static List<string> PageShoutList = new List<string>() { 
        "RealTimeVoiceChangeView",
        "SoundLibraryView"
    };
}
