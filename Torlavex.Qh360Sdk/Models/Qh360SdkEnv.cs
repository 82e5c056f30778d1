/*
 * Managed form of the EnvInfo struct that SDK360_Init takes. ToEnvInfo builds the native struct,
 * and CopyFromEnvInfo reads one back into the two properties.
 */
namespace Torlavex.Qh360Sdk.Models
{
    using System.Runtime.InteropServices;
    using Torlavex.Qh360Sdk.Native;

    /// <summary>
    /// SDK 环境.
    /// </summary>
    /// <remarks>注：尽可能使用 SDK360_InitEx 这个接口，之前的那些版本已经废弃.</remarks>
    public class Qh360SdkEnv
    {
        /// <summary>
        /// 应用唯一id,该ID由360在申请应用时统一颁发.
        /// </summary>
        public string AppId
        { get; set; }

        /// <summary>
        /// 用户小号id.
        /// </summary>
        public ulong Qid
        { get; set; }

        /// <summary>
        /// Copies only the app id and QID; dwSize is not kept.
        /// </summary>
        internal void CopyFromEnvInfo(EnvInfo envInfo)
        {
            AppId = envInfo.wszAppId;
            Qid = envInfo.u64Qid;
        }

        /// <summary>
        /// dwSize gets the marshalled size of EnvInfo, which can differ from its managed size, so
        /// it describes the layout the native side actually receives.
        /// </summary>
        internal EnvInfo ToEnvInfo()
        {
            return new EnvInfo
            {
                dwSize = (uint)Marshal.SizeOf(typeof(EnvInfo)),
                wszAppId = AppId,
                u64Qid = Qid,
            };
        }
    }
}
