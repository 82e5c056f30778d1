/*
 * Prism event with no payload; subscribers learn only that it was published.
 */
using Prism.Events;

namespace VoiceChanger.Core.Events;

public class VirtualCardInstallComplateEvent : PubSubEvent
{
}
