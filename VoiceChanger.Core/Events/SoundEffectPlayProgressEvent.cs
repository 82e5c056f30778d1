/*
 * Prism event and payloads that report playback progress as an int. SoundEffectPlayItem pairs the
 * progress with a VoiceItem, and BgMusicPlayItem pairs it with an AmbientSound. The event carries
 * only SoundEffectPlayItem.
 */
using Prism.Events;
using System;
using VoiceChanger.Core.Models;

namespace VoiceChanger.Core.Events;

public class SoundEffectPlayProgressEvent : PubSubEvent<SoundEffectPlayItem>
{

}

public class SoundEffectPlayItem
{
    public VoiceItem Item { get; set; }

    public int Progress { get; set; }
}

public class BgMusicPlayItem
{
    public VoiceChanger.Core.Configurations.AmbientSound Item { get; set; }

    public int Progress { get; set; }
}
