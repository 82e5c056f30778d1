/*
 * Holds the success flag, status code and time from a server reply.
 */
namespace VoiceChanger.Common.Help
{
    public class LantanexWrapPrivilegeJsonModel
    {
        public bool succ { set; get; }

        public int statusCode { set; get; }

        public long time { set; get; }

    }
}
