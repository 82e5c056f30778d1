/*
 * Background sound entry with an id, title, a Conver string and a file name. Its VoiceType
 * defaults to BgEffect.
 */
using VoiceChanger.Core.Enums;

namespace VoiceChanger.Core.Configurations;


public class AmbientSound
{
    public string Id { get; set; }
    public string title { get; set; }

    public string Conver  {get;set; }

    public string FileName { get; set; }
    public VoiceType VoiceType { get; set; } = VoiceType.BgEffect;
}
