/*
 * Campaign (SEM) fields of the user who came from an advert; the pay-success report adds the
 * non-empty ones to its tracking URL.
 */
namespace VoiceChanger.Pay.Tools
{
    public static class ReportHelp
    {
        /// <summary>
        /// 推广来源信息
        /// </summary>
        public static class SemUserInfo
        {
            public static string yclid { get; set; }
            public static string Groupid { get; set; }
            public static string keywordid { get; set; }
            public static string Planid { get; set; }
        }
    }
}
