/*
 * Top-level Json.NET shape of the remote config: a version string, a last-updated timestamp and
 * the feature flags, mapped from camelCase JSON keys.
 */
using Newtonsoft.Json;
using System;

namespace VoiceChanger.Core.Dtos
{
    public class RemoteConfigDto
    {
        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("lastUpdated")]
        public DateTime LastUpdated { get; set; }

        [JsonProperty("featureFlags")]
        public FeatureFlagsDto FeatureFlags { get; set; }
    }
}
