/*
 * Prism event that delivers a VoiceItem to every subscriber when published.
 */
using Prism.Events;
using VoiceChanger.Core.Models;

namespace VoiceChanger.Core.Events;

public class VoiceChangeEvent : PubSubEvent<VoiceItem>
{

}
