/*
 * Display names of the membership plans, in the wording the retention titles use.
 */
using Torlavex.Models.App;

namespace VoiceChanger.Pay.Extended
{
    public static class VipTypeExtended
    {
        /// <summary>
        /// 会员名称
        /// </summary>
        public static string GetVipName(this VipType vipType)
        {
            switch (vipType)
            {
                case VipType.VIP_MONTH_HAPPY:
                    return "月度会员";
                case VipType.VIP_NORMAL2M:
                    return "季度会员";
                case VipType.VIP_NORMAL12M:
                    return "年度会员";
                case VipType.VIP_YEAR_HAPPY:
                    return "永久会员";
                default:
                    return "会员";
            }
        }
    }
}
