/*
 * Builds the app's config provider from appconfig.json, the settings file shipped beside the
 * program. The provider answers the identity values and the pay, Sem and store facets.
 */
using Newtonsoft.Json;
using System.IO;
using Torlavex.Models.App;
using VoiceChanger.Core.Abstractions;

namespace VoiceChanger.Infrastructure.AppConfig
{
    public static class AppConfigProviderFactory
    {
        public static IAppConfigProvider GetConfigProvider()
        {
            var path = Path.Combine(Path.GetDirectoryName(typeof(AppConfigProvider).Assembly.Location), "appconfig.json");
            return JsonConvert.DeserializeObject<AppConfigProvider>(File.ReadAllText(path));
        }
    }

    public class AppConfigProvider : IAppConfigProvider, IAppPayConfigProvider, ISemAppConfigProvider, IStoreAppConfigProvider
    {
        public string AppIconUri { get; set; }
        public string AppName { get; set; }
        public string Version { get; set; }
        public string Package { get; set; }
        public PublishPlatform Platform { get; set; }
        public string WonderfulApiKey { get; set; }
        public string ABTestDownloadUrl { get; set; }
        public string WxAppId { get; set; }
        public string WxAppSecret { get; set; }
        public string AliAppId { get; set; }
        public string SemInstallerNameFile { get; set; }
        public string SemApiConfigUrl { get; set; }
        public string LenovoAppId { get; set; }
        public string LenovoMchId { get; set; }
        public string LenovoPrivateKey { get; set; }
    }
}
