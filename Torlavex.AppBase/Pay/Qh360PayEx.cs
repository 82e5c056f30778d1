/*
 * Holds the AppId and Qid that the QR-code payment passes to its SDK on load. The extension gives
 * a new payment this configuration and registers it under PayType.Qh360Pay.
 */
using Torlavex.AppBase.Pay;
using Torlavex.Models.App;

namespace Torlavex.AppBase.Pay
{
    public class Qh360PayConfig
    {
        public string AppId { get; set; }

        public ulong Qid { get; set; }
    }
    public static class Qh360PayEx
    {
        /// <summary>
        /// 360扫码
        /// </summary>
        /// <param name="mgr"></param>
        /// <param name="config"></param>
        public static void RegisterQh360QrcodePay(this IPaymentManager mgr, Qh360PayConfig config)        
        {
            var pay = new Qh360Pay();
            // Init comes before registration so the configuration is already in place when the
            // manager later calls Loaded.
            pay.Init(config);
            mgr.RegisterQrcodePay(PayType.Qh360Pay, pay);
        }
    }
}
