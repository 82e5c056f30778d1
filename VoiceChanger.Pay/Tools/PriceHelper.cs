/*
 * Goods ids the membership windows ask the payment service for: the purchase window's plans and the
 * close-offer window's plans.
 */
namespace VoiceChanger.Pay.Tools
{
    public static class PriceHelper
    {
        /// <summary>
        /// 购买窗口的商品
        /// </summary>
        public static string[] GetPurchaseGoodsIds()
        {
            return new[] { "vc_vip_month", "vc_vip_quarter", "vc_vip_year", "vc_vip_forever" };
        }

        /// <summary>
        /// 关闭挽留窗口的商品
        /// </summary>
        public static string[] GetCloseGoodsIds()
        {
            return new[] { "vc_vip_month", "vc_vip_forever" };
        }
    }
}
