/*
 * Json.NET shapes for remote feature flags. Each flag has a description, a default bool and a map
 * from platform key to bool.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VoiceChanger.Core.Dtos
{
    public class FeatureFlagsDto
    {
        [JsonProperty("showRiskElements")]
        public FeatureToggleDto ShowRiskElements { get; set; }
    }

    public class FeatureToggleDto
    {
        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("default")]
        public bool Default { get; set; }

        /// <summary>
        /// Starts as an empty dictionary, so a flag whose JSON has no platforms entry still has a
        /// non-null map to look up.
        /// </summary>
        [JsonProperty("platforms")]
        public Dictionary<string, bool> Platforms { get; set; } = new Dictionary<string, bool>();
    }
}
