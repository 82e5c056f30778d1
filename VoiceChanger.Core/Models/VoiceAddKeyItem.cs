/*
 * Bindable pairing of a voice Id with its hotkey text.
 */
using VoiceChanger.Core.Primitives;

namespace VoiceChanger.Core.Models
{
    public class VoiceAddKeyItem : ViewModelBase
    {
        public string Id { get; set; }

        public string AddKeyWord { get; set; }
    }
}
