/*
 * Wraps Prism's event aggregator so callers can subscribe to and publish voice and sound-effect
 * changes by method name, without resolving the event types themselves. Each Register/Update pair
 * shares one event type, so a payload passed to Update reaches every action given to the matching
 * Register.
 */
using Prism.Events;
using System;
using VoiceChanger.Core.Events;
using VoiceChanger.Core.Models;

namespace VoiceChanger.Core.Extensions;

public static class EventExtensions
{
    /// <summary>
    /// Uses the default Subscribe overload, which in Prism runs the action on the publisher's
    /// thread and keeps only a weak reference to it.
    /// </summary>
    public static void RegisterVoiceChange(this IEventAggregator aggregator, Action<VoiceItem> action)
    {
        aggregator.GetEvent<VoiceChangeEvent>().Subscribe(action);
    }

    public static void UpdateVoiceChange(this IEventAggregator aggregator, VoiceItem item)
    {
        aggregator.GetEvent<VoiceChangeEvent>().Publish(item);
    }

    public static void RegisterSoundEffectChange(this IEventAggregator aggregator, Action<SoundEffectChangeArgs> action)
    {
        aggregator.GetEvent<SoundEffectChangeEvent>().Subscribe(action);
    }

    public static void UpdateSoundEffectChange(this IEventAggregator aggregator, SoundEffectChangeArgs item)
    {
        aggregator.GetEvent<SoundEffectChangeEvent>().Publish(item);
    }
}
