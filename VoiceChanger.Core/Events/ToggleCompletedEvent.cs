/*
 * Prism event whose payload reports a voice item and whether toggling it succeeded.
 */
using Prism.Events;
using VoiceChanger.Core.Models;

namespace VoiceChanger.Core.Events;


public class ToggleCompletedEvent : PubSubEvent<ToggleVoiceArgs>
{
}

public class ToggleVoiceArgs
{
    public VoiceItem Item { get; set; }
    public bool Success {get;set;}
}
