/*
 * Subscribe and publish helpers for the toggle-completed event. Publishers pass a ToggleVoiceArgs
 * holding the voice item and a success flag, and every registered action receives it.
 */
using Prism.Events;
using System;
using VoiceChanger.Core.Events;

namespace VoiceChanger.Core.Extensions;

public static class ToggleCompletedEventExtensions
{
    public static void RegisterToggleCompleted(this IEventAggregator aggregator, Action<ToggleVoiceArgs> action)
    {
        aggregator.GetEvent<ToggleCompletedEvent>().Subscribe(action);
    }

    public static void UpdateToggleCompleted(this IEventAggregator aggregator, ToggleVoiceArgs item)
    {
        aggregator.GetEvent<ToggleCompletedEvent>().Publish(item);
    }
}
