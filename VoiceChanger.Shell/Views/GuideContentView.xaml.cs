/*
 * Guide page whose link logs a browse event and opens the online guide in the default browser. It
 * chooses a localized URL from the current language code and UI culture.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using AnalysisReport;
using VoiceChanger.Common.Help;

namespace VoiceChanger.Shell.Views;
public partial class GuideContentView : UserControl
{
    /// <summary>
    /// Language codes that have their own localized guide path; comparison against LangCode is
    /// exact and case-sensitive.
    /// </summary>
    public static List<string> InneterLanguagesList = new List<string>()
        {
            "vi",
            "tr",
            "th",
            "ru",
            "pt",
            "ko",
            "ja",
            "it",
            "id",
            "hi",
            "fr",
            "es",
            "de",
            "bn",
            "ar"
        };
    public GuideContentView()
    {
        InitializeComponent();
    }

    private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
       AnalysisReportHelper.SendPageEvent("GuidePage", "browseGuide");
        var blogPath = "https://www.voicetools.example/blog/vox-magic/voxmagic-voice-changer-complete-guide-installation-multi-platform-setup";

        // Chinese splits by UI culture: zh-HK, zh-MO and zh-TW get the tw path, and any other zh
        // culture gets the cn path.
        if (LanguageHelper.LangCode == "zh")
        {
            if (LanguageHelper.UICulture_Name == "zh-HK" || LanguageHelper.UICulture_Name == "zh-MO" || LanguageHelper.UICulture_Name == "zh-TW")
            {
                blogPath = "https://www.voicetools.example/tw/blog/vox-magic/voxmagic-voice-changer-complete-guide-installation-multi-platform-setup";
            }
            else
            {
                blogPath = "https://www.voicetools.example/cn/blog/vox-magic/voxmagic-voice-changer-complete-guide-installation-multi-platform-setup";
            }
        }
        else
        {
            // For example, LangCode ja yields a path with a ja segment. A code not in the list,
            // such as nl, makes FirstOrDefault return null and falls back to the unprefixed page.
            var code = InneterLanguagesList.FirstOrDefault(code => code == LanguageHelper.LangCode);
            if (string.IsNullOrEmpty(code))
            {
                blogPath = "https://www.voicetools.example/blog/vox-magic/voxmagic-voice-changer-complete-guide-installation-multi-platform-setup";
            }
            else
            {
                blogPath = $"https://www.voicetools.example/{code}/blog/vox-magic/voxmagic-voice-changer-complete-guide-installation-multi-platform-setup";
            }
        }
        // UseShellExecute true makes the system open the URL with its default handler instead of
        // treating it as an executable.
        Process p = new Process();
        p.StartInfo = new ProcessStartInfo(blogPath)
        {
            UseShellExecute = true
        };
        p.Start();
    }
}
