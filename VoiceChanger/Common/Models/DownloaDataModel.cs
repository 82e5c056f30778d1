/*
 * Maps a server reply with success flag, status code, message, string data and time; JsonProperty
 * binds the lowercase JSON names to these properties.
 */
using Newtonsoft.Json;

namespace VoiceChanger.Common.Models
{
    public class DownloaDataModel
    {
        [JsonProperty("succ")]
        public bool Succ { get; set; }

        [JsonProperty("statusCode")]
        public int StatusCode { get; set; }

        [JsonProperty("msg")]
        public string Msg { get; set; }

        [JsonProperty("data")]
        public string Data { get; set; }

        [JsonProperty("time")]
        public long Time { get; set; }
    }
}
