/*
 * Plain holder for a single string value, AccessKeySecret, with no behaviour.
 */
using VoiceChanger.Core.Primitives;

namespace VoiceChanger.Core.Models
{
    public class OssBlukItem
    {
        public string AccessKeySecret { get; set; }
    }
}
