/*
 * Holds the app id and Qid that Qh360UnionVipAccount.Init passes to the SDK helper.
 */
namespace Torlavex.AppBase.Qh360Account
{
    public class Qh360UnionVipConfig
    {
        public string AppId { get; set; }
        public long Qid { get; set; }
    }
}
