/*
 * Defines the public payment values: the channel, with Wx as 1 and Ali as 2, and the payment
 * status codes, which step by ten from WaitPay 10 to Closed 70. It also declares the handler
 * signature for status-change notifications.
 */
namespace Torlavex.Qh360Sdk
{
    using Torlavex.Qh360Sdk.Native;

    /// <summary>
    /// 支付方式.
    /// </summary>
    public enum Sdk360PayChannel
    {
        /// <summary>
        /// 微信.
        /// </summary>
        Wx = 1,

        /// <summary>
        /// 支付宝.
        /// </summary>
        Ali,
    }

    /// <summary>
    /// 支付状态枚举.
    /// </summary>
    public enum Sdk360PayStatus
    {
        /// <summary>
        /// 等待支付(该状态出现二维码）.
        /// </summary>
        WaitPay = 10,

        /// <summary>
        /// 已支付但未回调厂商.
        /// </summary>
        PaidBeforeNotify = 20,

        /// <summary>
        /// 已支付已回调厂商.
        /// </summary>
        PaidAfterNotify = 30,

        /// <summary>
        /// 退款状态.
        /// </summary>
        Refund = 40,

        /// <summary>
        /// 支付成功.
        /// </summary>
        Success = 50,

        /// <summary>
        /// 取消或过期.
        /// </summary>
        CancelOrExpired = 60,

        /// <summary>
        /// 交易关闭.
        /// </summary>
        Closed = 70,
    }
    /// <summary>
    /// Takes only the event data, with no sender parameter, so it does not follow the
    /// EventHandler&lt;T&gt; pattern.
    /// </summary>
    public delegate void Sdk360PayStatusChangedHandler(Sdk360PayStatusChangedEventArgs e);
}
