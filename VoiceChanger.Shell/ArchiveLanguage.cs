/*
 * Plain data holder pairing a Code string with a Language string.
 */
namespace VoiceChanger.Shell;
public class ArchiveLanguage
{
    public string Code { get; set; }

    public string Language { get; set; }
}
