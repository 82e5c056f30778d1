/*
 * Holds the server base address and the relative feedback endpoint path as compile-time constants.
 */
namespace VoiceChanger.Common.Help
{
    public class AccountConfig
    {
        /// <summary>
        /// 服务器基础URL
        /// </summary>
        public const string Base_UPR = "https://winapi.voiceservice.example";
        /// <summary>
        /// Feedback新接口
        /// </summary>
        public const string Lantanex_FeedBack_URL = "/win/api/complaints/saveComplaints";
    }
}
