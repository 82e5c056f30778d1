/*
 * Downloads a JSON feature-flag document and answers whether the risk-elements flag is on for the
 * running platform. LoadConfigAsync must finish before the flag is read, and until it does the
 * answer is false. A platform-specific entry overrides the flag's default.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using VoiceChanger.Core.Abstractions;
using VoiceChanger.Core.Dtos;

namespace VoiceChanger.Infrastructure
{
    public class RemoteConfigService : IRemoteConfigurationService
    {
        private VoiceChanger.Core.Dtos.RemoteConfigDto _config;
        private readonly IAppConfigProvider _appConfigProvider;
        private static readonly HttpClient _httpClient = new HttpClient();
        public RemoteConfigService(IAppConfigProvider appConfigProvider)
        {
            _appConfigProvider = appConfigProvider;
        }


        /// <summary>
        /// Any download or parse failure swaps in a fallback config whose flag default is true. A
        /// body that deserializes to null, such as the literal null, leaves _config null, so the
        /// flag reads false.
        /// </summary>
        public async Task LoadConfigAsync(string configUrl)
        {
            try
            {
                var jsonContent = await _httpClient.GetStringAsync(configUrl);
                _config = JsonConvert.DeserializeObject<RemoteConfigDto>(jsonContent);
            }
            catch (Exception)
            {
                _config = CreateDefaultConfig();
            }
        }
        public bool IsShowRiskElementsEnabled()
        {

            if (_config == null)
            {
                return false;
            }
            var flagDto = _config?.FeatureFlags?.ShowRiskElements;
            if (flagDto == null)
            {
                return false;
            }
            // The key is the platform's ToString lowercased, so a value named Steam looks up
            // "steam".
            var platformKey = _appConfigProvider.Platform.ToString().ToLower();
            if (flagDto.Platforms.TryGetValue(platformKey, out var specificValue))
            {
                return specificValue;
            }
            return flagDto.Default;
        }

        private RemoteConfigDto CreateDefaultConfig()
        {
            return new RemoteConfigDto
            {
                Version = "0.0.0-fallback",
                LastUpdated = DateTime.UtcNow,
                FeatureFlags = new FeatureFlagsDto
                {
                    ShowRiskElements = new FeatureToggleDto
                    {
                        Description = "备用配置：默认显示风险内容。",
                        Default = true,
                        Platforms = new()
                    }
                }
            };
        }
    }
}
