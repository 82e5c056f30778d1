/*
 * Registers the membership checkout with the payment manager under PayType.Qh360UnionVipPay,
 * adding both a goods window and the custom-page handler.
 */
using Torlavex.AppBase;
using Torlavex.AppBase.Pay;
using Torlavex.Models.App;

namespace Torlavex.AppBase.Qh360Pay
{
    public static class Qh360UnionVipPayEx
    {
        public static void RegisterQh360UnionVipPay(this IPaymentManager mgr)
        {
            var pay = new Qh360UnionVipPay();
            mgr.RegisterGoodsWindow(PayType.Qh360UnionVipPay);
            mgr.RegisterCustomPagePay(PayType.Qh360UnionVipPay, pay);
        }
    }
}
