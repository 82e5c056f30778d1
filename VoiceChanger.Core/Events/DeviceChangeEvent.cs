/*
 * Prism event whose payload is a single bool, delivered to every subscriber when published.
 */
using Prism.Events;

namespace VoiceChanger.Core.Events;

public class DeviceChangeEvent : PubSubEvent<bool>
{
}
