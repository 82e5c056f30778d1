// Stand-in for the maker's framework (Torlavex.AppBase): the server call that hands out the OSS secret.
// Here it answers the secret of the local storage from the setting VOICECHANGER_OSS_SECRET and refuses when none is set.
using System;
using System.Threading.Tasks;

namespace Torlavex.AppBase
{
    public static partial class AppManagerEx
    {
        public static Task<string> GetAliOssAccessSecretKeyAsync(this AppManager app, string accessKeyId, string appSecret)
        {
            string secret = Environment.GetEnvironmentVariable("VOICECHANGER_OSS_SECRET");
            if (string.IsNullOrEmpty(secret)) throw new InvalidOperationException("No OSS secret is set (VOICECHANGER_OSS_SECRET).");
            return Task.FromResult(secret);
        }
    }
}
