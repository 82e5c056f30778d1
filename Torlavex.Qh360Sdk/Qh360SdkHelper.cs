/*
 * Task-based calls over Qh360SdkWrapper for the QR-code payment: SDK360_Init with the app's
 * environment, SDK360_UnInit, and SDK360_Pay, whose filled response is read back into the model.
 * The SDK's pay status callback is ignored: pay status comes from the app's server.
 */
namespace Torlavex.Qh360Sdk
{
    using System;
    using System.Threading.Tasks;
    using Torlavex.Qh360Sdk.Models;
    using Torlavex.Qh360Sdk.Native;

    /// <summary>
    /// 支付状态变化参数.
    /// </summary>
    public class Sdk360PayStatusChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// 360 SDK 扫码支付.
    /// </summary>
    public static class Qh360SdkHelper
    {
        /// <summary>
        /// Static so the delegate stays reachable for as long as the SDK may call it.
        /// </summary>
        private static readonly SDK360_PAYSTATUS_CALLBACK s_payStatusCallback = (ticket, status, channel) => { };

        /// <summary>
        /// 申请授权，返回值等于0表示成功.
        /// </summary>
        public static Task<bool> InitAsync(Qh360SdkEnv env)
        {
            return Task.Run(() => Qh360SdkWrapper.SDK360_Init(env.ToEnvInfo()) == 0);
        }

        /// <summary>
        /// 反注册；SDK未加载时无事可做.
        /// </summary>
        public static void Uninit()
        {
            if (Qh360SdkLoader.IsLoaded)
            {
                Qh360SdkWrapper.SDK360_UnInit();
            }
        }

        /// <summary>
        /// 生成二维码订单，Errno为0时Qrcode为二维码内容.
        /// </summary>
        public static Task<Qh360SdkOrderResponse> CreateQrcodeOrderAsync(Qh360SdkOrderRequest request)
        {
            return Task.Run(() =>
            {
                var response = new Qh360SdkOrderResponse();
                var oderResponse = response.ToOderResponse();
                Qh360SdkWrapper.SDK360_Pay(request.ToOderRequest(), ref oderResponse, s_payStatusCallback);
                response.CopyFromOderResponse(oderResponse);
                return response;
            });
        }
    }
}
