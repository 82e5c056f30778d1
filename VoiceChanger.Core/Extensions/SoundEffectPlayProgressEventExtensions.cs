/*
 * Pairs a subscribe helper and a publish helper on the sound-effect progress event, so a playback
 * component can report a VoiceItem with its progress to every registered action.
 */
using Prism.Events;
using System;
using VoiceChanger.Core.Events;

namespace VoiceChanger.Core.Extensions;

public static class SoundEffectPlayProgressEventExtensions
{
    public static void RegisterSoundPlayProgress(this IEventAggregator aggregator, Action<SoundEffectPlayItem> action)
    {
        aggregator.GetEvent<SoundEffectPlayProgressEvent>().Subscribe(action);
    }

    public static void UpdateSoundPlayProgress(this IEventAggregator aggregator, SoundEffectPlayItem item)
    {
        aggregator.GetEvent<SoundEffectPlayProgressEvent>().Publish(item);
    }

}
