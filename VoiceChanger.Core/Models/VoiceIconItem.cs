/*
 * Bindable pairing of a voice Id with its cover path.
 */
using VoiceChanger.Core.Primitives;

namespace VoiceChanger.Core.Models
{
    public class VoiceIconItem : ViewModelBase
    {
        public string Id { get; set; }

        public string Cover { get; set; }
    }
}
