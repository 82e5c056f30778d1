/*
 * Prism event carrying a VoiceItem together with a flag that tells subscribers whether to play it
 * now.
 */
using Prism.Events;
using VoiceChanger.Core.Models;

namespace VoiceChanger.Core.Events;

public class SoundEffectChangeEvent : PubSubEvent<SoundEffectChangeArgs>
{

}

public class SoundEffectChangeArgs
{
    public VoiceItem Item { get; set; }
    public bool PlayNow { get; set; }
}
